/*
 * Registers the two form pages as routes so that navigation can push them by name.
 */
namespace TipTracker;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute("AddTipsPage", typeof(AddTipsPage));
        Routing.RegisterRoute(nameof(EditTipPage), typeof(EditTipPage));
    }
}
