/*
 * Runs a wizard page where the user picks a reference direction and a zero point, then references
 * the axis on the device. The model's offset, usable distance and security distance give the shown
 * zero point. Together with the model's actual position they also give the shown actual position,
 * and a change to any of them recalculates both. Referencing picks a reference method from the
 * direction, whether a limit switch is configured and the zero-pulse flag of the current method,
 * then calls SetZeroPoint. The page is validated once referencing succeeds and the user moves on;
 * changing the zero point or direction while active clears that.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;



namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;

public class NullPointSelection : WizardPage
{
	private double _NullPosition;

	private double _ActualPosition;

	private bool _isPositive;

	private string _UsableText;

	/// <summary>
	/// True when a limit switch is configured; SetCurrentLimitSwitch sets it together with the
	/// matching usable-distance text.
	/// </summary>
	private bool _ShowEndswitchView;

	private bool _ShowActualPosition;

	private bool _isConfigurationSaved;

	private bool _IsReferencing;

	private bool _IsReferenced;

	private bool _IsExpert;

	private readonly item.FenriVo.Services.IServiceInterface _service;

	public MotorSettings MotorSettings { get; private set; }

	public double NullPosition
	{
		get
		{
			return _NullPosition;
		}
		set
		{
			// Changes of 0.1 or less are ignored and raise no notification, so going from 100.0 to
			// 100.05 keeps 100.0. This also avoids the Reset that OnPropertyChanged triggers for a
			// new zero point.
			if (Math.Abs(_NullPosition - value) > 0.1)
			{
				_NullPosition = value;
				OnPropertyChanged(() => NullPosition);
			}
		}
	}

	public double ActualPosition
	{
		get
		{
			return _ActualPosition;
		}
		set
		{
			// Uses the same 0.1 threshold as NullPosition, so small position changes do not
			// refresh the display.
			if (Math.Abs(_ActualPosition - value) > 0.1)
			{
				_ActualPosition = value;
				OnPropertyChanged(() => ActualPosition);
			}
		}
	}

	public bool IsPositive
	{
		get
		{
			return _isPositive;
		}
		set
		{
			// The notification is raised even when the value is the same, so while the page is
			// active OnPropertyChanged still resets it.
			bool isChanged = _isPositive != value;
			_isPositive = value;
			OnPropertyChanged(() => IsPositive);
			// Only a new direction recalculates the zero point, so one the user chose is kept when
			// ApplyReferenceMethod writes back the same direction.
			if (isChanged)
			{
				CalculateNullPosition();
			}
		}
	}

	public string UsableText
	{
		get
		{
			return _UsableText;
		}
		private set
		{
			_UsableText = value;
			OnPropertyChanged(() => UsableText);
		}
	}

	public bool ShowEndswitchView
	{
		get
		{
			return _ShowEndswitchView;
		}
		private set
		{
			_ShowEndswitchView = value;
			OnPropertyChanged(() => ShowEndswitchView);
		}
	}

	public bool ShowActualPosition
	{
		get
		{
			return _ShowActualPosition;
		}
		private set
		{
			_ShowActualPosition = value;
			OnPropertyChanged(() => ShowActualPosition);
		}
	}

	public bool IsConfigurationSaved
	{
		get
		{
			return _isConfigurationSaved;
		}
		set
		{
			_isConfigurationSaved = value;
			OnPropertyChanged(() => IsConfigurationSaved);
		}
	}

	public bool IsReferencing
	{
		get
		{
			return _IsReferencing;
		}
		private set
		{
			_IsReferencing = value;
			OnPropertyChanged(() => IsReferencing);
		}
	}

	public bool IsReferenced
	{
		get
		{
			return _IsReferenced;
		}
		private set
		{
			_IsReferenced = value;
			OnPropertyChanged(() => IsReferenced);
		}
	}

	public bool IsExpert
	{
		get
		{
			return _IsExpert;
		}
		private set
		{
			_IsExpert = value;
			OnPropertyChanged(() => IsExpert);
		}
	}

	public IEnumerable<ComboBoxEntry<bool>> Directions { get; private set; }

	public new item.FenriVo.Models.InitialOperationNew.NullPointSelection Model => (item.FenriVo.Models.InitialOperationNew.NullPointSelection)base.Model;

	public ICommand NextPageCommand { get; } = new RoutedCommand();
	

	public ICommand SaveZeroPointCommand { get; } = new RoutedCommand();
	

	public NullPointSelection(item.FenriVo.Services.IServiceInterface service, MotorSettings motorSettings)
		: base(service.GetNullPointSelection())
	{
		_service = service;
		MotorSettings = motorSettings;
		base.Title = new item.FenriVo.Translation.TranslatedString("Title_Settings");
		base.HelpSearchKey = "Help_NullPointSelection";
		InitializeCommandBindings();
		// The positive label maps to true and the negative label to false, matching IsPositive.
		List<ComboBoxEntry<bool>> list = new List<ComboBoxEntry<bool>>();
		list.Add(new ComboBoxEntry<bool>(new item.FenriVo.Translation.TranslatedString("ComboBox_ReferenceDirection_Positive"), true));
		list.Add(new ComboBoxEntry<bool>(new item.FenriVo.Translation.TranslatedString("ComboBox_ReferenceDirection_Negative"), false));
		Directions = list;
		Model.ReferenceMethod.PropertyChanged += ReferenceMethodChanged;
		Model.OffsetPosition.PropertyChanged += NullPositionChanged;
		Model.ActualPosition.PropertyChanged += ActualPositionChanged;
		Model.CurrentLimitSwitch.PropertyChanged += CurrentLimitSwitchChanged;
		// The distance handlers do not check the property name, so any change on those objects
		// recalculates both positions.
		Model.SecurityDistance.PropertyChanged += SecurityDistance_PropertyChanged;
		Model.UsableDistance.PropertyChanged += UsableDistance_PropertyChanged;
		SetCurrentLimitSwitch();
		// The field starts false, so a negative model direction leaves IsPositive unchanged and
		// skips its recalculation; the explicit call below covers that case.
		IsPositive = ((item.EvsaLin.ReferenceMethod)Model.ReferenceMethod.Value).IsPositive();
		CalculateNullPosition();
	}

	private void CurrentLimitSwitchChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyEquals<int>(() => Model.CurrentLimitSwitch.Value))
		{
			SetCurrentLimitSwitch();
		}
	}

	private void SetCurrentLimitSwitch()
	{
		if (Model.CurrentLimitSwitch.Value != 0)
		{
			UsableText = item.FenriVo.Translation.TranslationEngine.Engine.TranslateString("Label_UsableSwitch");
			ShowEndswitchView = true;
		}
		else
		{
			UsableText = item.FenriVo.Translation.TranslationEngine.Engine.TranslateString("Label_UsableNoSwitch");
			ShowEndswitchView = false;
		}
	}

	private void InitializeCommandBindings()
	{
		// Next is enabled only after a successful referencing run; SetZeroPointAndReference asks
		// commands to requery once IsReferenced is true.
		base.CommandHandler.Register(NextPageCommand, () => IsReferenced, GoNextPage);
		base.CommandHandler.Register(SaveZeroPointCommand, SetZeroPointAndReference);
	}

	public void GoNextPage()
	{
		_service.DisableController();
		IsConfigurationSaved = true;
		ValidateData();
		OnFinished();
	}

	public async void SetZeroPointAndReference()
	{
		// Nothing happens unless the user accepts the movement warning.
		if (Application.ShowMovementWarning() == MessageResult.Accept)
		{
			ShowActualPosition = true;
			IsReferencing = true;
			IsReferenced = false;
			// The chosen method is written into the model before referencing, so the device call
			// and the model use the same method.
			item.EvsaLin.ReferenceMethod method = ApplyReferenceMethod();
			try
			{
				await _service.SetZeroPoint(NullPosition, method, false);
			}
			catch (Exception)
			{
				// On failure IsReferenced stays false, so Next stays disabled and the user can try
				// again.
				IsReferencing = false;
				return;
			}
			IsReferenced = true;
			IsReferencing = false;
			CommandManager.InvalidateRequerySuggested();
			ValidateData();
		}
	}

	public override void ValidateData()
	{
		// Validation needs both a successful reference and leaving through Next, unless god mode
		// is on; IsExpert is refreshed on every validation.
		IsValidated = (IsReferenced && IsConfigurationSaved) || Options.IsGodModeActive;
		IsExpert = Options.IsExpertModeActive;
	}

	public override void Reset()
	{
		IsReferenced = false;
		IsConfigurationSaved = false;
		ValidateData();
	}

	private void NullPositionChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyEquals<double>(() => Model.OffsetPosition.Value))
		{
			CalculateNullPosition();
			CalculateActualPosition();
		}
	}

	private void ActualPositionChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyEquals<double>(() => Model.ActualPosition.Value))
		{
			CalculateActualPosition();
		}
	}

	private void UsableDistance_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		CalculateActualPosition();
		CalculateNullPosition();
	}

	private void SecurityDistance_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		CalculateActualPosition();
		CalculateNullPosition();
	}

	private void CalculateNullPosition()
	{
		if (IsPositive)
		{
			// For example, with offset 10, usable distance 500 and security distance 5, the
			// positive zero point is 515 and the negative one is 10 − 5 = 5.
			NullPosition = Model.OffsetPosition.Value + Model.UsableDistance.Value + Model.SecurityDistance.Value;
		}
		else
		{
			NullPosition = Model.OffsetPosition.Value - Model.SecurityDistance.Value;
		}
	}

	private void CalculateActualPosition()
	{
		// The direction here comes from the model's reference method, not from IsPositive, so a
		// direction picked in the view but not yet applied does not shift the actual position. For
		// example, with model position 20, offset 10 and security distance 5 in the negative
		// direction, the result is 25.
		if (((item.EvsaLin.ReferenceMethod)Model.ReferenceMethod.Value).IsPositive())
		{
			ActualPosition = Model.ActualPosition.Value + Model.OffsetPosition.Value + Model.UsableDistance.Value + Model.SecurityDistance.Value;
		}
		else
		{
			ActualPosition = Model.ActualPosition.Value + Model.OffsetPosition.Value - Model.SecurityDistance.Value;
		}
	}

	private item.EvsaLin.ReferenceMethod ApplyReferenceMethod()
	{
		item.EvsaLin.ReferenceMethod rm = (item.EvsaLin.ReferenceMethod)Model.ReferenceMethod.Value;
		// Zero-pulse use is kept from the current method; only limit switch versus block and the
		// direction are chosen again. For example, a zero-pulse method with a limit switch
		// configured and IsPositive false gives NegativeLimitSwitchWithZeroPulse.
		bool isZero = rm.IsZeroPulse();
		if (Model.CurrentLimitSwitch.Value != 0)
		{
			rm = ((!isZero) ? (IsPositive ? item.EvsaLin.ReferenceMethod.PositiveLimitSwitch : item.EvsaLin.ReferenceMethod.NegativeLimitSwitch) : (IsPositive ? item.EvsaLin.ReferenceMethod.PositiveLimitSwitchWithZeroPulse : item.EvsaLin.ReferenceMethod.NegativeLimitSwitchWithZeroPulse));
		}
		else
		{
			rm = ((!isZero) ? (IsPositive ? item.EvsaLin.ReferenceMethod.PositiveBlock : item.EvsaLin.ReferenceMethod.NegativeBlock) : (IsPositive ? item.EvsaLin.ReferenceMethod.PositiveBlockWithZeroPulse : item.EvsaLin.ReferenceMethod.NegativeBlockWithZeroPulse));
		}
		Model.ReferenceMethod.Value = (int)rm;
		return rm;
	}

	private void ReferenceMethodChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyEquals<int>(() => Model.ReferenceMethod.Value))
		{
			item.EvsaLin.ReferenceMethod method = (item.EvsaLin.ReferenceMethod)Model.ReferenceMethod.Value;
			// Keeps IsPositive in line with the model; because the IsPositive setter recalculates
			// only on a real change, an unchanged direction keeps the current zero point.
			IsPositive = method.IsPositive();
			CalculateActualPosition();
		}
	}

	protected override void OnPropertyChanged(PropertyName property)
	{
		base.OnPropertyChanged(property);
		// While the page is active, a new zero point or direction clears IsReferenced and
		// IsConfigurationSaved, so the axis must be referenced again. Changes made while the page
		// is inactive, such as during construction, do not reset it.
		if (IsActive && (property.Equals<double>(() => NullPosition) || property.Equals<bool>(() => IsPositive)))
		{
			Reset();
		}
	}

	protected override void OnActivated()
	{
		_service.DeactivateAllBusSystems();
	}
}
