/*
 * Drives the safety-module page: it shows the module type as a short label, offers a command that
 * asks the service to apply the module, and chooses which wizard step to highlight. Changes to the
 * model's Type value update ModuleTypeText. Each error report from the service sets
 * IsModuleApplied, which in turn selects HighlightedStep. The apply command can run only while the
 * model's ConnectionStatus is 1, and the page learns whether the module is applied only from error
 * reports.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using item.FenriVo.Models.Parameters.Safety;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Safety
{
    public class SafetyModule : FunctionalPage
    {
        /// <summary>
        /// None is the initial value and is never assigned again; the first error report moves it
        /// to ApplyModule or Next.
        /// </summary>
        public enum ProcessSteps
        {
            None,
            ApplyModule,
            Next
        }
        
        /// <summary>
        /// Looked up once per type and shared by all instances; InitializeCommandBindings attaches
        /// this instance's handlers to it.
        /// </summary>
        private static readonly ICommand ApplyModuleTypeCommand = GetResource<ICommand>("ApplyModuleTypeCommand");
        private ProcessSteps _highlightedStep;
        private string _moduleTypeText;
        private bool _isModuleApplied;
        /// <summary>
        /// Kept for ApplyModuleType; the constructor also uses it to subscribe to ErrorsReported.
        /// </summary>
        private IServiceInterface _service;

        public ProcessSteps HighlightedStep
        {
            get { return _highlightedStep; }
            private set
            {
                _highlightedStep = value;
                OnPropertyChanged(() => HighlightedStep);
            }
        }

        public string ModuleTypeText
        {
            get { return _moduleTypeText; }
            set
            {
                _moduleTypeText = value;
                OnPropertyChanged(() => ModuleTypeText);
            }
        }

        public bool IsModuleApplied
        {
            get { return _isModuleApplied; }
            set
            {
                _isModuleApplied = value;
                OnPropertyChanged(() => IsModuleApplied);
            }
        }

        public new item.FenriVo.Models.Parameters.Safety.SafetyModule Model { get { return (item.FenriVo.Models.Parameters.Safety.SafetyModule)base.Model; } }

        public bool IsWizardPage { get; set; }

        public SafetyModule(IServiceInterface service)
            : base(service.GetSafetyModule())
        {
            _service = service;
            Title = new TranslatedString("Title_SafetyModule");
            HelpSearchKey = "Help_SafetyModule";
            HelpResource = "SafetyModuleHelp";

            // Type changes update the label, while ErrorsReported drives IsModuleApplied and the
            // highlighted step.
            Model.Type.PropertyChanged += ModuleTypeChanged;
            _service.ErrorsReported += OnErrorsReported;

            InitializeCommandBindings();
        }

        private void InitializeCommandBindings()
        {
            CommandHandler.Register(ApplyModuleTypeCommand,
            delegate
            {
                // The command is enabled only while ConnectionStatus is exactly 1.
                return Model.ConnectionStatus.Value == 1;
            }, ApplyModuleType);
        }

        private void ApplyModuleType()
        {
            // Only asks the service; IsModuleApplied changes later, when an error report arrives.
            _service.ApplySafetyModule();
        }

        private void ModuleTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes matter; other notifications from Type are ignored.
            if (e.PropertyName.Equals("Value"))
            {
                // Any Type value other than these three leaves ModuleTypeText at its previous
                // text, or null if it was never set.
                if (Model.Type.Value == 0x4810)
                {
                    ModuleTypeText = "STO";
                }
                else if (Model.Type.Value == 0x4830)
                {
                    ModuleTypeText = "MOV";
                }
                else if (Model.Type.Value == 0x48FF)
                {
                    ModuleTypeText = "FBA";
                }
            }
        }

        private void OnErrorsReported(List<string> errorStrings)
        {
            // A single report whose code starts with "51-02" marks the module as not applied. An
            // empty list, or one without that prefix, counts as applied. Each report replaces the
            // previous verdict.
            bool wrongModule = errorStrings.Any(x => x.StartsWith("51-02"));

            IsModuleApplied = !wrongModule;
            // Runs after the flag is set because the step is read from IsModuleApplied.
            SetHighlightedStep();
        }

        /// <summary>
        /// Setting IsModuleApplied through its public setter does not call this, so HighlightedStep
        /// follows the flag only after an error report.
        /// </summary>
        private void SetHighlightedStep()
        {
            if (!IsModuleApplied)
            {
                HighlightedStep = ProcessSteps.ApplyModule;
            }
            else
            {
                HighlightedStep = ProcessSteps.Next;
            }
        }
    }    
}
