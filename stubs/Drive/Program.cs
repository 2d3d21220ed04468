// Stand-in for the drive controller (ILMU): runs Drive on 127.0.0.1 until killed.
// Arguments: [UDP port, 8802] [LAB TCP port, 17337] [controller type, 2045]
namespace DriveStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var drive = new Drive(args.Length > 2 ? args[2] : Drive.DefaultType);
            drive.Start(args.Length > 0 ? int.Parse(args[0]) : 8802, args.Length > 1 ? int.Parse(args[1]) : 17337);
            Console.WriteLine($"Drive stand-in (TYP {drive.Type}): UDP 127.0.0.1:{drive.Port}, LAB TCP 127.0.0.1:{drive.LabPort}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
