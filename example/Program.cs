// Starts TipTracker on the headless stand-in platform, as a device would, and prints the page that
// it shows and the dialogs that the start raised.
using MauiHost;

var appData = args.Length > 0
    ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TipTracker");

var host = new HeadlessHost(appData);
if (!host.WaitIdle(TimeSpan.FromSeconds(30)))
    Console.WriteLine("(the page is still loading)");

foreach (var label in host.CurrentPage.GetVisualTreeDescendants().OfType<Label>())
    Console.WriteLine(label.Text);
foreach (var dialog in host.Dialogs)
    Console.WriteLine($"Dialog: {dialog}");
