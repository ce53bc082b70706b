/*
 * Collects emulator output commands from two sources at once. A TCP client connects out to the
 * emulator host and reads a byte stream, and a UDP socket bound to loopback takes datagrams. Both
 * loops split their input on CR, LF and ';' and hand each line to ProcessKeyValueLine with a "TCP"
 * or "UDP" tag. Both share the one cancellation token created by Start. Stop cancels it and zeroes
 * the lamp, shaker and FFB values, raising OnTelemetryEvent with zeros.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DynamoStudio.Services;

public sealed partial class EmulatorOutputBridge : IDisposable
{
    private CancellationTokenSource? _cts;
    private string _activeRom = string.Empty;

    /// <summary>
    /// ResetOutputs raises this with three zeros and the reason text.
    /// </summary>
    public event Action<ushort, byte, byte, string>? OnTelemetryEvent;

    // Neo Geo MVS shared cabinet outputs
    public event Action<byte, byte, byte, string>? OnNeoGeoMvsEvent; // slot, p1_credits, p2_credits, status

    /// <summary>
    /// Stop sets the source to null, so this turns false right after Stop.
    /// </summary>
    public bool IsRunning => _cts != null && !_cts.IsCancellationRequested;
    public string ActiveRom => _activeRom;
    public string StatusText { get; private set; } = "Bridge Idle";

    /// <summary>
    /// One bit per output, set and cleared through SetOutputBit.
    /// </summary>
    private ushort _lampMask;
    private byte _shakerPwm;
    private byte _ffbByte;
    private byte _mvsSlot;
    private byte _mvsP1Credits;
    private byte _mvsP2Credits;

    public ushort CurrentLampMask => _lampMask;
    public byte CurrentShakerPwm => _shakerPwm;
    public byte CurrentFfbByte => _ffbByte;
    public byte CurrentMvsSlot => _mvsSlot;
    public byte CurrentMvsP1Credits => _mvsP1Credits;
    public byte CurrentMvsP2Credits => _mvsP2Credits;

    public void Start(string mameHost = "127.0.0.1", int mameTcpPort = 8000, int udpPort = 8001)
    {
        // Stop cancels any earlier token first, so loops from a previous Start wind down rather
        // than running beside the new pair.
        Stop();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        StatusText = $"Listening (MAME/Supermodel TCP :{mameTcpPort} | Model2/CannonBall UDP :{udpPort})";

        // Both loops run unawaited; each catches its own exceptions and retries until the token is
        // cancelled.
        _ = Task.Run(() => RunMameTcpLoopAsync(mameHost, mameTcpPort, token), token);
        _ = Task.Run(() => RunUdpListenerAsync(udpPort, token), token);
    }

    public void Stop()
    {
        try { _cts?.Cancel(); } catch { }
        _cts = null;
        // Raises OnTelemetryEvent even if Start was never called; the MVS slot and credit fields
        // keep their values.
        ResetOutputs("Bridge Stopped");
        StatusText = "Bridge Stopped";
    }

    private void ResetOutputs(string reason)
    {
        _lampMask = 0;
        _shakerPwm = 0;
        _ffbByte = 0;
        OnTelemetryEvent?.Invoke(0, 0, 0, reason);
    }

    /// <summary>
    /// Example: bitIndex 3 on ORs in 0x0008, and off ANDs with 0xFFF7. An index of 16 or more
    /// shifts past the ushort and leaves the mask unchanged.
    /// </summary>
    private void SetOutputBit(int bitIndex, bool state)
    {
        if (state)
        {
            _lampMask |= (ushort)(1 << bitIndex);
        }
        else
        {
            _lampMask &= (ushort)~(1 << bitIndex);
        }
    }

    private async Task RunMameTcpLoopAsync(string host, int port, CancellationToken ct)
    {
        // Reads line-based output commands from the emulator over TCP
        var rxBuf = new byte[2048];
        var sb = new StringBuilder(256);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                using var tcp = new TcpClient { NoDelay = true };
                await tcp.ConnectAsync(host, port, ct).ConfigureAwait(false);
                StatusText = $"Connected to MAME / Supermodel ({host}:{port})";

                var stream = tcp.GetStream();
                // A partial line left from the previous connection is dropped.
                sb.Clear();

                while (!ct.IsCancellationRequested)
                {
                    int bytesRead;
                    // A socket error ends the link as an orderly close does, output reset included.
                    try { bytesRead = await stream.ReadAsync(rxBuf.AsMemory(0, rxBuf.Length), ct).ConfigureAwait(false); }
                    catch (IOException) when (!ct.IsCancellationRequested) { break; }
                    if (bytesRead <= 0) break; // Connection closed

                    for (int i = 0; i < bytesRead; i++)
                    {
                        // Each byte becomes one char as it stands, so no multi-byte decoding
                        // happens.
                        char c = (char)rxBuf[i];
                        if (c == '\r' || c == '\n' || c == ';')
                        {
                            if (sb.Length > 0)
                            {
                                string line = sb.ToString().Trim();
                                sb.Clear();
                                if (line.Length > 0)
                                {
                                    ProcessKeyValueLine(line, "TCP");
                                }
                            }
                        }
                        else
                        {
                            // Past 240 chars, further bytes are dropped until the next delimiter,
                            // so an overlong line is cut short, not split.
                            if (sb.Length < 240) // Buffer protection
                            {
                                sb.Append(c);
                            }
                        }
                    }
                }

                // Clean up outputs if disconnected
                ResetOutputs("TCP Disconnected (All Outputs Safe-Off)");
                // After an orderly disconnect the outer loop reconnects at once; only a thrown
                // error waits 1500 ms first.
                StatusText = $"Waiting for MAME / Supermodel ({host}:{port})...";
            }
            catch
            {
                // Reconnect with backoff
                try { await Task.Delay(1500, ct).ConfigureAwait(false); } catch { break; }
            }
        }
    }

    private async Task RunUdpListenerAsync(int port, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // Bound to loopback only. A bind failure or socket error binds again after 1500 ms;
                // cancellation ends the loop.
                using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                while (!ct.IsCancellationRequested)
                {
                    UdpReceiveResult result = await udp.ReceiveAsync(ct).ConfigureAwait(false);
                    // ASCII decoding turns any byte above 0x7F into '?'.
                    string raw = Encoding.ASCII.GetString(result.Buffer).Trim();
                
                    // Commands can be batched in one UDP packet separated by ';' or '\n'
                    string[] lines = raw.Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines)
                    {
                        ProcessKeyValueLine(line.Trim(), "UDP");
                    }
                }
            }
            catch
            {
                // Cancellation during ReceiveAsync lands here, and the Delay on the cancelled
                // token then throws and breaks the loop.
                try { await Task.Delay(1500, ct).ConfigureAwait(false); } catch { break; }
            }
        }
    }

    public void Dispose()
    {
        Stop();
    }
}
