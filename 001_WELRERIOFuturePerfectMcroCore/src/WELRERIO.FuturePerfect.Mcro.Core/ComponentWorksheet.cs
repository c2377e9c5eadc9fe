/*
 * Builds a sorted, in-memory index of one worksheet so rows can be found by their label or
 * consolidation tag text without rescanning cells. BuildIndex reads the label and tag columns of
 * each used row, reports progress and honours cancellation through the shared progress form, and
 * applies the $ directives that control prefixes and suppression. It then trims and sorts the
 * parallel key/row arrays. FindRows relies on that sorted state: it calls Locate to binary-search
 * a key array and copies out the worksheet rows of every matching entry, so BuildIndex must run
 * before FindRows.
 */
using System.Windows.Forms;
using System;
using Microsoft.Office.Interop.Excel;
using WELRERIO.FuturePerfect.Mcro.Core.Forms;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    public class ComponentWorksheet
    {
        private const string Classname = "ComponentWorksheet";

        private Microsoft.Office.Interop.Excel.Application App;

        private Worksheet sh;

        private FrmProgressBar frmProgress;

        /// <summary>
        /// Set by BuildIndex when the user cancels from the progress form; the arrays are then left
        /// partly filled and unsorted.
        /// </summary>
        private bool _wasCanc;
        /// <summary>
        /// Parallel arrays: _labelString[k] is an indexed label key and _labelRow[k] the worksheet
        /// row it came from; only the first _labelCount entries are filled until BuildIndex trims
        /// them.
        /// </summary>
        private string[] _labelString;
        private int[] _labelRow;
        /// <summary>
        /// Same pairing for tag keys and their rows, counted by _tagCount.
        /// </summary>
        private string[] _tagString;
        private int[] _tagRow;

        private int _labelCount;
        private int _tagCount;

        /// <summary>
        /// Stores the application, worksheet and shared progress form; a null argument is reported
        /// through Common.FpcErrMsg with a code (1 for the application, 2 for the sheet or the
        /// form), and the fields are still assigned.
        /// </summary>
        internal ComponentWorksheet(Microsoft.Office.Interop.Excel.Application a, Worksheet s, FrmProgressBar f)
        {
            App = a;
            sh = s;
            frmProgress = f;

            if (App == null)
                Common.FpcErrMsg(Classname, "", 1);

            else if (s == null)
                Common.FpcErrMsg(Classname, "", 2);

            else if (f == null)
                Common.FpcErrMsg(Classname, "", 2);

        }

        /// <summary>
        /// Sheet name, or an empty string when no sheet was supplied.
        /// </summary>
        internal string Name
        {
            get
            {
                if (sh == null)
                    return "";
                else
                    return sh.Name;
            }
        }

        internal bool WasCancelled
        {
            get
            {
                return _wasCanc;
            }
        }

        // Build list of label / tag values and worksheet row
        internal void BuildIndex()
        {
            // Cleared first so a cancel from an earlier run does not carry into this one.
            _wasCanc = false;

            int i;

            int lo = 1;
            // The used-range row count is both the last row scanned and the worst-case number of
            // entries, so the arrays below cannot overflow and are trimmed after the scan.
            int hi = sh.UsedRange.Rows.Count;

            _labelString = new string[hi];
            _labelRow = new int[hi];
            _tagString = new string[hi];
            _tagRow = new int[hi];

            frmProgress.Min = lo;
            frmProgress.Max = hi;

            _labelCount = 0;
            _tagCount = 0;

            string prefix = "";
            bool tagFound = false;

            for (i = lo; i <= hi; i++)
            {
                frmProgress.Progress = i;

                if (frmProgress.Cancelled == true)
                {
                    _wasCanc = true;
                    return;
                }

                bool addTag;
                bool addLabel;
                // Cell values are turned into text, trimmed and upper-cased, so keys compare
                // without regard to case and blank cells give an empty string.
                string newLabel = System.Convert.ToString((object)((Range)(sh.Cells[i, Globals.GNameLabelColumn])).Value).Trim().ToUpper();
                string tag = System.Convert.ToString((object)((Range)(sh.Cells[i, Globals.GConsolidationTagColumn])).Value).Trim().ToUpper();

                if (tag.Length > 0)
                    addTag = true;
                else
                    addTag = false;


                if (newLabel.Length > 0)
                {
                    addLabel = true;
                }
                else
                {
                    // A blank label ends any prefix started by a $PREFIX directive, so a prefix
                    // applies only to a contiguous run of labelled rows.
                    prefix = "";
                    addLabel = false;
                }

                // Rows are indexed only after a row with a non-empty tag has been seen; that first
                // tagged row is not indexed itself, because tagFound is set at the bottom of the
                // loop.
                if (tagFound == true)
                {
                    try
                    {
                        // A tag starting with $ is a directive rather than a lookup key, so it
                        // never enters the tag index.
                        if (tag.IndexOf("$", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            addTag = false;
                            try
                            {

                                // IndexOf with start 1 and a count equal to the word length
                                // matches the word only at position 1, as in "$PREFIX"; a shorter
                                // tag throws ArgumentOutOfRangeException, which the empty catch
                                // treats as no match. $PREFIX sets the prefix for the labels that
                                // follow and keeps its own label out of the index.
                                if (tag.IndexOf("PREFIX", 1, "PREFIX".Length, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    if (newLabel.Length > 0)
                                    {
                                        prefix = newLabel + "_";
                                    }
                                    addLabel = false;
                                }

                            }
                            catch
                            {
                                // keep going
                            }
                            try
                            {

                                // $LABELDROPPREFIX clears the prefix before this row's label is
                                // stored, so its label is indexed bare and later rows get no
                                // prefix until another $PREFIX.
                                if (tag.IndexOf("LABELDROPPREFIX", 1, "LABELDROPPREFIX".Length, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    prefix = "";
                                }

                            }
                            catch
                            {
                                // keep going
                            }
                            try
                            {
                                // $NAME keeps the row's label out of the label index.
                                if (tag.IndexOf("NAME", 1, "NAME".Length, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    addLabel = false;
                                }
                            }
                            catch
                            {
                                // keep going
                            }
                        } 
                    }
                    catch
                    {
                        // An error escaping the directive checks shows a message and stops with
                        // the index partly built and unsorted, while _wasCanc stays false.
                        MessageBox.Show("An error occurred while building the component worksheet index. This request has been aborted. If this error persists, please contact WELRERIO for further support.");
                        return; 
                    }

                    if (addTag == true)
                    {
                        _tagString[_tagCount] = tag;
                        _tagRow[_tagCount] = i;
                        _tagCount = (_tagCount + 1);
                    }

                    if (addLabel == true)
                    {
                        // Example: after a $PREFIX row labelled SALES, a row labelled TOTAL is
                        // indexed as SALES_TOTAL.
                        _labelString[_labelCount] = prefix + newLabel;
                        _labelRow[_labelCount] = i;
                        _labelCount = (_labelCount + 1);
                    }

                }

                if (tag.Length > 0)
                    tagFound = true;
            }


            // Each array keeps at least one element so GetUpperBound stays valid; with no entries,
            // that element is null, which Locate reads as an empty index.
            int iTmp = _labelCount;
            if (iTmp <= 0)
                iTmp = 1;

            Array.Resize(ref _labelString, iTmp);
            Array.Resize(ref _labelRow, iTmp);

            iTmp = _tagCount;
            if (iTmp <= 0)
                iTmp = 1;
            Array.Resize(ref _tagString, iTmp);
            Array.Resize(ref _tagRow, iTmp);

            // Sorting is required before FindRows, because Locate assumes ascending keys.
            LocalSort(ref _labelString, ref _labelRow); ;
            LocalSort(ref _tagString, ref _tagRow);

        }

        /// <summary>
        /// Exchange sort of the key array that swaps the row array in step; equal keys are ordered
        /// by ascending row, so duplicates come back in sheet order. It does nothing for fewer than
        /// two entries. Example: keys {B, A, B} with rows {9, 4, 2} become {A, B, B} with rows {4,
        /// 2, 9}.
        /// </summary>
        private void LocalSort(ref string[] key, ref int[] row)
        {
            int i, j, ub;
            string tmpKey;
            int tmpIndex;

            ub = key.GetUpperBound(0);
            if (ub < 1)
                return;

            for (i = 0; i <= ub - 1; i++)
            {
                for (j = (i + 1); j <= ub; j++)
                {
                    // String.Compare here and string.CompareTo in Locate both use the current
                    // culture, so the sort and the search agree on order.
                    int iComp = String.Compare(key[i], key[j]);
                    bool iSwap = row[i] > row[j];

                    if ((iComp > 0) || (iComp == 0 && iSwap))
                    {
                        tmpKey = key[i];
                        tmpIndex = row[i];
                        key[i] = key[j];
                        row[i] = row[j];
                        key[j] = tmpKey;
                        row[j] = tmpIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up searchKey among labels or tags (kind "label" or "tag") and replaces rows with
        /// the worksheet rows of all matches in ascending order, returning false and leaving rows
        /// untouched when there is none. Keys are stored trimmed and upper-case, so searchKey must
        /// be in that form to match. Example: a label found at rows 12 and 40 gives rows = {12,
        /// 40}.
        /// </summary>
        internal bool FindRows(string searchKey, string kind, ref int[] rows)
        {
            int lo = 0, hi = 0;
            int i;

            switch (kind)
            {
                case "label":
                    Locate(_labelString, searchKey, ref lo, ref hi);
                    break;
                case "tag":
                    Locate(_tagString, searchKey, ref lo, ref hi);
                    break;
                default:
                    // An unknown kind is reported through Common.FpcErrMsg with code 4.
                    Common.FpcErrMsg(Classname, "", 4);
                    break;
            }

            if (!(lo >= 0 && hi >= 0))
                return false; 

                // lo and hi are inclusive bounds into the sorted arrays, so the match count is hi
                // - lo + 1.
                rows = new int[hi - lo + 1];
  
            for (i = 0; i < hi-lo+1; i++) {
                switch (kind)
                {
                    case "label":
                        rows[i] = _labelRow[i + lo];
                        break;
                    case "tag":
                        rows[i] = _tagRow[i + lo];
                        break;
                }
            }

            return true;
        }

        // arrays sorted
        private void Locate(string[] key, string searchKey, ref int lo, ref int hi)
        {
            // Finds the inclusive range [lo, hi] of entries equal to searchKey in the sorted
            // array, or leaves both at -1. It first rejects keys below the first or above the last
            // entry, then bisects until it hits an equal entry, then walks left and right to the
            // ends of the run of duplicates.
            int ub = key.GetUpperBound(0);
            lo = -1;
            hi = -1;

            int start = 0, end = ub;
            int middle = (start + end) / 2;

            int current = -1;
            if (key[start] == null)
                // no entries indexed, so not found
                return;
            int cmp = key[start].CompareTo(searchKey);

            if (cmp > 0)
                // key < first element, so not found
                return;

            if (cmp == 0)
                current = start;
            else
            {
                cmp = key[end].CompareTo(searchKey);
                if (cmp < 0)
                    // key > last element, not found
                    return;
                if (cmp == 0)
                    current = end;
            }

            // The loop stops once middle reaches start or end; both ends were already compared, so
            // a key falling between two adjacent entries is not found. Example: keys {A, B, B, C},
            // search B: the ends A and C differ, middle 1 matches, and the walks give lo = 1, hi =
            // 2.
            while (middle > start && middle < end && current == -1)
            {

                cmp = key[middle].CompareTo(searchKey);
                if (cmp > 0) end = middle;
                if (cmp < 0) start = middle;
                if (cmp == 0) current = middle;

                middle = (start + end) / 2;
            }

            if (current < 0)
                // not found
                return;

            end = current;

            cmp = 0;
            // Walks left from the hit while entries still equal searchKey; the last equal index
            // reached is the start of the run.
            while (end >= 0 && cmp == 0)
            {
                cmp = key[end].CompareTo(searchKey);
                if (cmp == 0) current = end;
                end--;
            }

            lo = current;


            end = lo + 1;
            hi = lo;
            cmp = 0;

            // Walks right from lo in the same way to find the last equal entry.
            while (end <= ub && cmp == 0)
            {
                cmp = key[end].CompareTo(searchKey);
                if (cmp == 0) hi = end;
                end++;
            }

        }

    }

}
