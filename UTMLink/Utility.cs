/*
 * Static helpers for strings and DataGridView: trimming, splitting on a whole separator string,
 * and joining column ranges into comma-separated header or row text. Others read a checkbox column
 * as bools and check index ranges with IsErrorIndex. The range-based helpers return "" or null
 * instead of throwing when the range does not fit. The DataGridView helpers rely on the
 * IsErrorIndex overloads for their bounds rules.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Text;

/// <summary>
/// 汎用メソッドを提供するstatic
/// </summary>
static class Utility
{
    /// <summary>
    /// target内に存在するtrimが指定する文字全てを末尾から消す
    /// </summary>
    /// <param name="target">対象文字列</param>
    /// <param name="trim">char型配列で指定された消去する文字</param>
    /// <returns></returns>
    public static string MyTrimEnd(string target, string trim)
    {
        // trim is treated as a set of characters, not as a suffix. MyTrimEnd("abc\r\n", "\r\n")
        // gives "abc", and so does "abc\n\r\n".
        return target.TrimEnd(trim.ToCharArray());
    }
    /// <summary>
    /// stringを区切り文字列で分割して配列にする
    /// </summary>
    /// <param name="target">対象文字列</param>
    /// <param name="separator">区切り文字列</param>
    /// <returns></returns>
    public static string[] MySplit(string target, string separator)
    {
        // The split is on the whole separator, and StringSplitOptions.None keeps empty entries.
        // Splitting "a,,b" on "," gives "a", "" and "b".
        return target.Split(new string[] { separator }, StringSplitOptions.None);
    }
    /// <summary>
    /// DataGridViewからCSV出力用のヘッダテキストを取得
    /// </summary>
    /// <param name="dgv">対象DataGridView</param>
    /// <param name="startIdx">開始Index</param>
    /// <param name="count">個数</param>
    /// <returns>string</returns>
    public static string GetCsvHeader(DataGridView dgv, int startIdx, int count)
    {
        if (dgv == null)
        {
            return "";
        }
        // The range must fit inside the columns. With 5 columns, startIdx 3 and count 3, the end
        // is 6, which is more than 5, so the result is "".
        if (startIdx < 0 || count <= 0 || dgv.Columns.Count < startIdx + count)
        {
            return "";
        }
        string ret = "";
        for (int i = 0; i < count; i++)
        {
            ret += dgv.Columns[startIdx + i].HeaderText + ",";
        }
        // This removes the trailing separator. It also strips any commas at the end of the last
        // header text.
        return ret.TrimEnd(',');
    }
    /// <summary>
    /// DataGridViewからCSV出力用の文字列を取得
    /// </summary>
    /// <param name="dgv">対象DataGridView</param>
    /// <param name="startIdx">開始インデックス</param>
    /// <param name="count">ひとつにつなげる個数</param>
    /// <returns>CSV形式文字列</returns>
    public static string GetCsvData(DataGridView dgv, int startIdx, int count)
    {
        // An invalid range yields null here, whereas GetCsvHeader returns "" for the same case.
        if (IsErrorIndex(dgv, dgv.Columns.Count, startIdx, count))
        {
            return null;
        }

        StringBuilder sb = new StringBuilder();
        // Each grid row becomes one line, and AppendLine leaves a newline after the last row too.
        foreach (DataGridViewRow row in dgv.Rows)
        {
            string str= "";
            for (int i = 0; i < count; i++)
            {
                // A null cell value concatenates as an empty field.
                str += row.Cells[startIdx + i].Value + ",";
            }
            // count is at least 1 once the range check passes, so there is always a trailing comma
            // to drop.
            str = str.Substring(0, str.Length-1);
            sb.AppendLine(str);
        }
        return sb.ToString();
    }
    /// <summary>
    /// 対象セルの値がnull/""ならtrue
    /// それ以外はfalse
    /// </summary>
    /// <param name="cell"></param>
    /// <returns></returns>
    public static bool CellIsBlank(DataGridViewCell cell)
    {
        // A missing cell, a null value or a value equal to "" counts as blank. Whitespace or any
        // non-string value, such as DBNull, does not.
        if (cell == null)
        {
            return true;
        }
        if (cell.Value == null)
        {
            return true;
        }
        return cell.Value.Equals(string.Empty);
    }
    /// <summary>
    /// DataGridViewRowからCSV出力用の文字列を取得
    /// </summary>
    /// <param name="dgv">対象DataGridViewRow</param>
    /// <param name="startIdx">開始インデックス</param>
    /// <param name="count">個数</param>
    /// <returns>CSV形式文字列</returns>
    public static string GetCsvData(DataGridViewRow row, int startIdx, int count)
    {
        if (IsErrorIndex(row.Cells, row.Cells.Count, startIdx, count))
        {
            return null;
        }
        // Null values become empty fields. For example, cell values 1, null and "x" give "1,,x".
        string[] strs= new string[count];
        for (int i = 0; i < count; i++)
        {
            if (row.Cells[startIdx + i].Value != null)
            {
                strs[i] = row.Cells[startIdx + i].Value.ToString();
            }
            else
            {
                strs[i] = string.Empty;
            }
        }
        return string.Join(",", strs);
    }
    /// <summary>
    /// DataGridViewの列の内容を配列化
    /// </summary>
    /// <param name="dgv"></param>
    /// <param name="idx"></param>
    /// <returns></returns>
    public static bool[] GetBools(DataGridView dgv, int idx)
    {
        // idx must be an existing column index, and the grid must be non-null.
        if (IsErrorIndex(dgv, dgv.Columns.Count, idx))
        {
            return null;
        }
        // This is an exact type match, so only a plain DataGridViewCheckBoxColumn is accepted, not
        // a subclass.
        if (dgv.Columns[idx].GetType() != typeof(DataGridViewCheckBoxColumn))
        {
            return null;
        }
        bool[] ret = new bool[dgv.Rows.Count];
        int cnt = 0;
        foreach (DataGridViewRow row in dgv.Rows)
        {
            // The value's text is parsed as "True" or "False" in any letter case. A null value or
            // any other text leaves the entry false, because TryParse writes false on failure.
            bool.TryParse(row.Cells[idx].Value?.ToString(), out ret[cnt++]);
        }
        return ret;
    }
    /// <summary>
    /// 数値としてエラーがないかどうか
    /// </summary>
    /// <param name="srcCount">終端(個数)</param>
    /// <param name="sidx">開始インデックス指定</param>
    /// <param name="count">参照個数</param>
    /// <returns>true:NG, false:OK</returns>
    public static bool IsErrorIndex(int srcCount, int sidx, int count)
    {
        // The range is valid only when sidx is at least 0, count is at least 1 and sidx + count is
        // no more than srcCount. For example, srcCount 4 and sidx 2 pass with count 2 but fail
        // with count 3.
        if ((sidx < 0) || (count <= 0))
        {
            return true;
        }
        if ( (sidx + count) > srcCount )
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// 数値としてエラーがないかどうか
    /// </summary>
    /// <param name="obj">不正 参照先を確認しているが使用していないのでエラーとしない</param>
    /// <param name="srcCount">終端(個数)</param>
    /// <param name="sidx">開始インデックス指定</param>
    /// <param name="count">参照個数</param>
    /// <returns>true:NG, false:OK</returns>
    public static bool IsErrorIndex(object obj, int srcCount, int sidx, int count)
    {
        // obj is only null-checked; it has no part in the range test.
        if (obj == null)
        {
            return true;
        }
        return IsErrorIndex(srcCount, sidx, count);
    }
    /// <summary>
    /// 配列を想定して
    /// </summary>
    /// <param name="obj">不正 参照先を確認しているが使用していないのでエラーとしない</param>
    /// <param name="srcCount">終端(個数)</param>
    /// <param name="idx">指定インデックス</param>
    /// <returns></returns>
    public static bool IsErrorIndex(object obj, int srcCount, int idx)
    {
        if (obj == null)
        {
            return true;
        }
        // idx must lie in [0, srcCount). With srcCount 3, indexes 0 to 2 pass and 3 fails.
        if (srcCount < 0)
        {
            return true;
        }
        if (idx < 0)
        {
            return true;
        }
        return idx >= srcCount;
    }
}
