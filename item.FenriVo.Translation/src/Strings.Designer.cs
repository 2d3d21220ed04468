/*
 * Strongly typed access to the texts the sidebar items name with nameof(Strings.X).
 * Written as the resx designer writes a strongly typed resource class: static properties over a
 * ResourceManager on the one neutral resource file TextResources/Resources.resx of this assembly.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace item.FenriVo.Translation
{
    public class Strings
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("item.FenriVo.Translation.TextResources.Resources", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Label_IOMonitor_Backward => ResourceManager.GetString("Label_IOMonitor_Backward", resourceCulture);
        public static string Label_IOMonitor_ControllerEnabling => ResourceManager.GetString("Label_IOMonitor_ControllerEnabling", resourceCulture);
        public static string Label_IOMonitor_ControllerReady => ResourceManager.GetString("Label_IOMonitor_ControllerReady", resourceCulture);
        public static string Label_IOMonitor_Endswitch0 => ResourceManager.GetString("Label_IOMonitor_Endswitch0", resourceCulture);
        public static string Label_IOMonitor_Endswitch1 => ResourceManager.GetString("Label_IOMonitor_Endswitch1", resourceCulture);
        public static string Label_IOMonitor_Forward => ResourceManager.GetString("Label_IOMonitor_Forward", resourceCulture);
        public static string Label_IOMonitor_Halt => ResourceManager.GetString("Label_IOMonitor_Halt", resourceCulture);
        public static string Label_IOMonitor_Home => ResourceManager.GetString("Label_IOMonitor_Home", resourceCulture);
        public static string Label_IOMonitor_Next1 => ResourceManager.GetString("Label_IOMonitor_Next1", resourceCulture);
        public static string Label_IOMonitor_Next2 => ResourceManager.GetString("Label_IOMonitor_Next2", resourceCulture);
        public static string Label_IOMonitor_Positioning => ResourceManager.GetString("Label_IOMonitor_Positioning", resourceCulture);
        public static string Label_IOMonitor_PowerStageEnabling => ResourceManager.GetString("Label_IOMonitor_PowerStageEnabling", resourceCulture);
        public static string Label_IOMonitor_ReferenceStart => ResourceManager.GetString("Label_IOMonitor_ReferenceStart", resourceCulture);
        public static string Label_IOMonitor_ReferenceSwitch => ResourceManager.GetString("Label_IOMonitor_ReferenceSwitch", resourceCulture);
        public static string Label_IOMonitor_Sample => ResourceManager.GetString("Label_IOMonitor_Sample", resourceCulture);
        public static string Label_IOMonitor_Setup => ResourceManager.GetString("Label_IOMonitor_Setup", resourceCulture);
        public static string Label_IOMonitor_Start => ResourceManager.GetString("Label_IOMonitor_Start", resourceCulture);
        public static string Label_IOMonitor_StartStop => ResourceManager.GetString("Label_IOMonitor_StartStop", resourceCulture);
        public static string Label_IOMonitor_Stop => ResourceManager.GetString("Label_IOMonitor_Stop", resourceCulture);
        public static string Title_AnalogInput => ResourceManager.GetString("Title_AnalogInput", resourceCulture);
        public static string Title_Help => ResourceManager.GetString("Title_Help", resourceCulture);
        public static string Title_IOMonitor => ResourceManager.GetString("Title_IOMonitor", resourceCulture);
    }
}
