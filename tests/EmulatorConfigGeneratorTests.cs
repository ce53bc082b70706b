/*
 * Drives the static EmulatorConfigGenerator helpers: it exports the full config tree into a fresh
 * temp folder, round-trips a 2 KB SNK memory card through the 4096-byte MAME layout, maps tilt
 * readings to rotation choices, and formats NFC leaderboard lines.
 */
using System;
using System.IO;
using DynamoStudio.Services;
using Xunit;

namespace DynamoStudio.Tests;

public class EmulatorConfigGeneratorTests
{
    [Fact]
    public void ExportAllConfigsWritesEveryEmulatorFile()
    {
        string root = Path.Combine(Path.GetTempPath(), "DynamoStudio_Export_" + Guid.NewGuid().ToString("N"));
        try
        {
            // The returned count and the number of files found under the root must both be 27, so
            // every file reported is on disk and nothing else is written.
            Assert.Equal(27, EmulatorConfigGenerator.ExportAllConfigs(root));
            Assert.Equal(27, Directory.GetFiles(root, "*", SearchOption.AllDirectories).Length);
            Assert.Contains("<system name=\"outrun\">", File.ReadAllText(Path.Combine(root, "MAME/cfg/outrun.cfg")));
            // The exported kiosk script must match what the generator returns on its own, byte for
            // byte.
            Assert.Equal(EmulatorConfigGenerator.GenerateWindows11KioskShellScript(),
                File.ReadAllText(Path.Combine(root, "Windows11_Kiosk_Shell/Install_Dynamo_Arcade_Kiosk_Shell.ps1")));
        }
        finally
        {
            // Recursive, so the nested emulator folders go too, even when an assert has failed.
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void SnkMemoryCardSurvivesTheMameInterleavedRoundTrip()
    {
        byte[] card = EmulatorConfigGenerator.FormatBlankSnkMemoryCard2KB("BIGRED-4SLOT");
        // Changes one byte, so the round trip has to carry written content as well as the blank
        // format.
        card[288] = 90;

        byte[] mame = EmulatorConfigGenerator.ConvertSnk2KBToMameMemcard(card, true);

        Assert.Equal(4096, mame.Length);
        Assert.True(EmulatorConfigGenerator.IsValidSnkMemoryCard(card));
        Assert.True(EmulatorConfigGenerator.IsValidSnkMemoryCard(mame));
        Assert.Equal(card, EmulatorConfigGenerator.ExtractSnk2KBFromMameMemcard(mame));
        Assert.False(EmulatorConfigGenerator.IsValidSnkMemoryCard(new byte[3000]));
        // A buffer that is already 4096 bytes is refused as input to the conversion.
        Assert.Throws<ArgumentException>(() => EmulatorConfigGenerator.ConvertSnk2KBToMameMemcard(mame, true));
        Assert.Throws<ArgumentException>(() => EmulatorConfigGenerator.ExtractSnk2KBFromMameMemcard(new byte[3000]));
    }

    [Fact]
    public void TateOrientationFollowsTheTiltSide()
    {
        // These three cases are the only tilt values checked: 0.8 gives clockwise, -0.98 gives
        // counterclockwise, and 0.5 stays landscape.
        Assert.Equal(("TATE_CW_90", "-ror", 270), EmulatorConfigGenerator.ComputeTateOrientation(0.8, 0.3));
        Assert.Equal(("TATE_CCW_90", "-rol", 90), EmulatorConfigGenerator.ComputeTateOrientation(-0.98, 0.05));
        Assert.Equal(("YOKO_0", "-norotate", 0), EmulatorConfigGenerator.ComputeTateOrientation(0.5, 0.1));
    }

    [Fact]
    public void NfcLeaderboardEntryCleansInitialsOrFallsBackToTheUid()
    {
        // The initials lose their dot, space and bang and are upper-cased, the ROM name is
        // lower-cased, and the UID is written as 14 hex digits.
        Assert.Equal("04A2B3C4D5E6F7,ACE,ddp3,98450200,14", EmulatorConfigGenerator.FormatNfcLeaderboardEntry(0x04A2B3C4D5E6F7UL, "a.c e!", "DDP3", 98450200, 14));
        // "a-" leaves only one letter, and the entry then carries BYL, the fallback the test name
        // ties to the UID; the UID is zero-padded to 14 digits.
        Assert.Equal("00000000010203,BYL,outrun,12345,7", EmulatorConfigGenerator.FormatNfcLeaderboardEntry(0x010203UL, "a-", "outrun", 12345, 7));
    }
}
