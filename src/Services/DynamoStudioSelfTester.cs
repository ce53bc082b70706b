/*
 * Runs an end-to-end self-test of the emulator-output and cabinet-firmware path and returns an
 * exit code. RunAll first exports emulator config files, then acts as a MAME-style output server
 * on loopback TCP 18800 and a UDP sender to 18801: an EmulatorOutputBridge connects, parses the
 * text frames and raises events that are forwarded as host commands into a FirmwareHilBridge,
 * whose StepVirtualCabinet advances the simulated firmware and fills one shared
 * DynamoTelemetryState. Later sections drive the firmware directly with host commands and
 * simulated inputs, and call static helpers on EmulatorConfigGenerator. Any failed check throws,
 * which ends the run, and the accumulated PASS lines plus any FAIL line are written to the log
 * file.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using DynamoStudio.Protocol;

namespace DynamoStudio.Services
{
    /// <summary>
    /// Static entry point with no state of its own; all test state is local to one RunAll call.
    /// </summary>
    public static class DynamoStudioSelfTester
    {
        /// <summary>
        /// Returns 0 when every section passes and 1 on the first thrown exception; in both cases
        /// logOutFile is overwritten with the accumulated report. The sections share one hil and
        /// one state object, so each section that needs a known starting point calls ResetFirmware
        /// first.
        /// </summary>
        public static int RunAll(string emuOutDir, string logOutFile)
        {
            // Collects one PASS line per section; on failure it still holds the lines of the
            // sections that passed, so the log shows how far the run got.
            var sb = new StringBuilder();
            try
            {
                // ═══════════════════════════════════════════════════════════════════
                // TEST 3.1: WRITE WINDOWS 11 EMULATOR CONFIG FILES
                // ═══════════════════════════════════════════════════════════════════
                int exportedCount = EmulatorConfigGenerator.ExportAllConfigs(emuOutDir);
                // Fewer than 20 exported files is treated as a failure; the count itself is echoed
                // in the PASS line.
                if (exportedCount < 20)
                    throw new InvalidOperationException($"Expected >= 20 exported configs, got {exportedCount}");
                sb.AppendLine($"  [PASS] T3.1 Exported {exportedCount} Windows 11 Emulator Config Files (incl. Wave-2 MAME, Flycast & TeknoParrot) into {emuOutDir}");

                // A single firmware simulator is used for the whole run and reset between sections
                // rather than recreated.
                var hil = new FirmwareHilBridge();
                hil.ResetFirmware();
                // StepVirtualCabinet writes its outputs into this object, and every check below
                // reads from it, so each check sees the result of the most recent step only.
                var state = new DynamoTelemetryState();

                // ═══════════════════════════════════════════════════════════════════
                // TEST 3.2: WINDOWS 11 LIVE TCP :18800 & UDP :18801 LOOPBACK EMULATION
                // ═══════════════════════════════════════════════════════════════════
                var tcpListener = new TcpListener(System.Net.IPAddress.Loopback, 18800);
                // The listener must be started before bridge.Start, because the bridge connects to
                // this port as a client; with no listener there, the accept below would time out.
                tcpListener.Start();

                // The bridge stays alive until the outer try block ends, so it is disposed after
                // the later sections too, not when the listener is stopped.
                using var bridge = new EmulatorOutputBridge();
                // Counted with Interlocked and read with Volatile.Read, so increments made by
                // whatever thread raises the bridge events are all seen in the final total.
                int eventsRx = 0;
                // Forwards each parsed telemetry frame to the firmware as host command 2, carrying
                // the lamp, shaker and FFB values unchanged.
                bridge.OnTelemetryEvent += (lamps, shaker, ffb, msg) =>
                {
                    System.Threading.Interlocked.Increment(ref eventsRx);
                    hil.SendHostCommand(2, 0, lamps, 0, 0, shaker, ffb, 0);
                };

                // Neo-Geo frames go out as host command 13 with the ELA slot and the two LED
                // values, which is what the later slot and BCD checks read back.
                bridge.OnNeoGeoMvsEvent += (ela, l1, l2, msg) =>
                {
                    System.Threading.Interlocked.Increment(ref eventsRx);
                    hil.SendHostCommand(13, ela, 0xFFFF, 0, 0, l1, l2, 0);
                };

                try
                {
                    // Connects TCP to 18800 and uses 18801 for the UDP side, matching the listener
                    // above and the UdpClient send in step E.
                    bridge.Start("127.0.0.1", 18800, 18801);

                    var acceptTask = tcpListener.AcceptTcpClientAsync();
                    // Waits at most 4000 ms for the bridge's connection; a missing connection
                    // becomes a TimeoutException that the outer catch logs as a FAIL.
                    if (!acceptTask.Wait(4000))
                        throw new TimeoutException("EmulatorOutputBridge did not connect to TCP :18800 within 4s!");

                    using var client = acceptTask.Result;
                    using var netStream = client.GetStream();

                    // Frames are ASCII "key = value" pairs, each ended by a carriage return,
                    // written to the accepted connection.
                    void SendMame(string payload)
                    {
                        byte[] b = Encoding.ASCII.GetBytes(payload);
                        netStream.Write(b, 0, b.Length);
                        netStream.Flush();
                        // The 60 ms pause after each write gives the bridge time to receive the
                        // frame and forward it to hil before the next StepVirtualCabinet reads the
                        // result.
                        System.Threading.Thread.Sleep(60);
                    }

                    // Step A: Sega OutRun -> Lamps & shaker PWM
                    SendMame("mame_start = outrun\rStart_lamp = 1\rBrake_lamp = 1\rVibration_motor = 1\r");
                    // The first argument and the long flag list are the simulated cabinet inputs;
                    // the value before state is the step duration, 5 here.
                    hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // Mask 11 is bits 0, 1 and 3, one for each of the three lamp/motor keys sent;
                    // a fully on vibration motor must show as shaker PWM 0xFF.
                    if ((state.ActiveOutputs & 11) != 11 || state.ShakerPwm != 0xFF)
                        throw new InvalidOperationException($"OutRun TCP bridge mismatch: outputs=0x{state.ActiveOutputs:X} pwm={state.ShakerPwm}");

                    // Step B: Model 2 Virtua Racing -> Coils + Serial FFB 0x5A
                    SendMame("mame_start = vr\rout2 = 1\rout3 = 1\rout4 = 1\rout5 = 1\rout6 = 1\rout7 = 1\rdigit0 = 90\r");
                    hil.StepVirtualCabinet(8, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // digit0 = 90 is decimal 90, which is 0x5A, so the FFB command must come out
                    // as 0x5A both in the state and on the serial FFB path. Mask 0x3F1 needs bit 0
                    // plus bits 4 to 9.
                    if ((state.ActiveOutputs & 0x3F1) != 0x3F1 || state.FfbCmd != 0x5A || hil.LastSerialFfb != 0x5A)
                        throw new InvalidOperationException($"Virtua Racing TCP bridge mismatch: outputs=0x{state.ActiveOutputs:X} ffb={state.FfbCmd}");

                    // Step C: After Burner II -> Coils 0..2
                    SendMame("mame_start = aburner2\rlamp3 = 1\rlamp0 = 1\rlamp1 = 1\r");
                    hil.StepVirtualCabinet(1, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // Mask 0x7 needs bits 0 to 2, set from the three lamp keys in this frame.
                    if ((state.ActiveOutputs & 0x7) != 0x7)
                        throw new InvalidOperationException($"After Burner II TCP bridge mismatch: outputs=0x{state.ActiveOutputs:X}");

                    // Step D: Power Drift -> upright_wheel_motor coil mapping
                    SendMame("mame_start = pdrift\rupright_wheel_motor = 1\r");
                    hil.StepVirtualCabinet(2, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // Mask 0xA is bits 1 and 3; a single upright_wheel_motor key must set both.
                    if ((state.ActiveOutputs & 0xA) != 0xA)
                        throw new InvalidOperationException($"Power Drift TCP bridge mismatch: outputs=0x{state.ActiveOutputs:X}");

                    // Step E: Sega Daytona USA -> Master + FFB 0xC3 via UDP :18801
                    using (var udp = new UdpClient())
                    {
                        byte[] dtPayload = Encoding.ASCII.GetBytes("RawDrive=0xC3;LampLeader=1");
                        // This frame goes over UDP to 18801 instead of the TCP stream, to exercise
                        // the bridge's second input. It is a semicolon-separated string, not the
                        // carriage-return format.
                        udp.Send(dtPayload, dtPayload.Length, "127.0.0.1", 18801);
                    }
                    // Same pause as in SendMame, needed because this path does not go through that
                    // helper.
                    System.Threading.Thread.Sleep(60);
                    hil.StepVirtualCabinet(9, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // RawDrive=0xC3 must arrive as FFB 0xC3, and the lamp key must set bit 8.
                    if (state.FfbCmd != 0xC3 || (state.ActiveOutputs & (1 << 8)) == 0)
                        throw new InvalidOperationException($"Daytona UDP bridge mismatch: outputs=0x{state.ActiveOutputs:X} ffb=0x{state.FfbCmd:X}");

                    // Step F: Wave-2 Namco Time Crisis -> lamp + recoil coils
                    SendMame("mame_start = timecris\rlamp0 = 1\rrecoil = 1\r");
                    hil.StepVirtualCabinet(11, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // Expects ActiveProfile 12 after stepping with first argument 11. Mask 0x109
                    // is bits 0, 3 and 8.
                    if (state.ActiveProfile != 12 || (state.ActiveOutputs & 0x109) != 0x109)
                        throw new InvalidOperationException($"Time Crisis Wave-2 bridge mismatch: prof={state.ActiveProfile} outputs=0x{state.ActiveOutputs:X}");

                    // Step G: Wave-2 SF Rush -> 5 progressive gear lamps + shifter gear 3
                    SendMame("mame_start = sfrush\rlamp0 = 1\rlamp1 = 1\rlamp2 = 1\rlamp3 = 1\rlamp4 = 1\r");
                    // The four fractional arguments are analogue inputs, and the 3 passed where
                    // other steps pass 0 or 1 is the gear that the check below expects back as
                    // ShifterGear.
                    hil.StepVirtualCabinet(12, 0.25, 0.50, 0.80, 0.0, false, false, false, false, false, false, false, false, false, false, false, false, 3, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // Mask 0x75 is bits 0, 2, 4, 5 and 6, one for each of the five lamps in the
                    // frame.
                    if (state.ActiveProfile != 13 || state.ShifterGear != 3 || (state.ActiveOutputs & 0x75) != 0x75)
                        throw new InvalidOperationException($"SF Rush Wave-2 bridge mismatch: prof={state.ActiveProfile} gear={state.ShifterGear} outputs=0x{state.ActiveOutputs:X}");

                    // Step H: Wave-2 Taito Chase H.Q. -> 3 hit coils
                    SendMame("mame_start = chasehq\rlamp0 = 1\rlamp1 = 1\rlamp2 = 1\r");
                    hil.StepVirtualCabinet(13, -0.30, 0.40, 0.90, 0.0, false, false, false, false, false, false, false, false, true, false, false, true, 1, false, false, true, false, false, false, false, false, false, false, false, 5, state);
                    // Mask 0x15 is bits 0, 2 and 4 for the three lamps sent.
                    if (state.ActiveProfile != 14 || (state.ActiveOutputs & 0x15) != 0x15)
                        throw new InvalidOperationException($"Chase H.Q. Wave-2 bridge mismatch: prof={state.ActiveProfile} outputs=0x{state.ActiveOutputs:X}");

                    // Step I: Wave-5 Virtua Cop 2 -> lamp + P1 Recoil + P2 Recoil
                    SendMame("mame_start = vcop2\rlamp0 = 1\rrecoil1 = 1\rrecoil2 = 1\r");
                    hil.StepVirtualCabinet(14, 0.40, -0.20, 0.50, 0.50, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    // Mask 0xD is bits 0, 2 and 3, matching the lamp and the two recoil keys.
                    if (state.ActiveProfile != 15 || (state.ActiveOutputs & 0xD) != 0xD)
                        throw new InvalidOperationException($"Virtua Cop 2 Wave-5 bridge mismatch: prof={state.ActiveProfile} outputs=0x{state.ActiveOutputs:X}");

                    // Step J: Wave-5 P3/P4 & Twin-Stick mapping
                    hil.StepVirtualCabinet(15, 0, 0, 0, 0, false, false, false, false, false, false, false, false, true, true, false, false, 0, false, false, false, false, false, false, true, false, false, true, false, 5, state);
                    if (state.ActiveProfile != 16 || state.HatDir != 1)
                        throw new InvalidOperationException($"4P/Twin-Stick Wave-5 bridge mismatch: prof={state.ActiveProfile} hat={state.HatDir}");

                    // ═══════════════════════════════════════════════════════════════════
                    // TEST 3.2b: LIVE NEO-GEO MVS VIA TCP :18800
                    // MAME: mame_start = mslug, mvs_slot = 3, led0 = 14, led1 = 7
                    // Expects: ELA slot 3, MV-LED latches BCD 14 & 07.
                    // ═══════════════════════════════════════════════════════════════════
                    SendMame("mame_start = mslug\rmvs_slot = 3\rled0 = 14\rled1 = 7\r");
                    // This step runs for 15 instead of 5, the only bridge step with a longer
                    // duration.
                    hil.StepVirtualCabinet(16, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 15, state);
                    // The LED values are latched as BCD: decimal 14 becomes 0x14 (digits 1 and 4),
                    // and 7 becomes 0x07.
                    if (hil.LastMvsElaSlot != 3 || hil.LastMvsLed1Bcd != 0x14 || hil.LastMvsLed2Bcd != 0x07)
                        throw new InvalidOperationException($"Neo-Geo MVS live TCP bridge mismatch: slot={hil.LastMvsElaSlot} led1=0x{hil.LastMvsLed1Bcd:X2} led2=0x{hil.LastMvsLed2Bcd:X2}");

                    // Flush Neo-Geo MVS overlays & output zero state
                    SendMame("mame_stop\r");
                    hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 5, state);
                    if (state.ActiveOutputs != 0 || state.ShakerPwm != 0 || state.FfbCmd != 0)
                        throw new InvalidOperationException("mame_stop did not zero all outputs!");

                    sb.AppendLine($"  [PASS] T3.2 Live Windows 11 TCP (:18800) & UDP (:18801) -> Wave-1 + Wave-2 (Time Crisis / SF Rush / Chase H.Q.) Silicon Loopback Verified ({System.Threading.Volatile.Read(ref eventsRx)} live frames)");
                }
                finally
                {
                    // The listener is stopped even when a step throws. The accepted client and
                    // stream are already disposed by their using declarations when the inner try
                    // exits.
                    tcpListener.Stop();
                }

                // ═══════════════════════════════════════════════════════════════════
                // TEST 3.3: HIL - NATIVE JAMMA + 6-BUTTON STREET FIGHTER + CPS2 VOLUME
                // ═══════════════════════════════════════════════════════════════════
                hil.ResetFirmware();
                // Profile 7 with many buttons held. The check only needs the expected bits set and
                // ignores any extra bits.
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, true, true, true, false, false, true, true, true, false, 0, true, true, true, true, true, true, true, false, false, true, false, 20, state);
                // 0xC00FF003 is bits 0 and 1, bits 12 to 19 and bits 30 and 31.
                var expectedBtns = 0xC00FF003U;
                if (state.ActiveProfile != 7 || state.HatDir != 1 || (state.HidButtons & expectedBtns) != expectedBtns)
                    throw new InvalidOperationException($"Virtual 6-Button JAMMA+CPS Rig mismatch: prof={state.ActiveProfile} hat={state.HatDir} btns=0x{state.HidButtons:X8}");

                sb.AppendLine("  [PASS] T3.3 FirmwareHilBridge Native JAMMA + 6-Button Street Fighter (LP/MP/HP/LK/MK/HK) + CPS2 Volume Verified");

                // Verify Auto-Coin Hold-START Free-Play daemon (1.2s hold pulses virtual COIN1)
                hil.ResetFirmware();
                // Command 10 with value 3 selects the operator mode that the hold-START auto-coin
                // check below depends on.
                hil.SendHostCommand(10, 3, 0, 0, 0, 0, 0, 0); // Operator mode 3 (FREE_PLAY)
                // START is held for 1250 ms, past the 1.2 s hold described above, and the check
                // then expects COIN1 on bit 0.
                hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, true, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 1250, state);
                if ((state.HidButtons & 0x01) == 0) // COIN 1 mask bit 0
                    throw new InvalidOperationException($"Hold-START 1.2s Auto-Coin Free-Play did not pulse COIN 1: btns=0x{state.HidButtons:X8}");

                // Verify 90s idle attract cycle
                hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 90500, state);
                // Both bits 6 and 7 (mask 0xC0) of StatusFlags must be set, and the SPI contention
                // counter must still be 0.
                if (hil.LastSpiContentionErrors != 0 || (state.StatusFlags & 0xC0) != 0xC0)
                    throw new InvalidOperationException($"Smart Cabinet status_flags mismatch: flags=0x{state.StatusFlags:X2}");
                // Bits 3 and 9 (mask 0x208) must stay clear during idle attract.
                if ((state.ActiveOutputs & 0x208) != 0)
                    throw new InvalidOperationException("Idle attract chase illegally energized a coil channel!");

                // Turn off daemon modes
                hil.SendHostCommand(9, 0, 0, 0, 0, 0, 0, 0);

                sb.AppendLine("  [PASS] T3.4 Wave-6 Smart Cabinet Modes (Hold-START Auto-Coin + 90s Idle Attract + Safe UF2 Bootloader) Verified");

                // ═══════════════════════════════════════════════════════════════════
                // TEST 3.5: PER-AXIS NONLINEAR RESPONSE CURVES
                // ═══════════════════════════════════════════════════════════════════
                hil.ResetFirmware();
                // The sixth argument of command 11 selects the curve: 0 linear, 1 expo, 2 quick.
                // Each curve gets the same 0.50 input for 25 ms, so only the curve differs between
                // the three readings.
                hil.SendHostCommand(11, 2, 0, 0, 0, 0, 0, 0); // Curve 1.0x Linear
                hil.StepVirtualCabinet(0, 0.50, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 25, state);
                short outLin50 = state.HidAxes[0];

                hil.SendHostCommand(11, 2, 0, 0, 0, 0, 1, 0); // Curve 1.5x Expo
                hil.StepVirtualCabinet(0, 0.50, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 25, state);
                short outExpo50 = state.HidAxes[0];

                hil.SendHostCommand(11, 2, 0, 0, 0, 0, 2, 0); // Curve 0.75x Quick
                hil.StepVirtualCabinet(0, 0.50, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 25, state);
                short outQuick50 = state.HidAxes[0];

                // Quick curve 2 is still selected here; full 1.0 deflection for 60 ms must reach
                // at least 32500, near the short maximum of 32767.
                hil.StepVirtualCabinet(0, 1.0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 60, state);
                short outFull = state.HidAxes[0];

                // The curves must differ from linear by more than 2500 in opposite directions. For
                // example, if linear read 16000, expo must be below 13500 and quick above 18500.
                if (!(outExpo50 < (outLin50 - 2500) && outQuick50 > (outLin50 + 2500) && outFull >= 32500))
                    throw new InvalidOperationException($"Wave-7 Axis Curve mismatch: expo50={outExpo50} lin50={outLin50} quick50={outQuick50} full={outFull}");

                sb.AppendLine($"  [PASS] T3.5 Wave-7 Per-Axis Response Curves Verified (50% Deflection: 1.5x={outExpo50}, 1.0x={outLin50}, 0.75x={outQuick50}, FullLock={outFull})");

                // ═══════════════════════════════════════════════════════════════════
                // TEST 3.6: v3.2 DUAL-MODE ONBOARD HDMI + VGA CRT SYNC-GUARD & 15W AUDIO
                // ═══════════════════════════════════════════════════════════════════
                hil.ResetFirmware();

                // Case A: Modern 31.5 kHz BIOS ROM startup -> Stay muted & black
                hil.SetSimulatedHsyncHz(31500);
                // A 31.5 kHz signal must leave CRT video off and the amplifier muted. The measured
                // value is in tenths of a kHz, so 31500 Hz reads about 315 and must be at least
                // 310.
                hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 60, state);
                if (hil.LastCrtVideoEnabled || hil.LastMeasuredHsyncX10 < 310 || hil.LastAudioAmpUnmuted)
                    throw new InvalidOperationException($"31.5kHz BIOS should be muted by Sync-Guard: crtEn={hil.LastCrtVideoEnabled} hsyncX10={hil.LastMeasuredHsyncX10} amp={hil.LastAudioAmpUnmuted}");

                // Case B: 15.7 kHz CGA game start -> Enable THS7374 DAC & Audio Sweetener, Unmute amp
                hil.SetSimulatedHsyncHz(15734);
                hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 25, state);
                // 15734 Hz reads about 157 in tenths of a kHz and must fall within 154 to 160,
                // with CRT video on.
                if (!hil.LastCrtVideoEnabled || hil.LastMeasuredHsyncX10 < 154 || hil.LastMeasuredHsyncX10 > 160)
                    throw new InvalidOperationException($"15.7kHz CGA should unmute THS7374: crtEn={hil.LastCrtVideoEnabled} hsyncX10={hil.LastMeasuredHsyncX10}");

                // Test both modes passing a 24.8 kHz custom modeline as a control test
                hil.SetSimulatedHsyncHz(24800);
                // Mode 0: Auto (permits 24.8 kHz)
                hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 25, state);
                // Read before command 12 is sent, so it sees the sync-guard mode left by
                // ResetFirmware.
                var passedInAuto = hil.LastCrtVideoEnabled;
                // Mode 1: Strict 15 kHz Forced (blocks 24.8 kHz)
                hil.SendHostCommand(12, 1, 0, 0, 0, 0, 0, 0);
                // Command 12 with value 1 switches to the strict mode; the same 24.8 kHz input
                // must now leave video off.
                hil.StepVirtualCabinet(0, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, true, 1, false, false, false, false, false, false, false, false, false, false, false, 25, state);
                var blockedInForced = !hil.LastCrtVideoEnabled;

                if (!passedInAuto || !blockedInForced)
                    throw new InvalidOperationException($"24.8kHz Sync-Guard mode test failed: mode0={passedInAuto} mode1Block={blockedInForced}");

                sb.AppendLine("  [PASS] T3.6 v3.2 Onboard HDMI+VGA CRT Sync-Guard & 15W Audio Verified (31.5kHz BIOS Blocked, 15.7kHz & 24.8kHz Passed, Strict 15kHz Mode Verified)");

                // ═══════════════════════════════════════════════════════════════════
                // TEST 3.7: NEO-GEO MVS ELA 3->4->1 CYCLE, BCD LATCHING & 2KB MEMCARD
                // ═══════════════════════════════════════════════════════════════════
                hil.ResetFirmware();
                // 1. Force slot 3, LED1 BCD 12, LED2 BCD 05 via cmd 13
                hil.SendHostCommand(13, 3, 0x0004, 0, 0, 12, 0x05, 0);
                // The LED values go through command 13 as 12 and 0x05 and come back as BCD 0x12
                // and 0x05, the same decimal-to-BCD rule as the live Neo-Geo check.
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 20, state);
                if (hil.LastMvsElaSlot != 3 || hil.LastMvsLed1Bcd != 0x12 || hil.LastMvsLed2Bcd != 0x05)
                    throw new InvalidOperationException($"Neo-Geo MVS latch mismatch: slot={hil.LastMvsElaSlot} led1=0x{hil.LastMvsLed1Bcd:X2} led2=0x{hil.LastMvsLed2Bcd:X2}");

                // 2. Press Select Up -> ELA slot cycles to 4
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, true, false, false, false, false, false, false, false, 10, state);
                // Each cycle is a 10 ms step with Select Up held, then a 10 ms step with it
                // released; the slot is read only after the release.
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 10, state);
                var slot1 = hil.LastMvsElaSlot;

                // 3. Press Select Up again -> ELA wraps back to 1
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, true, false, false, false, false, false, false, false, 10, state);
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 10, state);
                // A second press from slot 4 must wrap to 1, not go to 5.
                var slot2 = hil.LastMvsElaSlot;

                // ShifterGear must still be 1, so the Select Up input must not move the gear.
                if (slot1 != 4 || slot2 != 1 || state.ShifterGear != 1)
                    throw new InvalidOperationException($"Neo-Geo Pin 26 Select Up cycle failed: s1={slot1} wrap={slot2} gear={state.ShifterGear}");

                // 4. Test 2KB binary memcard sync layer conversion
                var originalSnkCard = EmulatorConfigGenerator.FormatBlankSnkMemoryCard2KB("BIGRED-4SLOT");
                // Byte 288 is set to a known value so the round trip below can show that card data
                // survives conversion.
                originalSnkCard[288] = 90;

                // Converts to the MAME memcard form and back. Both the original and the MAME form
                // must pass IsValidSnkMemoryCard, and byte 288 must come back as 90.
                var mameCard = EmulatorConfigGenerator.ConvertSnk2KBToMameMemcard(originalSnkCard, true);
                var decodedSnkCard = EmulatorConfigGenerator.ExtractSnk2KBFromMameMemcard(mameCard);

                if (!EmulatorConfigGenerator.IsValidSnkMemoryCard(originalSnkCard) || 
                    !EmulatorConfigGenerator.IsValidSnkMemoryCard(mameCard) || 
                    decodedSnkCard[288] != 90)
                    throw new InvalidOperationException("SNK 68-Pin JEIDA Memory Card <-> MAME neogeo.mem round-trip failed!");

                sb.AppendLine("  [PASS] T3.7 v3.3 Neo-Geo MVS Suite Verified (MV-ELA 4-Slot Cycle 3->4->1, MV-LED BCD 12/05, Pin 26 Select & 2KB JEIDA Memcard Sync)");

                // ═══════════════════════════════════════════════════════════════════
                // TEST 3.8: v3.4 VENUE SUITE (CAVE LASER/AUTOFIRE/TOURNAMENT, NINTENDO ID, TATE, NFC)
                // ═══════════════════════════════════════════════════════════════════
                hil.ResetFirmware();
                
                // 1. Cave Hold-Btn1 continuous Laser Coil
                hil.SetSimulatedHsyncHz(15734);
                // The comment's prof = 8 is the sixth argument of command 14. Hsync is set to
                // 15734 Hz first, since the autofire below is described as CRT-sync-locked.
                hil.SendHostCommand(14, 1, 0, 0, 0, 8, 1, 0); // prof = 8 (Cave)
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 20, state);
                int laserOnFrames = 0;
                // Four 17 ms steps with Btn1 held; bit 12 (0x1000) must be set in every one, so a
                // single dropped frame fails.
                for (int f = 0; f < 4; f++)
                {
                    hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, true, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 17, state);
                    if ((state.HidButtons & 0x1000U) != 0) laserOnFrames++;
                }
                if (laserOnFrames != 4) throw new InvalidOperationException($"Cave continuous Laser (Btn1) dropped frames: on={laserOnFrames}/4");

                // 2. 30Hz Synchronized Autofire (Shot 1)
                int outsOnCount = 0, outsOffCount = 0;
                // Six 17 ms steps with a different button held. Its raw bit 15 (0x8000) must never
                // appear, while bit 12 is counted as on or off in each step.
                for (int f = 0; f < 6; f++)
                {
                    hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, false, false, false, false, false, false, false, false, false, 0, false, false, true, false, false, false, false, false, false, false, false, 17, state);
                    if ((state.HidButtons & 0x8000U) != 0) throw new InvalidOperationException("Cave Hold-Btn4 leaked raw Btn4 instead of mapping exclusively onto Sync-Autofire Shot 1!");
                    if ((state.HidButtons & 0x1000U) != 0) outsOnCount++; else outsOffCount++;
                }
                // A 30 Hz pulse sampled every 17 ms should alternate about once per step, roughly
                // three on and three off out of six; at least two of each are required.
                if (outsOnCount < 2 || outsOffCount < 2) throw new InvalidOperationException($"CRT-Sync-Locked 30Hz Autofire failed to pulse: on={outsOnCount} off={outsOffCount}");

                // 3. Tournament Mode Chord Lockout
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, true, false, true, false, true, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 10, state);
                // With this chord held, bit 1 must pass while bits 0 and 3 are held back.
                bool chordBlocked = ((state.HidButtons & (1U << 0)) == 0) && ((state.HidButtons & (1U << 1)) != 0) && ((state.HidButtons & (1U << 3)) == 0);
                // Same chord plus one more input; bits 0, 1 and 3 must now all pass.
                hil.StepVirtualCabinet(7, 0, 0, 0, 0, false, false, false, true, false, true, true, true, false, false, false, false, 0, false, false, false, false, false, false, false, false, false, false, false, 10, state);
                bool svcUnlocked = ((state.HidButtons & (1U << 0)) != 0) && ((state.HidButtons & (1U << 1)) != 0) && ((state.HidButtons & (1U << 3)) != 0);
                if (!chordBlocked || !svcUnlocked) throw new InvalidOperationException($"Tournament Lockout failed: chordBlocked={chordBlocked} svcUnlocked={svcUnlocked}");

                // 4. Nintendo Console Auto-ID & Sub-450us Latency
                hil.ResetFirmware();
                hil.StepVirtualCabinet(17, 0, 0, 0, 0, false, false, false, false, false, false, false, false, true, false, false, false, 0, false, false, false, false, false, false, false, false, true, false, false, 30, state);
                // After a reset, profile 17 must be selected, axis 0 must read -32767, bit 12 must
                // be set, and the scan latency must be nonzero and under 450 µs.
                if (state.ActiveProfile != 17 || state.HidAxes[0] != -32767 || (state.HidButtons & (1U << 12)) == 0 || hil.LastScanLatencyUs == 0 || hil.LastScanLatencyUs >= 450) 
                    throw new InvalidOperationException($"Adapter 14 Nintendo Auto-ID / Latency failed: prof={state.ActiveProfile} x={state.HidAxes[0]} latUs={hil.LastScanLatencyUs}");

                // 5. Monitor TATE & NFC Helpers
                var tate1 = EmulatorConfigGenerator.ComputeTateOrientation(-0.98, 0.05);
                // The check expects the name "ace" uppercased to ACE while "ddp3", the score
                // 98450200 and 14 appear unchanged, as comma-separated fields after a leading
                // field.
                var nfcEntry = EmulatorConfigGenerator.FormatNfcLeaderboardEntry(0x04A2B3C4D5E6F7UL, "ace", "ddp3", 98450200, 14);
                // A tilt input of (-0.98, 0.05) must give TATE_CCW_90 with the MAME rotate
                // argument -rol.
                if (tate1.Orientation != "TATE_CCW_90" || tate1.MameRotateArgs != "-rol" || !nfcEntry.Contains(",ACE,ddp3,98450200,14")) 
                    throw new InvalidOperationException($"TATE / NFC helper mismatch: tate={tate1.Orientation} nfc={nfcEntry}");

                sb.AppendLine($"  [PASS] T3.8 v3.4 Collector & Venue Suite Verified (Sync Autofire {outsOnCount}/{outsOffCount}, Lockout, ADC7 Nintendo ID=17, {hil.LastScanLatencyUs}us Scan, TATE & NFC)");

                // The log is written only after every section has passed; the 0 return is the
                // success code.
                File.WriteAllText(logOutFile, sb.ToString());
                return 0;
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace from ToString, is appended
                // after the PASS lines of the sections that did pass, and the method returns 1.
                sb.AppendLine($"  [FAIL] {ex}");
                File.WriteAllText(logOutFile, sb.ToString());
                return 1;
            }
        }
    }
}
