/*
 * Static helpers for ASP.NET Web Forms controls. They give typed lookups of controls inside a
 * DataGridItem, reorder and select DropDownList items, and bind DataTables to list controls. Other
 * helpers read and clear text inputs, switch enabled, visible and click-handler state, and check
 * membership in an ArrayList or string array. BindDataTable calls RelocateByValue and then
 * RelocateFirstValidValue to pick the selected item after binding, and the column-index Bind
 * overload forwards to the field-name one. The sort expression written into a control attribute on
 * the first bind stays on the control, so later binds reuse it instead of the default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using MIVETRO.Data;
using System.Web.UI.HtmlControls;

namespace MIVETRO.Web.Helpers
{
    public static class WebControlsHelper
    {
        #region WebControl == TextBox

        /// <summary>
        /// FindControl returns null for an unknown id, and the direct cast then also yields null. A
        /// control of another type throws InvalidCastException. The Label, DropDownList and
        /// CheckBoxList lookups below behave the same way.
        /// </summary>
        public static TextBox FindTextBox_ById(DataGridItem g, string id)
        {
            return (TextBox)g.FindControl(id);
        }
        #endregion

        #region WebControl == Label

        public static Label FindLabel_ById(DataGridItem g, string id)
        {
            return (Label)g.FindControl(id);
        }
        #endregion

        #region WebControl == DropDownList
        public static DropDownList FindDropDownList_ById(DataGridItem g, string id)
        {
            return (DropDownList)g.FindControl(id);
        }
        #endregion

        #region WebControl == CheckBoxList
        public static CheckBoxList FindCheckBoxList_ById(DataGridItem g, string id)
        {
            return (CheckBoxList)g.FindControl(id);
        }
        #endregion

        #region WebControl == ListItem

        public static ListItem NewListItem(string text, string value, bool enable, bool selected)
        {
            // The third constructor argument sets Enabled; Selected is assigned by the initializer
            // after construction.
            return new ListItem(text, value, enable) { Selected = selected };
        }
        #endregion



        /// <summary>
        /// Matching ignores case because both sides are lowered. Only the first match is moved to
        /// index 0, and the list is left unchanged when nothing matches. For example, items "A",
        /// "b", "C" with text "B" become "b", "A", "C".
        /// </summary>
        public static void MoveItemToFirst(DropDownList ddList, string text)
        {
            ListItem foundItem = null;
            foreach (ListItem item in ddList.Items)
            {
                if (item.Text.ToLower() == text.ToLower())
                {
                    foundItem = item;
                    // The loop breaks right after Remove, so the enumerator is never advanced over
                    // the changed collection.
                    ddList.Items.Remove(foundItem);
                    break;
                }
            }
            if (foundItem != null)
            {
                ddList.Items.Insert(0, foundItem);
            }
        }

        public static string GetValuesSelected(CheckBoxList checkBoxList, string separator)
        {
            // A separator that is empty or only whitespace falls back to ","; the separator itself
            // must not be null.
            separator = separator.Trim() == string.Empty ? "," : separator;
            string str = string.Empty;
            foreach (ListItem item in checkBoxList.Items)
            {
                if (item.Selected)
                {
                    // Every selected value is followed by the separator, including the last one.
                    // For example, selected values "1" and "3" with "," give "1,3,", and no
                    // selection gives "".
                    str = str + item.Value + separator;
                }
            }
            return str;
        }

        #region BinDataTable
        /// <summary>
        /// Selects the item whose value is equal to the specified value.
        /// </summary>
        /// <param name="ddl"></param>
        /// <param name="value"></param>
        public static void RelocateByValue(DropDownList ddl, string value)
        {
            // If no item has this value, the current selection stays as it was.
            ListItem item = ddl.Items.FindByValue(value);//定位到指定值
            if (item != null)
            {
                ddl.SelectedValue = item.Value;
            }
        }

        /// <summary>
        /// 定位到第一个有效值	
        /// </summary>
        /// <param name="ddl"></param>
        public static void RelocateFirstValidValue(DropDownList ddl)
        {
            // Selects the first item whose value is not blank. If every value is blank, nothing
            // changes.
            foreach (ListItem item in ddl.Items)
            {
                if (item.Value.Trim() != string.Empty)
                {
                    ddl.SelectedValue = item.Value;//定位到第一个有效值	
                    break;
                }
            }
        }
        /// <summary>
        /// The sort expression is stored on the control under sortAttributesName +
        /// "SortExpression". The default is written only when that attribute is absent, so a value
        /// set earlier wins. After binding, defaultCurrentValue is selected if it is present. When
        /// spareMustIsNotNull is true and the selection is missing or has blank text, the first
        /// non-blank value is chosen instead. Any exception is caught and ignored, leaving the list
        /// in whatever state it had reached.
        /// </summary>
        public static void BindDataTable(DropDownList ddl, DataTable dt, string sortAttributesName, string defaultSortAttributesValue, string textField, string valueField, object defaultCurrentValue, bool spareMustIsNotNull)
        {
            try
            {
                if (dt == null) { return; }

                sortAttributesName += "SortExpression";
                if (ddl.Attributes[sortAttributesName] == null)
                {
                    ddl.Attributes[sortAttributesName] = defaultSortAttributesValue;
                }
                // Binding a DataTable enumerates its DefaultView, so this Sort sets the item
                // order. For example, "Name DESC" lists rows by Name in descending order.
                dt.DefaultView.Sort = ddl.Attributes[sortAttributesName];

                ddl.DataSource = dt;
                ddl.DataTextField = textField;//设置要在 DropDownList 控件中显示的数据源字段。
                ddl.DataValueField = valueField;//设置为 DropDownList 控件的值提供数据的字段。
                ddl.DataBind();

                if (defaultCurrentValue != null)
                {
                    RelocateByValue(ddl, defaultCurrentValue.ToString());
                }

                // The test uses the selected item's text, not its value, while
                // RelocateFirstValidValue looks at values.
                if (((ddl.SelectedItem != null && ddl.SelectedItem.Text.Trim() == string.Empty) || ddl.SelectedItem == null) && spareMustIsNotNull)
                {
                    RelocateFirstValidValue(ddl);//定位到第一个有效值	
                }
            }
            catch { }
        }
        #endregion

        public static void EmptyTextBox(TextBox box)
        {
            box.Text = string.Empty;
        }

        /// <summary>
        /// Without needTrim the Text is returned exactly as posted; the one-argument overloads
        /// below use that mode.
        /// </summary>
        public static string GetValue(TextBox tBox, bool needTrim)
        {
            if (!needTrim)
            {
                return tBox.Text;
            }
            return tBox.Text.Trim();
        }

        public static string GetValue(TextBox tBox)
        {
            return GetValue(tBox, false);
        }

        public static string GetValue(HtmlInputText inputText, bool needTrim)
        {
            if (!needTrim)
            {
                return inputText.Value;
            }
            return inputText.Value.Trim();
        }

        public static string GetValue(HtmlInputText inputText)
        {
            return GetValue(inputText, false);
        }

        public static void SetLinkButtonPro(LinkButton linkButton, bool enabled, bool visible)
        {
            SetLinkButtonPro(linkButton, enabled, visible, null);
        }

        /// <summary>
        /// Disabling replaces any given handler with an empty string, so the OnClick attribute is
        /// set to "". When the link is enabled and onClickFunction is null, the attribute is not
        /// touched.
        /// </summary>
        public static void SetLinkButtonPro(LinkButton linkButton, bool enabled, bool visible, object onClickFunction)
        {
            linkButton.Enabled = enabled;
            linkButton.Visible = visible;
            if (!enabled)
            {
                onClickFunction = string.Empty;
            }

            if (onClickFunction != null)
            {
                linkButton.Attributes.Add("OnClick", Convert.ToString(onClickFunction));
            }
        }

        public static void SetAnchorPro(HtmlAnchor htmlAnchor, bool enabled, bool visible)
        {
            // HtmlAnchor uses Disabled, the inverse of enabled. Disabling also blanks onclick and
            // points HRef at "#", and enabling later does not bring the earlier values back.
            htmlAnchor.Disabled = !enabled;
            htmlAnchor.Visible = visible;
            if (!enabled)
            {
                htmlAnchor.Attributes.Add("onclick", "");
                htmlAnchor.HRef = "#";
            }
        }

        public static void SetAttriPro(DropDownList ctrl, bool enabled, bool visible)
        {
            ctrl.Enabled = enabled;
            ctrl.Visible = visible;
        }

        public static void SetAttriPro(TextBox ctrl, bool enabled, bool visible)
        {
            ctrl.Enabled = enabled;
            ctrl.Visible = visible;
        }

        public static void SetTxtControlReadOnly(TextBox ctrl, bool readOnly)
        {
            ctrl.ReadOnly = readOnly;
        }

        /// <summary>
        /// Writes the given script under the attribute name "onpropertychange"; Add_onchange
        /// differs only in the name "onchange".
        /// </summary>
        public static void Add_onpropertychange(AttributeCollection attributeCol, string onchangeFucntion)
        {
            attributeCol.Add("onpropertychange", onchangeFucntion);
        }

        public static void Add_onchange(AttributeCollection attributeCol, string onchangeFucntion)
        {
            attributeCol.Add("onchange", onchangeFucntion);
        }

        public static void BindDataSource(DropDownList ddList, DataTable dt, object defaultOrdername)
        {
            // The sort is applied only when defaultOrdername is not blank, and it defaults to
            // ascending on that column. For example, "Title" stores "Title ASC" under the
            // attribute "TitleSortExpression". Text and value fields are not set here, so the
            // control's existing DataTextField and DataValueField are used.
            if (dt == null) { return; }

            if (defaultOrdername != null && defaultOrdername.ToString().Trim() != string.Empty)
            {
                string tmpDefaultOrdername = defaultOrdername.ToString() + "SortExpression";
                if (ddList.Attributes[tmpDefaultOrdername] == null)
                {
                    ddList.Attributes[tmpDefaultOrdername] = defaultOrdername.ToString() + " ASC";
                }
                dt.DefaultView.Sort = ddList.Attributes[tmpDefaultOrdername];
            }
            ddList.DataSource = dt;
            ddList.DataBind();
        }

        
       

        /// <summary>
        /// Each string is added only if IndexOf does not find it, which also removes repeats inside
        /// items. For example, list {"a"} plus {"a","b","b"} gives {"a","b"}.
        /// </summary>
        public static void AddListItems(ref ArrayList list, string[] items)
        {
            foreach (string str in items)
            {
                if (list.IndexOf(str) < 0)
                {
                    list.Add(str);
                }
            }
        }

        public static void AddListItem(ref ArrayList list, object item)
        {
            if (list.IndexOf(item) < 0)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Uses ordinal string equality; a null array returns false, and a null value matches only
        /// a null entry.
        /// </summary>
        public static bool FindValue(string[] valueList, string value)
        {
            if (valueList == null) { return false; }

            foreach (string str in valueList)
            {
                if (str == value) { return true; }
            }
            return false;
        }
                
        #region ListControl
        /// <summary>
        /// A null dt returns without binding. SelectedValue is set only when defaultValue is
        /// non-null, and unlike RelocateByValue there is no check that the value is in the list.
        /// </summary>
        public static void Bind(this ListControl listControl, DataTable dt, string textField, string valueField, string defaultValue)
        {
            if (dt == null) { return; }

            listControl.DataSource = dt;
            // 设置要在 DropDownList 控件中显示的数据源字段。
            listControl.DataTextField = textField;
            //设置为 DropDownList 控件的值提供数据的字段。
            listControl.DataValueField = valueField;
            listControl.DataBind();
            if (defaultValue != null)
            {
                listControl.SelectedValue = defaultValue;
            }
        }

        /// <param name="listControl"></param>
        /// <param name="dt"></param>
        /// <param name="textFieldColumnIndex">column index</param>
        /// <param name="valueFieldColumnIndex">column index</param>
        /// <param name="defaultValue"></param>
        public static void Bind(this ListControl listControl, DataTable dt, int textFieldColumnIndex, int valueFieldColumnIndex, string defaultValue)
        {
            // Column names are read from dt.Columns before the other overload's null check runs,
            // so dt must not be null here.
            listControl.Bind(dt
                , dt.Columns[textFieldColumnIndex].ToString()
                , dt.Columns[valueFieldColumnIndex].ToString()
                , defaultValue);
        }
        #endregion
    }
}
