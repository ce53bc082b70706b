/*
 * Drives a native firmware simulation in DynamoFirmwareHil.dll as a virtual cabinet. Each
 * StepVirtualCabinet call turns rig positions and switch states into harness pot voltages and
 * ground masks, and presents them and a JVS slave to the native code. It then steps the firmware,
 * copies its snapshot into the Last* properties, and reads back a telemetry report via host
 * command 1. Every public entry point calls EnsureInitialized first, so hil_init runs before any
 * other native call.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using DynamoStudio.Protocol;

namespace DynamoStudio.Services;

/// <summary>
/// Pack = 1 lays the fields out with no padding, so their order and sizes must equal what
/// hil_step_ms writes. The UIntPtr counters are 4 or 8 bytes, following the process bitness.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HilSnapshotNative
{
    public byte adapter;
    public byte opto_net;
    public byte exp_net;
    public byte coin2_net;
    public UIntPtr spi_transactions;
    public UIntPtr joy_reports;
    public byte parallel_ffb;
    public byte serial_ffb;
    public byte video_enabled;
    public byte amp_unmuted;
    public ushort measured_tenths;
    public byte mvs_slot;
    public byte mvs_led1_bcd;
    public byte mvs_led2_bcd;
    public UIntPtr spi_contention;
}

public sealed class FirmwareHilBridge
{
    [DllImport("DynamoFirmwareHil.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void hil_init();

    [DllImport("DynamoFirmwareHil.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void hil_set_harness_inputs(byte adapterId4Bit, byte optoGndMask, uint expGndMask, byte coin2Gnd, ushort[] potMv8, byte potConnectedMask, byte cab5VOn);

    [DllImport("DynamoFirmwareHil.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void hil_set_jvs_slave(byte plugged, uint switches, ushort[] analogs12_6);

    [DllImport("DynamoFirmwareHil.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void hil_send_raw_hid_cmd(byte[] pkt64);

    [DllImport("DynamoFirmwareHil.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    private static extern void hil_send_cdc_ascii(string asciiLine);

    [DllImport("DynamoFirmwareHil.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void hil_set_hsync_hz(uint hz);

    [DllImport("DynamoFirmwareHil.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern void hil_step_ms(uint numMs, out HilSnapshotNative snap);

    /// <summary>
    /// Set once hil_init has run; ResetFirmware calls hil_init again even when this is already set.
    /// </summary>
    private bool _initialized;

    public uint LastSpiTransactions { get; private set; }
    public uint LastSpiContentionErrors { get; private set; }
    public uint LastJoyReportsSent { get; private set; }

    public byte LastParallelFfb { get; private set; }
    public byte LastSerialFfb { get; private set; }
    public bool LastCrtVideoEnabled { get; private set; }
    public bool LastAudioAmpUnmuted { get; private set; }
    public ushort LastMeasuredHsyncX10 { get; private set; }
    public byte LastMvsElaSlot { get; private set; }
    public byte LastMvsLed1Bcd { get; private set; }
    public byte LastMvsLed2Bcd { get; private set; }
    public ushort LastScanLatencyUs { get; private set; }
    public ushort LastVframeCounter { get; private set; }
    public string ActivePinTraceSummary { get; private set; } = "";

    public void SetSimulatedHsyncHz(uint hz)
    {
        EnsureInitialized();
        hil_set_hsync_hz(hz);
    }

    public void EnsureInitialized()
    {
        if (_initialized) return;
        hil_init();
        _initialized = true;
    }
    public void ResetFirmware()
    {
        hil_init();
        _initialized = true;
    }

    public void SendHostCommand(byte cmd, byte arg0 = 0, ushort u16a = 0, ushort u16b = 0, ushort u16c = 0, byte u8d = 0, byte u8e = 0, ushort pulseMs = 0)
    {
        EnsureInitialized();
        hil_send_raw_hid_cmd(BuildHostPacket(cmd, arg0, u16a, u16b, u16c, u8d, u8e, pulseMs));
    }

    /// <summary>
    /// The packet SendHostCommand sends; DynamoHidClient writes the same one over USB.
    /// </summary>
    internal static byte[] BuildHostPacket(byte cmd, byte arg0 = 0, ushort u16a = 0, ushort u16b = 0, ushort u16c = 0, byte u8d = 0, byte u8e = 0, ushort pulseMs = 0)
    {
        // Layout: byte 0 command, byte 1 arg0, three u16 values at 2, 4 and 6, two bytes at 8 and
        // 9, pulseMs at 10, and bytes 12 to 63 stay zero. BitConverter writes in machine byte
        // order, which is little-endian on x86 and x64. Example: BuildHostPacket(1) gives 0x01
        // followed by 63 zeros.
        byte[] pkt = new byte[64];
        pkt[0] = cmd;
        pkt[1] = arg0;
        BitConverter.TryWriteBytes(pkt.AsSpan(2, 2), u16a);
        BitConverter.TryWriteBytes(pkt.AsSpan(4, 2), u16b);
        BitConverter.TryWriteBytes(pkt.AsSpan(6, 2), u16c);
        pkt[8] = u8d;
        pkt[9] = u8e;
        BitConverter.TryWriteBytes(pkt.AsSpan(10, 2), pulseMs);
        return pkt;
    }

    /// <summary>
    /// CharSet.Ansi marshals the line as a null-terminated ANSI byte string.
    /// </summary>
    public void SendCdcLine(string line)
    {
        EnsureInitialized();
        hil_send_cdc_ascii(line);
    }

    /// <summary>
    /// One tick of the virtual cabinet: presents the harness (and the JVS slave) to the firmware,
    /// runs it for stepMs, keeps its snapshot and polls its telemetry (command 1) into state.
    /// </summary>
    public void StepVirtualCabinet(int board, double steering, double force, double gas, double brake, bool cutGas, bool cutBrake, bool cutWheel, bool coin1, bool coin2, bool start, bool service, bool test, bool fire1, bool fire2, bool view, bool lowGear, int hGateGear, bool padUp, bool padDown, bool vr1, bool vr2, bool vr3, bool vr4, bool up, bool down, bool left, bool right, bool jvsPlugged, int stepMs, DynamoTelemetryState state)
    {
        EnsureInitialized();

        // MainWindow's AxisNames order: CH0 gas, CH1 brake, CH2 wheel, CH3 force (yoke pitch),
        // CH4-CH7 at centre. A cut wire drops its channel from the connected mask.
        ushort[] potMv = { MapPedalToMv(gas), MapPedalToMv(brake), MapSteeringToMv(steering), MapSteeringToMv(force), 2500, 2500, 2500, 2500 };
        // Example: cutBrake alone ORs to 2 and inverts to 0xFD, clearing bit 1; bits 3 to 7 stay
        // set for the centred channels.
        byte potConnected = (byte)~((cutGas ? 1 : 0) | (cutBrake ? 2 : 0) | (cutWheel ? 4 : 0));

        // Bit i is MainWindow's SwitchLabels[i]. Low gear grounds GEAR, and the H-gate grounds
        // SW1-SW3 with SetHilHGate's three-switch code.
        bool[] grounded =
        {
            coin1, start, service, test, fire1, fire2 || lowGear, view, false,
            up || hGateGear == 1 || hGateGear == 3, down || hGateGear == 2 || hGateGear == 4, left || hGateGear == 1 || hGateGear == 2, right,
            false, vr1, vr2, vr3, vr4, coin2, padUp, padDown
        };
        // Twenty switches pack into bits 0 to 19. For example, coin1 and start give 0x3, and
        // hGateGear 1 grounds bits 8 and 10 for 0x500.
        uint mask = 0;
        for (int i = 0; i < grounded.Length; i++) if (grounded[i]) mask |= 1u << i;

        // The adapter ID that the profile names give for the board's adapter; 0xF is none.
        byte adapter = board switch { 11 => 0x5, 12 => 0x2, 13 => 0x1, 14 => 0x4, 15 => 0x0, 17 => 0x8, _ => 0xF };
        // The opto input gets only the low eight bits while the expansion input gets the whole
        // mask; the last argument keeps cabinet 5 V on.
        hil_set_harness_inputs(adapter, (byte)mask, mask, (byte)(coin2 ? 1 : 0), potMv, potConnected, 1);

        // The JVS slave sees the same switches, with CH0-CH5 as 12-bit analogs.
        ushort[] analogs = new ushort[6];
        // Integer scaling from 0-5000 mV to 0-4095: the 2500 mV centre gives 10237500 / 5000 =
        // 2047. Only the first six pot channels are used.
        for (int i = 0; i < analogs.Length; i++) analogs[i] = (ushort)(potMv[i] * 4095 / 5000);
        // An unplugged slave reports no switches.
        hil_set_jvs_slave((byte)(jvsPlugged ? 1 : 0), jvsPlugged ? mask : 0, analogs);

        // Advances the firmware by stepMs milliseconds and fills snap in one native call.
        hil_step_ms((uint)stepMs, out HilSnapshotNative snap);
        LastSpiTransactions = (uint)snap.spi_transactions;
        LastSpiContentionErrors = (uint)snap.spi_contention;
        LastJoyReportsSent = (uint)snap.joy_reports;
        LastParallelFfb = snap.parallel_ffb;
        LastSerialFfb = snap.serial_ffb;
        LastCrtVideoEnabled = snap.video_enabled != 0;
        LastAudioAmpUnmuted = snap.amp_unmuted != 0;
        // Passed on unscaled, still in tenths.
        LastMeasuredHsyncX10 = snap.measured_tenths;
        LastMvsElaSlot = snap.mvs_slot;
        LastMvsLed1Bcd = snap.mvs_led1_bcd;
        LastMvsLed2Bcd = snap.mvs_led2_bcd;

        // The firmware answers command 1 in the same buffer with the report it sends over USB.
        byte[] report = BuildHostPacket(1);
        hil_send_raw_hid_cmd(report);
        DynamoHidClient.ParseTelemetryReport(report, state);
        // Set after parsing, so the flag holds whatever the parsed report says.
        state.IsSimulated = true;
        // Bytes 54-55 and 56-57 of the reply, read little-endian explicitly.
        LastScanLatencyUs = BinaryPrimitives.ReadUInt16LittleEndian(report.AsSpan(54));
        LastVframeCounter = BinaryPrimitives.ReadUInt16LittleEndian(report.AsSpan(56));

        // OPTO shows the byte actually sent, the low eight bits, while EXP shows the full 20-bit
        // mask in five hex digits.
        ActivePinTraceSummary = $"ADAPTER 0x{adapter:X} | OPTO GND 0x{mask & 0xFF:X2} | EXP GND 0x{mask:X5} | COIN2 {(coin2 ? 1 : 0)} | POT mV {string.Join(" ", potMv)} (0x{potConnected:X2}) | JVS {(jvsPlugged ? "ON" : "OFF")}";
    }

    // Rig control positions as pot wiper voltages in mV on the 5 V harness.
    internal static ushort MapSteeringToMv(double v) => (ushort)Math.Clamp((int)Math.Round(2500 + (v * 2050)), 420, 4580);
    /// <summary>
    /// 0 gives 100 mV and 1 gives 4560 mV; values outside 0-1 are clamped to that span.
    /// </summary>
    internal static ushort MapPedalToMv(double v) => (ushort)Math.Clamp((int)Math.Round(100 + (v * 4460)), 100, 4560);
}
