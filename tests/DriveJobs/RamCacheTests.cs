/*
 * Tests reading, writing and deleting the RAM cache against a drive of type 2046. Before
 * connecting, the drive's RAM is filled with 3*i at index i for i from 0 to 255, by writing index
 * and value register pairs.
 */
using item.EvsaLin;
using Xunit;

namespace item.Tests.DriveJobs
{
    // Only BL controllers have the RAM cache (RAMIndex 0x5DE points into RAMRead 0x5DF).
    public class RamCacheTests : DriveFixture
    {
        public RamCacheTests() : base((d, _) =>
        {
            d.Type = "2046";
            for (int i = 0; i < 256; i++) (d[0x5DE, 0], d[0x5DF, 0]) = (i, 3 * i);
        }) { }

        [Fact]
        public void ReadsWritesAndDeletesCache()
        {
            // Index 5 holds 3 * 5 = 15.
            Assert.Equal(15u, Core.ReadRAMCache(5));
            WaitFor(() => Core.ReadRAMCache() != null);
            Assert.Equal(new uint[] { 30, 33 }, Core.ReadRAMCache(10, 2));
            // Only 7 and 8 reach indices 10 and 11; the leading 0 of the array is not written.
            Assert.Equal(LogErrorCodes.OK, Core.WriteRAMCache(new uint[] { 0, 7, 8 }, 10, 2, 1));
            Assert.Equal(new uint[] { 7, 8 }, Core.ReadRAMCache(10, 2));
            (Drive[0x5DE, 0], Drive[0x5DF, 0]) = (11, 9);
            // After the drive is changed to 9 behind the core's back, index 11 still reads the
            // cached 8. Only after DeleteRAMCache does the read give 9.
            Assert.Equal(8u, Core.ReadRAMCache(11));
            Assert.Equal(LogErrorCodes.OK, Core.DeleteRAMCache());
            Assert.Equal(9u, Core.ReadRAMCache(11));
        }
    }
}
