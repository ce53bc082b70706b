using System;
using System.Collections.Generic;
using System.Globalization;

namespace DynamoStudio.Services;

public sealed partial class EmulatorOutputBridge
{
    // Targets in the output maps besides the DOUT bits of MainWindow's OutputLabels.
    private const int ShakerTarget = -1; // shaker PWM 0xFF while on, 0 when off
    private const int FfbTarget = -2;    // the FFB byte takes the value itself

    /// <summary>
    /// Output name to targets, per ROM where the same name means different lamps. The "" entry
    /// holds the Model 2 / OutputBlaster names, which arrive without a ROM.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, int[]>> OutputMaps = new(StringComparer.OrdinalIgnoreCase)
    {
        ["outrun"] = new(StringComparer.OrdinalIgnoreCase) { ["Start_lamp"] = new[] { 0 }, ["Brake_lamp"] = new[] { 1 }, ["Vibration_motor"] = new[] { 3, ShakerTarget } },
        ["vr"] = new(StringComparer.OrdinalIgnoreCase) { ["out2"] = new[] { 4 }, ["out3"] = new[] { 5 }, ["out4"] = new[] { 6 }, ["out5"] = new[] { 7 }, ["out6"] = new[] { 8 }, ["out7"] = new[] { 9 }, ["digit0"] = new[] { FfbTarget } },
        ["aburner2"] = new(StringComparer.OrdinalIgnoreCase) { ["lamp0"] = new[] { 0 }, ["lamp1"] = new[] { 1 }, ["lamp3"] = new[] { 2 } },
        ["pdrift"] = new(StringComparer.OrdinalIgnoreCase) { ["upright_wheel_motor"] = new[] { 1, 3 } },
        ["timecris"] = new(StringComparer.OrdinalIgnoreCase) { ["lamp0"] = new[] { 0 }, ["recoil"] = new[] { 3, 8 } },
        ["sfrush"] = new(StringComparer.OrdinalIgnoreCase) { ["lamp0"] = new[] { 0 }, ["lamp1"] = new[] { 2 }, ["lamp2"] = new[] { 4 }, ["lamp3"] = new[] { 5 }, ["lamp4"] = new[] { 6 } },
        ["chasehq"] = new(StringComparer.OrdinalIgnoreCase) { ["lamp0"] = new[] { 0 }, ["lamp1"] = new[] { 2 }, ["lamp2"] = new[] { 4 } },
        ["vcop2"] = new(StringComparer.OrdinalIgnoreCase) { ["lamp0"] = new[] { 0 }, ["recoil1"] = new[] { 2 }, ["recoil2"] = new[] { 3 } },
        [""] = new(StringComparer.OrdinalIgnoreCase) { ["RawDrive"] = new[] { FfbTarget }, ["LampLeader"] = new[] { 8 } },
    };

    /// <summary>
    /// Handles one command, "name = value" or a bare name such as mame_stop. Values are decimal
    /// or 0x-hex; a name unknown for the active ROM changes nothing.
    /// </summary>
    private void ProcessKeyValueLine(string line, string source)
    {
        int eq = line.IndexOf('=');
        string name = (eq < 0 ? line : line.Substring(0, eq)).Trim();
        string text = eq < 0 ? "" : line.Substring(eq + 1).Trim();

        if (name.Equals("mame_stop", StringComparison.OrdinalIgnoreCase))
        {
            string rom = _activeRom;
            _activeRom = string.Empty;
            ResetOutputs($"{source} {rom}: mame_stop (All Outputs Safe-Off)");
            return;
        }
        if (name.Equals("mame_start", StringComparison.OrdinalIgnoreCase))
        {
            // The outputs stay as they are until the new game drives them.
            _activeRom = text;
            return;
        }

        bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
        if (!int.TryParse(hex ? text.Substring(2) : text, hex ? NumberStyles.HexNumber : NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)) return;
        string message = $"{source} {_activeRom}: {name} = {text}";

        // Neo-Geo MVS: the cabinet slot and the P1/P2 credit displays, as given.
        switch (name.ToLowerInvariant())
        {
            case "mvs_slot": _mvsSlot = (byte)value; break;
            case "led0": _mvsP1Credits = (byte)value; break;
            case "led1": _mvsP2Credits = (byte)value; break;
            default:
                if (!(OutputMaps.TryGetValue(_activeRom, out var map) && map.TryGetValue(name, out var targets))
                    && !OutputMaps[""].TryGetValue(name, out targets)) return;
                foreach (int target in targets)
                {
                    if (target == FfbTarget) _ffbByte = (byte)value;
                    else if (target == ShakerTarget) _shakerPwm = value != 0 ? (byte)0xFF : (byte)0;
                    else SetOutputBit(target, value != 0);
                }
                OnTelemetryEvent?.Invoke(_lampMask, _shakerPwm, _ffbByte, message);
                return;
        }
        OnNeoGeoMvsEvent?.Invoke(_mvsSlot, _mvsP1Credits, _mvsP2Credits, message);
    }
}
