/*
 * Builds two views of a register's batches from the point-of-sale SQL database. One method lists a
 * register's batches, newest first. The other renders one batch's tender activity as a single HTML
 * string. GenerateDetails runs one per-tender summary query, then a query for the list of tender
 * types, then one detail query per type, and appends table markup to one growing string in that
 * order. Each query opens and closes its own connection from the passed connection string, so no
 * connection or state is shared between queries or calls.
 */
using System.Data;
using System.Data.SqlClient;

namespace Valtatia.RMHPOS.Extension.Helpers
{
    class TenderViewHelper
    {
        /// <summary>
        /// Returns a table named Batch with BatchNumber, OpeningTime and ClosingTime for each batch
        /// whose register has the given Number, highest batch number first. A register number with
        /// no batches yields an empty table, not null.
        /// </summary>
        public static DataTable GetBatchList(int intRegisterNo, string strConnectionString)
        {
            DataTable dt;

            // The join translates the register Number the caller supplies into Register.ID, which
            // is the column Batch rows reference.
            string sqlCmd = "SELECT [Batch].BatchNumber, [Batch].OpeningTime, [Batch].ClosingTime FROM [Batch] INNER JOIN [Register] ON [Batch].[RegisterID]  = [Register].ID " +
                            " WHERE [Register].Number=@RegisterNo ORDER BY [Batch].BatchNumber DESC";


            using (SqlConnection Conn = new SqlConnection(strConnectionString))
            {
                Conn.Open();
                using (SqlCommand Cmd = new SqlCommand(sqlCmd, Conn))
                {
                    Cmd.Parameters.Add(new SqlParameter("@RegisterNo", intRegisterNo));
                    SqlDataAdapter da = new SqlDataAdapter(Cmd);
                    dt = new DataTable("Batch");
                    // Fill copies every row into dt before the command is disposed, so the table
                    // stays usable after the using blocks close the connection.
                    da.Fill(dt);
                }
                Conn.Close();
            }
            return dt;
        }

