/*
 * Models one entry of a positioning table as a bindable object. Each setting sits in a backing
 * field, and its setter raises a change notification through the WpfModel base only when the
 * stored value actually differs. Index is fixed by the constructor and changed only through
 * SetIndex. Clone copies every backing field directly, and Equals compares that same set of
 * members plus Index, so a fresh clone equals its source unless some double holds NaN. GetHashCode
 * is constant, so hashing never depends on the mutable members.
 */
using System;
using item.FenriVo.Models.DataObjects;
using TriniDat.AFW.Shared;

namespace item.FenriVo.Models.Positioning;


[Serializable]
public class PositionData : WpfModel, IEquatable<PositionData>
{

    /// <summary>
    /// Assigned only by the constructor and SetIndex; outside code cannot set it, and no change
    /// notification is ever raised for it.
    /// </summary>
    public int Index { get; private set; }

    private double _position;
    public double Position
    {
        get => _position;
        set
        {
            // The left operand reads the old value before the assignment runs, so the field is
            // always overwritten but the notification fires only when old and new differ: 1.5 then
            // 1.5 stays silent, while 1.5 then 2.0 notifies. Because NaN never equals itself,
            // assigning NaN over NaN notifies every time, while -0.0 over 0.0 compares equal and
            // is stored silently. Every inline setter below follows this pattern.
            if (_position != (_position = value))
            {
                OnPropertyChanged(() => Position);
            }
        }
    }

    private PositionMode _mode;
    public PositionMode Mode
    {
        get => _mode;
        set
        {
            if (_mode != (_mode = value))
            {
                OnPropertyChanged(() => Mode);
            }
        }
    }

    private string _Name;
    public string Name
    {
        get => _Name;
        set
        {
            // Unlike the other setters, Name compares before assigning, with the same outcome;
            // string == compares content, so assigning an equal but distinct string instance
            // raises nothing and keeps the old reference.
            if (_Name != value)
            {
                _Name = value;
                OnPropertyChanged(() => Name);
            }
        }
    }

    private double _startDelay;
    public double StartDelay
    {
        get => _startDelay;
        set
        {
            if (_startDelay != (_startDelay = value))
            {
                OnPropertyChanged(() => StartDelay);
            }
        }
    }

    private double _acceleration;
    public double Acceleration
    {
        get => _acceleration;
        set
        {
            if (_acceleration != (_acceleration = value))
            {
                OnPropertyChanged(() => Acceleration);
            }
        }
    }

    private double _deceleration;
    public double Deceleration
    {
        get => _deceleration;
        set
        {
            if (_deceleration != (_deceleration = value))
            {
                OnPropertyChanged(() => Deceleration);
            }
        }
    }

    private double _drivingSpeed;
    public double DrivingSpeed
    {
        get => _drivingSpeed;
        set
        {
            if (_drivingSpeed != (_drivingSpeed = value))
            {
                OnPropertyChanged(() => DrivingSpeed);
            }
        }
    }

    private double _finalVelocity;
    public double FinalVelocity
    {
        get => _finalVelocity;
        set
        {
            if (_finalVelocity != (_finalVelocity = value))
            {
                OnPropertyChanged(() => FinalVelocity);
            }
        }
    }

    private double _positionTime;
    public double PositionTime
    {
        get => _positionTime;
        set
        {
            if (_positionTime != (_positionTime = value))
            {
                OnPropertyChanged(() => PositionTime);
            }
        }
    }

    private double _torqueControl;
    public double TorqueControl
    {
        get => _torqueControl;
        set
        {
            if (_torqueControl != (_torqueControl = value))
            {
                OnPropertyChanged(() => TorqueControl);
            }
        }
    }

    private bool _triggersDigitalOut;
    public bool TriggersDigitalOut
    {
        get => _triggersDigitalOut;
        set
        {
            if (_triggersDigitalOut != (_triggersDigitalOut = value))
            {
                OnPropertyChanged(() => TriggersDigitalOut);
            }
        }
    }

    private bool _hasLimitedTorque;
    public bool HasLimitedTorque
    {
        get => _hasLimitedTorque;
        set
        {
            if (_hasLimitedTorque != (_hasLimitedTorque = value))
            {
                OnPropertyChanged(() => HasLimitedTorque);
            }
        }
    }

    /// <summary>
    /// Stored and compared independently of HasLimitedTorque; the setter never looks at that flag,
    /// so a value set here is kept, cloned and compared even while the flag is false.
    /// </summary>
    private double _maximumTorque;
    public double MaximumTorque
    {
        get => _maximumTorque;
        set
        {
            if (_maximumTorque != (_maximumTorque = value))
            {
                OnPropertyChanged(() => MaximumTorque);
            }
        }
    }

