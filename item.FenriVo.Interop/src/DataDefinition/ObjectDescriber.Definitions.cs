/*
 * Registers the bounds that the describer sets on numeric device parameters, one range definition
 * per object type. Each bound is a lambda, so it is computed only when invoked and can read the
 * current value of another object at that moment. Definitions whose bounds read another object
 * also name that object as a dependency. BuildIndex can then map the dependency back to them, and
 * ObjectChanged recomputes their bounds when it changes. AddDefinitions runs once from the
 * constructor before the index is built, and Initialize later applies every definition.
 */
using item.EvsaLin;

namespace item.FenriVo.Interop.DataDefinition;

partial class ObjectDescriber
{
    /// <summary>
    /// Each call goes through AddRangeDefinition, which uses Dictionary.Add, so registering the
    /// same object type twice would throw an ArgumentException while the describer is being
    /// constructed.
    /// </summary>
    private void AddDefinitions()
    {
        // Fixed bounds like these are constant lambdas with no dependency, so they never enter the
        // index and are applied only when Initialize runs.
        AddRangeDefinition(ComObjectType.OT_PARAM__MONITOR_CIRCULAR_NEG_VAL_LIMIT_S1)
            .WithMinimum(() => 0)
            .WithMaximum(() => 32000);

        AddRangeDefinition(ComObjectType.OT_PARAM__MONITOR_CIRCULAR_POS_VAL_LIMIT_S1)
            .WithMinimum(() => 0)
            .WithMaximum(() => 32000);

        AddRangeDefinition(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1)
            .WithMinimum(() => 0)
            .WithMaximum(() => 10);

        AddRangeDefinition(ComObjectType.OT_PARAM_RESO_N1_S1)
            .WithMinimum(() => 1)
            .WithMaximum(() => 127);

        AddRangeDefinition(ComObjectType.OT_PARAM_RESO_N2_S1)
            .WithMinimum(() => -180)
            .WithMaximum(() => 180);

        AddRangeDefinition(ComObjectType.OT_PARAM_ACCELERATION_S1)
            .WithMinimum(() => 0)
            .WithMaximum(() => 300000);

        // Both bounds scale with the pulse-per-round value read when the lambda runs. For a value
        // of 4 the range is 0.003 times 4 = 0.012 up to 2121320.34 times 4 = 8485281.36, and a
        // value of 0 collapses both bounds to 0. The dependency makes ObjectChanged recompute this
        // range when that object changes.
        AddRangeDefinition(ComObjectType.OT_PARAM_ACCELERATION_JERK_S1)
            .WithMinimum(() => 0.003 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithMaximum(() => 2121320.34 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithDependency(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1);

        // Uses the same scaling and dependency as the jerk definition above. All four of these
        // definitions share that dependency, so one change to pulse-per-round refreshes all four
        // in a single ObjectChanged call.
        AddRangeDefinition(ComObjectType.OT_PARAM_DECELERATION_S1)
            .WithMinimum(() => 0.003 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithMaximum(() => 2121320.34 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithDependency(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1);

        AddRangeDefinition(ComObjectType.OT_PARAM_DECELERATION_JERK_S1)
            .WithMinimum(() => 0.003 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithMaximum(() => 2121320.34 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithDependency(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1);

        AddRangeDefinition(ComObjectType.OT_PARAM_EMERGENCY_DECELERATION_S1)
            .WithMinimum(() => 0.003 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithMaximum(() => 2121320.34 * GetValue(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1))
            .WithDependency(ComObjectType.OT_PARAM_PULSE_PER_ROUND_S1);

        AddRangeDefinition(ComObjectType.OT_PARAM_ABS_POSITIONING_POS_MIN)
            .WithMinimum(() => 0)
            .WithMaximum(() => 50000);

        AddRangeDefinition(ComObjectType.OT_PARAM_ABS_POSITIONING_POS_MAX)
            .WithMinimum(() => 0)
            .WithMaximum(() => 50000);

        AddRangeDefinition(ComObjectType.OT_PARAM_REL_POSITINING_POS_MIN)
            .WithMinimum(() => 0)
            .WithMaximum(() => 50000);

        AddRangeDefinition(ComObjectType.OT_PARAM_REL_POSITINING_POS_MAX)
            .WithMinimum(() => 0)
            .WithMaximum(() => 50000);

        AddRangeDefinition(ComObjectType.OT_PARAM_KVV_S1)
            .WithMinimum(() => 0.05)
            .WithMaximum(() => 32);

        AddRangeDefinition(ComObjectType.OT_PARAM_KPP_S1)
            .WithMinimum(() => 0.1)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_T_N_TN_S1)
            .WithMinimum(() => 0.01)
            .WithMaximum(() => 4096);

        AddRangeDefinition(ComObjectType.OT_PARAM_T_TN_S1)
            .WithMinimum(() => 0.21)
            .WithMaximum(() => 853.61);

        AddRangeDefinition(ComObjectType.OT_PARAM_TN_MAX)
            .WithMinimum(() => 0.21)
            .WithMaximum(() => 50.0);

        AddRangeDefinition(ComObjectType.OT_PARAM_KPI_S1)
            .WithMinimum(() => 0)
            .WithMaximum(() => 64);

        // Only a minimum is attached here, so ApplyDefinition skips the null maximum and leaves
        // the target's frontend maximum unchanged.
        AddRangeDefinition(ComObjectType.OT_PARAM_TINL_S1)
            .WithMinimum(() => 0);

        // The reverse of the entry above: only a maximum is attached, so the frontend minimum of
        // this target is not touched.
        AddRangeDefinition(ComObjectType.OT_PARAM_TINL_S1_MAX)
            .WithMaximum(() => 0);

        AddRangeDefinition(ComObjectType.OT_PARAM_ACCELERATION_FEEDFORWARD_S1)
            .WithMinimum(() => 0)
            .WithMaximum(() => 100000);

        AddRangeDefinition(ComObjectType.OT_PARAM_PN_DEAD_TIME_COMP_S1)
            .WithMinimum(() => 0.0312)
            .WithMaximum(() => 0.2);

        AddRangeDefinition(ComObjectType.OT_PARAM_FULL_CLOSED_LOOP_CTRL_KPP_1)
            .WithMinimum(() => 1)
            .WithMaximum(() => 16);

        AddRangeDefinition(ComObjectType.OT_PARAM_FULL_CLOSED_LOOP_CTRL_KPP_2)
            .WithMinimum(() => 1)
            .WithMaximum(() => 16);

        AddRangeDefinition(ComObjectType.OT_PARAM_FULL_CLOSED_LOOP_CTRL_KPP_3)
            .WithMinimum(() => 1)
            .WithMaximum(() => 64);

        AddRangeDefinition(ComObjectType.OT_PARAM_SUMMED_CORR_COEFF_1)
            .WithMinimum(() => -100)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_SUMMED_CORR_1_GAIN_TIME_CONST)
            .WithMinimum(() => 1)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_SUMMED_CORR_COEFF_2)
            .WithMinimum(() => -100)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_SUMMED_CORR_2_GAIN_TIME_CONST)
            .WithMinimum(() => 1)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_SUMMED_CORR_COEFF_3)
            .WithMinimum(() => -100)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_SUMMED_CORR_3_GAIN_TIME_CONST)
            .WithMinimum(() => 1)
            .WithMaximum(() => 100);

        // A one-sided definition: only the lower bound of 0.2 is set, and the upper bound is left
        // as it was.
        AddRangeDefinition(ComObjectType.OT_PARAM_STANDSTILL_WINDOW)
            .WithMinimum(() => 0.2);

        AddRangeDefinition(ComObjectType.OT_PARAM_COMPLETE_SYNC_DELAY)
            .WithMinimum(() => 0)
            .WithMaximum(() => 1000);

        // Local static functions can be declared partway through the method and still be used by
        // the lambdas below. Because they are static they capture nothing, so the usage code is
        // passed in as an argument. Usage codes without a case, such as 9 or 10, fall to the
        // default in both functions and give 0, which pins the factor range to 0..0.
        static double GetAnalogOutputMinimum(int usage) => usage switch
        {
            1 or 2/*Velocity*/ => 1,
            3 or 4 or 5 or 6 or 7/*Torque*/ => 0.06,
            8/*Position*/ => 20,
            11 or 12/*Velocity gear ratio*/ => 1,
            13/*Position gear ratio*/ => 10,
            _ => 0
        };

        // Maps the same usage codes as GetAnalogOutputMinimum to an upper bound. For usage 8 the
        // factor range becomes 20 to 512, and for usage 13 it becomes 10 to 1000.
        static double GetAnalogOutputMaximum(int usage) => usage switch
        {
            1 or 2/*Velocity*/ => 500,
            3 or 4 or 5 or 6 or 7/*Torque*/ => 14.14,
            8/*Position*/ => 512,
            11 or 12/*Velocity gear ratio*/ => 256,
            13/*Position gear ratio*/ => 1000,
            _ => 0
        };

        // The usage value is read as a double and cast to int, which truncates toward zero: a
        // stored 3.7 becomes 3 and gives the 0.06 to 14.14 range. Each lambda reads the usage
        // object separately. The dependency makes a usage change recompute this factor's bounds.
        AddRangeDefinition(ComObjectType.OT_PARAM_AN_OUTPUT_1_FACTOR)
            .WithMinimum(() => GetAnalogOutputMinimum((int)GetValue(ComObjectType.OT_PARAM_AN_OUTPUT_1_USAGE)))
            .WithMaximum(() => GetAnalogOutputMaximum((int)GetValue(ComObjectType.OT_PARAM_AN_OUTPUT_1_USAGE)))
            .WithDependency(ComObjectType.OT_PARAM_AN_OUTPUT_1_USAGE);

        // Works the same as output 1 but is keyed to the second usage object, so changing one
        // output's usage refreshes only that output's factor.
        AddRangeDefinition(ComObjectType.OT_PARAM_AN_OUTPUT_2_FACTOR)
            .WithMinimum(() => GetAnalogOutputMinimum((int)GetValue(ComObjectType.OT_PARAM_AN_OUTPUT_2_USAGE)))
            .WithMaximum(() => GetAnalogOutputMaximum((int)GetValue(ComObjectType.OT_PARAM_AN_OUTPUT_2_USAGE)))
            .WithDependency(ComObjectType.OT_PARAM_AN_OUTPUT_2_USAGE);

        AddRangeDefinition(ComObjectType.OT_PARAM_AN_OUTPUT_1_OFFSET)
            .WithMinimum(() => 0)
            .WithMaximum(() => 10);

        AddRangeDefinition(ComObjectType.OT_PARAM_AN_OUTPUT_2_OFFSET)
            .WithMinimum(() => 0)
            .WithMaximum(() => 10);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_LIMIT_POS_S1)
            .WithMinimum(() => 0)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_LIMIT_NEG_S1)
            .WithMinimum(() => -10000)
            .WithMaximum(() => 10000);

