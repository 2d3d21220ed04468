namespace item.FenriVo.Models.InitialOperation;

public enum CalibrationState
{
    Idle,
    InProgress,
    Aborted,
    Finalized
}

/// <summary>
/// Values of the controller's movement status (MOVS).
/// </summary>
public enum MovementStatus
{
    None = 0,
    GeneratorActive = 1,
    Finished = 2,
    Aborted = 3,
    Failed = 4,
    OperationEnabledNotReferenced = 7,
    OperationEnabledNotHoming = 8
}
