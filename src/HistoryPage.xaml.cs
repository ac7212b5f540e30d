/*
 * Lists saved tip entries newest first and lets the user delete or edit one. The list is reloaded
 * from the database service whenever the page appears and after each delete; choosing Edit routes
 * to the edit page with the entry's id as a query parameter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TipTracker;

public partial class HistoryPage : ContentPage
{
    private readonly DatabaseService _databaseService;

    public HistoryPage(DatabaseService databaseService)
    {
        InitializeComponent();
        _databaseService = databaseService;
    }

    /// <summary>
    /// Reloading here means changes saved on the edit page show up when navigation returns to this
    /// page.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await LoadHistory();
    }

    private async Task LoadHistory()
    {
        var tips = await _databaseService.GetTipsAsync();
        TipsCollection.ItemsSource = tips.OrderByDescending(t => t.Date).ToList();
    }

    private async void OnTipSelected(object? sender, SelectionChangedEventArgs e)
    {
        var selected = e.CurrentSelection.FirstOrDefault() as TipEntry;
        if (selected is not null)
        {
            // Clearing the selection lets the same entry be tapped again; the resulting empty
            // selection event fails the null check above and does nothing.
            TipsCollection.SelectedItem = null; // Deselect
            
            string action = await DisplayActionSheetAsync($"Entry for {selected.Date:MM/dd/yyyy}", "Cancel", "Delete", "Edit");
            
            if (action == "Delete")
            {
                bool confirm = await DisplayAlertAsync("Delete", "Are you sure you want to delete this entry?", "Yes", "No");
                if (confirm)
                {
                    await _databaseService.DeleteTipAsync(selected);
                    // Requerying rather than removing locally keeps the shown list matching what
                    // the database holds.
                    await LoadHistory();
                }
            }
            else if (action == "Edit")
            {
                // Navigate to EditTipPage with ID to edit
                await Shell.Current.GoToAsync($"{nameof(EditTipPage)}?id={selected.Id}");
            }
        }
    }
}
