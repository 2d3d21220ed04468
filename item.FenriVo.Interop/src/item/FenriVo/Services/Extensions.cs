namespace item.FenriVo.Services;

using item.EvsaLin;

/// <summary>
/// Extension methods for <see cref = "ReferenceMethod" /> .
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Gets the translation key for a reference procedure.
    /// </summary>
    /// <param name="method">The method.</param>
    /// <returns>
    /// The key.
    /// </returns>
    public static string GetTranslationKey(this ReferenceMethod method)
    {
        if (method == ReferenceMethod.NegativeLimitStopWithoutZeroPulse ||
            method == ReferenceMethod.PositiveLimitStopWithoutZeroPulse ||
            method == ReferenceMethod.NegativeLimitStopWithZeroPulse ||
            method == ReferenceMethod.PositiveLimitStopWithZeroPulse)
        {
            return "Text_LimitStop";
        }

        if (method == ReferenceMethod.PositiveEndSwitchWithZeroPulse ||
            method == ReferenceMethod.NegativeEndSwitchWithZeroPulse ||
            method == ReferenceMethod.PositiveEndSwitchWithoutZeroPulse ||
            method == ReferenceMethod.NegativeEndSwitchWithoutZeroPulse)
        {
            return "Text_EndSwitch";
        }

        if (method == ReferenceMethod.PositiveReferenceSwitchWithZeroPulse ||
            method == ReferenceMethod.NegativeReferenceSwitchWithZeroPulse ||
            method == ReferenceMethod.PositiveReferenceSwitchWithoutZeroPulse ||
            method == ReferenceMethod.NegativeReferenceSwitchWithoutZeroPulse)
        {
            return "Text_ReferenceSwitch";
        }

        return "Text_NoDrive";
    }

    /// <summary>
    /// Determines whether the direction of the reference procedure is positive.
    /// </summary>
    /// <param name="method">The <see cref = "ReferenceMethod" /> .</param>
    /// <returns><c>true</c> if the specified method is positive; otherwise, <c>false</c> .</returns>
    public static bool IsPositive(this ReferenceMethod method) =>
        method == ReferenceMethod.PositiveLimitStopWithoutZeroPulse ||
        method == ReferenceMethod.PositiveLimitStopWithZeroPulse ||
        method == ReferenceMethod.PositiveEndSwitchWithoutZeroPulse ||
        method == ReferenceMethod.PositiveEndSwitchWithZeroPulse ||
        method == ReferenceMethod.PositiveReferenceSwitchWithoutZeroPulse ||
        method == ReferenceMethod.PositiveReferenceSwitchWithZeroPulse;

    /// <summary>
    /// Determines whether the specified method is zero pulse.
    /// </summary>
    /// <param name="method">The <see cref = "ReferenceMethod" /> .</param>
    /// <returns><c>true</c> if the specified method is zero pulse; otherwise, <c>false</c> .</returns>
    public static bool IsZeroPulse(this ReferenceMethod method) =>
        method == ReferenceMethod.PositiveLimitStopWithZeroPulse ||
        method == ReferenceMethod.NegativeLimitStopWithZeroPulse ||
        method == ReferenceMethod.PositiveEndSwitchWithZeroPulse ||
        method == ReferenceMethod.NegativeEndSwitchWithZeroPulse ||
        method == ReferenceMethod.PositiveReferenceSwitchWithZeroPulse ||
        method == ReferenceMethod.NegativeReferenceSwitchWithZeroPulse;
}
