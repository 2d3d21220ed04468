/*
 * Runs the safety-parameters page, letting the user start an extents calibration or cancel it
 * through the service's movement commands. The two commands are gated on the model's
 * MovementStatus in opposite ways, so at most one is enabled at a time. The constructor registers
 * them and then subscribes one handler to both Movement and MovementStatus. That handler
 * recomputes IsRegulationInProgress whenever either Value changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using item.FenriVo.Models.Parameters.Safety;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;
using item.EvsaLin;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.Safety
{
    public class SafetyParameters : FunctionalPage
    {
        /// <summary>
        /// Bound to the resource key "CancelAutomaticRegulationCommand"; its handler is
        /// CancelCalibration.
        /// </summary>
        private static readonly ICommand CancelRegulationCommand = GetResource<ICommand>("CancelAutomaticRegulationCommand");
        private static readonly ICommand StartDeviceCalibrationCommand = GetResource<ICommand>("StartDeviceCalibrationCommand");
        private IServiceInterface _service;
        private bool _isRegulationInProgress;

        public bool IsRegulationInProgress
        {
            get { return _isRegulationInProgress; }
            set
            {
                _isRegulationInProgress = value;
                OnPropertyChanged(() => IsRegulationInProgress);
            }
        }

        public new item.FenriVo.Models.Parameters.Safety.SafetyParameters Model { get { return (item.FenriVo.Models.Parameters.Safety.SafetyParameters)base.Model; } }

        public SafetyParameters(IServiceInterface service) 
            : base(service.GetSafetyParameters())
        {
            Title = new TranslatedString("Title_SafetyParameters");
            HelpSearchKey = "Help_SafetyParameters";
            HelpResource = "SafetyParametersHelp";
            _service = service;

            InitializeCommandBindings();

            // Both sources share one handler because the flag depends on both values.
            Model.Movement.PropertyChanged += OnMovementStatusChanged;
            Model.MovementStatus.PropertyChanged += OnMovementStatusChanged;
        }

        private void InitializeCommandBindings()
      {
         CommandHandler.Register(StartDeviceCalibrationCommand,
         delegate
         {
             // Start is enabled whenever MovementStatus is not 1; cancel is enabled exactly when
             // it is 1.
             return Model.MovementStatus.Value != 1;
         }, delegate
         {
             StartExtentsCalibration();
         });

         CommandHandler.Register(CancelRegulationCommand,
         delegate
         {
             return Model.MovementStatus.Value == 1;
         }, delegate
         {
             CancelCalibration();
         });
      }

        private void StartExtentsCalibration()
        {
            // If the user does not accept the warning, nothing is sent.
            if (Application.ShowMovementWarning() == MessageResult.Accept)
            {
               // Only the mode carries meaning here; position, speed and acceleration are all
               // passed as 0.
               _service.SendMovementCommand(MovementMode.CalibrateExtents, 0, 0, 0, true);
            }
        }

        /// <summary>
        /// Public, so it can be called directly as well as through the cancel command. It sends the
        /// same NormalStop that the test-drive stop handlers use.
        /// </summary>
        public void CancelCalibration()
        {
           _service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
        }

        private void OnMovementStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Value"))
            {
                // True only when Movement is 2 and MovementStatus is 1. For example, Movement 2
                // with status 0, or Movement 1 with status 1, gives false.
                IsRegulationInProgress = Model.Movement.Value == 2 && Model.MovementStatus.Value == 1;
            }
        }
    }
}
