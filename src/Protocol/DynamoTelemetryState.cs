/*
 * Holds one decoded telemetry snapshot as plain mutable properties. StepVirtualCabinet passes an
 * instance to DynamoHidClient.ParseTelemetryReport and then marks it simulated. The input injector
 * reads its axes, hat, buttons, profile and gear. The eight-entry arrays are get-only, so they are
 * filled in place.
 */
namespace DynamoStudio.Protocol;

public sealed class DynamoTelemetryState
{
    public byte ProtoVer { get; set; } = 2;
    public bool IsHardwareConnected { get; set; }
    public bool IsSimulated { get; set; }
    public byte ActiveProfile { get; set; }
    public byte StatusFlags { get; set; }
    
    public bool Cabinet5VPresent { get; set; }
    public bool JvsConnected { get; set; }
    public bool ShifterPulseMode { get; set; }
    public bool CalibrationDirty { get; set; }
    public bool ModernSimMode { get; set; }
    public bool PaddleShiftActive { get; set; }

    public bool AutoCoinFreePlay { get; set; }
    public bool IdleAttractChase { get; set; }
    public uint RawButtons { get; set; }
    public uint HidButtons { get; set; }
    
    public ushort[] RawAdc { get; } = new ushort[8];
    public short[] HidAxes { get; } = new short[8];
    /// <summary>
    /// The injector's hat tests match only 0 to 7, so the default 15 presses no direction key.
    /// </summary>
    public byte HatDir { get; set; } = 15;
    
    public byte ShifterGear { get; set; } = 1;
    public byte HwAdapterId { get; set; } = 15;
    
    public ushort ActiveOutputs { get; set; }
    public byte ShakerPwm { get; set; }
    public byte FfbCmd { get; set; }
    
    public byte ProfileOverride { get; set; } = 255;
    public string JvsTag { get; set; } = "NO-JVS";
    public uint UptimeMs { get; set; }
}
