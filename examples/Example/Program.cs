/*
 * Takes one URL argument, downloads that page as UTF-8, prints its text with the tags removed,
 * then prints the first table as a header of column names followed by one line per row, with cells
 * joined by " | ".
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using MIVETRO.Web.Download;
using MIVETRO.Web.Helpers;

namespace Example
{
    /// <summary>
    /// Downloads a page, prints its text, then the rows of its first table.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument is accepted, and any other count exits with code 1 before
            // anything is downloaded.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe URL");
                return 1;
            }

            string page = DownloadHelper.DownloadString(args[0], Encoding.UTF8);
            Console.WriteLine(HttpHelper.RemoveHtmlTags(page).Trim());
            Console.WriteLine();

            // Reuses the string already downloaded, so the page is fetched only once; a page
            // without a table gives a table with no columns and no rows.
            DataTable table = HttpHelper.ToDataTable(page);
            Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine(string.Join(" | ", row.ItemArray));
            }
            return 0;
        }
    }
}
