// Stands in for the Microcharts.Maui package's view: it holds the chart it was given and draws
// nothing, as no renderer runs here.
namespace Microcharts.Maui;

public class ChartView : Microsoft.Maui.Controls.View
{
    public BarChart? Chart { get; set; }
}
