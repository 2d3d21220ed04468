using TriniDat.AFW.Shared;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{

    #region ComponentSelection
    /// <summary>
    /// Wizard page where the user picks mechanical components and writes them to the device; the
    /// page counts as validated only once the selection is complete and applied, or expert mode is
    /// active.
    /// </summary>
    public class ComponentSelection : WizardPage
    {
        #region Attributes

        private bool _HasRequiredSelectionOrExpert;
        private bool _isConfigurationSaved;

        private readonly IServiceInterface _service;

        #endregion

        #region Properties
        /// <summary>
        ///     Instantiates and holds the <see cref="ComponentSelection" /> ViewModel.
        /// </summary>
        public item.FenriVo.Wpf.ViewModels.ComponentSelection SelectionViewModel { get; private set; }

        /// <summary>
        ///     Returns whether the user has completed his current component selection.
        /// </summary>
        public bool HasRequiredSelectionOrExpert
        {
            get { return _HasRequiredSelectionOrExpert; }
            set
            {
                _HasRequiredSelectionOrExpert = value;
                OnPropertyChanged(() => HasRequiredSelectionOrExpert);
            }
        }

        /// <summary>
        /// Returns whether the user has saved his component selection
        /// </summary>
        public bool IsConfigurationSaved
        {
            get
            {
                return _isConfigurationSaved;
            }
            private set
            {
                _isConfigurationSaved = value;
                OnPropertyChanged(() => IsConfigurationSaved);
            }
        }

        /// <summary>
        /// The name of the component file associated with the current component selection.
        /// </summary>
        public string ImdFileName { get; set; }

        #endregion

        #region Routed Commands

        /// <summary>
        ///     Command to save component selection to device.
        /// </summary>
        public ICommand SaveCommand { get; } = new RoutedCommand();
        #endregion


        #region Constructor
        public ComponentSelection(IServiceInterface service) : base(null)
        {
            _service = service;

            SelectionViewModel = new item.FenriVo.Wpf.ViewModels.ComponentSelection(service);

            Title = new TranslatedString("Title_BasicConfiguration");
            HelpSearchKey = "Help_ComponentSelection";

            InitializeCommandBindings();
            // Any change to the product data re-runs validation, so the page reacts to selections
            // made elsewhere.
            SelectionViewModel.Model.CurrentProductData.PropertyChanged += ProductDataChanged;
        }
        #endregion


        #region Methods

        private void InitializeCommandBindings()
        {
            CommandHandler.Register(SaveCommand, ApplyComponents);
        }

        /// <summary>
        ///     This function is called automatically if the current product data changes.
        ///     As a result the page is validated again.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductDataChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidateData();
        }

        /// <summary>
        ///     Method implemented for abstract base
        /// </summary>
        public override void ValidateData()
        {
            // && binds tighter than ||, so expert mode validates the page even with an empty or
            // unapplied selection.
            IsValidated = SelectionViewModel.HasRequiredSelection && SelectionViewModel.HasAppliedComponents || Options.IsGodModeActive;
            // This flag ignores whether components were applied, so it can be true while
            // IsValidated is still false.
            HasRequiredSelectionOrExpert = SelectionViewModel.HasRequiredSelection || Options.IsGodModeActive;
        }

        public override void Reset()
        {
            // Clearing the saved flag and the file name makes the next activation reset the combo
            // boxes to 0 instead of reloading current data.
            IsConfigurationSaved = false;
            ImdFileName = null;
            ValidateData();
        }

        /// <summary>
        ///     This function applies all selected components and sets the <see cref="IsValidated" /> flag.
        /// </summary>
        public async void ApplyComponents()
        {
            // Components that are already applied are not sent again; the page is still marked
            // saved and finished.
            if (!SelectionViewModel.HasAppliedComponents)
            {
                await _service.ApplySelectedComponents(ImdFileName, SelectionViewModel.IsCantileverAxis);
            }

            // This runs after the await, so the page is only marked saved once the apply call has
            // returned.
            IsConfigurationSaved = true;
            ValidateData();
            OnFinished();
        }

        protected override void OnActivated()
        {
            if (IsConfigurationSaved)
            {
                // Reload motor/gear data to reset combo boxes back to the current values
                // in case selection was changed without loading a configuration in the meantime.
                SelectionViewModel.ResetToCurrentData();

                // Return right away, because a configuration was already applied.
                // We don't need to reset it since it can still be used if this page is visited again.
                return;
            }

            // A loaded component file keeps its selection; only a fresh page without a file starts
            // from index 0.
            if(ImdFileName == null)
            {
                // Just activated and no file loaded, so reset motor combo boxes.
                SelectionViewModel.Model.SelectedLinearUnit.Value = 0;
                SelectionViewModel.Model.SelectedMotor.Value = 0;
                SelectionViewModel.Model.SelectedGearBox.Value = 0;
                SelectionViewModel.Model.SelectedLimitSwitch.Value = 0;
            }
        } 
        #endregion
    }

    #endregion
}
