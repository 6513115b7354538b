/*
 * Drives the card writer through VipDevice: writing and reading an id, raw block access through
 * Invoke, device status, a missing card, an unset seed, and the fallback when the driver DLL is
 * gone. xUnit makes a new instance for each test, so each test gets its own temporary folder for
 * card files. Dispose clears the card variable, puts back the seed read when the instance was
 * made, and deletes the folder.
 */
using System;
using System.IO;
using System.Threading;
using Elvatix;
using Xunit;

/// <summary>The card writer through VipDevice.Current, over the mwcyurf32 stand-in whose card is
/// the file named by MWCYURF32_CARD (read at each card request). VipDevice.Current is one
/// device for the process and takes its keys from the seed when it is made: every test sets
/// the same seed first.</summary>
public class CardDeviceTests : IDisposable
{
    const string Seed = "cards-device-seed";
    readonly string seed = ElvatixSchema.HashSeed;
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cards-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Passed as the key argument of the READBLOCK and WRITEBLOCK calls.
    /// </summary>
    readonly byte[] defaultKey = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };

    /// <summary>Gets a device on its own thread, closing the error box if one shows.</summary>
    static VipDevice Load(Func<VipDevice> get, out int boxes)
    {
        VipDevice device = null;
        var thread = new Thread(() => device = get());
        thread.Start();
        // The tests expect no box when the device loads normally and exactly one when the driver
        // is missing.
        boxes = WorkerThreadTests.CloseBoxes(thread);
        return device;
    }

    VipDevice Device(string card, bool blank = true)
    {
        SchemaHost.SetHashSeed(Seed);
        var path = Path.Combine(dir, card);
        // An empty file stands for a blank card; with blank false and a name never written, no
        // card file exists.
        if (blank) File.WriteAllBytes(path, new byte[0]);
        Environment.SetEnvironmentVariable("MWCYURF32_CARD", path);
        int boxes;
        var device = Load(() => VipDevice.Current, out boxes);
        Assert.Equal(0, boxes);
        Assert.Equal("DeviceBaby", device.GetType().Name);
        return device;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("MWCYURF32_CARD", null);
        SchemaHost.SetHashSeed(seed);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void WrittenCardReadsBackAndIsWrittenOnceUntilErased()
    {
        var device = Device("card");
        var id = VipCard.NewCardId();
        string got;
        // The rejected id leaves the card blank, so the valid write after it succeeds.
        Assert.Throws<ArgumentOutOfRangeException>(() => device.Write("12-34")); // leaves the card blank
        Assert.Equal(VipDeviceStatus.Okay, device.Write(id));
        Assert.Equal(VipDeviceStatus.Okay, device.Read(out got));
        Assert.Equal(id, got);
        // A second write to a written card fails with VipCode 5.
        Assert.Equal(5, Assert.Throws<VipDeviceException>(() => device.Write(id)).VipCode);

        // Erasing sector 15 makes the card unreadable as a card but writable again.
        Assert.Null(device.Invoke("EraseSector15"));
        Assert.Equal(VipDeviceStatus.IllegalCard, device.Read(out got));
        Assert.Equal(VipDeviceStatus.Okay, device.Write(id));
    }

    [Fact]
    public void CardOfAnotherSeedIsIllegalOrLockedAndBlocksGoThroughInvoke()
    {
        var device = Device("card");
        var id = VipCard.NewCardId();
        // The block and the trailer key are made under another seed, then the seed is set back
        // before the device reads.
        SchemaHost.SetHashSeed("cards-other-seed");
        var block = ElvatixSchema.EncodeM1S5Block(id);
        var trailer = new byte[16];
        ElvatixSchema.GetM1S5SchemaKeyA().CopyTo(trailer, 0);
        SchemaHost.SetHashSeed(Seed);

        string got;
        Assert.Null(device.Invoke("WRITEBLOCK", 15, 0, defaultKey, block));
        Assert.Equal(block, (byte[])device.Invoke("READBLOCK", 15, 0, defaultKey));
        // The block reads back byte for byte, yet Read rejects it and gives an empty id because
        // the seeds differ.
        Assert.Equal(VipDeviceStatus.IllegalCard, device.Read(out got));
        Assert.Equal(string.Empty, got);

        Assert.Null(device.Invoke("WRITEBLOCK", 15, 3, defaultKey, trailer));
        // Once the trailer of block 3 holds the other seed's key A, Read reports WriteProtected
        // instead of IllegalCard.
        Assert.Equal(VipDeviceStatus.WriteProtected, device.Read(out got));
    }

    [Fact]
    public void DeviceCommandsAndMissingCard()
    {
        var device = Device("card");
        Assert.StartsWith("+\n", (string)device.Invoke("GETDEVICESTATUS"));
        Assert.Null(device.Invoke("RESETDEVICE"));
        Assert.Equal(VipDeviceStatus.IllegalCard, device.Read(out _));
        Assert.Throws<NotImplementedException>(() => device.Invoke("FORMAT"));

        device = Device("none", false);
        // Without a card file the status starts differently from the plus sign above.
        Assert.StartsWith("\nWAIT\n", (string)device.Invoke("GETDEVICESTATUS"));
        Assert.Equal(VipDeviceStatus.NoCard, device.Read(out _));

        SchemaHost.SetHashSeed(null);
        // With no seed, Read throws with VipCode 0 even though the device exists.
        Assert.Equal(0, Assert.Throws<VipDeviceException>(() => device.Read(out _)).VipCode);
    }

    [Fact]
    public void MissingDriverShowsTheErrorAndFallsBackToTheVirtualDevice()
    {
        var dll = Path.Combine(Jalmevik.NoName.ApplicationPath, "Elvatix.dev-HCE302H.dll");
        // The finally block moves the DLL back so that later tests load the real driver.
        File.Move(dll, dll + ".away");
        try
        {
            int boxes;
            var device = Load(() => VipDevice.HCE, out boxes);
            Assert.Equal(1, boxes);
            string got;
            // The device still comes back after the box, but it cannot connect.
            Assert.Equal(VipDeviceStatus.NoConnect, device.Read(out got));
        }
        finally { File.Move(dll + ".away", dll); }
    }
}
