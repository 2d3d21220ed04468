/*
 * Settable holder for a CronJob's name, parameter and cron strings, without its delegate.
 */
namespace item.Shared.CronNET
{
    public class CronJobParams
    {
        public string Name { get; set; }
        public object Parameter { get; set; }
        public string[] CronStrings { get; set; }
    }
}
