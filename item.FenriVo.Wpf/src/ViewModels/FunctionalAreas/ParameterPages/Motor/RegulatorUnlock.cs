using System.Collections.Generic;
using System.ComponentModel;
using item.FenriVo.Models.Parameters.Motor;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf.Internal;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Motor
{
    /// <summary>
    /// ViewModel class for the parameter page "Motor -> Regulator Unlock".
    /// </summary>
    public class RegulatorUnlock : FunctionalPage
    {
        #region Private Fields

        /// <summary>
        /// Holds the combo box selection that is mirrored to Model.UnlockSelector. The two are kept
        /// in sync in both directions by the handlers below.
        /// </summary>
        private uint _UnlockSelection;

        /// <summary>List of selectable options for controllers that are not of the B and L series.</summary>
        private List<ComboBoxEntryUint> ListCSeries;

        /// <summary>List of selectable options for B and L series where PC only is possible.</summary>
        private List<ComboBoxEntryUint> ListBLSeries;

        #endregion Private Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RegulatorUnlock"/> class.
        /// </summary>
        /// <param name="service">Access to the service layer.</param>
        public RegulatorUnlock(IServiceInterface service)
            : base(service.GetRegulatorUnlock())
        {

            // The lists must exist before the ProductData handler is attached, because
            // SwitchDropdownList only assigns them and never builds them.
            CreateDropdownLists();

            Title = new TranslatedString("Title_RegulatorUnlock");
            HelpSearchKey = "Help_RegulatorUnlock";
            HelpResource = "MotorRegulatorUnlockHelp";

            // Model to view: a change of the model's unlock value is copied into UnlockSelection.
            Model.UnlockSelector.PropertyChanged += UnlockSelector_PropertyChanged;
            // UnlockSelector is assigned here once and reassigned on every ProductData change.
            Model.ProductData.PropertyChanged += ProductData_PropertyChanged;
            _UnlockSelection = Model.UnlockSelector.Value;
            SwitchDropdownList();
        }

        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// The model containing the parameter data for the Regulator Lock/Unlock Password screen.
        /// </summary>
        public new item.FenriVo.Models.Parameters.Motor.RegulatorUnlock Model => (item.FenriVo.Models.Parameters.Motor.RegulatorUnlock)base.Model;

        /// <summary>
        /// An enumerable set of entries used as a drop down list to select the unlock operation mode.
        /// </summary>
        public IEnumerable<ComboBoxEntryUint> UnlockSelector { get; private set; }

        /// <summary>
        /// The selected unlock mode for the controller.
        /// </summary>
        public uint UnlockSelection
        {
            get => _UnlockSelection;
            set
            {
                _UnlockSelection = value;
                OnPropertyChanged(() => UnlockSelection);
            }
        }

        #endregion Properties

        /// <summary>
        /// Event handler for the controller property value changed event.<br />
        /// Reloads the correct drop down list depending on the controller type.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ProductData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every ProductData property change reloads the list, not just a change of controller.
            // Reloading is harmless because it only reassigns a prebuilt list.
            SwitchDropdownList();
        }

        /// <summary>
        /// Preparation of the drop down lists with fixed localized texts.
        /// </summary>
        private void CreateDropdownLists()
        {
            // The numbers are the values written to the controller. The B and L series skip 4 to 7
            // and 9 to 16, and the "only" options are the matching "Din5 and" values plus 16, for
            // example 1 + 16 = 17 and 8 + 16 = 24.
            ListBLSeries = new List<ComboBoxEntryUint>()
            {
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyDin5"), 0),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndPC"), 1),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndCANBUS"), 2),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndProfinet"), 3),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndEtherCAT"), 8),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyPC"), 17),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyCANBUS"), 18),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyProfinet"), 19),
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyEtherCAT"), 24),
              };

            // Controllers outside the B and L series support only values 0 to 3. Value 3 carries a
            // different label here than in the B and L list.
            ListCSeries = new List<ComboBoxEntryUint>()
            {
                new ComboBoxEntryUint(new TranslatedString("Text_OnlyDin5"), 0),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndPC"), 1),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndCANBUS"), 2),
                new ComboBoxEntryUint(new TranslatedString("Text_Din5AndProfibusProfinet"), 3),
            };
        }

        /// <summary>
        /// Checks whether the controller is a BL type. Loads the adapted list accordingly.
        /// </summary>
        private void SwitchDropdownList()
        {
            // With no controller connected, the C-series list is used.
            if (Model.ProductData.Controller?.IsBLSeries ?? false)
            {
                UnlockSelector = ListBLSeries;
            }
            else
            {
                UnlockSelector = ListCSeries;
            }
            OnPropertyChanged(() => UnlockSelector);
            // Raising UnlockSelection again lets the combo box select its entry in the newly
            // assigned list. It also goes through the override below, which writes to the model
            // only if the value differs.
            OnPropertyChanged(() => UnlockSelection);
        }

        /// <summary>
        /// Updates the <see cref="UnlockSelection"/> property to the value of the unlock selector model.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void UnlockSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyEquals(() => Model.UnlockSelector.Value))
            {
                // The lock keeps the model-to-view copy from starting the view-to-model write in
                // OnPropertyChanged, which would otherwise feed the change back into the model.
                ExclusiveRefreshLock.LockExecute(UnlockSelection, () =>
                {
                    UnlockSelection = Model.UnlockSelector.Value;
                });
            }
        }

        /// <summary>
        /// On property changed the unlock selector model is updated to the value of <see cref="UnlockSelection"/>.
        /// </summary>
        /// <param name="property">The property name that has changed.</param>
        protected override void OnPropertyChanged(PropertyName property)
        {
            // View to model: a change of UnlockSelection is written to the parameter unless a
            // refresh from the model is already running under the same lock.
            if (property.Equals(() => UnlockSelection))
            {
                ExclusiveRefreshLock.LockExecute(UnlockSelection, () =>
                {
                    // The model is only written when the value really differs, which avoids
                    // redundant writes and extra change notifications.
                    if (UnlockSelection != Model.UnlockSelector.Value)
                    {
                        Model.UnlockSelector.Value = UnlockSelection;
                    }
                });
            }
            // The base notification is always raised, so the binding updates even when the model
            // write was skipped.
            base.OnPropertyChanged(property);
        }
    }
}
