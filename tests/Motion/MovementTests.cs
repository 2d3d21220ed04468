/*
 * Tests movement commands: refusal without enable or reference along with the matching
 * MovementStatus, referencing followed by moves to a position and a waypoint, and an emergency
 * stop ending a jog.
 */
using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

public class MovementTests : DriveFixture
{
    double Pos => Core.GetComObjectValue<double>(ComObjectType.POSACTUAL);

    [Fact]
    public void RefusedWithoutEnableOrReference()
    {
        Assert.Equal(LogErrorCodes.ControllerNotEnabled, Core.SendMovementCommandToController(MovementMode.JogForward));
        Assert.Equal(MovementStatus.NOENABLE, Core.MovementStatus);
        // Still not enabled, MoveToPosition reports the missing reference, not the missing enable.
        Assert.Equal(LogErrorCodes.NoReferencePosition, Core.SendMovementCommandToController(MovementMode.MoveToPosition, 1));
        Assert.Equal(MovementStatus.NOREFERENCE, Core.MovementStatus);
    }

    [Fact]
    public void ReferencesThenMovesToPositionAndWaypoint()
    {
        bool referenced = false;
        // The |= keeps the flag set once any status event reports referenced; later events cannot
        // clear it.
        Core.StatusChanged += (_, e) => referenced |= e.IlmuReferenced;
        Assert.Equal(LogErrorCodes.OK, Core.SendDeviceCommandToController(IlmuCmd.EnableController));
        Assert.Equal(LogErrorCodes.OK, Core.SendMovementCommandToController(MovementMode.StartReferencingProcess));
        // The call returns after the move, so the position can be checked right away within 2
        // decimal places.
        Assert.Equal(LogErrorCodes.OK, Core.SendMovementCommandToController(MovementMode.MoveToPosition, 2, 100, 1000));
        Assert.Equal(2, Pos, 2);
        // Entry 3 gets target 1. The waypoint move to it is awaited with SpinUntil instead of
        // being checked at once.
        Assert.Equal(LogErrorCodes.OK, Core.SetPosition(3, PositioningMode.PosReplace, 1, 100, 1000));
        Assert.Equal(LogErrorCodes.OK, Core.SendMovementCommandToController(MovementMode.MoveToWaypoint, 3));
        Assert.True(SpinWait.SpinUntil(() => Math.Abs(Pos - 1) < 0.01, 3000));
        Thread.Sleep(300);
        Assert.True(referenced);
    }

    [Fact]
    public void EmergencyStopEndsAJog()
    {
        Assert.Equal(LogErrorCodes.OK, Core.SendDeviceCommandToController(IlmuCmd.EnableController));
        Assert.Equal(LogErrorCodes.OK, Core.SendMovementCommandToController(MovementMode.JogForward));
        Assert.Equal(LogErrorCodes.OK, Core.SendMovementCommandToController(MovementMode.NotAus));
        // The status reads STOPPED as soon as NotAus returns.
        Assert.Equal(MovementStatus.STOPPED, Core.MovementStatus);
    }
}
