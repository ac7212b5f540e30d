/*
 * Shows tip totals for the selected period as a bar chart, with cash and credit tips summed and
 * labelled. The selected period is held as a string in page state; each of the four period buttons
 * updates it, highlights itself and then rebuilds the chart. Appearing on screen also rebuilds the
 * chart. The rebuild queries the database once per bucket (one, seven or twelve times) and turns
 * each bucket into bar entries. It also updates the two total labels beneath the chart.
 */
using Microcharts;
using Microcharts.Maui;
using SkiaSharp;

namespace TipTracker;

public partial class GraphPage : ContentPage
{
    private readonly DatabaseService _databaseService;
    /// <summary>
    /// Compared against the literals "Day", "Week", "Month" and "Year" in LoadGraph. Starts at
    /// "Day", so the first appearance charts today. Any other value adds no bars, so only the "No
    /// Data" placeholder is drawn.
    /// </summary>
    private string _currentView = "Day";

    public GraphPage(DatabaseService databaseService)
    {
        // An exception from building the page is written to the console and not rethrown, so
        // construction still completes.
        try
        {
            InitializeComponent();
            _databaseService = databaseService;
        }
        catch (Exception ex)
        {
            Console.WriteLine("GRAPH PAGE INIT ERROR: " + ex.Message);
        }
    }

