/*
 * Lets the user read and write a single device object by index and subindex, either picked from
 * the model's object table or typed in directly. Picking an object fills in Index, SubIndex and
 * Size and then reads the object; typing an index looks it up in the table and reads it either
 * way. Each read result fills in the displayed value, range and type, and moves the live
 * subscription to the result's object id. Register updates pushed by the service refresh the
 * display while the index still matches. Writes parse the typed target as decimal or hexadecimal
 * and send it with the chosen size and enter type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Models.CommandLine;
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    public class CommandLine : FunctionalPage
    {
        #region Properties

        /// <summary>
        /// DIRECT sets WriteDirectly on the write request; CONVERTED, the default, leaves it false.
        /// </summary>
        public enum EnterTypeEnum
        {
            DIRECT,
            CONVERTED
        }

        private CommandLineObject _selectedObject;
        /// <summary>
        /// These setters raise a change even when the value is the same, which is why
        /// UpdateInterface compares each value before assigning it.
        /// </summary>
        public CommandLineObject SelectedObject
        {
            get { return _selectedObject; }
            set { _selectedObject = value; OnPropertyChanged(() => SelectedObject); }
        }

        private ushort _index;
        public ushort Index
        {
            get { return _index; }
            set { _index = value; OnPropertyChanged(() => Index); }
        }

        private byte _subindex;
        public byte SubIndex
        {
            get { return _subindex; }
            set { _subindex = value; OnPropertyChanged(() => SubIndex); }
        }

        private CommandLineObject.DataSize _size;
        public CommandLineObject.DataSize Size
        {
            get { return _size; }
            set { _size = value; OnPropertyChanged(() => Size); }
        }

        private EnterTypeEnum _enterType = EnterTypeEnum.CONVERTED;
        public EnterTypeEnum EnterType
        {
            get { return _enterType; }
            set { _enterType = value; OnPropertyChanged(() => EnterType); }
        }

        private string _targetValue;
        public string TargetValue
        {
            get { return _targetValue; }
            set { _targetValue = value; OnPropertyChanged(() => TargetValue); }
        }

        private int? _currentValue;
        public int? CurrentValue
        {
            get { return _currentValue; }
            set { _currentValue = value; OnPropertyChanged(() => CurrentValue); }
        }

        private string _currentValueReadable;
        public string CurrentValueReadable
        {
            get { return _currentValueReadable; }
            set { _currentValueReadable = value; OnPropertyChanged(() => CurrentValueReadable); }
        }

        private int? _minimum;
        public int? Minimum
        {
            get { return _minimum; }
            set { _minimum = value; OnPropertyChanged(() => Minimum); }
        }

        private string _minimumReadable;
        public string MinimumReadable
        {
            get { return _minimumReadable; }
            set { _minimumReadable = value; OnPropertyChanged(() => MinimumReadable); }
        }

        private int? _maximum;
        public int? Maximum
        {
            get { return _maximum; }
            set { _maximum = value; OnPropertyChanged(() => Maximum); }
        }

        private string _maximumReadable;
        public string MaximumReadable
        {
            get { return _maximumReadable; }
            set { _maximumReadable = value; OnPropertyChanged(() => MaximumReadable); }
        }

        private string _valueType;
        public string ValueType
        {
            get { return _valueType; }
            set { _valueType = value; OnPropertyChanged(() => ValueType); }
        }

        private bool _hasReadData;
        public bool HasReadData
        {
            get { return _hasReadData; }
            set { _hasReadData = value; OnPropertyChanged(() => HasReadData); }
        }

        /// <summary>
        /// Object id of the last read result; the service subscription follows it, is swapped in
        /// UpdateInterface and is dropped on deactivation.
        /// </summary>
        private ComObjectType? _objectId;
        #endregion

        /// <summary>
        /// _isRefreshing is true while a selected object fills in Index and SubIndex, so their
        /// change handling does not search the table again. _isWriting blocks both commands while a
        /// write is being awaited.
        /// </summary>
        private bool _isRefreshing;
        private bool _isWriting;

        private static readonly ICommand CommandLineWriteCommand = GetResource<ICommand>(nameof(CommandLineWriteCommand));
        private static readonly ICommand CommandLineRefreshCommand = GetResource<ICommand>(nameof(CommandLineRefreshCommand));

        private readonly IServiceInterface _service;

        #region Constructor

        public CommandLine(IServiceInterface service)
            : base(service.GetCommandLine())
        {
            VisibilityMode = VisibilityMode.Expert;

            Title = new TranslatedString("Title_CommandLine");
            HelpSearchKey = "Help_CommandLine";
            _service = service;

            _service.RegisterUpdated += ObjectService_RegisterUpdated;

            CommandHandler.Register(CommandLineWriteCommand, CanWriteData, WriteObjectData);
            CommandHandler.Register(CommandLineRefreshCommand, CanReadData, ReadObjectData);
        }
        #endregion

        public new Models.Parameters.Motor.CommandLine Model => (Models.Parameters.Motor.CommandLine)base.Model;

        private void ObjectService_RegisterUpdated(RegisterChangedInfo obj)
        {
            // Index 0 never matches, so updates are ignored until an index has been entered.
            // HasReadData drops to false during the update, just as it does in ReadObjectData.
            if (obj.Index != 0 && Index == obj.Index && SubIndex == obj.SubIndex)
            {
                HasReadData = false;
                UpdateInterface(obj.Data);
                HasReadData = true;
            }
        }

        protected override void OnActivated()
        {
            // A null id means nothing has been read yet; the first read subscribes through
            // UpdateInterface.
            if (_objectId != null)
                _service.Subscribe(_objectId.Value, 1000, false);
        }

        protected override void OnDeactivated()
        {
            if (_objectId != null)
                _service.Unsubscribe(_objectId.Value);
        }

        protected override void OnPropertyChanged(TriniDat.AFW.Shared.PropertyName property)
        {
            if (property.Equals(() => SelectedObject))
            {
                if (SelectedObject != null)
                {
                    try
                    {
                        // Index, SubIndex and Size are set under the flag, so the Index/SubIndex
                        // branch below is skipped and only the read that follows runs.
                        _isRefreshing = true;
                        Index = (ushort)SelectedObject.Index;
                        SubIndex = SelectedObject.SubIndex;
                        Size = SelectedObject.Size;
                        ReadObjectData();
                    }
                    finally
                    {
                        _isRefreshing = false;
                    }
                }
            }
            else if (property.Equals(() => Index) || property.Equals(() => SubIndex))
            {
                if (!_isRefreshing)
                {
                    // When a table entry matches, assigning SelectedObject re-enters this method
                    // and its branch performs the read. When none matches, SelectedObject becomes
                    // null, that branch does nothing, and the read happens here instead. Example:
                    // typing index 100 with a listed subindex selects that entry and reads it
                    // once.
                    SelectedObject = Model.Objects.FirstOrDefault(x => x.Index == Index && x.SubIndex == SubIndex);
                    if (SelectedObject == null)
                    {
                        // selected object is not found from the table, but may still be readable/writable via command line
                        ReadObjectData();
                    }
                }
            }

            base.OnPropertyChanged(property);
        }

        private async void ReadObjectData()
        {
            HasReadData = false;
            // Index is cast to short for the service call.
            CommandLineResult result = await _service.ReadVariableObject((short)Index, SubIndex);
            UpdateInterface(result);
            HasReadData = true;
        }

        private void UpdateInterface(CommandLineResult result)
        {
            // When the result names a different object id, the old subscription is removed before
            // the new one is added; a null id leaves no subscription at all.
            if (_objectId != result.ObjectId)
            {
                // ComObject changed, update subscriber
                if (_objectId != null)
                    _service.Unsubscribe(_objectId.Value);

                if (result.ObjectId != null)
                    _service.Subscribe(result.ObjectId.Value, 1000, false);
                _objectId = result.ObjectId;
            }

            // Each property is assigned only when it differs, so a pushed update with unchanged
            // data raises no notifications. The readable minimum and maximum are formatted from
            // their double values using the current culture.
            if (result.ValueInt != CurrentValue)
            {
                CurrentValue = result.ValueInt;
            }

            if (CurrentValueReadable != result.StringRepresentation)
            {
                CurrentValueReadable = result.StringRepresentation;
            }

            if (Minimum != result.MinimumInt)
            {
                Minimum = result.MinimumInt;
            }

            if (MinimumReadable != result.MinimumDouble.ToString())
            {
                MinimumReadable = result.MinimumDouble.ToString();
            }

            if (Maximum != result.MaximumInt)
            {
                Maximum = result.MaximumInt;
            }

            if (MaximumReadable != result.MaximumDouble.ToString())
            {
                MaximumReadable = result.MaximumDouble.ToString();
            }

            if (ValueType != result.ValueType)
            {
                ValueType = result.ValueType;
            }
        }
        private async void WriteObjectData()
        {
            if (string.IsNullOrWhiteSpace(TargetValue))
                return;

            bool valueIsValid = false;
            double writeValue = 0;

            // Commas become dots and exponents are refused, so "1,5" parses as 1.5. Text that
            // parses as a decimal number is always taken as decimal, so "10" writes 10, not 16.
            valueIsValid = double.TryParse(TargetValue.Replace(',', '.'), NumberStyles.Float & ~NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out writeValue);

            if (!valueIsValid)
            {
                try
                {
                    // The fallback reads the trimmed text as hexadecimal, so "1A" gives 26 and
                    // "1e3", refused above, gives 483 (0x1E3). Text that fails both parses, such
                    // as "1G", leaves valueIsValid false.
                    writeValue = Convert.ToInt32(TargetValue.Trim(), fromBase: 16);
                    valueIsValid = true;
                }
                catch { }
            }

            if (!valueIsValid)
            {
                // The marker is shown in the input field itself; it fails both parses, so another
                // write attempt stops here again until the user replaces it.
                TargetValue = "Invalid";
                return;
            }

            // Clear target value
            TargetValue = "";

            try
            {
                // _isWriting is reset in finally, so the commands are enabled again even if the
                // write throws.
                _isWriting = true;
                var result = new CommandLineInput
                {
                    Index = (short)Index,
                    SubIndex = SubIndex,
                    Size = Size,
                    Value = writeValue,
                    WriteDirectly = EnterType == EnterTypeEnum.DIRECT
                };

                await _service.WriteVariableObject(result);
            }
            finally
            {
                _isWriting = false;
            }
        }

        /// <summary>
        /// Reading and writing share this condition, so the refresh command is also blocked while a
        /// write is running.
        /// </summary>
        private bool CanWriteData()
        {
            return !_isWriting;
        }

        private bool CanReadData()
        {
            return !_isWriting;
        }
    }
}
