/*
 * Runs the emulator output bridge against loopback sockets. A TcpListener takes the part of MAME's
 * output server, which the bridge connects to, and a UDP port receives datagrams. The bridge's
 * events are queued in BlockingCollections, and WaitFor drains them until a matching event arrives
 * or five seconds pass.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DynamoStudio.Services;
using Xunit;

// The self-test gives the bridge 60 ms per step, and these tests block pool threads while they
// wait, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DynamoStudio.Tests;

public class EmulatorOutputBridgeTests
{
    [Fact]
    public async Task BridgesMameTcpAndUdpOutputsToLampsAndMvsEvents()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        int udpPort;
        // Binds port 0 to get a free port, then releases it so the bridge can bind that port
        // itself.
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) udpPort = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;

        var telemetry = new BlockingCollection<(ushort Lamps, byte Shaker, byte Ffb)>();
        var mvs = new BlockingCollection<(byte Slot, byte P1, byte P2)>();
        using var bridge = new EmulatorOutputBridge();
        bridge.OnTelemetryEvent += (lamps, shaker, ffb, _) => telemetry.Add((lamps, shaker, ffb));
        bridge.OnNeoGeoMvsEvent += (slot, p1, p2, _) => mvs.Add((slot, p1, p2));
        try
        {
            bridge.Start("127.0.0.1", tcpPort, udpPort);
            using var client = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = client.GetStream();
            void SendMame(string text) => stream.Write(Encoding.ASCII.GetBytes(text));

            // MAME lines end in \r. With outrun active, Start_lamp sets bit 0, Brake_lamp sets bit
            // 1, and Vibration_motor sets bit 3 and turns the shaker on, so the mask is 0b1011
            // (11) and the shaker is 0xFF.
            SendMame("mame_start = outrun\rStart_lamp = 1\rBrake_lamp = 1\rVibration_motor = 1\r");
            WaitFor(telemetry, e => e == (0b1011, 0xFF, 0));

            // mame_stop clears every output and the active ROM, so the next event is all zero.
            SendMame("mame_stop\r");
            WaitFor(telemetry, e => e == (0, 0, 0));

            using var udp = new UdpClient();
            // A single datagram with ';'-separated pairs and no ROM. RawDrive puts 0xC3 into the
            // FFB byte, and LampLeader sets bit 8 (256).
            byte[] daytona = Encoding.ASCII.GetBytes("RawDrive=0xC3;LampLeader=1");
            // The UDP listener binds on its own pool thread, so the datagram is sent until it lands.
            WaitFor(telemetry, e => e == (1 << 8, 0, 0xC3), () => udp.Send(daytona, daytona.Length, "127.0.0.1", udpPort));

            // mslug has no lamp map; mvs_slot, led0 and led1 only fill the slot and the two credit
            // counts of the MVS event.
            SendMame("mame_start = mslug\rmvs_slot = 3\rled0 = 14\rled1 = 7\r");
            WaitFor(mvs, e => e == (3, 14, 7));
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public async Task ClearsOutputsOnLinkErrorAndListensOnceTheUdpPortFrees()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The UDP port is still held, as after a quick restart, when the bridge starts.
        var holder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int udpPort = ((IPEndPoint)holder.Client.LocalEndPoint!).Port;

        var telemetry = new BlockingCollection<(ushort Lamps, byte Shaker, byte Ffb)>();
        using var bridge = new EmulatorOutputBridge();
        bridge.OnTelemetryEvent += (lamps, shaker, ffb, _) => telemetry.Add((lamps, shaker, ffb));
        try
        {
            bridge.Start("127.0.0.1", tcpPort, udpPort);
            using (var client = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5)))
            {
                client.GetStream().Write(Encoding.ASCII.GetBytes("mame_start = outrun\rStart_lamp = 1\r"));
                // A mask of 1 is Start_lamp on bit 0 under outrun.
                WaitFor(telemetry, e => e == (1, 0, 0));
                // A reset instead of an orderly close.
                client.Client.LingerState = new LingerOption(true, 0);
                client.Client.Close();
            }
            WaitFor(telemetry, e => e == (0, 0, 0));
            Assert.Equal(0, bridge.CurrentLampMask);

            holder.Dispose();
            using var udp = new UdpClient();
            byte[] drive = Encoding.ASCII.GetBytes("RawDrive=0x40");
            // Only the FFB byte is checked. The datagram is resent until the bridge binds the
            // freed port.
            WaitFor(telemetry, e => e.Ffb == 0x40, () => udp.Send(drive, drive.Length, "127.0.0.1", udpPort));
        }
        finally
        {
            // Releases the port in case an assert failed before the earlier Dispose.
            holder.Dispose();
            listener.Stop();
        }
    }

    /// <summary>
    /// Calls resend once per pass, then takes events until 200 ms go by with none. An event that
    /// does not match is dropped, so an earlier event cannot satisfy a later wait. The test fails
    /// after five seconds.
    /// </summary>
    private static void WaitFor<T>(BlockingCollection<T> events, Func<T, bool> match, Action? resend = null)
    {
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (DateTime.UtcNow < deadline)
        {
            resend?.Invoke();
            while (events.TryTake(out T? e, 200)) if (match(e)) return;
        }
        Assert.Fail("expected event did not arrive");
    }
}
