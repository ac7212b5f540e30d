// A headless stand-in for the MAUI platform (Android, iOS, Windows, Mac Catalyst), none of which
// builds or runs on these machines. It does the platform's part for TipTracker: it sets the
// app-data folder and a dispatcher, starts the app from MauiProgram, gives the window and the page
// shown a handler so that OnAppearing and the dialogs run, answers dialogs from a queue, and draws
// nothing.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using TipTracker;

namespace MauiHost;

public class HeadlessHost
{
    private readonly HostSynchronizationContext _context = new();
    private readonly MauiContext _mauiContext;

    /// <summary>Each dialog shown, as "title: message".</summary>
    public List<string> Dialogs { get; } = [];
    /// <summary>The button text that each next dialog answers with; with none, its cancel button.</summary>
    public ConcurrentQueue<string> Answers { get; } = new();
    public MauiApp App { get; }
    public Shell Shell { get; }
    public Page CurrentPage => Shell.CurrentPage;

    public HeadlessHost(string appDataDirectory)
    {
        Directory.CreateDirectory(appDataDirectory);
        // FileSystem.SetCurrent is internal; a platform sets it through its own build of the package.
        typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [new HostFileSystem(appDataDirectory)]);
        DispatcherProvider.SetCurrent(new HostDispatcher());
        // Handlers started from here on count as the app's work, which WaitIdle waits for.
        SynchronizationContext.SetSynchronizationContext(_context);

        App = MauiProgram.CreateMauiApp();
        _mauiContext = new MauiContext(new HostServices(App.Services, this));
        var window = (Window)App.Services.GetRequiredService<IApplication>().CreateWindow(null);
        var windowHandler = new HostWindowHandler();
        windowHandler.SetMauiContext(_mauiContext);
        window.Handler = windowHandler;

        Shell = (Shell)window.Page!;
        GiveHandler(Shell);
        Shell.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Shell.CurrentState))
                ShowCurrentPage();
        };
        ShowCurrentPage();
    }

    // With no platform the Shell does not build the page of the current tab, so the stand-in does.
    private void ShowCurrentPage() => GiveHandler(Shell.CurrentPage
        ?? ((IShellContentController)Shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent());

    private void GiveHandler(VisualElement element)
    {
        if (element.Handler is not null)
            return;
        var handler = new HostViewHandler();
        handler.SetMauiContext(_mauiContext);
        element.Handler = handler;
    }

    internal string Answer(string title, string message, string cancel)
    {
        lock (Dialogs)
            Dialogs.Add($"{title}: {message}");
        return Answers.TryDequeue(out var answer) ? answer : cancel;
    }

    /// <summary>Waits, at most the given time, until no page handler is still running.</summary>
    public bool WaitIdle(TimeSpan timeout)
    {
        var end = DateTime.UtcNow + timeout;
        while (!_context.IsIdle)
        {
            if (DateTime.UtcNow > end)
                return false;
            Thread.Sleep(10);
        }
        return true;
    }
}
