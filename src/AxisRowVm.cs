/*
 * Holds one axis row for data binding: a name, a bar value and a readout text. Each setter raises
 * PropertyChanged on every assignment, even when the value is unchanged.
 */
using System.ComponentModel;

namespace DynamoStudio;

public sealed class AxisRowVm : INotifyPropertyChanged
{
    public string Name { get; set; } = "";
    private int _barValue = 32767;
    public int BarValue
    {
        get => _barValue;
        set
        {
            _barValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BarValue)));
        }
    }
    /// <summary>
    /// Text shown until the first Readout assignment replaces it.
    /// </summary>
    private string _readout = "Raw: 2048 | HID:     0";
    public string Readout
    {
        get => _readout;
        set
        {
            _readout = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Readout)));
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;
}
