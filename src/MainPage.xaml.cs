/*
 * Shows summed cash, credit and combined tips for today, the last seven days and the current
 * calendar month, each read from the injected database service by a start and end date, and
 * refreshes them every time the page appears. After refreshing, it shows any saved crash log once,
 * and a button navigates to the add-tips route.
 */
using Microsoft.Maui.Storage;

namespace TipTracker;

public partial class MainPage : ContentPage
{
    private readonly DatabaseService _databaseService;

    public MainPage(DatabaseService databaseService)
    {
        InitializeComponent();
        _databaseService = databaseService;
        DateLabel.Text = DateTime.Now.ToString("dddd, MMMM dd yyyy");
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadTodaysTips();

        string crashPath = Path.Combine(FileSystem.AppDataDirectory, "crash.txt");
        if (File.Exists(crashPath))
        {
            var crash = File.ReadAllText(crashPath);
            // The file is removed before the alert is awaited, so the same log is not shown again
            // on the next appearance.
            File.Delete(crashPath);
            await DisplayAlertAsync("Crash Log", crash, "OK");
        }
    }

    private async Task LoadTodaysTips()
    {
        var entries = await _databaseService.GetTipsByDateAsync(DateTime.Today, DateTime.Today.AddDays(1));
        var cash = entries.Sum(t => t.CashTips);
        var credit = entries.Sum(t => t.CreditTips);

        CashLabel.Text = $"Cash Tips: ${cash:F2}";
        CreditLabel.Text = $"Credit Card Tips: ${credit:F2}";
        TotalLabel.Text = $"Total: ${(cash + credit):F2}";

        // Six days back plus today gives seven calendar days; on the 10th the range starts on the
        // 4th and ends at tomorrow's midnight, like today's query.
        var weekStart = DateTime.Today.AddDays(-6);
        var weekEnd = DateTime.Today.AddDays(1);
        var weekEntries = await _databaseService.GetTipsByDateAsync(weekStart, weekEnd);
        var weekCash = weekEntries.Sum(t => t.CashTips);
        var weekCredit = weekEntries.Sum(t => t.CreditTips);

        WeeklyCashLabel.Text = $"Cash Tips: ${weekCash:F2}";
        WeeklyCreditLabel.Text = $"Credit Card Tips: ${weekCredit:F2}";
        WeeklyTotalLabel.Text = $"Total: ${(weekCash + weekCredit):F2}";

        // Runs from the 1st of this month to the 1st of next month; AddMonths rolls December into
        // January of the following year.
        var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        var monthEnd   = monthStart.AddMonths(1);
        var monthEntries = await _databaseService.GetTipsByDateAsync(monthStart, monthEnd);
        var monthCash   = monthEntries.Sum(t => t.CashTips);
        var monthCredit = monthEntries.Sum(t => t.CreditTips);

        MonthlyCashLabel.Text   = $"Cash Tips: ${monthCash:F2}";
        MonthlyCreditLabel.Text = $"Credit Card Tips: ${monthCredit:F2}";
        MonthlyTotalLabel.Text  = $"Total: ${(monthCash + monthCredit):F2}";
    }

    private async void OnAddTipsClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("AddTipsPage");
    }
}
