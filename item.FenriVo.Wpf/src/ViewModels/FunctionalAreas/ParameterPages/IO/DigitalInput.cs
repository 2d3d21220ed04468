/*
 * Backs the digital input parameter page. It builds two sets of dropdown choices, one for
 * BL-series controllers and one for all others, and exposes the set that matches the current
 * controller. The constructor fills the lists before choosing among them, then derives
 * AdditionalInputsExist and DigitalInputPosition, and only then subscribes to the model. Later
 * product data changes pick the lists again and refresh the flag, and changes to the raw input
 * states recompute the position. While the page is active, a change to any assignable input can
 * show messages about a duplicate assignment or about jogging mode.
 */
using item.FenriVo.Models;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.Parameters.IO;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO;
public class DigitalInput : FunctionalPage
{

    #region properties

    /// <summary>
    /// These bound lists point at either the BL or the C series lists below. Their setters raise no
    /// notification, so SwitchDropdownList raises one for each list after reassigning them.
    /// </summary>
    public IEnumerable<ComboBoxEntry> DropDownReferenceSwitch { get; private set; }
    public IEnumerable<ComboBoxEntry> DropDownStartPosition { get; private set; }
    public IEnumerable<ComboBoxEntry> DropDownWayPoints { get; private set; }
    public IEnumerable<ComboBoxEntry> DropDownSample { get; private set; }

    /// <summary>
    /// True when the controller reports at least 11 digital inputs. It stays false when no
    /// controller is known at construction.
    /// </summary>
    public bool AdditionalInputsExist { get; private set; } = false;

    /// <summary>
    /// Bit pattern of raw input states 1 to 4, built by SetDigitalInputValue, with state 1 in bit
    /// 0.
    /// </summary>
    private int _digitalInputPosition;
    public int DigitalInputPosition
    {
        get => _digitalInputPosition;
        set
        {
            _digitalInputPosition = value;
            OnPropertyChanged(() => DigitalInputPosition);
        }
    }
    #endregion

    #region private properties

    private List<ComboBoxEntry> DropDownReferenceSwitchCSeries;
    private List<ComboBoxEntry> DropDownReferenceSwitchBLSeries;

    private List<ComboBoxEntry> DropDownStartPositionCSeries;
    private List<ComboBoxEntry> DropDownStartPositionBLSeries;
    /// <summary>
    /// These lists are static, so each constructed page replaces the shared way point lists, and
    /// other code can read them through the type.
    /// </summary>
    internal static List<ComboBoxEntry> DropDownWayPointsCSeries {get; private set;}
    internal static List<ComboBoxEntry> DropDownWayPointsBLSeries {get; private set;}

    private List<ComboBoxEntry> DropDownSampleCSeries;
    private List<ComboBoxEntry> DropDownSampleBLSeries;

    #endregion
    public item.FenriVo.Models.Parameters.IO.DigitalInput Model => (item.FenriVo.Models.Parameters.IO.DigitalInput)base.Model;
    /// <summary>
    /// The order matters here. The lists must exist before SwitchDropdownList picks among them, and
    /// the flag and position are taken from the model before any handler is attached.
    /// </summary>
    public DigitalInput(IServiceInterface service) : base(service.GetDigitalInput())
    {
        Title = new TranslatedString("Title_DigitalInput");
        HelpSearchKey = "Help_DigitalInput";
        HelpResource = "IoDigitalInputHelp";

        CreateDropdownLists();
        SwitchDropdownList();
        // A null controller makes the lifted comparison false.
        AdditionalInputsExist = Model.ProductData.Controller?.NumberOfDIN >= 11;
        SetDigitalInputValue();

        Model.DigitalInputs.PropertyChanged += DigitalInputs_PropertyChanged;
        Model.ProductData.PropertyChanged += ProductData_PropertyChanged;

        // Each input is watched by Input_PropertyChanged, which compares it against the same set
        // returned by GetInputs.
        foreach (var input in Model.GetInputs())
        {
            input.PropertyChanged += Input_PropertyChanged;
        }
    }

