/*
 * Backs the test-drive page: it sends movement commands to the drive through the service and edits
 * the parameters of a reversing run. Position, jog, speed and torque commands are enabled only
 * while ConnectionStatus is 1, and only the position move passes page values. The reversing
 * parameters mirror slot 261 of the model's speed, acceleration and deceleration tables plus
 * RevDistance. From them the page derives times, a minimum distance and a maximum speed. Model
 * changes arrive through RefreshValues and user edits through the OnPropertyChanged override, and
 * _isRefreshing keeps either from cascading into the other.
 */
using System;
using System.Windows.Input;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;
using System.ComponentModel;
using TriniDat.AFW.Shared;
using item.FenriVo.Models.DataObjects;
using item.EvsaLin;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
    public class TestDrive : FunctionalPage
    {
        private bool _isConnected = false;
        private bool _isLimitMomentum = false;
        private double _TargetPosition = 0;
        /// <summary>
        /// Default speed; when a linear unit arrives, ProductDataChanged caps the unit's ident
        /// speed at this same 100.
        /// </summary>
        private double _Speed = 100;
        /// <summary>
        /// Default acceleration; ProductDataChanged caps the unit's maximum acceleration at this
        /// same 3000.
        /// </summary>
        private double _Acceleration = 3000;
        /// <summary>
        /// The reversion fields start at 0. While all of them are 0, double arithmetic gives NaN
        /// for the times and MinimumDistance (0/0, and 0 times infinity) and 0 for MaximumSpeed.
        /// </summary>
        private double _reversionAcceleration = 0;
        private double _reversionDeceleration = 0;
        private double _reversionDistance = 0;
        private double _reversionSpeed = 0;
        private double _minimumAcceleration = 0;
        private double _minimumDeceleration = 0;
        private double _minimalDistance = 0;
        private double _maximumSpeed = 0;
        private double _accelerationTime = 0;
        private double _decelerationTime = 0;
        /// <summary>
        /// Set while a refresh, a cascade or the reversing start is running. While it is set,
        /// OnPropertyChanged only raises the event and RefreshValues does nothing, which stops the
        /// derived-value setters from recursing into each other.
        /// </summary>
        private bool _isRefreshing = false;

        /// <summary>
        /// Passed by IOC
        /// </summary>
        private IServiceInterface _service;

        /// <summary>
        /// Resolved once per type and shared by every instance; InitializeCommandBindings attaches
        /// this instance's handlers.
        /// </summary>
        private static readonly ICommand TestDriveStartCommand = GetResource<ICommand>("TestDriveStartCommand");
        private static readonly ICommand TestDriveStopCommand = GetResource<ICommand>("TestDriveStopCommand");
        private static readonly ICommand TestDriveJogForwardCommand = GetResource<ICommand>("TestDriveJogForwardCommand");
        private static readonly ICommand TestDriveJogBackwardCommand = GetResource<ICommand>("TestDriveJogBackwardCommand");
        private static readonly ICommand TestDriveSpeedForwardCommand = GetResource<ICommand>("TestDriveSpeedForwardCommand");
        private static readonly ICommand TestDriveSpeedBackwardCommand = GetResource<ICommand>("TestDriveSpeedBackwardCommand");
        private static readonly ICommand TestDriveTorqueForwardCommand = GetResource<ICommand>("TestDriveTorqueForwardCommand");
        private static readonly ICommand TestDriveTorqueBackwardCommand = GetResource<ICommand>("TestDriveTorqueBackwardCommand");
        private static readonly ICommand TestDriveTorqueStartForwardCommand = GetResource<ICommand>("TestDriveTorqueStartForwardCommand");
        private static readonly ICommand TestDriveTorqueStartBackwardCommand = GetResource<ICommand>("TestDriveTorqueStartBackwardCommand");

        private static readonly ICommand RevGeneratorStartCommand = GetResource<ICommand>("RevGeneratorStartCommand");
        private static readonly ICommand RevGeneratorStopCommand = GetResource<ICommand>("RevGeneratorStopCommand");

        /// <summary>
        /// Updated by ConnectionStatusChanged to mirror ConnectionStatus == 1.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                OnPropertyChanged(() => IsConnected);
            }
        }

        public bool IsLimitMomentum
        {
            get => _isLimitMomentum;
            set
            {
                _isLimitMomentum = value;
                OnPropertyChanged(() => IsLimitMomentum);
            }
        }

        /// <summary>
        /// Read only by TestDriveStart, together with Speed and Acceleration.
        /// </summary>
        public double TargetPosition
        {
            get { return _TargetPosition; }
            set
            { 
                _TargetPosition = value; 
                OnPropertyChanged(() => TargetPosition);
            }
        }

        public double Speed
        {
            get => _Speed;
            set
            {
                _Speed = value;
                OnPropertyChanged(() => Speed);
            }
        }

        public double Acceleration
        {
            get => _Acceleration;
            set
            {
                _Acceleration = value;
                OnPropertyChanged(() => Acceleration);
            }
        }

        /// <summary>
        /// Setting any of the four reversion inputs outside a refresh runs the recomputation in
        /// OnPropertyChanged before the event is raised.
        /// </summary>
        public double ReversionAcceleration
        {
            get => _reversionAcceleration;
            set
            {
                _reversionAcceleration = value;
                OnPropertyChanged(() => ReversionAcceleration);
            }
        }

        public double ReversionDeceleration
        {
            get => _reversionDeceleration;
            set
            {
                _reversionDeceleration = value;
                OnPropertyChanged(() => ReversionDeceleration);
            }
        }

        public double ReversionDistance
        {
            get => _reversionDistance;
            set
            {
                _reversionDistance = value;
                OnPropertyChanged(() => ReversionDistance);
            }
        }

        public double ReversionSpeed
        {
            get => _reversionSpeed;
            set
            {
                _reversionSpeed = value;
                OnPropertyChanged(() => ReversionSpeed);
            }
        }

        /// <summary>
        /// MinimumAcceleration and MinimumDeceleration are not touched by any refresh in this
        /// class; the other derived values below are.
        /// </summary>
        public double MinimumAcceleration
        {
            get => _minimumAcceleration;
            set
            {
                _minimumAcceleration = value;
                OnPropertyChanged(() => MinimumAcceleration);
            }
        }

        public double MinimumDeceleration
        {
            get => _minimumDeceleration;
            set
            {
                _minimumDeceleration = value;
                OnPropertyChanged(() => MinimumDeceleration);
            }        
        }

        /// <summary>
        /// Recomputed by RefreshMinimumDistance, which raises ReversionDistance to it when needed.
        /// </summary>
        public double MinimumDistance 
        {
            get => _minimalDistance;
            set
            {
                _minimalDistance = value;
                OnPropertyChanged(() => MinimumDistance);
            }
        }

        /// <summary>
        /// Recomputed by RefreshMaximumSpeed, which lowers ReversionSpeed to it when needed.
        /// </summary>
        public double MaximumSpeed
        {
            get => _maximumSpeed;
            set
            {
                _maximumSpeed = value;
                OnPropertyChanged(() => MaximumSpeed);
            }
        }

        /// <summary>
        /// AccelerationTime and DecelerationTime follow ReversionSpeed and the two rates through
        /// RefreshReversionTimes.
        /// </summary>
        public double AccelerationTime
        {
            get => _accelerationTime;
            set
            {
                _accelerationTime = value;
                OnPropertyChanged(() => AccelerationTime);
            }        
        }

        public double DecelerationTime
        {
            get => _decelerationTime;
            set
            {
                _decelerationTime = value;
                OnPropertyChanged(() => DecelerationTime);
            }
        }

        /// <summary>
        /// Returns the underlying Model object as Model type.
        /// </summary>
        public new item.FenriVo.Models.Positioning.TestDrive Model
        {
            get
            {
                return (item.FenriVo.Models.Positioning.TestDrive) base.Model;
            }
        }

        /// <summary>
        /// Initialize the TestDrive behaviour, especially command handling and title.
        /// </summary>
        public TestDrive(IServiceInterface service)
            : base(service.GetTestDrive())
        {
            _service = service;
            Title = new TranslatedString("Title_TestDrive"); 
            HelpSearchKey = "Help_TestDrive";
            HelpResource = "PositioningTestDriveHelp";

            InitializeCommandBindings();

            // ProductData and ConnectionStatus feed Speed, Acceleration and IsConnected. The
            // remaining four subscriptions all lead to RefreshValues.
            Model.ProductData.PropertyChanged += new PropertyChangedEventHandler(ProductDataChanged);
            Model.ConnectionStatus.PropertyChanged += new PropertyChangedEventHandler(ConnectionStatusChanged);
            Model.RevDistance.PropertyChanged += OnModelPropertyChanged;
            // OnValueIndexChanged ignores every index except 261.
            Model.PositionSpeed.IndexChanged += OnValueIndexChanged;
            Model.PositionAcceleration.IndexChanged += OnValueIndexChanged;
            Model.PositionDeceleration.IndexChanged += OnValueIndexChanged;
        }

        private void ProductDataChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LinearUnit")
            {
                // With no linear unit, Speed and Acceleration keep their current values.
                if (Model.ProductData.LinearUnit != null)
                {
                    // Example: an ident speed of 80 gives Speed 80, and one of 150 gives 100.
                    // Acceleration is capped at 3000 the same way.
                    Speed = Math.Min(100, Model.ProductData.LinearUnit.LinearIdentSpeed);
                    Acceleration = Math.Min(3000, Model.ProductData.LinearUnit.MaximumAcceleration);
                }
            }
        }

        private void ConnectionStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of ConnectionStatus.Value updates IsConnected.
            if (e.PropertyEquals(() => Model.ConnectionStatus.Value))
            {
                IsConnected = Model.ConnectionStatus.Value == 1;
            }
        }

        private void InitializeCommandBindings()
        {
            CommandHandler.Register(TestDriveStartCommand,
                delegate
                {
                    // Each movement command registered below uses this same gate: enabled only
                    // while ConnectionStatus is exactly 1.
                    return Model.ConnectionStatus.Value == 1;
                }, TestDriveStart);

            CommandHandler.Register(TestDriveStopCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveStop);

            CommandHandler.Register(TestDriveJogForwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveJogForward);

            CommandHandler.Register(TestDriveJogBackwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveJogBackward);

            CommandHandler.Register(TestDriveSpeedForwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveSpeedForward);

            CommandHandler.Register(TestDriveSpeedBackwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveSpeedBackward);

            CommandHandler.Register(TestDriveTorqueForwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveTorqueForward);

            CommandHandler.Register(TestDriveTorqueBackwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveTorqueBackward);

            CommandHandler.Register(TestDriveTorqueStartForwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveTorqueStartForward);

            CommandHandler.Register(TestDriveTorqueStartBackwardCommand,
                 delegate
                 {
                     return Model.ConnectionStatus.Value == 1;
                 }, TestDriveTorqueStartBackward);

            // The two reversing commands are registered without the connection check the others
            // use.
            CommandHandler.Register(RevGeneratorStartCommand, RevGeneratorStart);
            CommandHandler.Register(RevGeneratorStopCommand, RevGeneratorStop);
        }

        #region helpers

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields "Value", so this reacts to any Value change of RevDistance.
            if (e.PropertyName == nameof(Model.RevDistance.Value))
            {
                RefreshValues();
            }
        }

        private void OnValueIndexChanged(object sender, IndexChangedEventArgs e)
        {
            // 261 is the slot that ApplyReversionSettings writes and RefreshReversionSettings
            // reads in all three tables.
            if (e.Index == 261)
            {
                RefreshValues();
            }
        }

        /// <summary>
        /// Reads the reversing inputs from the model, then recomputes the times, the minimum
        /// distance (which may raise ReversionDistance) and the maximum speed (which may lower
        /// ReversionSpeed). Adjusted values stay on the page and reach the model only in
        /// RevGeneratorStart.
        /// </summary>
        private void RefreshValues()
        {
            // A call that arrives while the flag is held is dropped, not queued.
            if (!_isRefreshing)
            {
                // With the flag set, each setter below only raises its event, so the steps run
                // once, in this order.
                _isRefreshing = true;
                RefreshReversionSettings();
                RefreshReversionTimes();
                RefreshMinimumDistance();
                RefreshMaximumSpeed();
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// Handles user edits of the four reversing inputs: it recomputes what depends on the
        /// edited input, then raises the event for that property. Setters called during the
        /// recomputation re-enter here with the flag set and only raise their own events.
        /// </summary>
        protected override void OnPropertyChanged(PropertyName property)
        {
            if (_isRefreshing)
            {
                base.OnPropertyChanged(property);
                return;
            }

            _isRefreshing = true;
            // Acceleration and deceleration enter both formulas and the times, so all three are
            // recomputed.
            if (property.Equals(() => ReversionAcceleration))
            {
                RefreshMinimumDistance();
                RefreshMaximumSpeed();
                RefreshReversionTimes();
            }

            if (property.Equals(() => ReversionDeceleration))
            {
                RefreshMinimumDistance();
                RefreshMaximumSpeed();
                RefreshReversionTimes();
            }

            // A new distance changes the speed limit, which may clamp ReversionSpeed; the times
            // then follow the possibly clamped speed.
            if (property.Equals(() => ReversionDistance))
            {
                RefreshMaximumSpeed();
                RefreshReversionTimes();
            }

            // A new speed changes the required distance, which may raise ReversionDistance.
            // MaximumSpeed is not recomputed on this path.
            if (property.Equals(() => ReversionSpeed))
            {
                RefreshMinimumDistance();
                RefreshReversionTimes();
            }
            // Cleared before the edited property's event is raised, so the next edit is processed
            // again.
            _isRefreshing = false;

            base.OnPropertyChanged(property);
        }

        private void ApplyReversionSettings()
        {
            // Writes the page values into the same slot 261 and RevDistance that
            // RefreshReversionSettings reads. The caller holds _isRefreshing, so any model
            // notifications these writes cause reach RefreshValues and are skipped.
            Model.PositionAcceleration.Values[261] = ReversionAcceleration;
            Model.PositionDeceleration.Values[261] = ReversionDeceleration;
            Model.PositionSpeed.Values[261] = ReversionSpeed;
            Model.RevDistance.Value = ReversionDistance;
        }

        private void RefreshReversionSettings()
        {
            // Runs with _isRefreshing set, so these setters do not trigger the recomputation in
            // OnPropertyChanged.
            ReversionAcceleration = Model.PositionAcceleration.Values[261];
            ReversionDeceleration = Model.PositionDeceleration.Values[261];
            ReversionSpeed = Model.PositionSpeed.Values[261];
            ReversionDistance = Model.RevDistance.Value;
        }

        private void RefreshReversionTimes()
        {
            // Speed divided by the rate, times 100. Example: speed 50 at acceleration 1000 gives
            // 5. With a rate of 0 the double division gives infinity, or NaN when the speed is
            // also 0.
            AccelerationTime = ReversionSpeed / ReversionAcceleration * 100;
            DecelerationTime = ReversionSpeed / ReversionDeceleration * 100;
        }

        private void RefreshMaximumSpeed()
        {
            // Solves the minimum-distance formula for speed: v = sqrt(2d / (1/a + 1/b)). Example:
            // with d = 100 and a = b = 1000, 1/a + 1/b = 0.002 and 200 / 0.002 = 100000, so
            // MaximumSpeed is about 316.2.
            MaximumSpeed = Math.Sqrt(2 * ReversionDistance / (1 / ReversionAcceleration + 1 / ReversionDeceleration));

            // ReversionSpeed is lowered to the limit but never raised.
            if (ReversionSpeed > MaximumSpeed)
            {
                ReversionSpeed = MaximumSpeed;
            }
        }

        private void RefreshMinimumDistance()
        {
            // Shortest distance that still reaches ReversionSpeed and stops again,
            // d = v^2 / 2 * (1/a + 1/b); a shorter distance is raised to it below.
            MinimumDistance = 0.5 * Math.Pow(ReversionSpeed, 2) * (1 / ReversionAcceleration + 1 / ReversionDeceleration);

            // Example: speed 50 with a = b = 1000 gives 0.5 * 2500 * 0.002 = 2.5, so a distance of
            // 1 becomes 2.5; a longer distance is kept.
            if (ReversionDistance < MinimumDistance)
            {
                ReversionDistance = MinimumDistance;
            }
        }

        #endregion

        #region command handling

        /// <summary>
        /// Holding the flag keeps the model writes and the time setters from starting RefreshValues
        /// or the OnPropertyChanged recomputation.
        /// </summary>
        private void RevGeneratorStart()
        {
            _isRefreshing = true;
            ApplyReversionSettings();
            RefreshReversionTimes();
            _isRefreshing = false;

            // Sent after the values are in the model; the command itself carries only zeros.
            _service.SendMovementCommand(MovementMode.StartReversingProcess, 0, 0, 0, true);
        }

        private void RevGeneratorStop()
        {
            _service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
        }

        /// <summary>
        /// The only command that passes page values: target position, speed and acceleration.
        /// </summary>
        private void TestDriveStart()
        {
            _service.SendMovementCommand(MovementMode.MoveToPosition, TargetPosition, Speed, Acceleration, true);
        }

        /// <summary>
        /// Sends the same NormalStop as RevGeneratorStop and the calibration cancel on the
        /// safety-parameters page.
        /// </summary>
        private void TestDriveStop()
        {
            _service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
        }

        private void TestDriveJogForward()
        {
            // Like the handlers below, this differs from its siblings only in the MovementMode it
            // sends; all numeric arguments are 0.
            _service.SendMovementCommand(MovementMode.JogForward, 0, 0, 0, true);
        }

        private void TestDriveJogBackward()
        {
            _service.SendMovementCommand(MovementMode.JogBackwards, 0, 0, 0, true);
        }

        private void TestDriveSpeedForward()
        {
            _service.SendMovementCommand(MovementMode.MoveRPMForward, 0, 0, 0, true);
        }

        private void TestDriveSpeedBackward()
        {
            _service.SendMovementCommand(MovementMode.MoveRPMBackwards, 0, 0, 0, true);
        }

        private void TestDriveTorqueForward()
        {
            _service.SendMovementCommand(MovementMode.MoveTorqueForward, 0, 0, 0, true);
        }

        private void TestDriveTorqueBackward()
        {
            _service.SendMovementCommand(MovementMode.MoveTorqueBackwards, 0, 0, 0, true);
        }

        private void TestDriveTorqueStartForward()
        {
            _service.SendMovementCommand(MovementMode.MoveForward, 0, 0, 0, true);
        }

        private void TestDriveTorqueStartBackward()
        {
            _service.SendMovementCommand(MovementMode.MoveBackwards, 0, 0, 0, true);
        }

        #endregion
    }
}
