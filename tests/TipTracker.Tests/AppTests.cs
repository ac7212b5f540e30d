/*
 * Runs the app end to end on HeadlessHost and checks what its pages show and save. Each test
 * starts on a new temporary folder and acts by clicking buttons, selecting list items or
 * navigating. After each step it waits until no handler is still running, and only then asserts.
 * Dialogs are answered in order from the host's Answers queue and recorded in Dialogs, so a test
 * queues its answers before the action that raises them.
 */
using MauiHost;
using Microcharts.Maui;

// The stand-in's FileSystem and dispatcher are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TipTracker.Tests;

public class AppTests
{
    private static readonly DateTime Today = DateTime.Today;
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    // Starts the app on a fresh app-data folder; seeded entries are saved by a first run, so the
    // second start shows them as a returning user would see them.
    private static HeadlessHost Start(params TipEntry[] seed)
    {
        // A new GUID folder gives each start an empty database and no crash.txt.
        var folder = Path.Combine(Path.GetTempPath(), "TipTrackerTests", Guid.NewGuid().ToString("N"));
        if (seed.Length > 0)
        {
            var first = new HeadlessHost(folder);
            var database = first.App.Services.GetRequiredService<DatabaseService>();
            foreach (var tip in seed)
                database.SaveTipAsync(tip).Wait();
            // The first host's page is still loading; waiting lets it finish before the second
            // host resets the process-wide file system and dispatcher.
            Idle(first);
        }
        var host = new HeadlessHost(folder);
        Idle(host);
        return host;
    }

    private static void Idle(HeadlessHost host) => Assert.True(host.WaitIdle(Wait), "the pages did not finish their work");

    private static TipEntry Tip(DateTime date, decimal cash, decimal credit) => new() { Date = date, CashTips = cash, CreditTips = credit };

    /// <summary>
    /// Only the page shown now is searched, so the results follow navigation.
    /// </summary>
    private static List<T> Find<T>(HeadlessHost host) => host.CurrentPage.GetVisualTreeDescendants().OfType<T>().ToList();

    private static List<string> Labels(HeadlessHost host) => Find<Label>(host).Select(l => l.Text).ToList();

    private static void Click(HeadlessHost host, string text)
    {
        Find<Button>(host).Single(b => b.Text == text).SendClicked();
        Idle(host);
    }

    private static void GoTo(HeadlessHost host, string route)
    {
        // Waiting on the task completes the navigation, and Idle then waits for the new page's own
        // handlers.
        host.Shell.GoToAsync(route).Wait();
        Idle(host);
    }

    private static List<TipEntry> History(HeadlessHost host) =>
        ((IEnumerable<TipEntry>)Find<CollectionView>(host).Single().ItemsSource).ToList();

    [Fact]
    public void MainPageSumsTodayTheLastSevenDaysAndThisMonth()
    {
        // Each entry's amounts double the previous one's, so a sum shows which entries it holds:
        // the week's 3.00 is today's 1 plus the six-day-old 2, leaving out the seven-day-old 4 and
        // tomorrow's 16.
        var seed = new[]
        {
            Tip(Today, 1m, 0.1m),
            Tip(Today.AddDays(-6), 2m, 0.2m),
            Tip(Today.AddDays(-7), 4m, 0.4m),
            Tip(Today.AddDays(-40), 8m, 0.8m),
            Tip(Today.AddDays(1), 16m, 1.6m),
        };
        var host = Start(seed);

        // The whole month counts, tomorrow too; the 6 and 7 days old entries only from the 7th and 8th on.
        var month = seed.Where(t => t.Date.Year == Today.Year && t.Date.Month == Today.Month).ToList();
        var monthCash = month.Sum(t => t.CashTips);
        var monthCredit = month.Sum(t => t.CreditTips);
        Assert.Equal(
        [
            "Cash Tips: $1.00", "Credit Card Tips: $0.10", "Total: $1.10",
            "This Week", "Cash Tips: $3.00", "Credit Card Tips: $0.30", "Total: $3.30",
            "This Month", $"Cash Tips: ${monthCash:F2}", $"Credit Card Tips: ${monthCredit:F2}", $"Total: ${monthCash + monthCredit:F2}",
        ], Labels(host).Skip(3));
    }

    [Fact]
    public void AddTipsSavesTheAmountsAndRejectsOneThatIsNotANumber()
    {
        var host = Start();
        Click(host, "Add Tips");
        Assert.IsType<AddTipsPage>(host.CurrentPage);

        // The entries come in tree order, cash first and then credit.
        var entries = Find<Entry>(host);
        entries[0].Text = "12.50";
        entries[1].Text = "abc";
        Click(host, "Save");
        // Exactly one dialog and no navigation, so the bad amount stopped the save.
        Assert.Equal(["Invalid Amount: Enter the cash and credit card tips as numbers."], host.Dialogs);
        Assert.IsType<AddTipsPage>(host.CurrentPage);

        entries[1].Text = "7.25";
        Click(host, "Save");
        Assert.IsType<MainPage>(host.CurrentPage);
        // 12.50 plus 7.25 gives 19.75, and Single shows that the rejected attempt inserted
        // nothing.
        Assert.Contains("Total: $19.75", Labels(host));
        Assert.Single(host.App.Services.GetRequiredService<DatabaseService>().GetTipsAsync().Result);
    }