    /// <summary>
    /// Entry values are single-bit masks in which DinN sits at bit N+1: Din8 is 1 &lt;&lt; 9 = 512,
    /// Din4 is 1 &lt;&lt; 5 = 32, and 0 is the empty choice. The reference switch and sample lists
    /// have no empty entry.
    /// </summary>
    private void CreateDropdownLists()
    {
        DropDownReferenceSwitchCSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din8"), 512),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din9"), 1024),
        };

        DropDownReferenceSwitchBLSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din4"), 32),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din8"), 512),
        };

        DropDownStartPositionCSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInputEmpty"), 0),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din8"), 512),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din9"), 1024),
        };

        DropDownStartPositionBLSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInputEmpty"), 0),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din4"), 32),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din8"), 512),
        };

        // Both series offer Din0 to Din3 as way points. Only the C series adds Din8 to Din11 and
        // the two Din_Ain entries at bits 21 and 22, while BL adds Din4.
        DropDownWayPointsCSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInputEmpty"), 0),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din0"), 1 << 1),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din1"), 1 << 2),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din2"), 1 << 3),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din3"), 1 << 4),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din8"), 1 << 9),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din9"), 1 << 10),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din10"), 1 << 11),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din11"), 1 << 12),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din_Ain1"), 1 << 21),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din_Ain2"), 1 << 22),
        };

        DropDownWayPointsBLSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInputEmpty"), 0),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din0"), 1 << 1),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din1"), 1 << 2),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din2"), 1 << 3),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din3"), 1 << 4),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din4"), 1 << 5),
        };

        DropDownSampleCSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din8"), 512),
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din9"), 1024),
        };

        DropDownSampleBLSeries = new List<ComboBoxEntry>
        {
            new ComboBoxEntry(new TranslatedString("ComboBox_DigitalInput_Din8"), 512),
        };
    }

    private void ProductData_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The lists are switched even when no controller is set, falling back to the C series. In
        // that case the flag below keeps its previous value and raises no notification.
        SwitchDropdownList();

        if (Model.ProductData.Controller == null)
        {
            return;
        }

        if (Model.ProductData.Controller.NumberOfDIN < 11)
        {
            AdditionalInputsExist = false;
        }
        else
        {
            AdditionalInputsExist = true;
        }

        OnPropertyChanged(() => AdditionalInputsExist);
    }

    private void SwitchDropdownList()
    {
        // A missing controller counts as not BL series.
        if (Model.ProductData.Controller?.IsBLSeries == true)
        {
            DropDownReferenceSwitch = DropDownReferenceSwitchBLSeries;
            DropDownStartPosition = DropDownStartPositionBLSeries;
            DropDownWayPoints = DropDownWayPointsBLSeries;
            DropDownSample = DropDownSampleBLSeries;
        }
        else
        {
            DropDownReferenceSwitch = DropDownReferenceSwitchCSeries;
            DropDownStartPosition = DropDownStartPositionCSeries;
            DropDownWayPoints = DropDownWayPointsCSeries;
            DropDownSample = DropDownSampleCSeries;
        }
        OnPropertyChanged(() => DropDownReferenceSwitch);
        OnPropertyChanged(() => DropDownStartPosition);
        OnPropertyChanged(() => DropDownWayPoints);
        OnPropertyChanged(() => DropDownSample);
        // The model's selected values are announced as well, so bindings that show them read them
        // again against the newly exposed lists.
        OnPropertyChanged(() => Model.ReferenceSwitch);
        OnPropertyChanged(() => Model.StartPositioning);
        OnPropertyChanged(() => Model.Home);
        OnPropertyChanged(() => Model.DigitalSample);
        OnPropertyChanged(() => Model.Backward);
        OnPropertyChanged(() => Model.Forward);
        OnPropertyChanged(() => Model.DigitalHalt);
        OnPropertyChanged(() => Model.OperationSettingMode);
        OnPropertyChanged(() => Model.ReferenceStart);
        OnPropertyChanged(() => Model.StartStop);
        OnPropertyChanged(() => Model.Stop);
        OnPropertyChanged(() => Model.Next1);
        OnPropertyChanged(() => Model.Next2);
        OnPropertyChanged(() => Model.Start);
    }

    private void SetDigitalInputValue()
    {
        // Adds one bit for each set state at indices 1 to 4; index 0 is never read. Shift binds
        // looser than subtraction, so 1 << i - 1 means 1 << (i - 1). With states 1 and 3 set, the
        // result is 1 + 4 = 5.
        var value = 0;
        for (var i = 1; i <= 4; i++)
        {
            if (Model.DigitalInputs.Values[i])
            {
                value = value + (1 << i - 1);
            }
        }
        this.DigitalInputPosition = value;
    }

    private void DigitalInputs_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change named Value triggers a recompute; any other property name from the
        // collection is ignored.
        if (e.PropertyName == "Value")
        {
            this.SetDigitalInputValue();
        }
    }

    private void Input_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes that arrive while the page is not active show no messages.
        if (!IsActive)
        {
            return;
        }

        if (e.PropertyName == nameof(IntData.Value))
        {
            // The sender must be an IntData; any other sender makes the null-forgiving access
            // below throw.
            var changedInput = sender as IntData;
            // 0 is the empty choice, so clearing an input is never reported as a duplicate or as
            // needing jogging mode.
            if (changedInput!.Value > 0)
            {
                // Another input counts as a duplicate when it is a different object holding the
                // same mask. The changed input itself is excluded by reference, not by value.
                bool anyAreTheSame = this.Model.GetInputs().Any(x => ReferenceEquals(x, changedInput) == false && x.Value == changedInput.Value);

                if (anyAreTheSame != false)
                {
                    Message.Show("Info_DuplicateDigitalInput", "Title_Information", MessageButton.OK);
                }

                // This check runs regardless of the duplicate check, so one change can show both
                // messages in turn.
                bool isForwardOrBackward = sender == Model.Forward || sender == Model.Backward;

                if (isForwardOrBackward == true)
                {
                    Message.Show("Info_JoggingModeRequired", "Title_Information", MessageButton.OK);
                }
            }
        }
    }
}
