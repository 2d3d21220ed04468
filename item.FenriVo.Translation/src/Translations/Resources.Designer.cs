/*
 * Strongly typed access to the message texts the GUI names with nameof(Translations.Resources.X).
 * Written as the resx designer writes a strongly typed resource class: static properties over a
 * ResourceManager on the one neutral resource file TextResources/Resources.resx of this assembly.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace item.FenriVo.Translations
{
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("item.FenriVo.Translation.TextResources.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Button_Cancel => ResourceManager.GetString("Button_Cancel", resourceCulture);
        public static string Button_ChangeDevice => ResourceManager.GetString("Button_ChangeDevice", resourceCulture);
        public static string Button_No => ResourceManager.GetString("Button_No", resourceCulture);
        public static string Button_Ok => ResourceManager.GetString("Button_Ok", resourceCulture);
        public static string Button_Reconnect => ResourceManager.GetString("Button_Reconnect", resourceCulture);
        public static string Button_Retry => ResourceManager.GetString("Button_Retry", resourceCulture);
        public static string Button_WorkOffline => ResourceManager.GetString("Button_WorkOffline", resourceCulture);
        public static string Button_Yes => ResourceManager.GetString("Button_Yes", resourceCulture);
        public static string Error_ClearanceNeeded => ResourceManager.GetString("Error_ClearanceNeeded", resourceCulture);
        public static string Error_ConnectionLost => ResourceManager.GetString("Error_ConnectionLost", resourceCulture);
        public static string Error_ControllerNotSupported => ResourceManager.GetString("Error_ControllerNotSupported", resourceCulture);
        public static string Error_FileLoadingError => ResourceManager.GetString("Error_FileLoadingError", resourceCulture);
        public static string Error_FileSavingError => ResourceManager.GetString("Error_FileSavingError", resourceCulture);
        public static string Error_HardwareNotFound => ResourceManager.GetString("Error_HardwareNotFound", resourceCulture);
        public static string Error_InvalidReception => ResourceManager.GetString("Error_InvalidReception", resourceCulture);
        public static string Error_ReferenceNeeded => ResourceManager.GetString("Error_ReferenceNeeded", resourceCulture);
        public static string Error_TransmissionError => ResourceManager.GetString("Error_TransmissionError", resourceCulture);
        public static string Error_UnsupportedFileVersion => ResourceManager.GetString("Error_UnsupportedFileVersion", resourceCulture);
        public static string Error_WriteError => ResourceManager.GetString("Error_WriteError", resourceCulture);
        public static string Info_LoadSDFailed => ResourceManager.GetString("Info_LoadSDFailed", resourceCulture);
        public static string Info_LoadSDSuccessful => ResourceManager.GetString("Info_LoadSDSuccessful", resourceCulture);
        public static string Info_LoadSuccessful => ResourceManager.GetString("Info_LoadSuccessful", resourceCulture);
        public static string Info_ResetDefaultsSuccessful => ResourceManager.GetString("Info_ResetDefaultsSuccessful", resourceCulture);
        public static string Info_ResetSuccessful => ResourceManager.GetString("Info_ResetSuccessful", resourceCulture);
        public static string Info_SaveAndResetSuccessful => ResourceManager.GetString("Info_SaveAndResetSuccessful", resourceCulture);
        public static string Info_SaveSDFailed => ResourceManager.GetString("Info_SaveSDFailed", resourceCulture);
        public static string Info_SaveSDSuccessful => ResourceManager.GetString("Info_SaveSDSuccessful", resourceCulture);
        public static string Info_SaveSuccessful => ResourceManager.GetString("Info_SaveSuccessful", resourceCulture);
        public static string Title_ClearanceNeeded => ResourceManager.GetString("Title_ClearanceNeeded", resourceCulture);
        public static string Title_ConnectionLostError => ResourceManager.GetString("Title_ConnectionLostError", resourceCulture);
        public static string Title_Information => ResourceManager.GetString("Title_Information", resourceCulture);
        public static string Title_InvalidReception => ResourceManager.GetString("Title_InvalidReception", resourceCulture);
        public static string Title_LoadingError => ResourceManager.GetString("Title_LoadingError", resourceCulture);
        public static string Title_NoHardwareError => ResourceManager.GetString("Title_NoHardwareError", resourceCulture);
        public static string Title_ReferenceNeeded => ResourceManager.GetString("Title_ReferenceNeeded", resourceCulture);
        public static string Title_SavingError => ResourceManager.GetString("Title_SavingError", resourceCulture);
        public static string Title_TransmissionError => ResourceManager.GetString("Title_TransmissionError", resourceCulture);
        public static string Title_WriteError => ResourceManager.GetString("Title_WriteError", resourceCulture);
        public static string Warning_RegulatorStillActive => ResourceManager.GetString("Warning_RegulatorStillActive", resourceCulture);
    }
}
