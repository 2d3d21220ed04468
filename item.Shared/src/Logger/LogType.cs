/*
 * Declares ten log categories; C# numbers them 0 (Debug) through 9 (Fatal) in declaration order.
 */
namespace item.Logger
{
    public enum LogType
    {

        Debug,
        Formatting,
        Info,
        Success,

        General,
        Warn,

        Important,
        Error,
        Urgent,
        Fatal,
    }
}
