using Microsoft.Maui.Storage;
using SQLite;

namespace TipTracker;

public class DatabaseService
{
    private SQLiteAsyncConnection? _database;

    // Opened on first use, so the app-data folder is read only once the platform has set it up.
    private async Task<SQLiteAsyncConnection> GetDatabaseAsync()
    {
        if (_database is null)
        {
            var database = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "tips.db3"));
            await database.CreateTableAsync<TipEntry>();
            _database = database;
        }
        return _database;
    }

    public async Task<List<TipEntry>> GetTipsAsync() =>
        await (await GetDatabaseAsync()).Table<TipEntry>().ToListAsync();

    // The start is inclusive and the end exclusive, so callers pass the start of the next period.
    public async Task<List<TipEntry>> GetTipsByDateAsync(DateTime start, DateTime end) =>
        await (await GetDatabaseAsync()).Table<TipEntry>().Where(t => t.Date >= start && t.Date < end).ToListAsync();

    public async Task<TipEntry> GetTipAsync(int id) =>
        await (await GetDatabaseAsync()).GetAsync<TipEntry>(id);

    public async Task<int> SaveTipAsync(TipEntry tip)
    {
        var database = await GetDatabaseAsync();
        return tip.Id == 0 ? await database.InsertAsync(tip) : await database.UpdateAsync(tip);
    }

    public async Task<int> DeleteTipAsync(TipEntry tip) =>
        await (await GetDatabaseAsync()).DeleteAsync(tip);
}
