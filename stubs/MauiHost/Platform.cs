// Part of the headless stand-in for a MAUI platform (see HeadlessHost.cs): the app-data folder, the
// dispatcher, the handlers and the dialogs that a device would give the app.
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;

namespace MauiHost;

internal class HostFileSystem(string appDataDirectory) : IFileSystem
{
    public string AppDataDirectory => appDataDirectory;
    public string CacheDirectory => appDataDirectory;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException("The app ships no package files.");
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}

// No UI thread here: each action runs at once on the caller's thread.
internal class HostDispatcher : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => false;
    public bool Dispatch(Action action) { action(); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => action()); return true; }
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timers on the stand-in.");
    public IDispatcher? GetForCurrentThread() => this;
}

internal class HostWindowHandler : WindowHandler
{
    protected override object CreatePlatformElement() => new();
}

internal class HostViewHandler() : ViewHandler<IView, object>(ViewHandler.ViewMapper)
{
    protected override object CreatePlatformView() => new();
}

// The window's services: the two dialog keys that MAUI asks for, and the app's services for the rest.
internal class HostServices(IServiceProvider appServices, HeadlessHost host) : IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => appServices.GetService(serviceType);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}.");

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)((_, a) =>
            Task.FromResult(host.Answer(a.Title, a.Message, a.Cancel) == a.Accept)),
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)((_, a) =>
            Task.FromResult(host.Answer(a.Title, string.Join(" | ", a.Buttons), a.Cancel))),
        _ => (appServices as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };
}

// Stands for the UI thread's context: it counts the async void handlers and posted callbacks still
// running, so a caller can wait until the pages have done their work. An exception that escapes one
// ends the process, as on a device.
internal class HostSynchronizationContext : SynchronizationContext
{
    private int _running;

    public bool IsIdle => Volatile.Read(ref _running) == 0;
    public override void OperationStarted() => Interlocked.Increment(ref _running);
    public override void OperationCompleted() => Interlocked.Decrement(ref _running);

    // A posted callback counts as running too, so that a caller waits for it.
    public override void Post(SendOrPostCallback d, object? state)
    {
        OperationStarted();
        ThreadPool.QueueUserWorkItem(_ =>
        {
            SetSynchronizationContext(this);
            try { d(state); }
            finally { OperationCompleted(); }
        });
    }
}
