using System;
using System.Data;
using System.Globalization;
using Npgsql;
using Valtatia.RMHPOS.Extension.Helpers;
using Xunit;

/// <summary>
/// Runs TenderViewHelper through SQL Server's stand-in on rows each test lays itself. The tests
/// share one database, so they stay in this one class, which xunit runs one test at a time.
/// </summary>
public class TenderViewHelperTests
{
    /// <summary>
    /// The TENDERVIEW_CONNECTION environment variable, when set, replaces the local default; both
    /// the seeding code and the helper under test use this string.
    /// </summary>
    static readonly string strConnectionString = Environment.GetEnvironmentVariable("TENDERVIEW_CONNECTION")
        ?? "Host=127.0.0.1;Username=tenderview;Password=tenderview;Database=tenderview";

    public TenderViewHelperTests()
    {
        // The report's currency and date text follow the current culture; en-US gives amounts such
        // as $65.00 and -$10.00 and matches the DateTime.ToString in the opening-time assertion.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        // transaction and order are quoted because both are reserved words in PostgreSQL;
        // truncating every table keeps one test's rows out of the next.
        Execute("TRUNCATE Register, Batch, Tender, Cashier, Customer, \"transaction\", \"order\", OrderHistory, DropPayout, TenderEntry");
    }

    /// <summary>
    /// Sends the text straight to Npgsql, so it must be written as PostgreSQL and gets none of
    /// SqlCommand's rewriting.
    /// </summary>
    static void Execute(string strSQL)
    {
        using (NpgsqlConnection Conn = new NpgsqlConnection(strConnectionString))
        {
            Conn.Open();
            using (NpgsqlCommand Cmd = new NpgsqlCommand(strSQL, Conn))
            {
                Cmd.ExecuteNonQuery();
            }
        }
    }

    [Fact]
    public void GetBatchList_GivesTheRegistersBatchesNewestFirst()
    {
        // Register number 3 has ID 1, which owns batches 5 and 7; batch 6 belongs to register 4,
        // so it shows the query goes by register number and filters by register.
        Execute("INSERT INTO Register VALUES (1, 3), (2, 4);" +
                "INSERT INTO Batch VALUES (5, 1, '2026-12-01 08:00', '2026-12-01 17:00'), (6, 2, '2026-12-02 08:00', NULL), (7, 1, '2026-12-02 08:00', NULL)");

        DataTable dt = TenderViewHelper.GetBatchList(3, strConnectionString);

        // Batch 7 must come before batch 5, and a register number with no match gives an empty
        // table.
        Assert.Equal(new object[] { 7, 5 }, new object[] { dt.Rows[0]["BatchNumber"], dt.Rows[1]["BatchNumber"] });
        Assert.Equal(2, dt.Rows.Count);
        Assert.Equal(new DateTime(2026, 12, 1, 17, 0, 0), dt.Rows[1]["ClosingTime"]);
        Assert.Equal(0, TenderViewHelper.GetBatchList(9, strConnectionString).Rows.Count);
    }

