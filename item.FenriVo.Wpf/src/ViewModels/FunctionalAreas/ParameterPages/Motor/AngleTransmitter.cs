/*
 * Presents an angle transmitter's resolver numerators, encoder modes, sync mode and X1 output
 * selection as editable properties, and keeps them in step with the model parameters in both
 * directions. User edits arrive through OnPropertyChanged, which turns them into writes on the
 * model's values or bits. Model changes come back through the PropertyChanged handlers, which set
 * the view-model properties and so pass through OnPropertyChanged once more, normally writing the
 * same value back. Each resolver numerator is kept as a signed number alongside a Reverse flag
 * that mirrors its sign. The page subscribes to the synchronous position only while active, and it
 * can start an encoder offset calibration once the user accepts a movement warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    public class AngleTransmitter : FunctionalPage
    {
        #region Fields

        private X10Modus _X10Modus;
        private SyncModus _SyncModus;
        private int _numerator_x2a;
        private bool _reverse_x2a;
        private int _numerator_x2b;
        private bool _reverse_x2b;
        private int _numerator_x10;
        private bool _reverse_x10;
        private bool _useAsOutput;
        private uint _outputValue;

        /// <summary>
        /// Selects bits 8 to 11 of X1Modus.Value (0xF00), where the output choice is kept; the
        /// offered values 0, 512 (0x200) and 768 (0x300) all lie inside it.
        /// </summary>
        private const uint OUTPUT_VALUE_MASK = 0b1111_0000_0000;

        private readonly IServiceInterface _service;
        #endregion

        #region Properties
        public X10Modus X10Modus
        {
            get { return _X10Modus; }
            set { if (_X10Modus != (_X10Modus = value)) OnPropertyChanged(() => X10Modus); }
        }

        public SyncModus SyncModus
        {
            get { return _SyncModus; }
            set { if (_SyncModus != (_SyncModus = value)) OnPropertyChanged(() => SyncModus); }
        }

        public int Numerator_X2A
        {
            get { return _numerator_x2a; }
            set { if (_numerator_x2a != (_numerator_x2a = value)) OnPropertyChanged(() => Numerator_X2A); }
        }

        public bool Reverse_X2A
        {
            get { return _reverse_x2a; }
            set { if (_reverse_x2a != (_reverse_x2a = value)) OnPropertyChanged(() => Reverse_X2A); }
        }

        public int Numerator_X2B
        {
            get { return _numerator_x2b; }
            set { if (_numerator_x2b != (_numerator_x2b = value)) OnPropertyChanged(() => Numerator_X2B); }
        }

        public bool Reverse_X2B
        {
            get { return _reverse_x2b; }
            set { if (_reverse_x2b != (_reverse_x2b = value)) OnPropertyChanged(() => Reverse_X2B); }
        }

        public int Numerator_X10
        {
            get { return _numerator_x10; }
            set { if (_numerator_x10 != (_numerator_x10 = value)) OnPropertyChanged(() => Numerator_X10); }
        }

        public bool Reverse_X10
        {
            get { return _reverse_x10; }
            set { if (_reverse_x10 != (_reverse_x10 = value)) OnPropertyChanged(() => Reverse_X10); }
        }

        public bool UseAsOutput
        {
            get { return _useAsOutput; }
            // Goes through SetUseAsOutput with fromUI true, so only a change made here can reset
            // the sync source; model-driven updates pass false.
            set { SetUseAsOutput(value, true); }
        }

        public uint OutputValue
        {
            get { return _outputValue; }
            // The OutputValue branch of OnPropertyChanged merges the new value into bits 8 to 11
            // of X1Modus.
            set { Set(ref _outputValue, value); }
        }

        public IEnumerable<ComboBoxEntryUint> OutputValues { get; private set; }
        public IEnumerable<ComboBoxEntryUint> SyncSources { get; private set; }

        public new Models.Parameters.Motor.AngleTransmitter Model => (Models.Parameters.Motor.AngleTransmitter)base.Model;
        #endregion

        #region Constructor
        public AngleTransmitter(IServiceInterface service)
            : base(service.GetAngleTransmitter())
        {
            _service = service;
            VisibilityMode = VisibilityMode.Expert;

            Title = new TranslatedString("Title_AngleTransmitter");
            HelpSearchKey = "Help_AngleTransmitter";
            HelpResource = "MotorAngleTransmitterHelp";

            // The command runs CalibrateAngleEncoderOffset, which sends the movement command only
            // after the warning dialog is accepted.
            CommandHandler.Register(CalibrateAngleEncoderOffsetCommand, CalibrateAngleEncoderOffset);

            // The numerators are copied straight into their backing fields, so no change handling
            // runs. The Reverse flags go through their setters, and a flag turning true makes
            // OnPropertyChanged write -|value|, which equals the existing negative value.
            // X10Modus, SyncModus, UseAsOutput and OutputValue are not read here; they follow the
            // model only once it raises a change.
            _numerator_x2a = Model.ResolverNumerator_X2A.Value;
            _numerator_x2b = Model.ResolverNumerator_X2B.Value;
            _numerator_x10 = Model.ResolverNumerator_X10.Value;
            Reverse_X2A = Model.ResolverNumerator_X2A.Value < 0;
            Reverse_X2B = Model.ResolverNumerator_X2B.Value < 0;
            Reverse_X10 = Model.ResolverNumerator_X10.Value < 0;

            Model.ResolverNumerator_X2A.PropertyChanged += ResolverNumeratorChanged;
            Model.ResolverNumerator_X2B.PropertyChanged += ResolverNumeratorChanged;
            Model.ResolverNumerator_X10.PropertyChanged += ResolverNumeratorChanged;

            Model.X10Modus.PropertyChanged += X10ModusChanged;
            Model.SyncModus.PropertyChanged += SyncModusChanged;
            Model.X1Modus.PropertyChanged += X1ModusChanged;

            // The numbers are the raw OutputValue stored in X1Modus, so any new entry must fit
            // within OUTPUT_VALUE_MASK.
            OutputValues = new List<ComboBoxEntryUint>()
            {
                new ComboBoxEntryUint(new TranslatedString("ComboBox_X1Output_RotorPosition"), 0),
                new ComboBoxEntryUint(new TranslatedString("ComboBox_X1Output_PositionSetpoint"), 768),
                new ComboBoxEntryUint(new TranslatedString("ComboBox_X1Output_VirtualMaster"), 512)
            };

            // The numbers match Model.SyncSource.Value; SetUseAsOutput resets 3 to 0 when the user
            // switches output on.
            SyncSources = new List<ComboBoxEntryUint>()
            {
                new ComboBoxEntryUint(new TranslatedString("ComboBox_SyncSource_None"), 0),
                new ComboBoxEntryUint(new TranslatedString("ComboBox_SyncSource_X2B"), 2),
                new ComboBoxEntryUint(new TranslatedString("ComboBox_SyncSource_X1"), 3)
            };
        }
        #endregion

        public ICommand CalibrateAngleEncoderOffsetCommand { get; } = new RoutedCommand();
        protected override void OnActivated()
        {
            // The subscription lasts while the page is active, and OnDeactivated removes it again.
            _service.Subscribe(Model.SynchronousPosition, 100, false);
        }

        protected override void OnDeactivated()
        {
            _service.Unsubscribe(Model.SynchronousPosition);
        }

        protected override void OnPropertyChanged(TriniDat.AFW.Shared.PropertyName property)
        {
            // numerator
            if (property.Equals(() => Numerator_X2A))
            {
                // For an int this range holds only 0. Restoring the backing field without raising
                // a change leaves the model untouched; for example, entering 0 over a model value
                // of -4 puts _numerator_x2a back to -4.
                if (Numerator_X2A > -1 && Numerator_X2A < 1)
                {
                    // Values from -1 to 1 (not incl.) are invalid, reset it to current value
                    _numerator_x2a = Model.ResolverNumerator_X2A.Value;
                }
                else
                {
                    Model.ResolverNumerator_X2A.Value = Numerator_X2A;
                }
            }
            else if (property.Equals(() => Reverse_X2A))
            {
                // Keeps the magnitude and applies the sign from the flag. With a model value of 8
                // and Reverse_X2A set to true, this writes -8, and the model's change event then
                // sets Numerator_X2A to -8.
                Model.ResolverNumerator_X2A.Value = (Reverse_X2A ? -1 : 1) * Math.Abs(Model.ResolverNumerator_X2A.Value);
            }
            else if (property.Equals(() => Numerator_X2B))
            {
                if (Numerator_X2B > -1 && Numerator_X2B < 1)
                {
                    // Values from -1 to 1 (not incl.) are invalid, reset it to current value
                    _numerator_x2b = Model.ResolverNumerator_X2B.Value;
                }
                else
                {
                    Model.ResolverNumerator_X2B.Value = Numerator_X2B;
                }
            }
            else if (property.Equals(() => Reverse_X2B))
            {
                Model.ResolverNumerator_X2B.Value = (Reverse_X2B ? -1 : 1) * Math.Abs(Model.ResolverNumerator_X2B.Value);
            }
            else if (property.Equals(() => Numerator_X10))
            {
                if (Numerator_X10 > -1 && Numerator_X10 < 1)
                {
                    // Values from -1 to 1 (not incl.) are invalid, reset it to current value
                    _numerator_x10 = Model.ResolverNumerator_X10.Value;
                }
                else
                {
                    Model.ResolverNumerator_X10.Value = Numerator_X10;
                }
            }
            else if (property.Equals(() => Reverse_X10))
            {
                Model.ResolverNumerator_X10.Value = (Reverse_X10 ? -1 : 1) * Math.Abs(Model.ResolverNumerator_X10.Value);
            }
            // Sync modus
            else if (property.Equals(() => SyncModus))
            {
                // Maps the enum onto bits 0 and 1 of the model's SyncModus. SyncModusChanged reads
                // the same two bits back, so the two mappings must stay in step. Any other enum
                // value writes nothing.
                switch (SyncModus)
                {
                    case SyncModus.SineCosine:
                        Model.SyncModus.Values[0] = false;
                        Model.SyncModus.Values[1] = false;
                        break;
                    case SyncModus.HighSpeedEncoder:
                        Model.SyncModus.Values[0] = true;
                        Model.SyncModus.Values[1] = false;
                        break;
                    case SyncModus.EncoderEmulation:
                        Model.SyncModus.Values[0] = true;
                        Model.SyncModus.Values[1] = true;
                        break;
                }
            }
            // Encode type
            else if (property.Equals(() => X10Modus))
            {
                // Bit 12 selects Sine and bit 13 selects Generic, while both clear means Standard.
                // X10ModusChanged gives bit 12 priority when it reads them back.
                switch (X10Modus)
                {
                    case X10Modus.Generic:
                        Model.X10Modus.Values[12] = false;
                        Model.X10Modus.Values[13] = true;
                        break;
                    case X10Modus.Standard:
                        Model.X10Modus.Values[12] = false;
                        Model.X10Modus.Values[13] = false;
                        break;
                    case X10Modus.Sine:
                        Model.X10Modus.Values[12] = true;
                        Model.X10Modus.Values[13] = false;
                        break;
                }
            }
            // Output
            else if (property.Equals(() => OutputValue))
            {
                // Clears bits 8 to 11 and ORs in the selection, leaving every other bit as it was.
                // Example: a Value of 0x0125 with OutputValue 768 (0x300) gives 0x0025 | 0x300 =
                // 0x0325.
                Model.X1Modus.Value = (Model.X1Modus.Value & 0b1111_1111_1111_1111_1111_0000_1111_1111) | OutputValue;
            }

            // The base call is made for every property, including a numerator edit that was
            // rejected above.
            base.OnPropertyChanged(property);
        }
        /// <summary>
        /// Copies a changed model numerator back into its pair of properties, identifying the
        /// sender by reference. Numerator is set before Reverse, so its write to the model comes
        /// first, and the Reverse write that follows only reapplies the same sign.
        /// </summary>
        private void ResolverNumeratorChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
                return;

            if (sender == Model.ResolverNumerator_X2A)
            {
                Numerator_X2A = Model.ResolverNumerator_X2A.Value;
                Reverse_X2A = Model.ResolverNumerator_X2A.Value < 0;
                return;
            }

            if (sender == Model.ResolverNumerator_X2B)
            {
                Numerator_X2B = Model.ResolverNumerator_X2B.Value;
                Reverse_X2B = Model.ResolverNumerator_X2B.Value < 0;
                return;
            }

            if (sender == Model.ResolverNumerator_X10)
            {
                Numerator_X10 = Model.ResolverNumerator_X10.Value;
                Reverse_X10 = Model.ResolverNumerator_X10.Value < 0;
            }

        }

        private void SyncModusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A clear bit 0 means SineCosine whatever bit 1 holds. This handler reacts to any
            // property change on the model object, not only to Value.
            if (!Model.SyncModus.Values[0])
            {
                SyncModus = SyncModus.SineCosine;
            }
            else
            {
                if (Model.SyncModus.Values[1])
                    SyncModus = SyncModus.EncoderEmulation;
                else
                    SyncModus = SyncModus.HighSpeedEncoder;
            }
        }

        private void X10ModusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Bit 12 wins over bit 13, matching the mapping in OnPropertyChanged. Like
            // SyncModusChanged, this handler does not filter by property name.
            if (Model.X10Modus.Values[12])
            {
                X10Modus = X10Modus.Sine;
            }
            else
            {
                if (Model.X10Modus.Values[13])
                    X10Modus = X10Modus.Generic;
                else
                    X10Modus = X10Modus.Standard;
            }
        }

        private void X1ModusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Passing fromUI false means a model-side change never touches SyncSource.
                // OutputValue then takes bits 8 to 11; for example, a Value of 0x0325 gives 0x300
                // = 768, the PositionSetpoint entry, and writing it back leaves X1Modus unchanged.
                SetUseAsOutput(Model.X1Modus.Values[5], false);
                OutputValue = Model.X1Modus.Value & OUTPUT_VALUE_MASK;
            }
        }

        private void SetUseAsOutput(bool value, bool fromUI)
        {
            // The model bit and the SyncSource check run only when Set reports that the flag
            // actually changed.
            if (Set(ref _useAsOutput, value, nameof(UseAsOutput)))
            {
                Model.X1Modus.Values[5] = UseAsOutput;

                if (fromUI && UseAsOutput && Model.SyncSource.Value == 3)
                {
                    // specific syncSource can not be used as an output, so change it to "None" if changed by the user
                    Model.SyncSource.Value = 0;
                }
            }
        }

        private void CalibrateAngleEncoderOffset()
        {
            // Any result other than Accept leaves the drive without a command.
            if (Application.ShowMovementWarning() == MessageResult.Accept)
            {
                _service.SendMovementCommand(MovementMode.CalibrateAngleEncoder, 0, 0, 0, true);
            }
        }
    }
}
