/*
 * Carries a calibration backup: eight-slot min, mid and max arrays, plus the profile index and
 * shifter mode, with Version defaulting to "2.0".
 */
namespace DynamoStudio;

public sealed class CalibrationBackupDto
{
    public string Version { get; set; } = "2.0";
    public ushort[] Min { get; set; } = new ushort[8];
    public ushort[] Mid { get; set; } = new ushort[8];
    public ushort[] Max { get; set; } = new ushort[8];
    public int SelectedProfileIndex { get; set; }
    public int ShifterMode { get; set; }
}
