/*
 * Collects a date and cash and credit amounts, writes them into one TipEntry and saves it through
 * DatabaseService, then navigates back. LoadTip fills the form from a stored entry, so a later
 * Save updates that row instead of inserting a new one.
 */
namespace TipTracker;

public partial class AddTipsPage : ContentPage
{
    private readonly DatabaseService _databaseService;
    // A new entry, inserted on Save, until EditTipPage loads a stored one to update.
    private TipEntry _tip = new();

    public AddTipsPage(DatabaseService databaseService)
    {
        InitializeComponent();
        _databaseService = databaseService;
        TipDatePicker.Date = DateTime.Today;
    }

    protected async Task LoadTip(int id)
    {
        _tip = await _databaseService.GetTipAsync(id);
        TipDatePicker.Date = _tip.Date;
        CashEntry.Text = _tip.CashTips.ToString("F2");
        CreditEntry.Text = _tip.CreditTips.ToString("F2");
    }

    private async void OnSaveClicked(object? sender, EventArgs e)
    {
        await SaveTip();
    }

    private async Task SaveTip()
    {
        // Both fields must parse, and empty text fails too, so nothing is saved and the page stays
        // open.
        if (!decimal.TryParse(CashEntry.Text, out var cash) || !decimal.TryParse(CreditEntry.Text, out var credit))
        {
            await DisplayAlertAsync("Invalid Amount", "Enter the cash and credit card tips as numbers.", "OK");
            return;
        }

        // A cleared picker falls back to today.
        _tip.Date = TipDatePicker.Date ?? DateTime.Today;
        _tip.CashTips = cash;
        _tip.CreditTips = credit;
        await _databaseService.SaveTipAsync(_tip);
        await Shell.Current.GoToAsync("..");
    }
}
