// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    // A rectangle of cells; whole columns run over all rows and whole rows over all columns.
    internal struct Rect
    {
        public const int MaxRow = 1048576, MaxCol = 16384;
        public int R1, C1, R2, C2;
        public Rect(int r1, int c1, int r2, int c2) { R1 = Math.Min(r1, r2); C1 = Math.Min(c1, c2); R2 = Math.Max(r1, r2); C2 = Math.Max(c1, c2); }
        public bool WholeCols => R1 == 1 && R2 == MaxRow;
        public bool WholeRows => C1 == 1 && C2 == MaxCol;
        public int Rows => R2 - R1 + 1;
        public int Cols => C2 - C1 + 1;
        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;
    }

    internal static class Ref
    {
        public static string ColName(int c)
        {
            string s = "";
            for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }

        // stem1, stem2, ...: the first name not taken.
        public static string NewName(string stem, Func<string, bool> taken)
        {
            int n = 1;
            while (taken(stem + n)) n++;
            return stem + n;
        }

        public static int ColNumber(string s)
        {
            int c = 0;
            foreach (char ch in s.ToUpperInvariant()) c = c * 26 + ch - 'A' + 1;
            return c;
        }

        public static string SheetPrefix(string name) =>
            Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_\.]*$") && !Regex.IsMatch(name, @"^[A-Za-z]{1,3}\d+$") ? name + "!" : "'" + name.Replace("'", "''") + "'!";

        public static string Address(Rect r, bool absRow = true, bool absCol = true)
        {
            string cr = absRow ? "$" : "", cc = absCol ? "$" : "";
            if (r.WholeCols) return cc + ColName(r.C1) + ":" + cc + ColName(r.C2);
            if (r.WholeRows) return cr + r.R1 + ":" + cr + r.R2;
            string a = cc + ColName(r.C1) + cr + r.R1;
            return r.R1 == r.R2 && r.C1 == r.C2 ? a : a + ":" + cc + ColName(r.C2) + cr + r.R2;
        }

        static readonly Regex A1Cell = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)$");
        static readonly Regex A1Col = new Regex(@"^\$?([A-Za-z]{1,3})$");
        static readonly Regex A1Row = new Regex(@"^\$?(\d+)$");

        // One area without sheet: A1, A1:B2, A:B, 1:2.
        public static bool TryArea(string s, out Rect rect)
        {
            rect = default(Rect);
            string[] p = s.Split(':');
            if (p.Length > 2 || p.Any(x => x.Length == 0)) return false;
            var a = new int[2, 2];
            int kind = -1;
            for (int i = 0; i < p.Length; i++)
            {
                Match m;
                int k;
                if ((m = A1Cell.Match(p[i])).Success) { k = 0; a[i, 0] = int.Parse(m.Groups[2].Value); a[i, 1] = ColNumber(m.Groups[1].Value); }
                else if (p.Length == 2 && (m = A1Col.Match(p[i])).Success) { k = 1; a[i, 1] = ColNumber(m.Groups[1].Value); }
                else if (p.Length == 2 && (m = A1Row.Match(p[i])).Success) { k = 2; a[i, 0] = int.Parse(m.Groups[1].Value); }
                else return false;
                if (kind >= 0 && kind != k) return false;
                kind = k;
            }
            if (p.Length == 1) { a[1, 0] = a[0, 0]; a[1, 1] = a[0, 1]; }
            if (kind == 1) { a[0, 0] = 1; a[1, 0] = Rect.MaxRow; }
            if (kind == 2) { a[0, 1] = 1; a[1, 1] = Rect.MaxCol; }
            rect = new Rect(a[0, 0], a[0, 1], a[1, 0], a[1, 1]);
            return rect.R1 >= 1 && rect.C1 >= 1 && rect.R2 <= Rect.MaxRow && rect.C2 <= Rect.MaxCol;
        }

        // "Sheet!$A$1:$B$2", "'My Sheet'!A1,Other!B2", or a defined name.
        public static Range Parse(Workbook wb, Worksheet sheet, string text)
        {
            if (text == null) return null;
            text = text.Trim();
            if (text.StartsWith("=")) text = text.Substring(1);
            Range result = null;
            foreach (string part in SplitTop(text, ','))
            {
                string s = part.Trim(), body = s;
                Worksheet ws = sheet;
                int bang = s.LastIndexOf('!');
                if (bang > 0)
                {
                    string sn = s.Substring(0, bang);
                    if (sn.StartsWith("'")) sn = sn.Substring(1, sn.Length - 2).Replace("''", "'");
                    else if (SheetPrefix(sn).StartsWith("'")) return null;   // a name with spaces must be quoted
                    ws = wb?.FindSheet(sn);
                    body = s.Substring(bang + 1);
                    if (ws == null) return null;
                }
                Range r;
                if (ws != null && TryArea(body, out Rect rect)) r = new Range(ws, rect);
                else if (bang < 0 && wb != null && wb.Names.Find(body) is Name n) r = n.RefersToRange;
                else return null;
                result = result == null ? r : Range.Join(result, r);
            }
            return result;
        }

        public static IEnumerable<string> SplitTop(string s, char sep)
        {
            int start = 0;
            bool q = false, dq = false;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\'' && !dq) q = !q;
                else if (s[i] == '"' && !q) dq = !dq;
                else if (s[i] == sep && !q && !dq) { yield return s.Substring(start, i - start); start = i + 1; }
            }
            yield return s.Substring(start);
        }

        // References in a formula: optional sheet, then a cell, cell range, column range or row range (A1 style).
        static readonly Regex FormulaRef = new Regex(
            @"(?<![A-Za-z0-9_\.\$!'])(?<sheet>(?:'(?:[^']|'')+'|[A-Za-z_][A-Za-z0-9_\.]*)!)?" +
            @"(?<ref>\$?[A-Z]{1,3}\$?\d+(?::\$?[A-Z]{1,3}\$?\d+)?|\$?[A-Z]{1,3}:\$?[A-Z]{1,3}|\$?\d+:\$?\d+)(?![A-Za-z0-9_\(!])");
        static readonly Regex RefPart = new Regex(@"^(\$?)([A-Z]{1,3})?(\$?)(\d+)?$");

        // Replaces the matches of re in a formula, outside string literals.
        static string OutsideStrings(string formula, Regex re, MatchEvaluator f)
        {
            if (string.IsNullOrEmpty(formula) || !formula.StartsWith("=")) return formula;
            var parts = Regex.Split(formula, "(\"[^\"]*\")");
            for (int i = 0; i < parts.Length; i += 2) parts[i] = re.Replace(parts[i], f);
            return string.Concat(parts);
        }

        // Rewrites every reference in a formula, outside string literals. The function gets the sheet name (or null),
        // the area {r1, c1, r2, c2} and its $ flags; it returns the new area, or null for #REF!.

        public static string Rewrite(string formula, Func<string, int[], bool[], int[]> map)
        {
            return OutsideStrings(formula, FormulaRef, m =>
                {
                    string[] ends = m.Groups["ref"].Value.Split(':');
                    if (ends.Length == 1) ends = new[] { ends[0], ends[0] };
                    var v = new int[4];
                    var abs = new bool[4];
                    bool colOnly = false, rowOnly = false;
                    for (int e = 0; e < 2; e++)
                    {
                        var pm = RefPart.Match(ends[e]);
                        if (!pm.Success) return m.Value;
                        abs[e * 2 + 1] = pm.Groups[1].Value == "$";
                        abs[e * 2] = pm.Groups[3].Value == "$" || (!pm.Groups[2].Success && pm.Groups[1].Value == "$");
                        if (pm.Groups[2].Success) v[e * 2 + 1] = ColNumber(pm.Groups[2].Value); else { rowOnly = true; }
                        if (pm.Groups[4].Success) v[e * 2] = int.Parse(pm.Groups[4].Value); else { colOnly = true; }
                    }
                    if (colOnly) { v[0] = 1; v[2] = Rect.MaxRow; }
                    if (rowOnly) { v[1] = 1; v[3] = Rect.MaxCol; }
                    string sheet = m.Groups["sheet"].Success ? m.Groups["sheet"].Value : "";
                    string sn = sheet.Length == 0 ? null : sheet.TrimEnd('!');
                    if (sn != null && sn.StartsWith("'")) sn = sn.Substring(1, sn.Length - 2).Replace("''", "'");
                    var n = map(sn, v, abs);
                    if (n == null) return sheet + "#REF!";
                    if (n[0] < 1 || n[1] < 1 || n[2] > Rect.MaxRow || n[3] > Rect.MaxCol) return sheet + "#REF!";
                    Func<int, string> one = e => (colOnly ? "" : (abs[e * 2 + 1] ? "$" : "") + ColName(n[e * 2 + 1])) + (rowOnly ? "" : (abs[e * 2] ? "$" : "") + n[e * 2]);
                    string a = one(0);
                    if (colOnly || rowOnly || n[0] != n[2] || n[1] != n[3] || m.Groups["ref"].Value.Contains(":")) a += ":" + one(1);
                    if (colOnly) a = (abs[1] ? "$" : "") + ColName(n[1]) + ":" + (abs[3] ? "$" : "") + ColName(n[3]);
                    if (rowOnly) a = (abs[0] ? "$" : "") + n[0] + ":" + (abs[2] ? "$" : "") + n[2];
                    return sheet + a;
                });
        }

        // Moves the relative parts of a formula's references by dr rows and dc columns (as a copied formula does).
        public static string Shift(string formula, int dr, int dc) => Rewrite(formula, (sn, v, abs) =>
        {
            bool colOnly = v[0] == 1 && v[2] == Rect.MaxRow, rowOnly = v[1] == 1 && v[3] == Rect.MaxCol;
            var n = (int[])v.Clone();
            for (int k = 0; k < 4; k++)
                if (!abs[k] && !(k % 2 == 0 ? colOnly : rowOnly)) n[k] += k % 2 == 0 ? dr : dc;
            return n;
        });

        // A1 formula to R1C1 relative to (row, col), and back.
        public static string ToR1C1(string formula, int row, int col)
        {
            return OutsideStrings(formula, FormulaRef, m =>
                {
                    string sheet = m.Groups["sheet"].Value;
                    return sheet + string.Join(":", m.Groups["ref"].Value.Split(':').Select(e =>
                    {
                        var pm = RefPart.Match(e);
                        string s = "";
                        if (pm.Groups[4].Success)
                        {
                            int r = int.Parse(pm.Groups[4].Value);
                            s += pm.Groups[3].Value == "$" || (!pm.Groups[2].Success && pm.Groups[1].Value == "$") ? "R" + r : r == row ? "R" : "R[" + (r - row) + "]";
                        }
                        if (pm.Groups[2].Success)
                        {
                            int c = ColNumber(pm.Groups[2].Value);
                            s += pm.Groups[1].Value == "$" ? "C" + c : c == col ? "C" : "C[" + (c - col) + "]";
                        }
                        return s;
                    }));
                });
        }

        static readonly Regex R1C1Ref = new Regex(@"(?<![A-Za-z0-9_\.])R(\[-?\d+\]|\d+)?C(\[-?\d+\]|\d+)?(?![A-Za-z0-9_\(\[])");

        public static string FromR1C1(string formula, int row, int col)
        {
            return OutsideStrings(formula, R1C1Ref, m =>
                {
                    Func<string, int, string, string> one = (g, at, abs) =>
                        g.Length == 0 ? at.ToString() : g.StartsWith("[") ? (at + int.Parse(g.Trim('[', ']'))).ToString() : abs + g;
                    string rs = m.Groups[1].Value, cs = m.Groups[2].Value;
                    string r = rs.Length == 0 || rs.StartsWith("[") ? one(rs, row, "") : "$" + rs;
                    string c = cs.Length == 0 || cs.StartsWith("[") ? ColName(int.Parse(one(cs, col, ""))) : "$" + ColName(int.Parse(cs));
                    return c + r;
                });
        }

        // Error values as Excel hands them to COM callers.
        public static readonly Dictionary<string, int> Errors = new Dictionary<string, int>
        {
            { "#NULL!", -2146826288 }, { "#DIV/0!", -2146826281 }, { "#VALUE!", -2146826273 }, { "#REF!", -2146826265 },
            { "#NAME?", -2146826259 }, { "#NUM!", -2146826252 }, { "#N/A", -2146826246 }
        };

        /// <summary>
        /// Numbers take the current culture's default form here, whereas Excel's Range.Text follows
        /// the cell's number format and shows #### when the column is too narrow.
        /// </summary>
        public static string Text(object v)
        {
            switch (v)
            {
                case null: return "";
                case bool b: return b ? "TRUE" : "FALSE";
                case int e: return Errors.FirstOrDefault(x => x.Value == e).Key ?? e.ToString();
                case double d: return d.ToString(CultureInfo.CurrentCulture);
                default: return Convert.ToString(v, CultureInfo.CurrentCulture);
            }
        }
    }
}