    [Fact]
    public void GenerateDetails_SummarisesAndDetailsEachTender()
    {
        Execute("INSERT INTO Register VALUES (1, 3);" +
                "INSERT INTO Batch VALUES (7, 1, '2026-12-01 08:00', NULL);" +
                "INSERT INTO Tender VALUES (1, 'Cash', 1), (2, 'Card', 2);" +
                "INSERT INTO Cashier VALUES (1, '101'), (2, '102');" +
                "INSERT INTO Customer VALUES (1, 'Smith', 'Jane'), (2, 'Doe', 'John');" +
                "INSERT INTO \"transaction\" VALUES (1001, 1, 1), (1002, 2, 2);" +
                "INSERT INTO \"order\" VALUES (40, 2, 2);" +
                "INSERT INTO OrderHistory VALUES (1, 40, 2);" +
                "INSERT INTO DropPayout VALUES (9, 1);" +
                // A cash sale with change, a card sale, a work order payment, a payout, and a
                // sale in another batch that the report leaves out.
                "INSERT INTO TenderEntry (ID, BatchNumber, TenderID, TransactionNumber, Amount, OrderHistoryID, DropPayoutID) VALUES " +
                "(1, 7, 1, 1001, 50, 0, 0), (2, 7, 1, 1001, -7.5, 0, 0), (3, 7, 2, 1002, 20, 0, 0), " +
                "(4, 7, 1, 0, 15, 1, 0), (5, 7, 1, 0, -10, 0, 9), (6, 8, 1, 1003, 99, 0, 0)");

        // Cash takes entries 1, 2, 4 and 5 (in 50 + 15 = 65, out 7.50 + 10 = 17.50, net 47.50),
        // and entry 6 in batch 8 is left out. Its count of 3 matches its three detail rows, since
        // both entries of transaction 1001 share one row.
        string strReport = TenderViewHelper.GenerateDetails(7, strConnectionString);

        Assert.Contains("Tender View for Register Number 3</TH>", strReport);
        Assert.Contains(" Batch # 7 Opened on " + new DateTime(2026, 12, 1, 8, 0, 0).ToString() + " </TH>", strReport);
        Assert.Contains("<TD>Cash</TD><TD align=center>3</TD><TD align=right>$65.00</TD><TD align=right>$17.50</TD><TD align=right>$47.50</TD>", strReport);
        Assert.Contains("<TD>Card</TD><TD align=center>1</TD><TD align=right>$20.00</TD><TD align=right>$0.00</TD><TD align=right>$20.00</TD>", strReport);
        Assert.Contains("Total</TD><TH align=center>4</TD><TH align=right>$85.00</TD><TH align=right>$17.50</TD><TH align=right>$67.50</TD>", strReport);

        // The Cash section's rows, non-sale entries first, then its net total.
        int intCash = strReport.IndexOf("Cash Details: ");
        string strCash = strReport.Substring(intCash, strReport.IndexOf("Card Details: ") - intCash);
        // Each row holds in, out, cashier number and customer name. The payout's cashier comes
        // through DropPayout 9, and the work order's cashier and customer come through
        // OrderHistory and order 40.
        Assert.Contains("<TD>Payout/Drop#9</TD><TD align=right>$0.00</TD><TD align=right>-$10.00</TD><TD align=center>101</TD><TD align=right> </TD></TR><TR>" +
                        "<TD>WO#40</TD><TD align=right>$15.00</TD><TD align=right>$0.00</TD><TD align=center>102</TD><TD align=right>John Doe</TD></TR><TR>" +
                        "<TD>1001</TD><TD align=right>$50.00</TD><TD align=right>-$7.50</TD><TD align=center>101</TD><TD align=right>Jane Smith</TD>", strCash);
        Assert.Contains("Net Total</TD><TH align=right>$47.50</TD>", strCash);
        Assert.Contains("<TD>1002</TD><TD align=right>$20.00</TD><TD align=right>$0.00</TD><TD align=center>102</TD><TD align=right>John Doe</TD>", strReport);
        Assert.Contains("Net Total</TD><TH align=right>$20.00</TD>", strReport);
        // The grand total adds the tenders' nets: 47.50 + 20.00 = 67.50.
        Assert.Contains("Grand Total</TH><TH align=right>$67.50</TH>", strReport);
    }

    [Fact]
    public void GenerateDetails_OnAMissingOrEmptyBatch_GivesZeroTotals()
    {
        Execute("INSERT INTO Register VALUES (1, 3);" +
                "INSERT INTO Batch VALUES (7, 1, '2026-12-01 08:00', NULL)");

        // Batch 99 does not exist, so the report has no header or detail section, yet its total
        // row still prints zeros.
        string strMissing = TenderViewHelper.GenerateDetails(99, strConnectionString);
        Assert.DoesNotContain("Tender View", strMissing);
        Assert.DoesNotContain("Details: ", strMissing);
        Assert.Contains("Total</TD><TH align=center>0</TD><TH align=right>$0.00</TD><TH align=right>$0.00</TD><TH align=right>$0.00</TD>", strMissing);

        string strEmpty = TenderViewHelper.GenerateDetails(7, strConnectionString);
        Assert.Contains("Tender View for Register Number 3</TH>", strEmpty);
        // A batch with no entries still yields one summary row and one Details heading, each with
        // an empty tender name.
        Assert.Contains("<TD></TD><TD align=center>0</TD><TD align=right>$0.00</TD><TD align=right>$0.00</TD><TD align=right>$0.00</TD>", strEmpty);
        Assert.Contains("<TH align=Left> Details: </TH>", strEmpty);
        Assert.Contains("Grand Total</TH><TH align=right>$0.00</TH>", strEmpty);
    }
}
