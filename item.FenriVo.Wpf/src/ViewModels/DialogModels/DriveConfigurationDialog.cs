/*
 * Edits a drive's direction, safety distance and zero point, starting from the service's drive
 * configuration and the given motor settings. Through the OnPropertyChanged override, changing
 * SecurityDistance recomputes UsableDistance as the total travel minus twice the safety distance.
 * A change to direction, safety distance or usable distance recomputes NullPosition. On
 * confirmation, once the user accepts a movement warning, it saves the inverted-direction flag to
 * the motor settings, writes the zero point with the reference settings, then disables the
 * controller before closing. IsSaving is true while this runs.
 */
using System;
using System.Threading.Tasks;
using item.EvsaLin;
using item.FenriVo.Models;
using item.FenriVo.Services;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;
using item.FenriVo.Translation;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;
using static item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning.ReferenceDrive;

namespace item.FenriVo.Wpf.ViewModels.DialogModels
{
    public class DriveConfigurationDialog : DialogModel<DriveConfiguration>
    {
        private bool _isDirectionInverted;
        private double _nullPosition;
        private double _securityDistance;
        private double _securityDistanceMaximum;
        private double _usableDistance;
        private bool _isPositive;
        private string _usableText;
        private bool _isSaving;

        /// <summary>
        /// Service used to read the drive configuration, save the zero point and disable the
        /// controller.
        /// </summary>
        private readonly IServiceInterface _service;

        public MotorSettings MotorSettings { get; private set; }

        public bool IsDirectionInverted
        {
            get => _isDirectionInverted;
            set
            {
                if (_isDirectionInverted != value)
                {
                    _isDirectionInverted = value;
                    OnPropertyChanged(() => IsDirectionInverted);
                }
            }
        }

        public double NullPosition
        {
            get => _nullPosition;
            set
            {
                if (_nullPosition != value)
                {
                    _nullPosition = value;
                    OnPropertyChanged(() => NullPosition);
                }
            }
        }

        public double SecurityDistance
        {
            get => _securityDistance;
            set
            {
                if (_securityDistance != value)
                {
                    _securityDistance = value;
                    OnPropertyChanged(() => SecurityDistance);
                }
            }
        }

        public double SecurityDistanceMaximum
        {
            get => _securityDistanceMaximum;
            set
            {
                if (_securityDistanceMaximum != value)
                {
                    _securityDistanceMaximum = value;
                    OnPropertyChanged(() => SecurityDistanceMaximum);
                }
            }
        }

        public double UsableDistance
        {
            get => _usableDistance;
            set
            {
                if (_usableDistance != value)
                {
                    _usableDistance = value;
                    OnPropertyChanged(() => UsableDistance);
                }
            }
        }

        public bool IsPositive
        {
            get => _isPositive;
            set
            {
                if (_isPositive != value)
                {
                    _isPositive = value;
                    OnPropertyChanged(() => IsPositive);
                }
            }
        }

        public string UsableText
        {
            get => _usableText;
            private set { _usableText = value; OnPropertyChanged(() => UsableText); }
        }

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                if (_isSaving != value)
                {
                    _isSaving = value;
                    OnPropertyChanged(() => IsSaving);
                }
            }
        }

        /// <summary>
        /// Order matters here: IsPositive must be known before CalculateNullPosition. Setting
        /// SecurityDistance first derives UsableDistance from TotalDistance, and the final
        /// assignment then replaces it with the model's stored usable distance, so NullPosition is
        /// recalculated once more.
        /// </summary>
        public DriveConfigurationDialog(IServiceInterface service, MotorSettings motorSettings) : base(service.GetDriveConfiguration())
        {
            _service = service;

            MotorSettings = motorSettings;
            IsDirectionInverted = motorSettings.IsDirectionInverted;

            Title = new TranslatedString("Title_DriveConfiguration");
            SetCurrentLimitSwitch();
            IsPositive = ((ReferenceMethod)Model.ReferenceMethod.Value).IsPositive();
            CalculateNullPosition();
            SecurityDistance = base.Model.SecurityDistance.Value;
            // Half the total travel minus 5: TotalDistance 500 gives 245, and at that maximum the
            // usable distance left is 500 - 2 * 245 = 10.
            SecurityDistanceMaximum = (base.Model.TotalDistance.Value / 2) - 5;
            UsableDistance = base.Model.UsableDistance.Value;
        }

        /// <summary>
        /// Nothing is saved if the movement warning is declined. The three awaits run in sequence;
        /// if one throws, the later ones are skipped and base.OnDialogConfirmed is not reached.
        /// </summary>
        protected override async void OnDialogConfirmed()
        {
            if (Application.ShowMovementWarning() == MessageResult.Accept)
            {
                try
                {
                    IsSaving = true;
                    await SaveMotorSettings();
                    await SaveZeroPoint();
                    await _service.DisableController();
                    base.OnDialogConfirmed();
                }
                catch (Exception)
                {
                    // The dialog stays open so the user can try again.
                }
                finally
                {
                    IsSaving = false;
                }
            }
        }

        private async Task SaveMotorSettings()
        {
            MotorSettings.IsDirectionInverted = IsDirectionInverted;
            await MotorSettings.SaveConfiguration();
        }

        private async Task SaveZeroPoint()
        {
            var referenceMethod = (ReferenceMethod)Model.ReferenceMethod.Value;
            // The reference method comes from the model, but its direction flag is replaced with
            // the dialog's IsPositive before conversion to the controller's format.
            var referenceSettings = new ReferenceSettings(referenceMethod)
            {
                IsPositive = IsPositive
            };

            // Save the new NULL position and reference settings
            await _service.SetZeroPoint(NullPosition, referenceSettings.ToControllerReferenceMethod(), true);
        }

        /// <summary>
        /// Chooses the usable-distance label: one text when the model reports a nonzero current
        /// limit switch, another when it is zero.
        /// </summary>
        private void SetCurrentLimitSwitch()
        {
            if (Model.CurrentLimitSwitch.Value != 0)
            {
                UsableText = TranslationEngine.Engine.TranslateString("Label_UsableSwitch");
            }
            else
            {
                UsableText = TranslationEngine.Engine.TranslateString("Label_UsableNoSwitch");
            }
        }

        /// <summary>
        /// The negative case is the offset minus the safety distance. The positive case puts zero
        /// beyond the usable range: offset plus usable distance plus safety distance.
        /// </summary>
        private void CalculateNullPosition()
        {
            // With offset 100, usable distance 480 and safety distance 10, the positive case gives
            // 100 + 480 + 10 = 590 and the negative case gives 100 - 10 = 90.
            if (IsPositive)
                NullPosition = Model.OffsetPosition.Value + UsableDistance + SecurityDistance;

            else
                NullPosition = Model.OffsetPosition.Value - SecurityDistance;
        }

        /// <summary>
        /// This override passes every property change of this dialog on to the base notification.
        /// </summary>
        protected override void OnPropertyChanged(PropertyName property)
        {
            // For example, TotalDistance 500 and SecurityDistance 20 give UsableDistance 460; that
            // assignment raises its own change notification.
            if (property.Name == nameof(SecurityDistance))
            {
                UsableDistance = Model.TotalDistance.Value - (SecurityDistance * 2);
            }

            // This runs after the usable distance update above, so NullPosition uses the new
            // value.
            if (property.Name == nameof(IsPositive) || property.Name == nameof(SecurityDistance) || property.Name == nameof(UsableDistance))
            {
                CalculateNullPosition();
            }

            base.OnPropertyChanged(property);
        }
    }
}
