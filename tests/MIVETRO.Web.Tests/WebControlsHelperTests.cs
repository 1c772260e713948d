/*
 * Tests WebControlsHelper on Web Forms controls built in memory, without a page. It covers finding
 * child controls by ID inside a DataGridItem, reordering and selecting list items, binding a
 * DataTable with a sort and a default value, setting text box and attribute state, and ArrayList
 * helpers that skip duplicates. Fruits supplies the table for the binding tests, and Texts turns a
 * list's trimmed item texts into one comma-joined string for comparison.
 */
using System.Collections;
using System.Data;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MIVETRO.Web.Helpers;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class WebControlsHelperTests
    {
        /// <summary>
        /// The rows are in neither name nor id order, so any sorting shows. The first row has a
        /// single-space Name and an empty Id, so it sorts first ascending and last descending.
        /// </summary>
        private static DataTable Fruits()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Id");
            dt.Rows.Add(" ", "");
            dt.Rows.Add("Pear", "2");
            dt.Rows.Add("Apple", "1");
            return dt;
        }

        private static string Texts(ListControl list)
        {
            // Trimming turns the single-space placeholder into an empty field, as in
            // ",Apple,Pear".
            return string.Join(",", list.Items.Cast<ListItem>().Select(i => i.Text.Trim()));
        }

        [Fact]
        public void FindControls_InADataGridItem()
        {
            DataGridItem row = new DataGridItem(0, 0, ListItemType.Item);
            TableCell cell = new TableCell();
            row.Cells.Add(cell);
            TextBox box = new TextBox { ID = "box" };
            Label label = new Label { ID = "label" };
            DropDownList ddl = new DropDownList { ID = "ddl" };
            CheckBoxList checks = new CheckBoxList { ID = "checks" };
            cell.Controls.Add(box);
            cell.Controls.Add(label);
            cell.Controls.Add(ddl);
            cell.Controls.Add(checks);

            // The controls sit inside a cell, not directly in the row, so each lookup has to reach
            // below the row's own children.
            Assert.Same(box, WebControlsHelper.FindTextBox_ById(row, "box"));
            Assert.Same(label, WebControlsHelper.FindLabel_ById(row, "label"));
            Assert.Same(ddl, WebControlsHelper.FindDropDownList_ById(row, "ddl"));
            Assert.Same(checks, WebControlsHelper.FindCheckBoxList_ById(row, "checks"));
        }

        [Fact]
        public void ListItems_MoveSelectAndRelocate()
        {
            DropDownList ddl = new DropDownList();
            ddl.Items.Add(WebControlsHelper.NewListItem("-", " ", true, false));
            ddl.Items.Add(WebControlsHelper.NewListItem("One", "1", true, false));
            ddl.Items.Add(WebControlsHelper.NewListItem("Two", "2", true, true));

            // "TWO" moves the item whose text is "Two", so the match is expected to ignore case. A
            // text that matches nothing leaves the order unchanged.
            WebControlsHelper.MoveItemToFirst(ddl, "TWO");
            Assert.Equal("Two,-,One", Texts(ddl));
            WebControlsHelper.MoveItemToFirst(ddl, "none");
            Assert.Equal("Two,-,One", Texts(ddl));

            WebControlsHelper.RelocateByValue(ddl, "1");
            Assert.Equal("1", ddl.SelectedValue);
            // An unknown value is expected to keep the current selection rather than clear it.
            WebControlsHelper.RelocateByValue(ddl, "9");
            Assert.Equal("1", ddl.SelectedValue);
            // Removing "Two" leaves the single-space placeholder and "1". The expected result "1"
            // shows that the blank-valued placeholder is not taken as a valid value.
            ddl.Items.RemoveAt(0);
            WebControlsHelper.RelocateFirstValidValue(ddl);
            Assert.Equal("1", ddl.SelectedValue);

            CheckBoxList checks = new CheckBoxList();
            checks.Items.Add(WebControlsHelper.NewListItem("A", "a", true, true));
            checks.Items.Add(WebControlsHelper.NewListItem("B", "b", true, false));
            checks.Items.Add(WebControlsHelper.NewListItem("C", "c", true, true));
            // With "a" and "c" selected, a single-space separator yields "a,c,", so a blank
            // separator is expected to become a comma. Every value, including the last, is
            // followed by the separator.
            Assert.Equal("a,c,", WebControlsHelper.GetValuesSelected(checks, " "));
            Assert.Equal("a;c;", WebControlsHelper.GetValuesSelected(checks, ";"));
        }

        [Fact]
        public void BindDataTable_KeepsTheSort_DefaultValueAndFirstValidValue()
        {
            DropDownList ddl = new DropDownList();
            // With no default value, the list is expected to sort ascending with the placeholder
            // first and store the sort in the "NameSortExpression" attribute. The selection is
            // expected to land on the first non-blank value, "1" for Apple.
            WebControlsHelper.BindDataTable(ddl, Fruits(), "Name", "Name ASC", "Name", "Id", null, true);
            Assert.Equal(",Apple,Pear", Texts(ddl));
            Assert.Equal("Name ASC", ddl.Attributes["NameSortExpression"]);
            Assert.Equal("1", ddl.SelectedValue);

            // A sort already stored in the attribute is expected to win over the "Name ASC"
            // argument, giving Pear, Apple and then the placeholder. The default value 2 selects
            // Pear.
            ddl.Attributes["NameSortExpression"] = "Name DESC";
            WebControlsHelper.BindDataTable(ddl, Fruits(), "Name", "Name ASC", "Name", "Id", 2, true);
            Assert.Equal("Pear,Apple,", Texts(ddl));
            Assert.Equal("2", ddl.SelectedValue);

            DropDownList plain = new DropDownList { DataTextField = "Name", DataValueField = "Id" };
            // Only a sort column is given here; the control's own DataTextField and DataValueField
            // are used, and the order is expected to be ascending.
            WebControlsHelper.BindDataSource(plain, Fruits(), "Name");
            Assert.Equal(",Apple,Pear", Texts(plain));

            DropDownList byName = new DropDownList();
            // Bind takes either column names or column indexes (0 = Name, 1 = Id), plus the value
            // to select.
            byName.Bind(Fruits(), "Name", "Id", "2");
            Assert.Equal("Pear", byName.SelectedItem.Text);
            DropDownList byIndex = new DropDownList();
            byIndex.Bind(Fruits(), 0, 1, "1");
            Assert.Equal("Apple", byIndex.SelectedItem.Text);
        }

        [Fact]
        public void TextBoxesAndAttributes_AreSet()
        {
            TextBox box = new TextBox { Text = " v " };
            Assert.Equal(" v ", WebControlsHelper.GetValue(box));
            // Passing true trims the text.
            Assert.Equal("v", WebControlsHelper.GetValue(box, true));
            HtmlInputText input = new HtmlInputText { Value = " w " };
            Assert.Equal(" w ", WebControlsHelper.GetValue(input));
            Assert.Equal("w", WebControlsHelper.GetValue(input, true));
            WebControlsHelper.EmptyTextBox(box);
            Assert.Equal("", box.Text);
            WebControlsHelper.SetTxtControlReadOnly(box, true);
            // The expected state shows the arguments map to Enabled and then Visible. This call
            // leaves the box read-only, disabled and still visible.
            WebControlsHelper.SetAttriPro(box, false, true);
            Assert.True(box.ReadOnly && !box.Enabled && box.Visible);

            DropDownList ddl = new DropDownList();
            WebControlsHelper.SetAttriPro(ddl, true, false);
            WebControlsHelper.Add_onchange(ddl.Attributes, "changed()");
            WebControlsHelper.Add_onpropertychange(ddl.Attributes, "moved()");
            Assert.True(ddl.Enabled && !ddl.Visible);
            Assert.Equal("changed()", ddl.Attributes["onchange"]);
            Assert.Equal("moved()", ddl.Attributes["onpropertychange"]);

            LinkButton link = new LinkButton();
            WebControlsHelper.SetLinkButtonPro(link, true, true, "go()");
            Assert.Equal("go()", link.Attributes["OnClick"]);
            LinkButton off = new LinkButton();
            // A disabled link is expected to get an empty OnClick attribute along with Enabled set
            // to false.
            WebControlsHelper.SetLinkButtonPro(off, false, true);
            Assert.Equal("", off.Attributes["OnClick"]);
            Assert.False(off.Enabled);

            HtmlAnchor anchor = new HtmlAnchor { HRef = "page.aspx" };
            // Disabling an anchor is also expected to replace its HRef with "#".
            WebControlsHelper.SetAnchorPro(anchor, false, true);
            Assert.True(anchor.Disabled);
            Assert.Equal("#", anchor.HRef);
        }

        [Fact]
        public void ArrayListHelpers_SkipDuplicates()
        {
            ArrayList list = new ArrayList { "a" };
            // The existing "a" and the repeated "b" are both skipped. Later the extra "b" is
            // skipped and 3 is added, leaving a, b, 3.
            WebControlsHelper.AddListItems(ref list, new[] { "a", "b", "b" });
            WebControlsHelper.AddListItem(ref list, 3);
            WebControlsHelper.AddListItem(ref list, "b");
            Assert.Equal(new object[] { "a", "b", 3 }, list.ToArray());

            Assert.True(WebControlsHelper.FindValue(new[] { "x", "y" }, "y"));
            Assert.False(WebControlsHelper.FindValue(new[] { "x" }, "y"));
            // A null array is expected to give false rather than throw.
            Assert.False(WebControlsHelper.FindValue(null, "y"));
        }
    }
}
