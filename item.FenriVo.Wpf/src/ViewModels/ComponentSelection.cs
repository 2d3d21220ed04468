/*
 * Keeps the component-selection view state in step with its model. It tracks whether the required
 * parts are chosen, whether the choice matches the applied product data, and which controller
 * image to show. Changes to the applied data or the motor selection revalidate, and changes to the
 * tech module, FSM type or controller refresh the image. The axis application type drives
 * IsCantileverAxis, and the OnPropertyChanged override revalidates when that flag changes.
 * ResetToCurrentData copies the applied item numbers back into the selections.
 */
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Services;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Media;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels
{
    public class ComponentSelection : ViewModel<Models.ComponentSelection>
    {
        #region Properties

        private bool _hasRequiredSelection;
        public bool HasRequiredSelection
        {
            get { return _hasRequiredSelection; }
            set { _hasRequiredSelection = value; OnPropertyChanged(() => HasRequiredSelection); }
        }

        private bool _hasAppliedComponents;
        public bool HasAppliedComponents
        {
            get { return _hasAppliedComponents; }
            set { _hasAppliedComponents = value; OnPropertyChanged(() => HasAppliedComponents); }
        }

        private bool _isCantileverAxis;
        public bool IsCantileverAxis
        {
            get => _isCantileverAxis;
            set
            {
                // The left operand is read before the assignment runs, so this compares the old
                // value with the new one. For example, going from false to true gives false !=
                // true and notifies, while setting true again stays silent.
                if (_isCantileverAxis != (_isCantileverAxis = value))
                {
                    OnPropertyChanged(() => IsCantileverAxis);
                }
            }
        }

        private ImageSource _controllerImage;
        public ImageSource ControllerImage
        {
            get => _controllerImage;
            set
            {
                // Same pattern: notifies only when the new image differs from the stored one, so
                // repeated refreshes that find the same resource raise nothing.
                if (_controllerImage != (_controllerImage = value))
                {
                    OnPropertyChanged(() => ControllerImage);
                }
            }
        }
        #endregion Properties

        #region Fields

        private readonly IServiceInterface _service;

        #endregion Fields

        #region Constructor
        public ComponentSelection(IServiceInterface service) : base(service.GetComponentSelectionModel())
        {
            _service = service;

            // Called before the subscriptions so the first image is set without waiting for a
            // change. The validation flags and IsCantileverAxis keep their false defaults until
            // the first change event arrives.
            RefreshControllerImage();

            Model.CurrentProductData.PropertyChanged += CurrentProductDataChanged;
            Model.SelectedLinearUnit.PropertyChanged += SelectedProductChanged;
            Model.SelectedMotor.PropertyChanged += SelectedProductChanged;
            Model.SelectedGearBox.PropertyChanged += SelectedProductChanged;
            Model.SelectedLimitSwitch.PropertyChanged += SelectedProductChanged;
            Model.ProdnosNotSaved.PropertyChanged += SelectedProductChanged;
            Model.TechModule.PropertyChanged += TechModuleChanged;
            Model.FsmType.PropertyChanged += TechModuleChanged;
            Model.ProductData.PropertyChanged += ControllerTypeChanged;
            Model.AxisApplicationType.PropertyChanged += AxisApplicationTypeChanged;
        }
        #endregion Constructor


        #region Public Methods

        public void ValidateData()
        {
            // Both the linear unit and the motor must be non-zero; the gearbox and the limit
            // switch are optional here.
            HasRequiredSelection = Model.SelectedLinearUnit.Value > 0 && Model.SelectedMotor.Value > 0;


            // A missing applied component counts as 0, so an empty selection matches an absent
            // part. The cantilever flag maps to Motor and otherwise to None. For example, an
            // application type that is neither Motor nor None gives a false flag, which expects
            // None, so the check fails. Any unsaved product numbers also make it false.
            HasAppliedComponents = (Model.CurrentProductData.LinearUnit?.ItemNumber ?? 0) == Model.SelectedLinearUnit.Value &&
                                   (Model.CurrentProductData.Motor?.ItemNumber ?? 0) == Model.SelectedMotor.Value &&
                                   (Model.CurrentProductData.GearBox?.ItemNumber ?? 0) == Model.SelectedGearBox.Value &&
                                   (Model.CurrentProductData.LimitSwitch?.ItemNumber ?? 0) == Model.SelectedLimitSwitch.Value &&
                                   (IsCantileverAxis ? (int)ApplicationType.Motor : (int)ApplicationType.None) == Model.AxisApplicationType.Value &&
                                   !Model.ProdnosNotSaved.Value;
        }

        public void ResetToCurrentData()
        {
            // Does not call ValidateData itself; the flags only change through the change
            // handlers.
            Model.SelectedLinearUnit.Value = Model.CurrentProductData.LinearUnit?.ItemNumber ?? 0;
            Model.SelectedMotor.Value = Model.CurrentProductData.Motor?.ItemNumber ?? 0;
            Model.SelectedGearBox.Value = Model.CurrentProductData.GearBox?.ItemNumber ?? 0;
            Model.SelectedLimitSwitch.Value = Model.CurrentProductData.LimitSwitch?.ItemNumber ?? 0;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Raises the PropertyChanged event through the base; only the
        /// cantilever flag triggers revalidation.
        /// </summary>
        protected override void OnPropertyChanged(PropertyName property)
        {
            // The base notification goes first. ValidateData then sets other properties, whose
            // names do not match, so this does not recurse.
            base.OnPropertyChanged(property);
            if (property.Name == nameof(IsCantileverAxis))
            {
                ValidateData();
            }
        }

        #endregion Protected Methods

        #region Private Methods

        private void RefreshControllerImage()
        {
            // The resource key is built from suffixes. A series S with STO and tech module 512
            // gives "Controller-S-STO-PB"; tech module 576 or 608 gives the "-PN-EC" suffix
            // instead, and any other value gives no fieldbus suffix.
            string series = Model.ProductData.Controller != null ? "-" + Model.ProductData.Controller?.Series : null;
            string sto = (int)FsmType.STO == Model.FsmType.Value ? "-STO" : null;
            string fieldbus = null;
            if (Model.TechModule.Value == 512)
            {
                fieldbus = "-PB";
            }
            if (Model.TechModule.Value == 608 || Model.TechModule.Value == 576)
            {
                fieldbus = "-PN-EC";
            }

            // fall back to controller image without sto or fieldbus if the specific image is not available
            if (!string.IsNullOrWhiteSpace(series))
            {
                ControllerImage = System.Windows.Application.Current.TryFindResource("Controller" + series + sto + fieldbus) as ImageSource;
                // TryFindResource returns null when a key is missing, so a missing specific image
                // falls back to the series-only key.
                ControllerImage ??= System.Windows.Application.Current.TryFindResource("Controller" + series) as ImageSource;
            }
            else
            {
                ControllerImage = null;
            }

            // The last fallback covers both the case with no controller and the case where even
            // the series image is missing.
            ControllerImage ??= System.Windows.Application.Current.TryFindResource("Controller-Unknown") as ImageSource;
        }

        #endregion Private Methods

        #region Event Handlers

        private void CurrentProductDataChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidateData();
        }

        private void SelectedProductChanged(object sender, PropertyChangedEventArgs e)
        {
            // Revalidates only when the event matches the property expression for the motor
            // selection's Value, even though this handler is attached to five different model
            // objects.
            if (e.PropertyEquals(() => Model.SelectedMotor.Value))
            {
                ValidateData();
            }
        }

        private void TechModuleChanged(object sender, PropertyChangedEventArgs e)
        {
            // The FSM type events also come here but pass through the same TechModule.Value check
            // before the image is refreshed.
            if (e.PropertyEquals(() => Model.TechModule.Value))
            {
                RefreshControllerImage();
            }
        }

        private void ControllerTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.ProductData.Controller))
            {
                RefreshControllerImage();
            }
        }

        private void AxisApplicationTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.AxisApplicationType.Value))
            {
                // Only the axis application type Motor sets the flag; any other type clears it,
                // which revalidates through OnPropertyChanged.
                IsCantileverAxis = Model.AxisApplicationType.Value == (int)ApplicationType.Motor;
            }
        }
         #endregion Event Handlers
    }
}
