using SQLite;

namespace TipTracker;

public class TipEntry
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public DateTime Date { get; set; }
    public decimal CashTips { get; set; }
    public decimal CreditTips { get; set; }

    // Worked out from the two amounts, so it is not stored.
    [Ignore]
    public decimal Total => CashTips + CreditTips;
}
