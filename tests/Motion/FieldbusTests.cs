/*
 * Tests Profibus telegram mapping, telegram data subscription, and the feed-constant and
 * bus-shutdown writes. MapStatusWord presets the drive's PNU length registers, then maps
 * STATUSWORD1 into slot 0 of a telegram. Both telegram tests call it first.
 */
using item.EvsaLin;
using Xunit;

namespace item.Tests.Motion;

public class FieldbusTests : DriveFixture
{
    /// <summary>
    /// Slot 0 written as an enum constant: the first slot of a telegram.
    /// </summary>
    const ProfiBusDataSlot Slot0 = 0;

    void MapStatusWord(ProfiBusTelegramType telegram)
    {
        // The PNU number goes in the upper 16 bits of 0x388, and its length 2 goes in 0x389.
        Drive[0x388, 0] = (int)ProfiBusPNU.STATUSWORD1 << 16;    // the drive's length of PNU 968: 2 bytes
        Drive[0x389, 0] = 2;
        Assert.Equal(LogErrorCodes.OK, Core.EditTelegramStructure(telegram, Slot0, ProfiBusPNU.STATUSWORD1, 0));
    }

    [Fact]
    public void TelegramStructureIsEditedAndReadBack()
    {
        TelegramStructure changed = null;
        Core.TelegramStructureChanged += (_, s) => changed = s;
        MapStatusWord(ProfiBusTelegramType.Receive1);
        // The slot from the event must show the PNU, a length of 2 and the name.
        var slot = changed.Structure[Slot0];
        Assert.Equal((ProfiBusPNU.STATUSWORD1, 2u, "StatusWord1"), (slot.PNU, slot.Length, slot.Name));
        // Mapping Receive1 leaves slot 0 of Receive0 unchanged.
        Assert.NotEqual(ProfiBusPNU.STATUSWORD1, Core.GetTelegramStructure(ProfiBusTelegramType.Receive0).Structure[Slot0].PNU);
        Assert.Contains(Core.GetPossiblePNUs(), p => p.PNU == ProfiBusPNU.STATUSWORD1);
    }

    [Fact]
    public void SubscribedTelegramDataIsReadBySlot()
    {
        MapStatusWord(ProfiBusTelegramType.Receive0);
        Drive.ReadTelegram = "E001F4";
        Drive.SendTelegram = "F0";
        TelegramPackage data = null;
        Core.TelegramDataSend += (_, p) => data = p;
        Core.SubscribeToTelegram();
        // The data arrives through an event, so the test spins for up to 3 s.
        Assert.True(SpinWait.SpinUntil(() => data != null, 3000));
        Assert.Equal((ushort)500, data.TelegramFromSPS.Structure[Slot0].Value);
    }

    [Fact]
    public void FeedConstantsAndBusShutdownReachTheDrive()
    {
        Drive[0x375, 0] = 0x10001;    // PROFICOMM on
        Drive[0x355, 0] = 1;          // CANOPENCOMM on
        Assert.Equal(LogErrorCodes.OK, Core.SetCANFeedConstant(2.5));
        // The CAN feed constant is stored as numerator and denominator in subindex 1 and 2 of
        // 0x6092. The Profibus one is stored in 0x57 and 0x58 at subindex 4.
        Assert.Equal(2.5, Drive[0x6092, 1] / (double)Drive[0x6092, 2]);
        Assert.Equal(LogErrorCodes.OK, Core.SetProfibusFeedConstant(12.5));
        Assert.Equal(12.5, Drive[0x57, 4] / (double)Drive[0x58, 4]);
        Assert.Equal(LogErrorCodes.OK, Core.DeactivateAllBusSystems());
        // 0x10001 becomes 0x10000, which clears only the low bit, and CANOPENCOMM goes from 1 to
        // 0.
        Assert.Equal((0x10000, 0), (Drive[0x375, 0], Drive[0x355, 0]));
    }
}
