using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace DynamoStudio.Services;

/// <summary>
/// Pack = 1 with this exact field order must match the native struct byte for byte, or every field
/// after a mismatch reads shifted.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct HilSnapshotNative
{
    public byte adapter;
    public byte opto_net;
    public byte exp_net;
    public byte coin2_net;
    /// <summary>
    /// UIntPtr takes the process pointer size, so these counters are 8 bytes in a 64-bit process
    /// and 4 in a 32-bit one.
    /// </summary>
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
    /// <summary>
    /// Unlike EnsureInitialized, this always reruns hil_init, even when already initialised.
    /// </summary>
    public void ResetFirmware()
    {
        hil_init();
        _initialized = true;
    }

    /// <summary>
    /// Builds a 64-byte zero-filled packet: byte 0 cmd, 1 arg0, 2-3 u16a, 4-5 u16b, 6-7 u16c, 8
    /// u8d, 9 u8e, 10-11 pulseMs, and 12-63 stay zero.
    /// </summary>
    public void SendHostCommand(byte cmd, byte arg0 = 0, ushort u16a = 0, ushort u16b = 0, ushort u16c = 0, byte u8d = 0, byte u8e = 0, ushort pulseMs = 0)
    {
        EnsureInitialized();
        byte[] pkt = new byte[64];
        pkt[0] = cmd;
        pkt[1] = arg0;
        // BitConverter writes in machine byte order, which is little-endian on x86 and x64. Each
        // span is exactly 2 bytes, so the writes cannot fall short.
        BitConverter.TryWriteBytes(pkt.AsSpan(2, 2), u16a);
        BitConverter.TryWriteBytes(pkt.AsSpan(4, 2), u16b);
        BitConverter.TryWriteBytes(pkt.AsSpan(6, 2), u16c);
        pkt[8] = u8d;
        pkt[9] = u8e;
        BitConverter.TryWriteBytes(pkt.AsSpan(10, 2), pulseMs);
        hil_send_raw_hid_cmd(pkt);
    }

    public void SendCdcLine(string line)
    {
        EnsureInitialized();
        hil_send_cdc_ascii(line);
    }

    // --- HID Blueprint Math Helpers ---
    internal static ushort MapSteeringToUs(double v) => (ushort)Math.Clamp((int)Math.Round(2500 + (v * 2050)), 420, 4580);
    /// <summary>
    /// Clamped to 100..4560. For example, v = 0 gives 100, v = 0.5 gives 2330, and v = 1 or more
    /// gives 4560.
    /// </summary>
    internal static ushort MapPedalToUs(double v) => (ushort)Math.Clamp((int)Math.Round(100 + (v * 4460)), 100, 4560);
}
