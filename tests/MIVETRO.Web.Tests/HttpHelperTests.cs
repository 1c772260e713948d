/*
 * Checks the HTML helpers on fixed strings: reading the first table into a DataTable or DataSet,
 * empty results for pages with no table, GBK form encoding, entity decoding, and stripping tags.
 */
using System.Data;
using MIVETRO.Web.Helpers;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class HttpHelperTests
    {
        /// <summary>
        /// The first table has an upper-case tag, attributes, nested tags, an entity and padded
        /// text; the second table must be ignored.
        /// </summary>
        private const string TwoTables =
            "<html><body><TABLE border=1><tr><th>Name</th><th><b>Price</b></th></tr>"
            + "<tr class=\"odd\"><td> Tea &amp; Milk </td><td><span>12</span></td></tr>"
            + "<tr><td>Rice</td><td>3</td></tr></TABLE>"
            + "<table><tr><td>Other</td></tr><tr><td>x</td></tr></table></body></html>";

        [Fact]
        public void ToDataTable_ReadsTheFirstTable()
        {
            DataTable dt = HttpHelper.ToDataTable(TwoTables);

            Assert.Equal(new[] { "Name", "Price" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName });
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("Tea & Milk", dt.Rows[0]["Name"]);
            Assert.Equal("12", dt.Rows[0]["Price"]);
            Assert.Equal("Rice", dt.Rows[1]["Name"]);
        }

        [Fact]
        public void ToDataSet_HoldsTheTable_AndAPageWithoutTableGivesAnEmptyOne()
        {
            DataSet ds = HttpHelper.ToDataSet(System.DateTime.Now, TwoTables);
            Assert.Equal("Rice", ds.Tables[0].Rows[1]["Name"]);

            // A page with no table still gives a DataSet holding one table, with no columns.
            DataSet empty = HttpHelper.ToDataSet(System.DateTime.Now, "<p>no table here</p>");
            Assert.Single(empty.Tables);
            Assert.Empty(empty.Tables[0].Columns);
            Assert.Empty(HttpHelper.ToDataTable("<p>none</p>").Rows);
        }

        [Fact]
        public void TextHelpers_EncodeDecodeAndStripTags()
        {
            // The space becomes "+" and the Chinese character becomes its two GBK bytes in
            // lower-case hex.
            Assert.Equal("a+b%d6%d0", HttpHelper.FormatUrlCode("a b中", System.Text.Encoding.GetEncoding("GBK")));
            Assert.Equal("<b>Tom & \"Jerry\"</b>", HttpHelper.HtmlDecode("&lt;b&gt;Tom &amp; &quot;Jerry&quot;&lt;/b&gt;"));
            Assert.Null(HttpHelper.HtmlDecode(null));
            // The expected text shows each closing heading or paragraph tag replaced by "\r\n",
            // the tags removed and "&amp;" decoded.
            Assert.Equal("\r\nTitle\r\nA & B", HttpHelper.RemoveHtmlTags("<h1 class=\"x\">Title</h1><p>A &amp; B</p>"));
        }
    }
}
