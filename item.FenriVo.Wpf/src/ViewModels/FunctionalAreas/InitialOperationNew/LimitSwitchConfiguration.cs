/*
 * Runs a wizard page that finds which digital input is the positive limit switch, lets the user
 * test and invert the switches, saves the result to the device and has the axis positioned before
 * completing. Activating the page or pressing Retry resets it to TriggerManually, which takes a
 * snapshot of the switch inputs. An input change that flips exactly one switch bit sets the
 * polarity through control bit 10 and moves to a DIN step. Status word bit 12 then moves the page
 * to TestSwitches, and two Save presses lead through PositionCenter to Complete.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;


namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;

public class LimitSwitchConfiguration : WizardPage
{
	public enum Steps
	{
		TriggerManually,
		DIN6IsPositive,
		DIN7IsPositive,
		TestSwitches,
		PositionCenter,
		Complete
	}

	/// <summary>
	/// The CurrentStep setter raises a change even when the value is the same, so every Reset runs
	/// StartDetection again and takes a new snapshot.
	/// </summary>
	private Steps _currentStep;

	private bool _isOpener;

	private bool _isInverted;

	/// <summary>
	/// Switch bits (masked with BOTH_SWITCHES) as they were when detection started;
	/// DetectTriggeredSwitch compares the current inputs against this value.
	/// </summary>
	private uint _previousValue;

	private const uint POSITIVE_SWITCH = 256u;

	private const uint NEGATIVE_SWITCH = 128u;

	/// <summary>
	/// Both switch masks together: 128 | 256 = 384.
	/// </summary>
	private const uint BOTH_SWITCHES = 384u;

	private readonly item.FenriVo.Services.IServiceInterface _service;

	/// <summary>
	/// These commands are static resources looked up once per type, so every instance of this page
	/// registers its handlers on the same command objects.
	/// </summary>
	private static readonly ICommand TestDriveJogForwardCommand = ViewModel<object>.GetResource<ICommand>("TestDriveJogForwardCommand");

	private static readonly ICommand TestDriveJogBackwardCommand = ViewModel<object>.GetResource<ICommand>("TestDriveJogBackwardCommand");

	private static readonly ICommand TestDriveStopCommand = ViewModel<object>.GetResource<ICommand>("TestDriveStopCommand");

	public MotorSettings MotorSettings { get; private set; }

	public DrivePrerequisites DrivePrerequisites { get; private set; }

	public Steps CurrentStep
	{
		get
		{
			return _currentStep;
		}
		private set
		{
			_currentStep = value;
			OnPropertyChanged(() => CurrentStep);
		}
	}

	public bool IsOpener
	{
		get
		{
			return _isOpener;
		}
		private set
		{
			_isOpener = value;
			OnPropertyChanged(() => IsOpener);
		}
	}

	public bool IsInverted
	{
		get
		{
			return _isInverted;
		}
		private set
		{
			_isInverted = value;
			OnPropertyChanged(() => IsInverted);
		}
	}

	public new item.FenriVo.Models.InitialOperationNew.LimitSwitchConfiguration Model => (item.FenriVo.Models.InitialOperationNew.LimitSwitchConfiguration)base.Model;

	public ICommand SkipCommand { get; } = new RoutedCommand();
	

	public ICommand SaveCommand { get; } = new RoutedCommand();
	

	public ICommand RetryCommand { get; } = new RoutedCommand();
	

	public ICommand InvertCommand { get; } = new RoutedCommand();
	

	public ICommand UnblockAxisCommand { get; } = new RoutedCommand();
	

	public LimitSwitchConfiguration(item.FenriVo.Services.IServiceInterface service, MotorSettings motorSettings, DrivePrerequisites prerequisites)
		: base(service.GetLimitSwitchConfiguration())
	{
		_service = service;
		MotorSettings = motorSettings;
		DrivePrerequisites = prerequisites;
		base.Title = new item.FenriVo.Translation.TranslatedString("Title_BasicConfiguration");
		base.HelpSearchKey = "Help_LimitSwitchConfiguration";
		InitializeCommandBindings();
		// These handlers keep page availability, switch detection, the opener and inverted flags,
		// and step advancing in line with the device values.
		Model.CurrentLimitSwitch.PropertyChanged += CurrentLimitSwitchChanged;
		Model.DigitalInputs.PropertyChanged += DigitalInputsChanged;
		Model.ControlBits.PropertyChanged += ControlBitsChanged;
		Model.StatusWord.PropertyChanged += StatusWordChanged;
		UpdateAvailability();
	}

	private void InitializeCommandBindings()
	{
		base.CommandHandler.Register(SkipCommand, Skip);
		base.CommandHandler.Register(SaveCommand, Save);
		base.CommandHandler.Register(RetryCommand, Reset);
		base.CommandHandler.Register(InvertCommand, InvertSwitches);
		base.CommandHandler.Register(UnblockAxisCommand, UnblockAxis);
		// Jogging needs ConnectionStatus 1 and status word bit 0 of the drive prerequisites, while
		// stopping needs only the connection, so a stop stays possible when jogging is disabled.
		base.CommandHandler.Register(TestDriveJogForwardCommand, () => Model.ConnectionStatus.Value == 1 && DrivePrerequisites.Model.StatusWord.Values[0], TestDriveJogForward);
		base.CommandHandler.Register(TestDriveJogBackwardCommand, () => Model.ConnectionStatus.Value == 1 && DrivePrerequisites.Model.StatusWord.Values[0], TestDriveJogBackward);
		base.CommandHandler.Register(TestDriveStopCommand, () => Model.ConnectionStatus.Value == 1, TestDriveStop);
	}

	/// <summary>
	/// Waits for the controller to be disabled before enabling it again; the enable call itself is
	/// not awaited.
	/// </summary>
	private async void UnblockAxis()
	{
		await _service.DisableController();
		_service.EnableController();
	}

	private void TestDriveJogForward()
	{
		_service.SendMovementCommand(MovementMode.JogForward, 0.0, 0.0, 0.0, run: true);
	}

	private void TestDriveJogBackward()
	{
		_service.SendMovementCommand(MovementMode.JogBackwards, 0.0, 0.0, 0.0, run: true);
	}

	private void TestDriveStop()
	{
		_service.SendMovementCommand(MovementMode.NormalStop, 0.0, 0.0, 0.0, run: true);
	}

	private void Skip()
	{
		// Jumps straight to Complete, but ValidateData still marks the page validated only if
		// DrivePrerequisites is validated or god mode is on.
		CurrentStep = Steps.Complete;
		ValidateData();
		OnFinished();
	}

	private async void Save()
	{
		// Save works in two stages. At TestSwitches it stores the configuration permanently and
		// unblocks the axis for positioning. At PositionCenter it completes the page. In any other
		// step it does nothing.
		if (CurrentStep == Steps.TestSwitches)
		{
			try
			{
				await _service.ApplyPermanently();
			}
			catch (Exception)
			{
				// The step stays at TestSwitches, so the user can save again.
				return;
			}
			CurrentStep = Steps.PositionCenter;
			UnblockAxis();
		}
		else if (CurrentStep == Steps.PositionCenter)
		{
			CurrentStep = Steps.Complete;
			ValidateData();
			OnFinished();
		}
	}

	private async void InvertSwitches()
	{
		await _service.DisableController();
		// Flips control bit 10, which ControlBitsChanged mirrors into IsInverted, only after the
		// controller has been disabled.
		Model.ControlBits.Values[10] = !Model.ControlBits.Values[10];
	}

	private void StartDetection()
	{
		_previousValue = Model.DigitalInputs.Values.GetBitmask() & BOTH_SWITCHES;
		// Writes 4 to error-handling slot 43 when detection starts; OnFinished later writes 64 to
		// the same slot.
		Model.ErrorHandling.Values[43] = 4;
	}

	private async Task DetectTriggeredSwitch()
	{
		uint currentDigital = Model.DigitalInputs.Values.GetBitmask() & BOTH_SWITCHES;
		// diff keeps only the switch bits that changed since the snapshot. For example, with a
		// snapshot of 0 and current bits 128, diff is 128, bit 10 is set and the step becomes
		// DIN6IsPositive. With current bits 384 both switches changed, neither branch matches, and
		// the step stays at TriggerManually.
		uint diff = currentDigital ^ _previousValue;
		if (diff == 128)
		{
			await _service.DisableController();
			Model.ControlBits.Values[10] = true;
			CurrentStep = Steps.DIN6IsPositive;
		}
		else if (diff == 256)
		{
			await _service.DisableController();
			Model.ControlBits.Values[10] = false;
			CurrentStep = Steps.DIN7IsPositive;
		}
	}

	private void UpdateAvailability()
	{
		// The page is offered only when a limit switch is configured, that is when
		// CurrentLimitSwitch is nonzero.
		IsAvailable = Model.CurrentLimitSwitch.Value != 0;
	}

	private void CurrentLimitSwitchChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyEquals<int>(() => Model.CurrentLimitSwitch.Value))
		{
			UpdateAvailability();
		}
	}

	private void DigitalInputsChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyEquals<item.FenriVo.Models.DataObjects.UIntData.BitValues>(() => Model.DigitalInputs.Values) && IsActive && CurrentStep == Steps.TriggerManually)
		{
			// This call is started without await. Once it sets a DIN step, the TriggerManually
			// check above stops further detection.
			DetectTriggeredSwitch();
		}
	}

	private void ControlBitsChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyEquals<item.FenriVo.Models.DataObjects.UIntData.BitValues>(() => Model.ControlBits.Values))
		{
			// Control bit 2 feeds IsOpener and bit 10 feeds IsInverted, so the view follows the
			// device no matter where bit 10 was changed.
			IsOpener = Model.ControlBits.Values[2];
			IsInverted = Model.ControlBits.Values[10];
		}
	}

	private void StatusWordChanged(object sender, PropertyChangedEventArgs e)
	{
		// Status word bit 12 advances the page only after a polarity has been detected.
		if (e.PropertyEquals<item.FenriVo.Models.DataObjects.UIntData.BitValues>(() => Model.StatusWord.Values) && Model.StatusWord.Values[12] && (CurrentStep == Steps.DIN6IsPositive || CurrentStep == Steps.DIN7IsPositive))
		{
			CurrentStep = Steps.TestSwitches;
		}
	}

	protected override void OnPropertyChanged(PropertyName property)
	{
		base.OnPropertyChanged(property);
		if (property.Equals<bool>(() => IsActive))
		{
			// A page that is already validated keeps its step when it is activated again, so a
			// completed page does not restart. Leaving the page disables the controller without
			// waiting.
			if (IsActive && !IsValidated)
			{
				Reset();
			}
			else if (!IsActive)
			{
				_service.DisableController();
			}
		}
		else if (property.Equals<Steps>(() => CurrentStep) && CurrentStep == Steps.TriggerManually && IsActive)
		{
			StartDetection();
		}
	}

	protected override void OnActivated()
	{
		_service.DeactivateAllBusSystems();
	}

	protected override void OnFinished()
	{
		base.OnFinished();
		Model.ErrorHandling.Values[43] = 64;
	}

	public override void ValidateData()
	{
		// The page is validated only when it has reached Complete and the drive prerequisites page
		// is also validated, unless god mode is active.
		IsValidated = (DrivePrerequisites.IsValidated && CurrentStep == Steps.Complete) || Options.IsGodModeActive;
	}

	public override void Reset()
	{
		CurrentStep = Steps.TriggerManually;
		ValidateData();
	}
}
