/*
 * Tests the calibration modes, referencing without movement, setting the zero point with software
 * limits, and measuring the axis extents. Referenced reads STATUSWORD and tests the
 * ReferenceIsValid bit.
 */
using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

public class ReferenceTests : DriveFixture
{
    bool Referenced => (Core.GetComObjectValue<uint>(ComObjectType.STATUSWORD) & (uint)StatusWord.ReferenceIsValid) != 0;

    [Theory]
    [InlineData(MovementMode.CalibrateMotor, 0x7E0, 16)]          // IDENTCONTROL
    [InlineData(MovementMode.CalibrateMotorVoltage, 0x2C8, 1)]    // AUTOPARAM
    [InlineData(MovementMode.CalibrateAngleEncoder, 0x2C8, 2)]
    public void CalibrationRunsUntilTheDriveIsDone(MovementMode mode, int register, int value)
    {
        // Each calibration returns once it is done, with status NORMALEND and the mode's value
        // left in its register.
        Assert.Equal(LogErrorCodes.OK, Core.SendMovementCommandToController(mode));
        Assert.Equal(MovementStatus.NORMALEND, Core.MovementStatus);
        Assert.Equal(value, Drive[register, 0]);
    }

    [Fact]
    public void StartReferencingWithoutMovementSetsTheReference()
    {
        Assert.Equal(LogErrorCodes.OK, Core.SendDeviceCommandToController(IlmuCmd.EnableController));
        // NO_MOVEMENT writes reference method 34, and the valid bit must appear within 2 s.
        Assert.Equal(LogErrorCodes.OK, Core.StartReferencing(ReferenceDirection.NO_MOVEMENT));
        Assert.Equal(34, Drive[0x23E, 0]);   // REFERENZMETHODE
        Assert.True(SpinWait.SpinUntil(() => Referenced, 2000));
    }

    [Fact]
    public void SetZeroPointWritesLimitsAndReferences()
    {
        Core.WriteComObject(ComObjectType.USABLEDISTANCE, 100.0);
        Assert.Equal(LogErrorCodes.NoEncoderCommandIgnored, Core.SendEncoderCommand(EncoderCommand.SET_POSITION_OFFSET_AND_SAVE_PARAMETERS));
        // With usable distance 100 and zero point 10, the maximum limit becomes 95 and the minimum
        // becomes -15, and the reference method is 17.
        Core.SetZeroPoint(10, ReferenceMethod.NegativeEndSwitchWithoutZeroPulse);
        Assert.True(Referenced);
        Assert.Equal(17, Drive[0x23E, 0]);
        Assert.Equal(95.0, Core.GetComObjectValue<double>(ComObjectType.SWENDSWITCHMAXIMUMH), 3);
        Assert.Equal(-15.0, Core.GetComObjectValue<double>(ComObjectType.SWENDSWITCHMINIMUMH), 3);
    }

    [Fact]
    public void CalibrateExtentsMeasuresTheAxis()
    {
        Assert.Equal(LogErrorCodes.OK, Core.SendDeviceCommandToController(IlmuCmd.EnableController));
        // The call returns once the axis is measured, so the status and distance can be read
        // straight after.
        Assert.Equal(LogErrorCodes.OK, Core.SendMovementCommandToController(MovementMode.CalibrateExtents));
        Assert.Equal(MovementStatus.NORMALEND, Core.MovementStatus);
        Assert.InRange(Core.GetComObjectValue<double>(ComObjectType.TOTALDISTANCE), 30, 35);   // stroke 0.3 rev at 100 mm/rev
    }
}
