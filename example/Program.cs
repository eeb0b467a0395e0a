using System;
using System.Data;
using Valtatia.RMHPOS.Extension.Helpers;

/// <summary>
/// Prints a register's batches, then the payment report of one batch. Arguments: a connection
/// string, a register number and a batch number.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        DataTable dtBatches = TenderViewHelper.GetBatchList(int.Parse(args[1]), args[0]);
        foreach (DataRow dr in dtBatches.Rows)
        {
            Console.WriteLine(dr["BatchNumber"] + " " + dr["OpeningTime"] + " " + dr["ClosingTime"]);
        }
        Console.WriteLine(TenderViewHelper.GenerateDetails(int.Parse(args[2]), args[0]));
    }
}
