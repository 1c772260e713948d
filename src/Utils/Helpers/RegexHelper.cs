using System.Data;
using System.Text.RegularExpressions;
using System.Web;

namespace MIVETRO.Utils.Helpers
{
    /// <summary>
    /// 正则表达式操作类
    /// </summary>
    public static class RegexHelper
    {
        #region GetDataTable
        /// <summary>
        /// 将HTML表格转换为DataTable. The cells of row columnRowIndex name the columns, rows from
        /// dataRowIndex on give the data. No match gives an empty DataTable.
        /// </summary>
        /// <param name="content">HTML</param>
        /// <param name="pattern">表格的正则表达式</param>
        /// <param name="index">取第几个匹配的表格</param>
        /// <param name="columnRowIndex">列名所在行</param>
        /// <param name="dataRowIndex">数据开始行</param>
        /// <param name="rowPattern">行的正则表达式，null为&lt;tr&gt;</param>
        /// <param name="cellPattern">单元格的正则表达式，null为&lt;td&gt;或&lt;th&gt;</param>
        /// <returns></returns>
        public static DataTable GetDataTable(string content, string pattern, int index, int columnRowIndex, int dataRowIndex, string rowPattern, string cellPattern)
        {
            DataTable dt = new DataTable();
            MatchCollection tables = Regex.Matches(content, pattern, RegexOptions.IgnoreCase);
            if (tables.Count <= index)
            {
                return dt;
            }

            MatchCollection rows = Regex.Matches(tables[index].Value, rowPattern ?? @"<tr[^>]*>[\w\W]*?</tr>", RegexOptions.IgnoreCase);
            for (int i = 0; i < rows.Count; i++)
            {
                MatchCollection cells = Regex.Matches(rows[i].Value, cellPattern ?? @"<t([dh])[^>]*>[\w\W]*?</t\1>", RegexOptions.IgnoreCase);
                if (i == columnRowIndex)
                {
                    foreach (Match cell in cells)
                    {
                        dt.Columns.Add(GetText(cell.Value));
                    }
                }
                else if (i >= dataRowIndex)
                {
                    DataRow row = dt.NewRow();
                    for (int j = 0; j < cells.Count && j < dt.Columns.Count; j++)
                    {
                        row[j] = GetText(cells[j].Value);
                    }
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }

        /// <summary>
        /// A cell's text: tags removed, entities decoded, trimmed.
        /// </summary>
        private static string GetText(string cell)
        {
            return HttpUtility.HtmlDecode(Regex.Replace(cell, "<[^>]*>", "")).Trim();
        }
        #endregion
    }
}
