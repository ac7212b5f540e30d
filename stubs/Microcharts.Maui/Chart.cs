// Stands in for the Microcharts package, which the package registry does not serve: only the
// members that GraphPage uses. A chart holds its entries and draws nothing.
using SkiaSharp;

namespace Microcharts;

public class ChartEntry(float value)
{
    public float Value { get; } = value;
    public string? Label { get; set; }
    public string? ValueLabel { get; set; }
    public SKColor Color { get; set; }
    public SKColor TextColor { get; set; }
    public SKColor ValueLabelColor { get; set; }
}

public class BarChart
{
    public IEnumerable<ChartEntry> Entries { get; set; } = [];
    public SKColor BackgroundColor { get; set; }
    public SKColor LabelColor { get; set; }
    public float LabelTextSize { get; set; }
}