        /// <summary>
        /// Returns HTML for one batch: a heading, a per-tender summary with a totals row, one
        /// detail section per tender type with its own net total, and a grand total. If no batch
        /// has this number, the heading is skipped, but the empty tables and zero totals are still
        /// emitted.
        /// </summary>
        public static string GenerateDetails(int intBatchNumber, string strConnectionString)
        {
            int iTransactions;
            decimal dInTotal, dOutTotal, dNetTotal;
            DataTable dtTenderView, dtTenderType, dtTenderTypeDetail;
            string strSQL, strReport;
            strReport = "";


            // Produces one row per tender used in the batch. Trans counts distinct sale
            // transactions, and NoTrans counts entries whose TransactionNumber is 0. Tendered sums
            // positive amounts and Change sums negative ones, and Amount is the net of both.
            // Example: entries of 50 and -10 for one tender give Tendered 50, Change -10 and
            // Amount 40. Every join is a LEFT JOIN from Batch, so a batch without tender entries
            // still yields one row, with null tender columns and a zero Amount.
            strSQL = "SELECT Batch.RegisterID, Batch.BatchNumber, Batch.OpeningTime, [Register].Number AS [RegisterNumber], Tender.Description AS Tender, TenderEntry.TenderID, ";
            strSQL += " COUNT(DISTINCT [Transaction].TransactionNumber) AS Trans,";
            strSQL += " (SELECT Count(ID) FROM TenderEntry AS A WHERE A.TransactionNumber = 0 AND A.TenderID = ";
            strSQL += " TenderEntry.TenderID AND A.BatchNumber=Batch.BatchNumber) AS NoTrans,";
            strSQL += " (SELECT ISNULL(SUM(Amount),0) FROM TenderEntry AS A WHERE A.Amount > 0 AND ";
            strSQL += " A.TenderID=TenderEntry.TenderID AND A.BatchNumber=Batch.BatchNumber) AS Tendered,";
            strSQL += " (SELECT ISNULL(SUM(Amount),0) FROM TenderEntry AS A WHERE A.Amount < 0 AND ";
            strSQL += " A.TenderID=TenderEntry.TenderID AND A.BatchNumber=Batch.BatchNumber) AS Change,";
            strSQL += " ISNULL(SUM(TenderEntry.Amount),0) AS Amount";
            strSQL += " FROM Batch LEFT JOIN TenderEntry ON Batch.BatchNumber = TenderEntry.BatchNumber";
            strSQL += " LEFT JOIN Tender ON TenderEntry.TenderID = Tender.ID";
            strSQL += " LEFT JOIN [Transaction] ON TenderEntry.TransactionNumber = [Transaction].TransactionNumber";
            strSQL += " LEFT JOIN Cashier ON [Transaction].CashierID = Cashier.ID";
            strSQL += " LEFT JOIN Register ON Batch.RegisterID = Register.ID";
            strSQL += " WHERE Batch.BatchNumber =" + intBatchNumber.ToString();
            // Tender.DisplayOrder must appear in the GROUP BY so the ORDER BY can sort tenders by
            // it.
            strSQL += " GROUP BY Batch.RegisterID, Batch.BatchNumber, Batch.OpeningTime, [Register].Number, Tender.Description, Tender.DisplayOrder, ";
            strSQL += " TenderEntry.TenderID ORDER BY Batch.BatchNumber, Tender.DisplayOrder";

            using (SqlConnection Conn = new SqlConnection(strConnectionString))
            {
                Conn.Open();
                using (SqlCommand Cmd = new SqlCommand(strSQL, Conn))
                {
                    SqlDataAdapter da = new SqlDataAdapter(Cmd);
                    dtTenderView = new DataTable("dtTenderView");
                    da.Fill(dtTenderView);
                }
                Conn.Close();
            }

            // Register and batch values are read from the first row only, because the query
            // filters on one batch number and every row shares them.
            if (dtTenderView.Rows.Count > 0)
            {
                strReport = "<Table border='0' width='70%' align=center style='font-family: Arial; font-size:16px; class='Font'' >";
                strReport += "<TR>";
                strReport += "<TH align=Center>" + "Tender View for Register Number " + dtTenderView.Rows[0]["RegisterNumber"]?.ToString() + "</TH>";
                strReport += "</TR>";
                strReport += "</TABLE>";
                strReport += "<Table border='0' width='70%' align=center style='font-family: Arial; font-size:16px; class='Font' >";
                strReport += "<TR>";
                strReport += "<TH align=Center>" + " Batch # " + dtTenderView.Rows[0]["BatchNumber"]?.ToString() + " Opened on " + dtTenderView.Rows[0]["OpeningTime"]?.ToString() + " </TH>";
                strReport += "</TR>";
                strReport += "</TABLE>";
            }

            strReport += "<br>";

            strReport += "<Table border='0' width='65%' cellspacing='1' align=center style='font-family: Arial; font-size:14px; class='Font'>";
            strReport += "<TR>";
            strReport += "<TH width='28%' align=left>Tender Type</TH>";
            strReport += "<TH width='12%' align=center>#Trans</TH>";
            strReport += "<TH width='20%' align=right>Tendered</TH>";
            strReport += "<TH width='20%' align=right>Change</TH>";
            strReport += "<TH width='20%' align=right>Net Total</TH>";
            strReport += "</TR>";



            // These four accumulators feed the summary's Total row and are reset before the loop
            // because they are reused later for the detail sections.
            dInTotal = 0;
            dOutTotal = 0;
            dNetTotal = 0;
            iTransactions = 0;


            foreach (DataRow dr in dtTenderView.Rows)
            {
                decimal dNetTender = GeneralMethods.ParseDecimal(dr["Amount"].ToString(), -1);
                // Change comes back from the query as a negative sum. Abs turns it positive for
                // display, so -10 shows as 10 formatted in the current culture's currency.
                decimal dChange = System.Math.Abs(GeneralMethods.ParseDecimal(dr["Change"].ToString(), -1));
                decimal dTendered = GeneralMethods.ParseDecimal(dr["Tendered"].ToString(), -1);
                int iTrans = GeneralMethods.ParseInteger(dr["Trans"].ToString(), 0);
                int iTranNoTrans = GeneralMethods.ParseInteger(dr["NoTrans"].ToString(), 0);

                strReport += "<TR>";
                strReport += "<TD>" + dr["Tender"]?.ToString() + "</TD>";
                // The count shown adds sale transactions to the entries with no transaction
                // number. Example: 3 sales plus 2 such entries shows 5.
                strReport += "<TD align=center>" + (iTrans + iTranNoTrans).ToString() + "</TD>";
                strReport += "<TD align=right>" + string.Format("{0:C}", dTendered) + "</TD>";
                strReport += "<TD align=right>" + string.Format("{0:C}", dChange) + "</TD>";
                strReport += "<TD align=right>" + string.Format("{0:C}", dNetTender) + "</TD>";
                strReport += "</TR>";
                // dOutTotal collects the net Amount, dInTotal collects Tendered, and dNetTotal
                // collects the positive change. They fill the Net Total, Tendered and Change
                // columns of the Total row. Example: tendered 50 and 20 with change 10 and 0 gives
                // 70, 10 and 60.
                dOutTotal += dNetTender;
                dInTotal += dTendered;
                dNetTotal += dChange;
                iTransactions += (iTrans + iTranNoTrans);
            }

            strReport += "<TR>";
            strReport += "<TH align=left colspan=1>Total</TD>";
            strReport += "<TH align=center>" + iTransactions.ToString() + "</TD>";
            strReport += "<TH align=right>" + string.Format("{0:C}", dInTotal) + "</TD>";
            strReport += "<TH align=right>" + string.Format("{0:C}", dNetTotal) + "</TD>";
            strReport += "<TH align=right>" + string.Format("{0:C}", dOutTotal) + "</TD>";
            strReport += "</TR>";
            strReport += "</TABLE>";

            strReport += "<br>";

            // Each distinct tender description, in display order, drives one detail section below.
            // A batch with no entries returns a single null description, so one section with a
            // blank heading is still produced.
            strSQL = "SELECT DISTINCT Tender.Description AS Tender,Tender.DisplayOrder ";
            strSQL += " FROM Batch LEFT JOIN TenderEntry ON Batch.BatchNumber = TenderEntry.BatchNumber";
            strSQL += " LEFT JOIN Tender ON TenderEntry.TenderID = Tender.ID";
            strSQL += " LEFT JOIN [Transaction] ON TenderEntry.TransactionNumber = [Transaction].TransactionNumber";
            strSQL += " LEFT JOIN Cashier ON [Transaction].CashierID = Cashier.ID";
            strSQL += " LEFT JOIN Register ON Batch.RegisterID = Register.ID";
            strSQL += " WHERE Batch.BatchNumber =" + intBatchNumber.ToString();
            strSQL += " ORDER BY Tender.DisplayOrder";

            using (SqlConnection Conn = new SqlConnection(strConnectionString))
            {
                Conn.Open();
                using (SqlCommand Cmd = new SqlCommand(strSQL, Conn))
                {
                    SqlDataAdapter da = new SqlDataAdapter(Cmd);
                    dtTenderType = new DataTable("dtTenderType");
                    da.Fill(dtTenderType);
                }
                Conn.Close();
            }

            // dNetTotal is reset here and now accumulates the grand total across all detail
            // sections. dOutTotal is reset for each section below.
            dNetTotal = 0;
            foreach (DataRow drTenderTypeMaster in dtTenderType.Rows)
            {
                dOutTotal = 0;

                strReport += "<Table border='0' width='70%' cellspacing='1' align=center style='font-family: Arial; font-size:14px; class='Font'>";
                strReport += "<TR>";
                strReport += "<TH align=Left>" + drTenderTypeMaster["Tender"]?.ToString() + " Details: " + "</TH>";
                strReport += "</TR>";
                strReport += "<TR>";
                strReport += "<TH align=Center>" + "" + "</TH>";
                strReport += "</TR>";
                strReport += "</TABLE>";

                strReport += "<Table border='0' width='65%' cellspacing='1' align=center style='font-family: Arial; font-size:14px; class='Font'>";
                strReport += "<TR>";
                strReport += "<TH width='23%' align=left>Trans #</TH>";
                strReport += "<TH width='18%' align=right>Amount</TH>";
                strReport += "<TH width='18%' align=right>Change</TH>";
                strReport += "<TH width='11%' align=center>Cshr#</TH>";
                strReport += "<TH width='30%' align=right> Customer</TH>";
                strReport += "</TR>";

                // The sales half returns one row per transaction for this tender. Payment and
                // Change sum that transaction's positive and negative entries for the tender. The
                // IS NOT NULL filter drops entries that matched no Transaction row.
                string strSQLSales = "SELECT [Transaction].TransactionNumber AS Trans, CAST([Transaction].TransactionNumber AS VARCHAR) AS TransDisplay , Tender.Description AS Tender, Cashier.Number AS Cashier " +
                            ", (SELECT ISNULL(SUM(Amount),0) FROM TenderEntry AS A WHERE A.TransactionNumber = [Transaction].TransactionNumber AND A.Amount > 0 AND A.TenderID=TenderEntry.TenderID) AS Payment " +
                            ", (SELECT ISNULL(SUM(Amount),0) FROM TenderEntry AS A WHERE A.TransactionNumber = [Transaction].TransactionNumber AND A.Amount < 0 AND A.TenderID=TenderEntry.TenderID) AS Change " +
                            ", Customer.LastName , Customer.FirstName " +
                            "FROM Batch " +
                            "LEFT JOIN TenderEntry ON Batch.BatchNumber = TenderEntry.BatchNumber " +
                            "LEFT JOIN Tender ON TenderEntry.TenderID = Tender.ID " +
                            "LEFT JOIN [Transaction] ON TenderEntry.TransactionNumber = [Transaction].TransactionNumber " +
                            "LEFT JOIN Cashier ON [Transaction].CashierID = Cashier.ID " +
                            "LEFT JOIN Customer WITH(NOLOCK) ON [Transaction].CustomerID = Customer.ID " +
                            "LEFT JOIN Register ON Batch.RegisterID = Register.ID " +
                            "WHERE Batch.BatchNumber =" + intBatchNumber.ToString() + " AND [Transaction].TransactionNumber IS NOT NULL  AND Tender.Description = @TenderDescription " +
                            "GROUP BY [Transaction].TransactionNumber, Tender.Description, TenderEntry.TenderID, Cashier.Number, Customer.LastName , Customer.FirstName";

                // The second half lists each entry with TransactionNumber 0 as its own row, so
                // Trans is 0 for all of them. When DropPayoutID is 0, the label is a prefix chosen
                // from Order.Type plus the order ID. Otherwise the label is 'Payout/Drop#' plus
                // the drop/payout ID, and the cashier comes from the drop/payout instead of the
                // order history. Payment and Change here cover a single entry, matched by A.ID.
                string strSQLUnion = " SELECT TenderEntry.TransactionNumber AS Trans " +
                            ", CASE TenderEntry.DropPayoutID " +
                            "  WHEN 0 THEN CASE [Order].Type " +
                            " WHEN 2 THEN 'WO#' WHEN 3 THEN 'Quote#' WHEN 4 THEN 'BO#' WHEN 5 THEN 'LAY#' ELSE '0' END + CAST([Order].ID AS VARCHAR) " +
                            "ELSE 'Payout/Drop#' + CAST(TenderEntry.DropPayoutID AS VARCHAR) END AS TransDisplay " +
                            ", Tender.Description AS Tender, CASE TenderEntry.DroppayoutID WHEN 0 THEN  Cashier.Number ELSE CashierDrop.Number END AS Cashier " +
                            ", (SELECT ISNULL(SUM(Amount),0) FROM TenderEntry AS A WHERE A.Amount > 0 AND A.ID=TenderEntry.ID) AS Payment " +
                            ", (SELECT ISNULL(SUM(Amount),0) FROM TenderEntry AS A WHERE A.Amount < 0 AND A.ID=TenderEntry.ID) AS Change " +
                            ", Customer.LastName , Customer.FirstName " +
                            " FROM Batch " +
                            "LEFT JOIN TenderEntry ON Batch.BatchNumber = TenderEntry.BatchNumber " +
                            "LEFT JOIN Tender ON TenderEntry.TenderID = Tender.ID " +
                            "LEFT JOIN OrderHistory ON OrderHistory.ID = TenderEntry.OrderHistoryID " +
                            "LEFT JOIN [Order] ON OrderHistory.OrderID=[Order].ID " +
                            "LEFT JOIN Customer ON [Order].CustomerID=Customer.ID " +
                            "LEFT JOIN Cashier ON OrderHistory.CashierID = Cashier.ID " +
                            "LEFT JOIN DropPayout ON DropPayout.ID = TenderEntry.DropPayoutID " +
                            "LEFT JOIN Cashier AS CashierDrop ON DropPayout.CashierID = CashierDrop.ID " +
                            "LEFT JOIN Register ON Batch.RegisterID = Register.ID " +
                            "WHERE Batch.BatchNumber =" + intBatchNumber.ToString() + " AND TenderEntry.TransactionNumber = 0  AND Tender.Description = @TenderDescription";

                // UNION ALL keeps duplicate rows, and both halves must return the same columns in
                // the same order. Sorting by Trans puts the zero-numbered order and drop/payout
                // rows first, then sales by number, with TransDisplay breaking ties.
                strSQL = strSQLSales + " UNION ALL " + strSQLUnion;
                strSQL += " ORDER BY Trans, TransDisplay";

                using (SqlConnection Conn = new SqlConnection(strConnectionString))
                {
                    Conn.Open();
                    using (SqlCommand Cmd = new SqlCommand(strSQL, Conn))
                    {
                        // Both halves use @TenderDescription, so one parameter serves the whole
                        // statement. A DBNull description converts to an empty string, which
                        // matches only a tender whose description is empty.
                        Cmd.Parameters.Add(new SqlParameter("@TenderDescription", drTenderTypeMaster["Tender"]?.ToString() ?? ""));
                        SqlDataAdapter da = new SqlDataAdapter(Cmd);
                        dtTenderTypeDetail = new DataTable("dtTenderTypeDetail");
                        da.Fill(dtTenderTypeDetail);
                    }
                    Conn.Close();
                }

                foreach (DataRow dr in dtTenderTypeDetail.Rows)
                {
                    strReport += "<TR>";
                    strReport += "<TD>" + dr["TransDisplay"]?.ToString() + "</TD>";
                    strReport += "<TD align=right>" + string.Format("{0:C}", dr["Payment"]) + "</TD>";
                    strReport += "<TD align=right>" + string.Format("{0:C}", dr["Change"]) + "</TD>";
                    strReport += "<TD align=center>" + dr["Cashier"]?.ToString() + "</TD>";
                    strReport += "<TD align=right>" + dr["FirstName"]?.ToString() + " " + dr["LastName"]?.ToString() + "</TD>";
                    strReport += "</TR>";
                    // The direct decimal casts rely on ISNULL in both halves, which keeps Payment
                    // and Change from being DBNull. Each row's net, for example 50 + (-10) = 40,
                    // is added to both this section's total and the grand total.
                    dOutTotal += (decimal)dr["Payment"] + (decimal)dr["Change"];
                    dNetTotal += (decimal)dr["Payment"] + (decimal)dr["Change"];
                }

                strReport += "</TABLE>";

                strReport += "<Table border='0' width='65%' cellspacing='1' align=center style='font-family: Arial; font-size:14px; class='Font'>";
                strReport += "<TR>";
                strReport += "</TR>";
                strReport += "<TR>";
                // Shows the net of Payment plus Change over this tender's detail rows only.
                strReport += "<TH align=left width='22%'>Net Total</TD>";
                strReport += "<TH align=right>" + string.Format("{0:C}", dOutTotal) + "</TD>";
                strReport += "<TH align=left width='50%'>" + "" + "</TD>";
                strReport += "</TR>";
                strReport += "</TABLE>";

                strReport += "<br>";
            }

            // An empty bordered table draws a separator line above the grand total.
            strReport += "<Table border='1' width='65%' align=center frame=above style='font-family: Arial; font-size:14px; class='Font'>";
            strReport += "<TR>";
            strReport += "<TH>" + "" + "</TH>";
            strReport += "</TR>";
            strReport += "</TABLE>";

            strReport += "<Table border='0' width='65%' align=center frame=above style='font-family: Arial; font-size:14px; class='Font'>";
            strReport += "<TR>";
            strReport += "<TH width='22%' align=left>Grand Total</TH>";
            // The grand total is the net of every detail row across all tender sections, built up
            // in the detail loop rather than taken from the summary table.
            strReport += "<TH align=right>" + string.Format("{0:C}", dNetTotal) + "</TH>";
            strReport += "<TH width='50%' align=left>" + "" + "</TH>";
            strReport += "</TR>";
            strReport += "</TABLE>";
            return strReport;
        }
    }
}
