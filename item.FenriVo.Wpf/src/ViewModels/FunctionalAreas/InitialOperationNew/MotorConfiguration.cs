/*
 * Runs a wizard page that saves the motor settings held in the shared MotorSettings and then
 * applies them permanently on the device. A successful save validates and finishes the page. A
 * failed save, or a later change of motor spot or direction, clears that state. On activation, a
 * transmission position the device does not allow is replaced with the lowest allowed one.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using item.FenriVo.Models;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperationNew;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Shared;



namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;

public class MotorConfiguration : WizardPage
{
	private bool _isConfigurationSaved;
	private readonly item.FenriVo.Services.IServiceInterface _service;

	public MotorSettings MotorSettings { get; private set; }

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

	public new item.FenriVo.Models.InitialOperationNew.MotorConfiguration Model => (item.FenriVo.Models.InitialOperationNew.MotorConfiguration)base.Model;

	public ICommand SaveCommand { get; } = new RoutedCommand();
	

	public MotorConfiguration(item.FenriVo.Services.IServiceInterface service, MotorSettings settings)
		: base(service.GetMotorConfiguration())
	{
		_service = service;
		MotorSettings = settings;
		MotorSettings.PropertyChanged += MotorSettingsChanged;
		base.Title = new item.FenriVo.Translation.TranslatedString("Title_BasicConfiguration");
		base.HelpSearchKey = "Help_MotorConfiguration";
		InitializeCommandBindings();
	}

	private void InitializeCommandBindings()
	{
		base.CommandHandler.Register(SaveCommand, SaveConfiguration);
	}

	public async void SaveConfiguration()
	{
		// If either awaited call fails, the page stays unsaved and unvalidated and does not
		// finish, so the user can save again.
		try
		{
			await MotorSettings.SaveConfiguration();
			await _service.ApplyPermanently();
		}
		catch (Exception)
		{
			IsConfigurationSaved = false;
			ValidateData();
			return;
		}
		IsConfigurationSaved = true;
		ValidateData();
		OnFinished();
	}

	public override void ValidateData()
	{
		IsValidated = IsConfigurationSaved || Options.IsGodModeActive;
	}

	public override void Reset()
	{
		IsConfigurationSaved = false;
		ValidateData();
	}

	private void MotorSettingsChanged(object sender, PropertyChangedEventArgs e)
	{
		// Only these two settings invalidate a saved configuration; other MotorSettings changes
		// leave it as it is.
		if (e.PropertyName == "SelectedMotorSpot" || e.PropertyName == "IsDirectionInverted")
		{
			IsConfigurationSaved = false;
			ValidateData();
		}
	}

	protected override void OnActivated()
	{
		_service.DeactivateAllBusSystems();
		// Bit n of the bitmask marks position n as allowed.
		int bitmask = Model.PossibleTransmissionPositions.Values.GetBitmask();
		int positionBit = 1 << Model.TransmissionPosition.Value;
		if ((bitmask & positionBit) == 0)
		{
			// x & -x keeps only the lowest set bit. For example, bitmask 20 (bits 2 and 4) with
			// position 1 gives positionBit 2, which is not allowed; lowestBit is then 4 and Log2
			// gives position 2. An empty mask falls back to position 0.
			int lowestBit = bitmask & -bitmask;
			Model.TransmissionPosition.Value = ((lowestBit > 0) ? ((int)Math.Log(lowestBit, 2.0)) : 0);
		}
	}
}
