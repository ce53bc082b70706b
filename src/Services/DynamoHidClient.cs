using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;
using DynamoStudio.Protocol;
using HidSharp;

namespace DynamoStudio.Services;

/// <summary>
/// The cabinet interface over USB HID: each call writes one 64-byte command packet and reads the
/// 64-byte telemetry report the device answers with.
/// </summary>
public sealed class DynamoHidClient : IDisposable
{
    // The same VID/PID the emulator configs in EmulatorConfigGenerator name.
    private const int VendorId = 0x1209;
    private const int ProductId = 0x5E6A;

    // Called from the UI thread and from the bridge's pool threads, so one exchange at a time.
    private readonly object _sync = new();
    private HidStream? _stream;

    public bool IsConnected => _stream != null;

    public bool TryConnect()
    {
        lock (_sync)
        {
            if (_stream != null) return true;
            try
            {
                // Report lengths include the report ID byte, so the command interface reports 65.
                var device = DeviceList.Local.GetHidDevices(VendorId, ProductId)
                    .FirstOrDefault(d => d.GetMaxOutputReportLength() >= 65 && d.GetMaxInputReportLength() >= 65);
                if (device == null || !device.TryOpen(out HidStream stream)) return false;
                stream.ReadTimeout = 250;
                _stream = stream;
                return true;
            }
            catch
            {
                // Enumeration errors count as no device; the next tick tries again.
                return false;
            }
        }
    }

    /// <summary>
    /// Returns false when not connected or on an IO error, which also drops the connection so the
    /// next TryConnect reopens it. Never throws.
    /// </summary>
    public bool SendCommandAndPoll(byte cmd, byte arg0 = 0, ushort u16a = 0, ushort u16b = 0, ushort u16c = 0, byte u8d = 0, byte u8e = 0, ushort pulseMs = 0, DynamoTelemetryState? state = null)
    {
        lock (_sync)
        {
            if (_stream == null) return false;
            try
            {
                // Report ID 0 (the device uses none) followed by the packet.
                byte[] output = new byte[65];
                FirmwareHilBridge.BuildHostPacket(cmd, arg0, u16a, u16b, u16c, u8d, u8e, pulseMs).CopyTo(output, 1);
                _stream.Write(output);

                // One whole input report: report ID 0, then the 64-byte telemetry.
                byte[] input = _stream.Read();
                if (state != null)
                {
                    ParseTelemetryReport(input.AsSpan(1), state);
                    state.IsHardwareConnected = true;
                }
                return true;
            }
            catch
            {
                _stream.Dispose();
                _stream = null;
                return false;
            }
        }
    }

    /// <summary>
    /// The 64-byte telemetry report, little-endian, in DynamoTelemetryState's field order. Bytes
    /// 54-57 (scan latency in µs, video frame counter) have no field there; FirmwareHilBridge
    /// reads them itself.
    /// </summary>
    internal static void ParseTelemetryReport(ReadOnlySpan<byte> r, DynamoTelemetryState s)
    {
        s.ProtoVer = r[0];
        s.ActiveProfile = r[1];
        byte flags = r[2];
        s.StatusFlags = flags;
        s.Cabinet5VPresent = (flags & 0x01) != 0;
        s.JvsConnected = (flags & 0x02) != 0;
        s.ShifterPulseMode = (flags & 0x04) != 0;
        s.CalibrationDirty = (flags & 0x08) != 0;
        s.ModernSimMode = (flags & 0x10) != 0;
        s.PaddleShiftActive = (flags & 0x20) != 0;
        s.AutoCoinFreePlay = (flags & 0x40) != 0;
        s.IdleAttractChase = (flags & 0x80) != 0;
        s.RawButtons = BinaryPrimitives.ReadUInt32LittleEndian(r.Slice(3));
        s.HidButtons = BinaryPrimitives.ReadUInt32LittleEndian(r.Slice(7));
        for (int i = 0; i < 8; i++)
        {
            s.RawAdc[i] = BinaryPrimitives.ReadUInt16LittleEndian(r.Slice(11 + i * 2));
            s.HidAxes[i] = BinaryPrimitives.ReadInt16LittleEndian(r.Slice(27 + i * 2));
        }
        s.HatDir = (byte)(r[43] & 0x0F);
        s.HwAdapterId = (byte)(r[43] >> 4);
        s.ShifterGear = r[44];
        s.ActiveOutputs = BinaryPrimitives.ReadUInt16LittleEndian(r.Slice(45));
        s.ShakerPwm = r[47];
        s.FfbCmd = r[48];
        s.ProfileOverride = r[49];
        s.UptimeMs = BinaryPrimitives.ReadUInt32LittleEndian(r.Slice(50));
        s.JvsTag = Encoding.ASCII.GetString(r.Slice(58, 6)).TrimEnd('\0');
    }

    public void Dispose()
    {
        lock (_sync)
        {
            _stream?.Dispose();
            _stream = null;
        }
    }
}
