namespace TipTracker;

/// <summary>
/// The AddTipsPage form, opened by HistoryPage as EditTipPage?id=N: it loads that entry, and Save
/// updates it.
/// </summary>
public class EditTipPage : AddTipsPage, IQueryAttributable
{
    public EditTipPage(DatabaseService databaseService) : base(databaseService)
    {
        Title = "Edit Tips";
    }

    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        await LoadTip(Convert.ToInt32(query["id"]));
    }
}