    /// <summary>
    /// This is async void, so it must catch its own errors; anything that escapes it cannot be
    /// observed by the caller. Chart rebuilds here run each time the page comes back into view, not
    /// only on first display.
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            await LoadGraph();
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Fills entries with bars and keeps totalCash and totalCredit as decimal running sums. Only
    /// the chart values are cast to float, so the total labels keep full decimal precision.
    /// Failures are shown in an alert instead of being thrown.
    /// </summary>
    private async Task LoadGraph()
    {
        try
        {
            var entries = new List<ChartEntry>();
            decimal totalCash = 0;
            decimal totalCredit = 0;

            if (_currentView == "Day")
            {
                // One query, with today and tomorrow at midnight as the bounds. It yields exactly
                // two bars.
                var tips = await _databaseService.GetTipsByDateAsync(
                    DateTime.Today,
                    DateTime.Today.AddDays(1));

                totalCash = tips.Sum(t => t.CashTips);
                totalCredit = tips.Sum(t => t.CreditTips);

                entries.Add(new ChartEntry((float)totalCash)
                {
                    Label = "Cash",
                    ValueLabel = $"${totalCash:F0}",
                    Color = SKColor.Parse("#4CAF50"),
                    TextColor = SKColor.Parse("#FFFFFF"),
                    ValueLabelColor = SKColor.Parse("#4CAF50")
                });

                entries.Add(new ChartEntry((float)totalCredit)
                {
                    Label = "Credit",
                    ValueLabel = $"${totalCredit:F0}",
                    Color = SKColor.Parse("#2196F3"),
                    TextColor = SKColor.Parse("#FFFFFF"),
                    ValueLabelColor = SKColor.Parse("#2196F3")
                });
            }
            else if (_currentView == "Week")
            {
                // Counting i down from 6 to 0 orders the days oldest first and ends on today. That
                // is seven sequential queries and 14 bars in cash/credit pairs.
                for (int i = 6; i >= 0; i--)
                {
                    var day = DateTime.Today.AddDays(-i);
                    var tips = await _databaseService.GetTipsByDateAsync(
                        day,
                        day.AddDays(1));

                    var cash = tips.Sum(t => t.CashTips);
                    var credit = tips.Sum(t => t.CreditTips);
                    // Adds each day's sums into the period totals, which are shown after the loop.
                    totalCash += cash;
                    totalCredit += credit;

                    entries.Add(new ChartEntry((float)cash)
                    {
                        Label = day.ToString("ddd"),
                        ValueLabel = $"${cash:F0}",
                        Color = SKColor.Parse("#4CAF50"),
                        TextColor = SKColor.Parse("#FFFFFF"),
                        ValueLabelColor = SKColor.Parse("#4CAF50")
                    });

                    entries.Add(new ChartEntry((float)credit)
                    {
                        Label = "",
                        ValueLabel = $"${credit:F0}",
                        Color = SKColor.Parse("#2196F3"),
                        TextColor = SKColor.Parse("#FFFFFF"),
                        ValueLabelColor = SKColor.Parse("#2196F3")
                    });
                }
            }
            else if (_currentView == "Month")
            {
                // Example: on 15 March the query runs from 1 March to 1 April. Two bars are built,
                // as in the Day view.
                var startOfMonth = new DateTime(
                    DateTime.Today.Year,
                    DateTime.Today.Month,
                    1);
                var endOfMonth = startOfMonth.AddMonths(1);

                var tips = await _databaseService.GetTipsByDateAsync(startOfMonth, endOfMonth);
                totalCash = tips.Sum(t => t.CashTips);
                totalCredit = tips.Sum(t => t.CreditTips);

                entries.Add(new ChartEntry((float)totalCash)
                {
                    Label = "Cash",
                    ValueLabel = $"${totalCash:F0}",
                    Color = SKColor.Parse("#4CAF50"),
                    TextColor = SKColor.Parse("#FFFFFF"),
                    ValueLabelColor = SKColor.Parse("#4CAF50")
                });

                entries.Add(new ChartEntry((float)totalCredit)
                {
                    Label = "Credit",
                    ValueLabel = $"${totalCredit:F0}",
                    Color = SKColor.Parse("#2196F3"),
                    TextColor = SKColor.Parse("#FFFFFF"),
                    ValueLabelColor = SKColor.Parse("#2196F3")
                });
            }
            else if (_currentView == "Year")
            {
                // Covers all twelve months of the current year, January first, including months
                // that have not happened yet. That is 12 queries and 24 bars.
                for (int i = 1; i <= 12; i++)
                {
                    // Month i of the current year, with AddMonths giving the next month's first
                    // day as the upper bound; for i = 12 that crosses into January of next year.
                    var month = new DateTime(DateTime.Today.Year, i, 1);
                    var nextMonth = month.AddMonths(1);

                    var tips = await _databaseService.GetTipsByDateAsync(month, nextMonth);
                    var cash = tips.Sum(t => t.CashTips);
                    var credit = tips.Sum(t => t.CreditTips);
                    totalCash += cash;
                    totalCredit += credit;

                    entries.Add(new ChartEntry((float)cash)
                    {
                        Label = month.ToString("MMM"),
                        ValueLabel = $"${cash:F0}",
                        Color = SKColor.Parse("#4CAF50"),
                        TextColor = SKColor.Parse("#FFFFFF"),
                        ValueLabelColor = SKColor.Parse("#4CAF50")
                    });

                    entries.Add(new ChartEntry((float)credit)
                    {
                        Label = "",
                        ValueLabel = $"${credit:F0}",
                        Color = SKColor.Parse("#2196F3"),
                        TextColor = SKColor.Parse("#FFFFFF"),
                        ValueLabelColor = SKColor.Parse("#2196F3")
                    });
                }
            }

            // If there are no entries or all are zero, add a placeholder
            if (!entries.Any() || entries.All(e => e.Value == 0))
            {
                // Replaces every bar with a single zero bar. For example, a week with no tips
                // would otherwise draw 14 empty bars. The total labels still run below and show
                // 0.00.
                entries = new List<ChartEntry>
                {
                    new ChartEntry(0)
                    {
                        Label = "No Data",
                        ValueLabel = "$0",
                        Color = SKColor.Parse("#555570"),
                        TextColor = SKColor.Parse("#FFFFFF"),
                        ValueLabelColor = SKColor.Parse("#FFFFFF")
                    }
                };
            }

            // Assigning a new chart object is what makes the view redraw; the entries list is
            // handed over whole.
            TipChart.Chart = new BarChart
            {
                Entries = entries,
                BackgroundColor = SKColor.Parse("#2E2E3E"),
                LabelColor = SKColor.Parse("#FFFFFF"),
                LabelTextSize = 30
            };

            // Formatted with F2, unlike the F0 bar labels, so cents are shown here.
            TotalsLabel.Text = $"Cash: ${totalCash:F2}     Credit: ${totalCredit:F2}";
            GrandTotalLabel.Text = $"Grand Total: ${totalCash + totalCredit:F2}";
        }
        catch (Exception ex)
        {
            await DisplayAlertAsync("Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Resets all four buttons before highlighting the given one, so only the button passed in
    /// stays highlighted, whichever was active before.
    /// </summary>
    private void SetActiveButton(Button active)
    {
        DayButton.BackgroundColor = Color.FromArgb("#2E2E3E");
        WeekButton.BackgroundColor = Color.FromArgb("#2E2E3E");
        MonthButton.BackgroundColor = Color.FromArgb("#2E2E3E");
        YearButton.BackgroundColor = Color.FromArgb("#2E2E3E");

        DayButton.TextColor = Colors.White;
        WeekButton.TextColor = Colors.White;
        MonthButton.TextColor = Colors.White;
        YearButton.TextColor = Colors.White;

        active.BackgroundColor = Color.FromArgb("#FFD700");
        active.TextColor = Colors.Black;
    }

    private async void OnDayClicked(object? sender, EventArgs e)
    {
        // The view must be set before LoadGraph runs, because LoadGraph reads _currentView to
        // choose its branch. The three handlers below follow the same order.
        _currentView = "Day";
        SetActiveButton(DayButton);
        await LoadGraph();
    }

    private async void OnWeekClicked(object? sender, EventArgs e)
    {
        _currentView = "Week";
        SetActiveButton(WeekButton);
        await LoadGraph();
    }

    private async void OnMonthClicked(object? sender, EventArgs e)
    {
        _currentView = "Month";
        SetActiveButton(MonthButton);
        await LoadGraph();
    }

    private async void OnYearClicked(object? sender, EventArgs e)
    {
        _currentView = "Year";
        SetActiveButton(YearButton);
        await LoadGraph();
    }
}