    [Fact]
    public void HistoryListsNewestFirstAndDeletesOnlyWhenConfirmed()
    {
        // The entries are seeded out of date order; newest first gives cash 2 (today), 3
        // (yesterday) and 1 (two days ago).
        var host = Start(Tip(Today.AddDays(-2), 1m, 0m), Tip(Today, 2m, 0m), Tip(Today.AddDays(-1), 3m, 0m));
        GoTo(host, "//HistoryPage");
        Assert.Equal([2m, 3m, 1m], History(host).Select(t => t.CashTips));

        // Each selection takes two answers: the action-sheet button, then the confirmation, where
        // any text other than the alert's accept button counts as declined.
        host.Answers.Enqueue("Delete");
        host.Answers.Enqueue("No");
        // Index 1 is yesterday's entry, with cash 3.
        Find<CollectionView>(host).Single().SelectedItem = History(host)[1];
        Idle(host);
        Assert.Equal(3, History(host).Count);

        host.Answers.Enqueue("Delete");
        host.Answers.Enqueue("Yes");
        Find<CollectionView>(host).Single().SelectedItem = History(host)[1];
        Idle(host);
        Assert.Equal([2m, 1m], History(host).Select(t => t.CashTips));
        // Dialogs[0] is the first selection's action sheet, whose title names the entry's date.
        Assert.StartsWith($"Entry for {Today.AddDays(-1):MM/dd/yyyy}", host.Dialogs[0]);
    }

    [Fact]
    public void EditLoadsTheEntryAndSaveUpdatesIt()
    {
        var host = Start(Tip(Today.AddDays(-3), 4m, 5m));
        GoTo(host, "//HistoryPage");
        // Only one answer is queued, since the action sheet's Edit choice navigates to the edit
        // form.
        host.Answers.Enqueue("Edit");
        Find<CollectionView>(host).Single().SelectedItem = History(host)[0];
        Idle(host);

        Assert.IsType<EditTipPage>(host.CurrentPage);
        var entries = Find<Entry>(host);
        Assert.Equal(["4.00", "5.00"], entries.Select(e => e.Text));
        Assert.Equal(Today.AddDays(-3), Find<DatePicker>(host).Single().Date);
        entries[1].Text = "6";
        Click(host, "Save");

        Assert.IsType<HistoryPage>(host.CurrentPage);
        // Single shows that Save updated the row instead of inserting a second one.
        var tip = Assert.Single(History(host));
        Assert.Equal((4m, 6m, Today.AddDays(-3)), (tip.CashTips, tip.CreditTips, tip.Date));
    }

    [Fact]
    public void GraphChartsTheChosenPeriod()
    {
        var host = Start();
        GoTo(host, "//GraphPage");
        var chart = Find<ChartView>(host).Single();
        // An empty database charts one placeholder entry.
        Assert.Equal("No Data", Assert.Single(chart.Chart!.Entries).Label);

        var database = host.App.Services.GetRequiredService<DatabaseService>();
        // These are saved after the page loaded, so they appear only once a period button reloads
        // the chart.
        database.SaveTipAsync(Tip(Today, 3m, 4m)).Wait();
        database.SaveTipAsync(Tip(Today.AddDays(-1), 10m, 20m)).Wait();
        Click(host, "Day");
        Assert.Equal([("Cash", 3f), ("Credit", 4f)], chart.Chart!.Entries.Select(e => (e.Label!, e.Value)));
        Assert.Contains("Grand Total: $7.00", Labels(host));

        Click(host, "Week");
        var week = chart.Chart!.Entries.ToList();
        // A week is 7 days with a cash bar and a credit bar each: today is the last pair, 12 and
        // 13, and yesterday the pair before it, 10 and 11.
        Assert.Equal(14, week.Count);
        Assert.Equal((Today.ToString("ddd"), 3f, 4f), (week[12].Label, week[12].Value, week[13].Value));
        Assert.Equal((10f, 20f), (week[10].Value, week[11].Value));

        Click(host, "Year");
        // Twelve months with two bars each.
        Assert.Equal(24, chart.Chart!.Entries.Count());
    }

    [Fact]
    public void CrashLogIsShownOnceAndDeleted()
    {
        var folder = Path.Combine(Path.GetTempPath(), "TipTrackerTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Written before the start, as the unhandled-exception handler would have left it.
        File.WriteAllText(Path.Combine(folder, "crash.txt"), "System.Exception: boom");

        var host = new HeadlessHost(folder);
        Idle(host);
        Assert.Equal(["Crash Log: System.Exception: boom"], host.Dialogs);
        // The file is deleted once shown, so the next start below raises no dialog.
        Assert.False(File.Exists(Path.Combine(folder, "crash.txt")));

        var next = new HeadlessHost(folder);
        Idle(next);
        Assert.Empty(next.Dialogs);
    }
}