    private double _toleranceTime;
    public double ToleranceTime
    {
        get => _toleranceTime;
        set
        {
            if (_toleranceTime != (_toleranceTime = value))
            {
                OnPropertyChanged(() => ToleranceTime);
            }
        }
    }

    private double _routeTrigger;
    public double RouteTrigger
    {
        get => _routeTrigger;
        set
        {
            if (_routeTrigger != (_routeTrigger = value))
            {
                OnPropertyChanged(() => RouteTrigger);
            }
        }
    }

    private double _timeTrigger;
    public double TimeTrigger
    {
        get => _timeTrigger;
        set
        {
            if (_timeTrigger != (_timeTrigger = value))
            {
                OnPropertyChanged(() => TimeTrigger);
            }
        }
    }

    /// <summary>
    /// IndexNext1 and IndexNext2 are plain auto-properties, so changing them raises no
    /// notification; because they are nullable, Equals treats null and 0 as different values.
    /// </summary>
    public int? IndexNext1 { get; set; }

    public int? IndexNext2 { get; set; }

    private SignalMode _signalModeStart;
    public SignalMode SignalModeStart
    {
        get => _signalModeStart;
        set
        {
            if (_signalModeStart != (_signalModeStart = value))
            {
                OnPropertyChanged(() => SignalModeStart);
            }
        }
    }

    private SignalMode _signalModeNext;
    public SignalMode SignalModeNext
    {
        get => _signalModeNext;
        set
        {
            if (_signalModeNext != (_signalModeNext = value))
            {
                OnPropertyChanged(() => SignalModeNext);
            }
        }
    }

    private SignalMode _signalModeStop;
    public SignalMode SignalModeStop
    {
        get => _signalModeStop;
        set
        {
            if (_signalModeStop != (_signalModeStop = value))
            {
                OnPropertyChanged(() => SignalModeStop);
            }
        }
    }

    private bool _IsTargetPositionFromAIN0;
    public bool IsTargetPositionFromAIN0
    {
        get => _IsTargetPositionFromAIN0;
        set
        {
            if (_IsTargetPositionFromAIN0 != (_IsTargetPositionFromAIN0 = value))
            {
                OnPropertyChanged(() => IsTargetPositionFromAIN0);
            }
        }
    }

    private bool _isStartingContinuously;
    public bool IsStartingContinuously
    {
        get => _isStartingContinuously;
        set
        {
            if (_isStartingContinuously != (_isStartingContinuously = value))
            {
                OnPropertyChanged(() => IsStartingContinuously);
            }
        }
    }

    private bool _isSamplingSynchronously;
    public bool IsSamplingSynchronously
    {
        get => _isSamplingSynchronously;
        set
        {
            if (_isSamplingSynchronously != (_isSamplingSynchronously = value))
            {
                OnPropertyChanged(() => IsSamplingSynchronously);
            }
        }
    }

    private bool _isBackwardMovementForbidden;

    public bool IsBackwardMovementForbidden
    {
        get => _isBackwardMovementForbidden;
        set
        {
            if (_isBackwardMovementForbidden != (_isBackwardMovementForbidden = value))
            {
                OnPropertyChanged(() => IsBackwardMovementForbidden);
            }
        }
    }

    private bool _isEndSwitchPosition;
    public bool IsEndSwitchPosition
    {
        get => _isEndSwitchPosition;
        set
        {
            if (_isEndSwitchPosition != (_isEndSwitchPosition = value))
            {
                OnPropertyChanged(() => IsEndSwitchPosition);
            }
        }
    }

    private bool _isEndSwitchIgnored;
    public bool IsEndSwitchIgnored
    {
        get => _isEndSwitchIgnored;
        set
        {
            if (_isEndSwitchIgnored != (_isEndSwitchIgnored = value))
            {
                OnPropertyChanged(() => IsEndSwitchIgnored);
            }
        }
    }

    private bool _isSynchronized;
    public bool IsSynchronized
    {
        get => _isSynchronized;
        // The only property that uses the base class Set helper instead of the inline
        // compare-and-notify pattern.
        set => Set(ref _isSynchronized, value);
    }

    /// <summary>
    /// The only constructor, so an index is always required; every other member starts at its
    /// type's default, including a null Name and null next indexes.
    /// </summary>
    public PositionData(int index)
    {
        Index = index;
    }

    /// <summary>
    /// Reassigns Index without raising a notification, so listeners are not told of the change;
    /// afterwards Equals no longer matches clones taken before the call.
    /// </summary>
    public void SetIndex(int index)
    {
        Index = index;
    }

