/*
 * Builds the app after registering a handler that writes an unhandled exception's text to
 * crash.txt in the app-data folder, replacing any earlier file. DatabaseService is a singleton, so
 * every page shares its one lazily opened connection, while each page is transient and built anew
 * on each resolution.
 */
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace TipTracker;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // MainPage shows this file as the Crash Log on the next start.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "crash.txt"), e.ExceptionObject.ToString());

        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        builder.Services.AddSingleton<DatabaseService>();
        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<HistoryPage>();
        builder.Services.AddTransient<GraphPage>();
        builder.Services.AddTransient<AddTipsPage>();
        builder.Services.AddTransient<EditTipPage>();

        return builder.Build();
    }
}
