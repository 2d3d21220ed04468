/*
 * Builds an S-record firmware file, starts a download on a task and cancels it partway. It then
 * checks that the drive stored no records.
 */
using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

public class FirmwareTests : DriveFixture
{
    readonly string file = Path.GetTempFileName();
    public override void Dispose() { base.Dispose(); File.Delete(file); }

    // An S-record: type, byte count, address and data, checksum (one's complement of the sum).
    static string Record(char type, string body)
    {
        // For body "0000" the count is 03 and the bytes are 03 00 00. Their sum is 3, and ~3 as a
        // byte is 0xFC, giving "S9030000FC".
        var bytes = Convert.FromHexString($"{body.Length / 2 + 1:X2}{body}");
        return $"S{type}{Convert.ToHexString(bytes)}{(byte)~bytes.Sum(b => b):X2}";
    }

    /// <summary>
    /// An S0 header comes first. Then come S1 records, each with a 16-bit address of i*16 and 16
    /// data bytes, and an S9 record closes the file.
    /// </summary>
    void WriteMot(int records) => File.WriteAllLines(file, new[] { Record('0', "0000414243") }
        .Concat(Enumerable.Range(0, records).Select(i => Record('1', $"{i * 16 & 0xFFFF:X4}00112233445566778899AABBCCDDEEFF")))
        .Append(Record('9', "0000")));

    [Fact]
    public void CancelStopsTheDownload()
    {
        WriteMot(5000);
        var download = Task.Run(() => Core.FirmwareDownload(file));
        // With 0 the call reports progress and with -1 it cancels. The test waits for progress
        // past 10 before cancelling.
        Assert.True(SpinWait.SpinUntil(() => Core.FirmwareDownloadControl(0) > 10, 5000));
        Core.FirmwareDownloadControl(-1);
        Assert.Equal(0, download.Result);
        // The download returns 0. Progress stays between 11 and 5000, and the drive counted no
        // stored records.
        Assert.InRange(Core.FirmwareDownloadControl(0), 11, 5000);
        Assert.Equal(0, Drive.FirmwareRecords);
    }
}
