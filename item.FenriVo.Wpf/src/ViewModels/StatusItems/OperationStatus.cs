/*
 * Maps the drive's operation mode between a fixed list of selectable modes and two bit-field
 * models. The OperationMode bits 2 to 4 choose torque, speed or positioning, and ConfigWord224
 * bits 6 and 5 refine positioning into auto, jog or both. Selecting a mode writes those bits into
 * the model through SetSelectedOperationMode. A Values change on either model recomputes
 * SelectedMode through RefreshSelectedMode. Both directions are wrapped in
 * ExclusiveRefreshLock.LockExecute on this instance.
 */
using item.FenriVo.Models;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Translation;

using jtLib;

using System.Collections.Generic;
using System.Linq;

using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using TriniDat.AFW.Wpf.Internal;

namespace item.FenriVo.Wpf.ViewModels.StatusItems;

/// <summary>
/// Represents the view model for the operation mode
/// </summary>
public class OperationStatus : ViewModel<StatusModel>
{
    OperationMode _selectedMode;

    /// <summary>
    /// Collection with all available operation modes
    /// </summary>
    public IEnumerable<OperationMode> AvailableModes { get; private set; }

    public OperationMode SelectedMode
    {
        get => _selectedMode;
        set
        {
            _selectedMode = value;
            OnPropertyChanged(() => SelectedMode);
        }
    }

    public OperationStatus(StatusModel model)
        : base(model)
    {
        // The three positioning entries share the same operation bits and differ only in their
        // course and jog flags. The torque and speed entries leave both flags null, which means
        // the config bits are ignored when matching them.
        var modes = new List<OperationMode>
        {
            new OperationMode(
                new TranslatedString("Mode_TorqueControl"),
                null,
                new[] { true, false, false }),
            new OperationMode(
                new TranslatedString("Mode_SpeedControl"),
                null,
                new[] { false, true, false }),
            new OperationMode(
                new TranslatedString("Mode_AutoPositioning"),
                new TranslatedString("Mode_Positioning"),
                new[] { false, false, true },
                true, false),
            new OperationMode(
                new TranslatedString("Mode_JogPositioning"),
                new TranslatedString("Mode_Positioning"),
                new[] { false, false, true },
                false, true),
            new OperationMode(
                new TranslatedString("Mode_AllPositioning"),
                new TranslatedString("Mode_Positioning"),
                new[] { false, false, true },
                true, true)
        };

        // Exposed read-only so that the set of modes stays fixed after construction.
        AvailableModes = modes.AsReadOnly();

        Model.OperationMode.PropertyChanged += OnModelChanged;
        Model.ConfigWord224.PropertyChanged += OnModelChanged;
        // Initial sync, so SelectedMode reflects the model before any change event has arrived.
        RefreshSelectedMode();
    }

    /// <summary>
    /// Example: Values[2..4] = false, false, true with ConfigWord224 bit 6 true and bit 5 false
    /// matches AutoPositioning. If no entry matches, such as when all three bits are false,
    /// SelectedMode becomes null.
    /// </summary>
    private void RefreshSelectedMode()
    {
        SelectedMode = AvailableModes.FirstOrDefault(x =>
            x.OperationValues[0] == Model.OperationMode.Values[2] &&
            x.OperationValues[1] == Model.OperationMode.Values[3] &&
            x.OperationValues[2] == Model.OperationMode.Values[4] &&
            (x.ConfigCourse == null || x.ConfigCourse == Model.ConfigWord224.Values[6]) &&
            (x.ConfigJog == null || x.ConfigJog == Model.ConfigWord224.Values[5]));
    }

    private void SetSelectedOperationMode()
    {
        // A null selection, for example after no mode matched the model, writes nothing back.
        if (SelectedMode == null)
        {
            return;
        }

        uint _bitmask = Model.OperationMode.Values.GetBitmask();

        // Assigns the whole value, so only one bit is set: 1 << 2 is 4 for torque, 8 for speed and
        // 16 for positioning. Any other bits in the word are cleared.
        if (SelectedMode.OperationValues[0])
        {
            Model.OperationMode.Value = 1 << 2;
        }
        else if (SelectedMode.OperationValues[1])
        {
            Model.OperationMode.Value = 1 << 3;
        }
        else if (SelectedMode.OperationValues[2])
        {
            Model.OperationMode.Value = 1 << 4;
        }

        if (SelectedMode.ConfigCourse != null)
        {
            // The cast is valid because the null check above has ruled out a missing flag; a null
            // flag leaves that config bit unchanged.
            Model.ConfigWord224.Values[6] = (bool)SelectedMode.ConfigCourse;
        }

        if (SelectedMode.ConfigJog != null)
        {
            Model.ConfigWord224.Values[5] = (bool)SelectedMode.ConfigJog;
        }
    }

    protected override void OnPropertyChanged(PropertyName property)
    {
        // The write to the model happens before the base notification, so listeners to
        // SelectedMode see a model that is already updated.
        if (property.Equals(() => SelectedMode))
        {
            ExclusiveRefreshLock.LockExecute(this, SetSelectedOperationMode);
        }

        base.OnPropertyChanged(property);
    }

    void OnModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a change of the Values property is relevant; other property notifications from the
        // two models are ignored.
        if (e.PropertyName != nameof(NumericalData<uint>.Values))
            return;

        if (sender == Model.OperationMode || sender == Model.ConfigWord224)
            ExclusiveRefreshLock.LockExecute(this, RefreshSelectedMode);
    }

    /// <summary>
    /// Represents a single selectable operation mode.
    /// </summary>
    public class OperationMode : WpfModel
    {
        /// <summary>
        /// Three entries that line up with Values[2], Values[3] and Values[4] of the OperationMode
        /// model.
        /// </summary>
        internal bool[] OperationValues { get; private set; }
        /// <summary>
        /// Null means the matching config bit is neither compared nor written; ConfigCourse stands
        /// for bit 6 and ConfigJog for bit 5.
        /// </summary>
        internal bool? ConfigCourse { get; private set; }
        internal bool? ConfigJog { get; private set; }

        public TranslatedString Group { get; private set; }
        public TranslatedString Name { get; private set; }

        public OperationMode(TranslatedString name, TranslatedString group, bool[] operationValue, bool? configCourse = null, bool? configJog = null)
        {
            OperationValues = operationValue;
            ConfigCourse = configCourse;
            ConfigJog = configJog;
            Group = group;
            Name = name;
        }
    }
}