        AddRangeDefinition(ComObjectType.OT_PARAM_TORQUE_LIMIT_POS_S1)
            .WithMinimum(() => -10.56)
            .WithMaximum(() => 10.56);

        AddRangeDefinition(ComObjectType.OT_PARAM_TORQUE_LIMIT_BREAK)
            .WithMinimum(() => 0)
            .WithMaximum(() => 10);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_LIMIT_POS_S2)
            .WithMinimum(() => 0)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_LIMIT_NEG_S2)
            .WithMinimum(() => -10.56)
            .WithMaximum(() => 10.56);

        AddRangeDefinition(ComObjectType.OT_PARAM_TORQUE_LIMIT_POS_S2)
            .WithMinimum(() => 0)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_TORQUE_LIMIT_NEG_S2)
            .WithMinimum(() => -10.56)
            .WithMaximum(() => 10.56);

        AddRangeDefinition(ComObjectType.OT_PARAM_TORQUE_MIN)
            .WithMinimum(() => -10)
            .WithMaximum(() => 10);

        AddRangeDefinition(ComObjectType.OT_PARAM_TORQUE_MAX)
            .WithMinimum(() => 0)
            .WithMaximum(() => 10);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_MIN_SPEED)
            .WithMinimum(() => 0.21)
            .WithMaximum(() => 50);

        // Only a lower bound of 0 is set here, and the next entry sets only an upper bound of 0;
        // neither entry touches the other side.
        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_MIN)
            .WithMinimum(() => 0);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_MAX)
            .WithMaximum(() => 0);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_MAX_SPEED)
            .WithMinimum(() => 0)
            .WithMaximum(() => 9830.25);

        AddRangeDefinition(ComObjectType.OT_PARAM_POS_MAX_TORQUE)
            .WithMinimum(() => 0)
            .WithMaximum(() => 5000);

        AddRangeDefinition(ComObjectType.OT_PARAM_POS_MAX_ERROR)
            .WithMinimum(() => -150)
            .WithMaximum(() => 150);

        AddRangeDefinition(ComObjectType.OT_PARAM_HOME_POS)
            .WithMinimum(() => 1)
            .WithMaximum(() => 100000);

        // Both bounds are negative, so zero lies outside this target's range.
        AddRangeDefinition(ComObjectType.OT_PARAM_HOME_NEG)
            .WithMinimum(() => -100000)
            .WithMaximum(() => -1);

        AddRangeDefinition(ComObjectType.OT_PARAM_HOME_VELOCITY)
            .WithMinimum(() => 0)
            .WithMaximum(() => 9830.25);

        AddRangeDefinition(ComObjectType.OT_PARAM_HOME_SEARCH_INTERVAL)
            .WithMinimum(() => 0)
            .WithMaximum(() => 65535);

        AddRangeDefinition(ComObjectType.OT_PARAM_HOME_UPPER_BOUND)
            .WithMinimum(() => 0)
            .WithMaximum(() => 60000);

        AddRangeDefinition(ComObjectType.OT_PARAM_STATIC_FRICTION_FEED_FORWARD)
            .WithMinimum(() => 1)
            .WithMaximum(() => 127);

        AddRangeDefinition(ComObjectType.OT_PARAM_POS_MONITORING_WINDOW)
            .WithMinimum(() => 0)
            .WithMaximum(() => 126);

        AddRangeDefinition(ComObjectType.OT_PARAM_STANDSTILL_WINDOW_TIME)
            .WithMinimum(() => 0)
            .WithMaximum(() => 1000000);

        // The range ends at 0, so only zero or negative values fall inside it.
        AddRangeDefinition(ComObjectType.OT_PARAM_STANDSTILL_WINDOW_THRESHOLD)
            .WithMinimum(() => -1000000)
            .WithMaximum(() => 0);

        AddRangeDefinition(ComObjectType.OT_PARAM_STANDSTILL_WINDOW_ROTATE)
            .WithMinimum(() => 0)
            .WithMaximum(() => 1000000);

        AddRangeDefinition(ComObjectType.OT_PARAM_MOTOR_VELOCITY_LIMIT)
            .WithMinimum(() => 0)
            .WithMaximum(() => 100);

        AddRangeDefinition(ComObjectType.OT_PARAM_SPEED_TUNING)
            .WithMinimum(() => 0)
            .WithMaximum(() => 200);

        AddRangeDefinition(ComObjectType.OT_PARAM_VELOCITY_OBS_BANDWIDTH)
            .WithMinimum(() => 20)
            .WithMaximum(() => 150);

        AddRangeDefinition(ComObjectType.OT_PARAM_IADAPT_OBS_BANDWIDTH)
            .WithMinimum(() => 20)
            .WithMaximum(() => 150);

        AddRangeDefinition(ComObjectType.OT_PARAM_POS_OBS_BANDWIDTH)
            .WithMinimum(() => 10)
            .WithMaximum(() => 1000);

        AddRangeDefinition(ComObjectType.OT_PARAM_GEAR_RATIO_MOTOR)
            .WithMinimum(() => 0)
            .WithMaximum(() => 300000);

        AddRangeDefinition(ComObjectType.OT_PARAM_SPEED_COMPENSATION)
            .WithMinimum(() => 0)
            .WithMaximum(() => 300000);

        AddRangeDefinition(ComObjectType.OT_PARAM_SPEED_COMPENSATION_MOTOR)
            .WithMinimum(() => 0)
            .WithMaximum(() => 300000);

        // The last definition sets only a lower bound of 0.1. As with the other one-sided entries,
        // ApplyDefinition skips the missing maximum.
        AddRangeDefinition(ComObjectType.OT_PARAM_FRACTION_ORDER_RANGE_MIN)
            .WithMinimum(() => 0.1);
    }
}
