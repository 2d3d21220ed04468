/*
 * Builds a view model over the motor configuration model that copies its application type,
 * transmission position and direction values into editable properties and writes them back through
 * SaveConfiguration. The shown direction inversion is recalculated from the motor flag, parallel
 * drive, motor spot and a manual toggle whenever the spot or parallel drive changes.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using static item.FenriVo.Wpf.Controls.ILMUControl;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;



namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;

public class MotorSettings : ViewModel<item.FenriVo.Models.InitialOperationNew.MotorConfiguration>
{
	private MotorSpot _selectedMotorSpot;

	private bool _isDirectionInverted;

	private bool _IsParallelDrive;

	/// <summary>
	/// Records whether the user has flipped the direction against the calculated default. It
	/// toggles on each effective manual change and is cleared when the model supplies a value.
	/// </summary>
	private bool _isInvertedManually;

	private readonly item.FenriVo.Services.IServiceInterface _service;

	public MotorSpot SelectedMotorSpot
	{
		get
		{
			return _selectedMotorSpot;
		}
		set
		{
			Set(ref _selectedMotorSpot, value, "SelectedMotorSpot");
		}
	}

	public bool IsDirectionInverted
	{
		get
		{
			return _isDirectionInverted;
		}
		set
		{
			SetIsDirectionInverted(value, wasSetManually: true);
		}
	}

	public bool IsParallelDrive
	{
		get
		{
			return _IsParallelDrive;
		}
		set
		{
			Set(ref _IsParallelDrive, value, "IsParallelDrive");
		}
	}

	public MotorSettings(item.FenriVo.Services.IServiceInterface service)
		: base(service.GetMotorConfiguration())
	{
		_service = service;
		base.Model.AxisApplicationType.PropertyChanged += ModelPropertyChanged;
		base.Model.IsDirectionInverted.PropertyChanged += ModelPropertyChanged;
		base.Model.TransmissionPosition.PropertyChanged += ModelPropertyChanged;
	}

	public Task SaveConfiguration()
	{
		// The ParallelDrive flag is set or cleared to match IsParallelDrive, and all other
		// application type flags from the model are kept.
		ApplicationType type = (ApplicationType)base.Model.AxisApplicationType.Value;
		if (IsParallelDrive)
		{
			type |= ApplicationType.ParallelDrive;
		}
		else
		{
			type &= ~ApplicationType.ParallelDrive;
		}
		return _service.SetMotorConfiguration(type, (int)SelectedMotorSpot, IsDirectionInverted);
	}

	private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Only changes to a model value's Value property are copied, and the sender shows which
		// value changed.
		if (!(e.PropertyName != "Value"))
		{
			if (sender == base.Model.AxisApplicationType)
			{
				ApplicationType applicationType = (ApplicationType)base.Model.AxisApplicationType.Value;
				IsParallelDrive = applicationType.HasFlag(ApplicationType.ParallelDrive);
			}
			else if (sender == base.Model.TransmissionPosition)
			{
				SelectedMotorSpot = (MotorSpot)base.Model.TransmissionPosition.Value;
			}
			else if (sender == base.Model.IsDirectionInverted)
			{
				SetIsDirectionInverted(base.Model.IsDirectionInverted.Value, wasSetManually: false);
				_isInvertedManually = false;
			}
		}
	}

	protected override void OnPropertyChanged(PropertyName property)
	{
		base.OnPropertyChanged(property);
		if (!(property.Name != "SelectedMotorSpot") || !(property.Name != "IsParallelDrive"))
		{
			int spot = (int)SelectedMotorSpot;
			ApplicationType applicationType = (ApplicationType)base.Model.AxisApplicationType.Value;
			bool isMotor = applicationType.HasFlag(ApplicationType.Motor);
			// Spots 3, 4, 6 and 8 reverse the direction. For example, with the motor flag set, no
			// parallel drive, spot 3 and no manual toggle, true ^ false ^ true ^ false gives
			// false. After the user flips it on, moving to spot 1 gives true ^ false ^ false ^
			// true, which is true.
			bool isInvertingSpot = spot == 3 || spot == 4 || spot == 6 || spot == 8;
			SetIsDirectionInverted(isMotor ^ IsParallelDrive ^ isInvertingSpot ^ _isInvertedManually, wasSetManually: false);
		}
	}

	private void SetIsDirectionInverted(bool value, bool wasSetManually = false)
	{
		// The manual toggle flips only when Set reports a change, so assigning the value the
		// property already has does not count.
		if (Set(ref _isDirectionInverted, value, "IsDirectionInverted") && wasSetManually)
		{
			_isInvertedManually = !_isInvertedManually;
		}
	}
}
