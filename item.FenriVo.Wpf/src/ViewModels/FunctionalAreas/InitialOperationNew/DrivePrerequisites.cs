/*
 * Works out from live device data which drive prerequisite is still unmet and exposes the first
 * failing one as CurrentCheck. The constructor subscribes one handler to six model values and
 * evaluates once, so CurrentCheck and IsValidated are current from the start. Every value change
 * runs the evaluation again and asks WPF to re-query command availability. The checks run in a
 * fixed priority, and IsValidated is true only when all of them pass.
 */
using item.FenriVo.Services;
using System;
using System.ComponentModel;
using TriniDat.AFW.Wpf;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Translation;
using System.Windows.Input;
using item.FenriVo.Models.InitialOperationNew;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew
{
    public class DrivePrerequisites : ViewModel<Models.InitialOperationNew.DrivePrerequisites>
    {
        #region Attributes
        private readonly IServiceInterface _service;

        private CheckState _currentCheck;
        private bool _isValidated;
        #endregion

        #region Constructor
        public DrivePrerequisites(IServiceInterface service) : base(service.GetDrivePrerequisites())
        {
            _service = service;

            Model.StatusWord.PropertyChanged += CheckPropertyChanged;
            Model.ControllerLockStatus.PropertyChanged += CheckPropertyChanged;
            Model.DigitalInputs.PropertyChanged += CheckPropertyChanged;
            Model.FsmType.PropertyChanged += CheckPropertyChanged;
            Model.FsmStatus.PropertyChanged += CheckPropertyChanged;
            Model.FsmInputs.PropertyChanged += CheckPropertyChanged;

            // Evaluates the checks against the current device data.
            RefreshCheckState();

        }
        #endregion

        #region Properties
        public CheckState CurrentCheck
        {
            get { return _currentCheck; }
            private set
            {
                Set(ref _currentCheck, value);
            }
        }

        public bool IsValidated
        {
            get { return _isValidated; }
            private set
            {
                Set(ref _isValidated, value);
            }
        } 
        #endregion

        #region Methods
        private void RefreshCheckState()
        {

            // The first matching branch wins. For example, with bit 16 of the lock status set, the
            // result is IntermediateCircuitVoltage even if digital inputs are also missing.
            if (Model.ControllerLockStatus.Values[16])
            {
                CurrentCheck = CheckState.IntermediateCircuitVoltage;
            }
            else if (!Model.FsmStatus.Values[15] &&
                    (!Model.FsmInputs.Values[3] || !Model.FsmInputs.Values[4]) &&
                    Model.FsmType.Value == 18448)
            {
                // Reached only when FsmStatus bit 15 is clear, at least one of FsmInputs bits 3
                // and 4 is clear, and FsmType equals 18448; any other FsmType skips this check.
                CurrentCheck = CheckState.SafetyCircuit;
            }
            // DIN4 and DIN5 are only relevant if the connected controller requires them.
            else if (Model.ProductData.Controller != null && !Model.DigitalInputs.Values[5] && Model.ProductData.Controller.RequiresDin4)
            {
                // Input bit 5 is tested together with RequiresDin4, and bit 6 together with
                // RequiresDin5. Without a controller in the product data, both checks are skipped
                // and the result can be Ok.
                CurrentCheck = CheckState.PowerStageEnabling;
            }
            else if (Model.ProductData.Controller != null && !Model.DigitalInputs.Values[6] && Model.ProductData.Controller.RequiresDin5)
            {
                CurrentCheck = CheckState.ControllerEnabling;
            }
            else
            {
                CurrentCheck = CheckState.Ok;
            }
            IsValidated = (CurrentCheck == CheckState.Ok);
        }

        private void CheckPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyEquals compares the name only, and every value change raises Values, so a
            // change of any subscribed value refreshes the checks.
            if (e.PropertyEquals(() => Model.DigitalInputs.Values))
            {
                RefreshCheckState();
                // Commands whose CanExecute reads this device data, such as the extent calibration
                // start command, are re-evaluated after the checks change.
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion


        #region CheckState Enum
        /// <summary>
        /// Members appear in the same priority order in which RefreshCheckState tests them, ending
        /// with Ok when nothing is unmet.
        /// </summary>
        public enum CheckState
        {
            IntermediateCircuitVoltage,
            SafetyCircuit,
            PowerStageEnabling,
            ControllerEnabling,
            Ok
        }
        #endregion
    }
}