    /// <summary>
    /// Passes Index through the constructor, then uses an object initializer that writes backing
    /// fields directly, so the copy raises no notifications while it is filled. It copies the same
    /// 28 members besides Index that Equals compares; for example, a source with Position 12.5 and
    /// a null Name yields a copy with 12.5 and a null Name that compares equal to it.
    /// </summary>
    public PositionData Clone()
    {
        return new PositionData(Index)
        {
            _position = _position,
            _mode = _mode,
            _Name = _Name,
            _startDelay = _startDelay,
            _acceleration = _acceleration,
            _deceleration = _deceleration,
            _drivingSpeed = _drivingSpeed,
            _finalVelocity = _finalVelocity,
            _positionTime = _positionTime,
            _torqueControl = _torqueControl,
            _triggersDigitalOut = _triggersDigitalOut,
            _hasLimitedTorque = _hasLimitedTorque,
            _maximumTorque = _maximumTorque,
            _toleranceTime = _toleranceTime,
            _routeTrigger = _routeTrigger,
            _timeTrigger = _timeTrigger,
            IndexNext1 = IndexNext1,
            IndexNext2 = IndexNext2,
            _signalModeStart = _signalModeStart,
            _signalModeNext = _signalModeNext,
            _signalModeStop = _signalModeStop,
            _IsTargetPositionFromAIN0 = _IsTargetPositionFromAIN0,
            _isStartingContinuously = _isStartingContinuously,
            _isSamplingSynchronously = _isSamplingSynchronously,
            _isBackwardMovementForbidden = _isBackwardMovementForbidden,
            _isEndSwitchPosition = _isEndSwitchPosition,
            _isEndSwitchIgnored = _isEndSwitchIgnored,
            _isSynchronized = _isSynchronized
        };
    }

    public bool Equals(PositionData? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        // All 29 members, Index included, must match exactly. A null Name is treated as the empty
        // string, so a null-named entry equals one named with an empty string. Doubles use ==, so
        // two entries that both hold NaN in the same field compare unequal even when one was
        // cloned from the other; only the reference check above still makes an instance equal to
        // itself. Next indexes match when both are null or both hold the same number.
        if (
            Index == other.Index
            && Position == other.Position
            && Mode == other.Mode
            && (Name ?? "") == (other.Name ?? "")
            && StartDelay == other.StartDelay
            && Acceleration == other.Acceleration
            && Deceleration == other.Deceleration
            && DrivingSpeed == other.DrivingSpeed
            && FinalVelocity == other.FinalVelocity
            && PositionTime == other.PositionTime
            && TorqueControl == other.TorqueControl
            && TriggersDigitalOut == other.TriggersDigitalOut
            && HasLimitedTorque == other.HasLimitedTorque
            && MaximumTorque == other.MaximumTorque
            && ToleranceTime == other.ToleranceTime
            && RouteTrigger == other.RouteTrigger
            && TimeTrigger == other.TimeTrigger
            && IndexNext1 == other.IndexNext1
            && IndexNext2 == other.IndexNext2
            && SignalModeStart == other.SignalModeStart
            && SignalModeNext == other.SignalModeNext
            && SignalModeStop == other.SignalModeStop
            && IsTargetPositionFromAIN0 == other.IsTargetPositionFromAIN0
            && IsStartingContinuously == other.IsStartingContinuously
            && IsSamplingSynchronously == other.IsSamplingSynchronously
            && IsBackwardMovementForbidden == other.IsBackwardMovementForbidden
            && IsEndSwitchPosition == other.IsEndSwitchPosition
            && IsEndSwitchIgnored == other.IsEndSwitchIgnored
            && IsSynchronized == other.IsSynchronized
        )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Object-typed entry point used by general collections; it runs cheap checks first and then
    /// narrows to the typed Equals.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        // Shortcut taken before the type check and the member comparison.
        if (this == obj)
        {
            return true;
        }

        // Requires an exact runtime type match, so an instance of a class derived from
        // PositionData never equals a plain PositionData, even with identical values; past this
        // check the as cast below always succeeds.
        if (GetType() != obj.GetType())
        {
            return false;
        }

        return Equals(obj as PositionData);
    }

    /// <summary>
    /// A constant hash stays consistent with Equals even though every compared member can change
    /// after the instance enters a HashSet or becomes a Dictionary key, so lookups still find it.
    /// In exchange, all instances share one bucket, and lookups fall back to calling Equals on each
    /// entry.
    /// </summary>
    public override int GetHashCode()
    {
        return 0;
    }
}
