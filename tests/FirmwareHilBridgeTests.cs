using System;
using System.IO;
using System.Linq;
using DynamoStudio.Protocol;
using DynamoStudio.Services;
using Xunit;

namespace DynamoStudio.Tests;

// One class, so these never run at the same time against the one native firmware instance.
public class FirmwareHilBridgeTests
{
    [Fact]
    public void VirtualRigPresentsTheHarnessAndParsesTheFirmwareReport()
    {
        var hil = new FirmwareHilBridge();
        hil.ResetFirmware();
        var state = new DynamoTelemetryState();
        hil.SendHostCommand(2, 0, 0x0155, 0, 0, 0x80, 0x42, 0);

        // Wheel half right, full gas, COIN 1, V.R.1, UP + RIGHT, H-gate neutral, board 11, JVS in.
        hil.StepVirtualCabinet(11, 0.5, 0, 1.0, 0, false, false, false, true, false, false, false, false, false, false, false, false, 0, false, false, true, false, false, false, true, false, false, true, true, 10, state);

        Assert.True(state.IsSimulated);
        Assert.Equal(2886, state.RawAdc[2]);   // 3525 mV
        Assert.Equal(13408, state.HidAxes[2]);
        Assert.Equal(3734, state.RawAdc[0]);   // 4560 mV
        Assert.Equal(26976, state.HidAxes[0]);
        Assert.Equal(2047, state.RawAdc[4]);   // centre, 2500 mV
        Assert.Equal((1u << 0) | (1u << 8) | (1u << 11) | (1u << 13), state.HidButtons);
        Assert.Equal(1, state.HatDir);
        Assert.Equal(0x5, state.HwAdapterId);
        Assert.Equal(0x0155, state.ActiveOutputs);
        Assert.Equal(0x80, state.ShakerPwm);
        Assert.Equal(0x42, state.FfbCmd);
        Assert.True(state.Cabinet5VPresent && state.JvsConnected);
        Assert.Equal("JVS-IO", state.JvsTag);
        Assert.Equal(10u, hil.LastSpiTransactions);
        Assert.Equal(10u, hil.LastJoyReportsSent);
        Assert.Equal(0x42, hil.LastSerialFfb);
        Assert.Equal(0x42, hil.LastParallelFfb);
        Assert.StartsWith("ADAPTER 0x5", hil.ActivePinTraceSummary);

        // Cut gas wire, low gear and H-gate gear 2 (code 011), no adapter, JVS out.
        hil.SetSimulatedHsyncHz(15734);
        hil.StepVirtualCabinet(0, 0.5, 0, 1.0, 0, true, false, false, false, false, false, false, false, false, false, false, true, 2, false, false, false, false, false, false, false, false, false, false, false, 5, state);

        Assert.Equal(0, state.RawAdc[0]);
        Assert.Equal(2886, state.RawAdc[2]);
        Assert.Equal((1u << 5) | (1u << 9) | (1u << 10), state.HidButtons);
        Assert.Equal(0xF, state.HwAdapterId);
        Assert.False(state.JvsConnected);
        Assert.Equal("NO-JVS", state.JvsTag);
        Assert.Equal(15u, hil.LastSpiTransactions);
        Assert.Equal(157, hil.LastMeasuredHsyncX10);
    }

    [Fact]
    public void SelfTestLogsEachSectionAndReturnsItsVerdict()
    {
        string dir = Path.Combine(Path.GetTempPath(), "DynamoStudio_SelfTest_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string log = Path.Combine(dir, "selftest.log");
            int code = DynamoStudioSelfTester.RunAll(Path.Combine(dir, "emu"), log);

            string[] lines = File.ReadAllLines(log);
            Assert.StartsWith("  [PASS] T3.1 Exported 27 ", lines[0]);
            Assert.Equal(lines.Any(l => l.Contains("[FAIL]")) ? 1 : 0, code);
            // The stand-in has no profile auto-detect: the bridge steps before Time Crisis pass,
            // and the run stops there.
            Assert.Contains("[FAIL] System.InvalidOperationException: Time Crisis Wave-2 bridge mismatch: prof=0", lines[1]);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
