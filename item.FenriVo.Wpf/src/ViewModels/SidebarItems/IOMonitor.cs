/*
 * Builds the label text shown for each digital input and output slot of the I/O monitor, and
 * passes simulated input values to the service. The constructor subscribes to every input-function
 * setting, the output usage, the product data and the culture. Each change rebuilds the matching
 * label array from scratch and raises a change notification for it. Input labels are placed by the
 * single bit set in each function's value, and output labels come from the output usage bytes. The
 * flags for extra digital inputs follow the controller's input count.
 */
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.SidebarItems;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace item.FenriVo.Wpf.ViewModels.SidebarItems
{
    public class IOMonitor : SidebarItem
    {
        #region Fields

        private readonly IServiceInterface _service;

        #endregion // Fields

        #region Constructors

        public IOMonitor(IServiceInterface service) : base(service.GetIOMonitor())
        {
            _service = service;

            Title = new TranslatedString(nameof(Strings.Title_IOMonitor));

            TranslationEngine.Engine.CultureChanged += TranslationCultureChanged;

            //help updater via events
            Model.UnlockSelector.PropertyChanged += InputPropertyChanged;
            Model.DigitalOutputUsage.PropertyChanged += OutputPropertyChanged;
            Model.Positioning.PropertyChanged += InputPropertyChanged;
            Model.Home.PropertyChanged += InputPropertyChanged;
            Model.Start.PropertyChanged += InputPropertyChanged;
            Model.Next1.PropertyChanged += InputPropertyChanged;
            Model.Next2.PropertyChanged += InputPropertyChanged;
            Model.Stop.PropertyChanged += InputPropertyChanged;
            Model.StartStop.PropertyChanged += InputPropertyChanged;
            Model.ReferenceSwitch.PropertyChanged += InputPropertyChanged;
            Model.ReferenceStart.PropertyChanged += InputPropertyChanged;
            Model.OperationSettingMode.PropertyChanged += InputPropertyChanged;
            Model.DigitalHalt.PropertyChanged += InputPropertyChanged;
            Model.Forward.PropertyChanged += InputPropertyChanged;
            Model.Backward.PropertyChanged += InputPropertyChanged;
            Model.DigitalSample.PropertyChanged += InputPropertyChanged;

            Model.ProductData.PropertyChanged += ProductDataPropertyChanged;
            // With no controller, the lifted comparison is false, so both flags start false, and
            // no notification is raised here. The label arrays are not built in the constructor;
            // they are first filled when one of the subscribed events fires.
            AdditionalInputsExist = Model.ProductData.Controller?.NumberOfDIN >= 11;
            Din9Exists = Model.ProductData.Controller?.NumberOfDIN >= 9;

            SimulatedInputs.PropertyChanged += SimulatedInputsChanged;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Typed view of the base model, which the constructor set from GetIOMonitor.
        /// </summary>
        public new Models.SidebarItems.IOMonitor Model => (Models.SidebarItems.IOMonitor)base.Model;

        public UIntData SimulatedInputs { get; set; } = new UIntData();

        public bool AdditionalInputsExist { get; private set; }

        public bool Din9Exists { get; private set; }

        /// <summary>
        /// Slot i of InputConfiguration holds the labels for input bit i, and null means no
        /// function is mapped to that bit.
        /// </summary>
        public string?[] InputConfiguration { get; private set; } = new string[24];
        public string?[] OutputConfiguration { get; private set; } = new string[4];

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Each call starts from a fresh array, so labels of functions moved to another bit do not
        /// remain in their old slot.
        /// </summary>
        private void RefreshInputConfiguration()
        {
            InputConfiguration = new string[24];

            //control and power stage enabling
            if (Model.ProductData.Controller?.IsBLSeries != true)
            {
                //PowerStageEnabling and ControllerEnabling are fixed for all devices except BL Series
                AddInput(32, nameof(Strings.Label_IOMonitor_PowerStageEnabling));
            }

            // For BL Series controllers, the controller enabling label is shown only while the
            // unlock selector is between 0 and 8 inclusive. Every other controller always shows it
            // on bit 6.
            if (Model.ProductData.Controller?.IsBLSeries != true || (Model.UnlockSelector.Value >= 0 && Model.UnlockSelector.Value <= 8))
            {
                //ControllerEnabling is configurable only for BL Series with default DIN Unlock Configuration
                AddInput(64, nameof(Strings.Label_IOMonitor_ControllerEnabling));
            }

            // These bits are fixed: 128 is bit 7 and 256 is bit 8.
            AddInput(128, nameof(Strings.Label_IOMonitor_Endswitch0));
            AddInput(256, nameof(Strings.Label_IOMonitor_Endswitch1));
            AddInput(Model.Positioning.Value, nameof(Strings.Label_IOMonitor_Positioning));
            AddInput(Model.Home.Value, nameof(Strings.Label_IOMonitor_Home));
            AddInput(Model.Start.Value, nameof(Strings.Label_IOMonitor_Start));
            AddInput(Model.Next1.Value, nameof(Strings.Label_IOMonitor_Next1));
            AddInput(Model.Next2.Value, nameof(Strings.Label_IOMonitor_Next2));
            AddInput(Model.Stop.Value, nameof(Strings.Label_IOMonitor_Stop));
            AddInput(Model.StartStop.Value, nameof(Strings.Label_IOMonitor_StartStop));
            AddInput(Model.ReferenceSwitch.Value, nameof(Strings.Label_IOMonitor_ReferenceSwitch));
            AddInput(Model.ReferenceStart.Value, nameof(Strings.Label_IOMonitor_ReferenceStart));
            AddInput(Model.OperationSettingMode.Value, nameof(Strings.Label_IOMonitor_Setup));
            AddInput(Model.DigitalHalt.Value, nameof(Strings.Label_IOMonitor_Halt));
            AddInput(Model.Forward.Value, nameof(Strings.Label_IOMonitor_Forward));
            AddInput(Model.Backward.Value, nameof(Strings.Label_IOMonitor_Backward));
            AddInput(Model.DigitalSample.Value, nameof(Strings.Label_IOMonitor_Sample));

            // Wrapping happens after all AddInput calls, so a shared slot reads as one group, such
            // as "(Start, Stop)" when both use the same bit.
            for (int i = 0; i < InputConfiguration.Length; i++)
            {
                if(InputConfiguration[i] != null)
                    InputConfiguration[i] = "(" + InputConfiguration[i] + ")";
            }

            // A new array reference is assigned on each call, and this notification makes bindings
            // read it again.
            OnPropertyChanged(() => InputConfiguration);
        }

        private void RefreshOutputConfiguration()
        {
            OutputConfiguration = new string[24];

            // Slot 0 shows a fixed label except on BL Series controllers. There it is taken from
            // the first output usage byte, like the other three slots.
            if (Model.ProductData.Controller?.IsBLSeries != true)
                OutputConfiguration[0] = "(" + TranslationEngine.Engine.TranslateString(nameof(Strings.Label_IOMonitor_ControllerReady)) + ")";
            else
                AddOutput(0, Model.DigitalOutputUsage.Byte1);

            AddOutput(1, Model.DigitalOutputUsage.Byte2);
            AddOutput(2, Model.DigitalOutputUsage.Byte3);
            AddOutput(3, Model.DigitalOutputUsage.Byte4);

            OnPropertyChanged(() => OutputConfiguration);
        }

        /// <summary>
        /// Compares value with 1 &lt;&lt; i for i from 0 to 23, so only a single-bit value lands in
        /// a slot. For example, 32 equals 1 &lt;&lt; 5 and goes to slot 5, while 0, 3 or 1 &lt;&lt;
        /// 24 match nothing and add no label. A second function on the same bit is appended after a
        /// comma.
        /// </summary>
        private void AddInput(int value, string key)
        {
            for (int i = 0; i < InputConfiguration.Length; i++)
            {
                if(value == 1 << i)
                {
                    string translation = TranslationEngine.Engine.TranslateString(key);

                    if (InputConfiguration[i] == null)
                        InputConfiguration[i] = translation;
                    else
                        InputConfiguration[i] += ", " + translation;
                }
            }
        }

        /// <summary>
        /// An unknown usage byte gives no key and leaves the slot null. A known key is translated
        /// and wrapped in parentheses.
        /// </summary>
        private void AddOutput(int index, byte value)
        {
            string? key = DigitalOutput.GetOutputTranslationKey(value);

            if (key != null)
            {
                string translation = TranslationEngine.Engine.TranslateString(key);
                OutputConfiguration[index] = "(" + translation + ")";
            }
        }

        #region Event Methods

        /// <summary>
        /// Labels are translated when they are built, so both arrays are rebuilt in the new
        /// language.
        /// </summary>
        private void TranslationCultureChanged(object? sender, EventArgs e)
        {
            RefreshInputConfiguration();
            RefreshOutputConfiguration();
        }

        private void InputPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UIntData.Value))
                RefreshInputConfiguration();
        }

        private void OutputPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UIntData.Value))
                RefreshOutputConfiguration();
        }

        /// <summary>
        /// Nothing changes while no controller is known. For example, NumberOfDIN 10 sets
        /// AdditionalInputsExist false and Din9Exists true, 8 clears both, and 11 or more sets
        /// both. Both label arrays are then rebuilt, because their BL Series checks depend on the
        /// controller.
        /// </summary>
        private void ProductDataPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if(Model.ProductData.Controller == null)
                return;

            if (Model.ProductData.Controller.NumberOfDIN < 11)
            {
                AdditionalInputsExist = false;

                if (Model.ProductData.Controller.NumberOfDIN < 9)
                    Din9Exists = false;
                else
                    Din9Exists = true;
            }
            else
            {
                AdditionalInputsExist = true;
                Din9Exists = true;
            }

            OnPropertyChanged(() => AdditionalInputsExist);
            OnPropertyChanged(() => Din9Exists);

            RefreshInputConfiguration();
            RefreshOutputConfiguration();
        }

        /// <summary>
        /// The whole simulated value is sent in one call each time its Value changes.
        /// </summary>
        private void SimulatedInputsChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UIntData.Value))
                _service.SimulateDigitalInput(SimulatedInputs.Value);
        }

        #endregion // Event Methods

        #endregion // Methods
    }
}
