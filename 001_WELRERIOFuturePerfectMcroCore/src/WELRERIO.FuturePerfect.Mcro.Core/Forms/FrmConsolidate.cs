/*
 * Lets the user choose which other open Excel workbooks are consolidated into the active workbook,
 * and shows why some cannot be chosen. The constructor reads the stored consolidation list through
 * RefSheet. It then checks each open workbook whose name differs from the active one for the named
 * ranges current_fiscal_yr and PrototypeCurrentRange and the FuturePerfectVersion custom property,
 * comparing these with the active workbook's own values. From that it fills four parallel row
 * arrays (name, checkbox wanted, pre-checked, note letters), adds stored names that are not open,
 * and sorts the rows by name. On Shown, BuildWorkbookSelectionList turns the rows into controls
 * inside frameLists, with a legend line for each note letter used. The buttons only set _cancel
 * and hide the form, so the caller reads IsCancelled and then calls workbookList, which maps
 * checked boxes back to open workbooks.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

using Office = Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

using WELRERIO.FuturePerfect.Mcro.Core;

#endregion

namespace WELRERIO.FuturePerfect.Mcro.Core.Forms
{
    internal class FrmConsolidate : System.Windows.Forms.Form
    {

        #region UPGRADE_AUTO_CODE 
        #region Private Constants
        /// <summary>
        /// Layout sizes in pixels: YSpace separates list rows, YSpaceSmall separates legend lines,
        /// LineHeight is the height of one row, CheckWidth is the width of a checkbox, and
        /// FrameBorderWidth is trimmed off the workbook label width.
        /// </summary>
        private const Int32 YSpace = 8;
        private const Int32 YSpaceSmall = 4;
        private const Int32 LineHeight = 16;
        private const Int32 CheckWidth = 17;
        private const Int32 FrameBorderWidth = 2;

        /// <summary>
        /// Note letters. Each one that applies is appended to a row's note text and also to
        /// _needNote, and BuildWorkbookSelectionList searches _needNote for each letter to decide
        /// which legend lines to add.
        /// </summary>
        private const string NoteNotFP = "a";
        private const string NoteNotYr = "b";
        private const string NoteNotOpen = "c";
        private const string NoteVersion = "d";
        private const string NoteMisalign = "e";
        #endregion
        #region Private Variable Declarations

        /// <summary>
        /// Excel instance given to the constructor; workbookList walks its Workbooks collection
        /// again after the dialog is hidden.
        /// </summary>
        private Excel.Application App;
        /// <summary>
        /// Cleared only by the Consolidate button; the Shown handler and the Cancel button set it,
        /// so any other way of leaving counts as cancelled.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// First holds the open-workbook count used to size the arrays, then is overwritten with
        /// the number of rows actually filled.
        /// </summary>
        private int _workbookCount;
        /// <summary>
        /// Row arrays that share one index: the name, whether a checkbox is shown, whether it
        /// starts checked, and the note text. The sort swaps all four together, so any new per-row
        /// array must be swapped there too.
        /// </summary>
        private string[] _workbookNames;
        private bool[] _wantCheckbox;
        private bool[] _isSelected;
        private string[] _workbookNotes;
        /// <summary>
        /// Collects every note letter used on any row, possibly repeated; it stays null until the
        /// first letter is appended, and only its contents are tested, with IndexOf.
        /// </summary>
        private string _needNote;

        /// <summary>
        /// Scratch references to the most recently created dynamic controls; each is reassigned for
        /// every row and legend line.
        /// </summary>
        private System.Windows.Forms.CheckBox _oCheckbox;
        private System.Windows.Forms.Label _oWorkbook;
        private System.Windows.Forms.Label _oNotes;

        #endregion
        #endregion

        #region Visual Control Declarations

        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.ToolTip ToolTip1;
        public System.Windows.Forms.Label lblWorkbooks;
        public System.Windows.Forms.Label lblSelect;
        public System.Windows.Forms.Label lblNotes;
        public System.Windows.Forms.GroupBox frameLists;
        public System.Windows.Forms.Button butCancel;
        public System.Windows.Forms.Button butConsolidate;
        public System.Windows.Forms.Label lblHeading3;
        public System.Windows.Forms.Label lblHeading2;
        public System.Windows.Forms.Label lblHeading1;
        #endregion

        #region Constructor
        /// <summary>
        /// Expects the active workbook to be the consolidation workbook, because its name, fiscal
        /// year and prototype column are the reference for every other row.
        /// </summary>
        public FrmConsolidate(Excel.Application a)
        {
            // Load only sets the caption. Shown builds the dynamic rows from the arrays this
            // constructor fills.
            Load += new System.EventHandler(frmConsolidate_Load);
            Shown += new System.EventHandler(frmConsolidate_Activated);
            InitializeComponent();
            // workbookCount contains the number of workbooks to be consolidated.
            // workbookNames the names of these added workbooks.
            Int32 wkbk;
            Int32 iConsol;
            Int32 fyProto;
            Excel.Range oRange = null;
            RefSheet oRefSheet;
            String sName;
            UInt32 ConsCount;
            String[] cList = null;
            Int32 protoColumn;
            UInt32 j;
            String wbkFPVersion;
            
            this.AutoScroll = true;

            // Initialize this form and properties
            App = a;
            // With no application, the error is reported through Common.FpcErrMsg and construction
            // stops before any row array is allocated.
            if (App == null)
            {
                Common.FpcErrMsg("frmConsolidate", "", 1);
                return;
            }

            oRefSheet = new RefSheet(App);
            // Number of workbook names stored for this consolidation on the reference sheet.
            ConsCount = Convert.ToUInt32(oRefSheet.ConsCount);
            
            // Retrieve any list of workbooks already associated with the consolidation
            if (ConsCount > 0)
            {
                // ConsolListGet fills cList with the stored names. Entries are blanked as matching
                // open workbooks are found, so the ones left at the end are names that are not
                // open.
                cList = new String[ConsCount];
                oRefSheet.ConsolListGet(ref cList);
            }
            
            // Get some properties of the consolidation workbook
            sName = ((Excel._Workbook)((Excel._Application)App).ActiveWorkbook).Name;
            // gotOne records whether the named-range lookup succeeded; a missing name throws, and
            // that is treated as absent.
            bool gotOne = true;
            try
            {
                oRange = ((Excel._Workbook)((Excel._Application)App).ActiveWorkbook).Names.Item("current_fiscal_yr",
                                    System.Reflection.Missing.Value, 
                                    System.Reflection.Missing.Value).RefersToRange;
            }
            catch
            {
                gotOne = false;
            }
            // fyProto stays 0 when the active workbook lacks current_fiscal_yr or its value does
            // not convert; every candidate's year is compared against it.
            fyProto = 0;
            if (gotOne)
            {
                try
                {
                    fyProto = Convert.ToInt32(oRange.get_Value(System.Reflection.Missing.Value));
                }
                catch
                {
                }
            }

            gotOne = true;
            try
            {
                oRange = ((Excel._Workbook)((Excel._Application)App).ActiveWorkbook).Names._Default("PrototypeCurrentRange", 
                            System.Reflection.Missing.Value, 
                            System.Reflection.Missing.Value).RefersToRange;
            }
            catch (Exception)
            {
                gotOne = false;
            }
            // Column of PrototypeCurrentRange plus one, or 0 when absent. For example, a range
            // starting in column D (4) gives 5; candidates compute the same expression for their
            // own range.
            protoColumn = 0;
            if (gotOne)
            {
                try
                {
                    protoColumn = Convert.ToInt32(oRange.Column + 1);
                }
                catch
                {
                }
            }

            // Start with the count of open workbooks, append to it the number of consolidation members
            _workbookCount = ((Excel._Application)App).Workbooks.Count;
            // Sized for the worst case of every open workbook plus every stored name. The active
            // workbook is skipped and open stored names are not added twice, so the arrays are
            // trimmed afterwards. For example, 3 open and 2 stored give size 5.
            _workbookNames = new String[_workbookCount + ConsCount];
            _workbookNotes = new String[_workbookCount + ConsCount];
            _wantCheckbox = new bool[_workbookCount + ConsCount];
            _isSelected = new bool[_workbookCount + ConsCount];

            // Next free row index, shared by this loop and the loop for unopened names.
            iConsol = 0;
            bool acceptable, isFP, correctYr, colAlign;
            Int32 fy;
            Int32 major = 0, minor = 0;
            foreach (Excel.Workbook wb in ((Excel._Application)App).Workbooks)
            {
                sName = ((Excel._Workbook)wb).Name;
                // Skips the consolidation workbook itself, compared by name.
                if (sName != ((Excel._Workbook)((Excel._Application)App).ActiveWorkbook).Name)
                {
                    // Get some basic properties of this workbook
                    isFP = false;
                    // Per-workbook flags are reset on every pass so results never carry over from
                    // the previous workbook.
                    acceptable = false;
                    correctYr = false;
                    colAlign = false;

                    gotOne = true;
                    try
                    {
                        oRange = ((Excel._Workbook)wb).Names._Default("current_fiscal_yr",
                            System.Reflection.Missing.Value,
                            System.Reflection.Missing.Value).RefersToRange;
                    }
                    catch
                    {
                        gotOne = false;
                    }
                    // Having current_fiscal_yr is enough to count the workbook as a model. fy
                    // starts at -1, so an unreadable value counts as a year mismatch unless
                    // fyProto is also -1.
                    if (gotOne)
                    {
                        isFP = true;
                        fy = -1;
                        try
                        {
                            fy = Convert.ToInt32(oRange.get_Value(System.Reflection.Missing.Value));
                        }
                        catch
                        {
                        }
                        if (fy == fyProto)
                            correctYr = true;
                    }

                    gotOne = true;
                    try
                    {
                        oRange = ((Excel._Workbook)wb).Names._Default("PrototypeCurrentRange",
                            System.Reflection.Missing.Value, 
                            System.Reflection.Missing.Value).RefersToRange;
                    }
                    catch
                    {
                        gotOne = false;
                    }
                    if (gotOne)
                    {
                        // Alignment needs both the candidate's range and the same derived column;
                        // a missing range leaves colAlign false.
                        if (protoColumn == (oRange.Column + 1))
                            colAlign = true;
                    }
                    
                    major = 0;
                    minor = 0;
                    wbkFPVersion = null;
                    // A missing custom property throws; that is treated as having no version.
                    try
                    {
                        wbkFPVersion = ((Office.DocumentProperties)((Excel._Workbook)wb).CustomDocumentProperties)["FuturePerfectVersion"].Value.ToString();
                    }
                    catch
                    {
                        wbkFPVersion = null;
                    }
                    // A version property also marks the workbook as a model. It is split on '.',
                    // so "7.2.1" gives major 7 and minor 2. Split always returns at least one
                    // element, so s[0] is always read.
                    if (!string.IsNullOrEmpty(wbkFPVersion))
                    {
                        isFP = true;
                        String[] s;
                        s = wbkFPVersion.Split('.');
                        if (s.GetUpperBound(0) >=0)
                            major = Convert.ToInt32(s[0].Trim());
                        if (s.GetUpperBound(0) >= 1)
                            minor = Convert.ToInt32(s[1].Trim());
                    }
                    
                    // Accepts 7.2 and later: 7.1 is rejected, while 7.2 and 8.0 are accepted. A
                    // workbook with no version property keeps 0.0 and is rejected.
                    if ((major > 7) || ((major == 7) && (minor >= 2)))
                        acceptable = true;
                    
                        // Now let's analyze this workbook, so we know what to show about it in the list
                    _wantCheckbox[iConsol] = false;
                    _isSelected[iConsol] = false;

                    // A checkbox is offered only for a model with an acceptable version; year and
                    // column mismatches still allow selection but add notes.
                    if (isFP && acceptable)
                    {
                        // This is a model we should allow selection of
                        _wantCheckbox[iConsol] = true;
                    }
                    // See if this workbook is in the list of consolidation workbooks (an open one is not listed again below)
                    {
                        // A matching stored name pre-checks the row and blanks the cList entry, so
                        // the unopened-names loop below does not add it again.
                        for (wkbk = 0; wkbk < ConsCount; wkbk++)
                        {
                            if ((sName == cList[wkbk]))
                            {
                                _isSelected[iConsol] = true;
                                cList[wkbk] = "";
                                break;
                            }
                        }
                    }
                    
                    // Set a note to be displayed for this workbook.
                    _workbookNotes[iConsol] = "";
                    // Letters are appended in the order a, b, d, c, e and joined with ", ". For
                    // example, a stored model older than 7.2 gets "d, c", while a non-model gets
                    // only "a", since every other check needs isFP.
                    if (!isFP)
                    {
                        if (!string.IsNullOrEmpty(_workbookNotes[iConsol]))
                            _workbookNotes[iConsol] += ", ";
                        _workbookNotes[iConsol] += NoteNotFP;
                        _needNote += NoteNotFP;
                    }
                    if (isFP && !correctYr && acceptable)
                    {
                        if (!string.IsNullOrEmpty(_workbookNotes[iConsol]))
                            _workbookNotes[iConsol] += ", ";
                        _workbookNotes[iConsol] += NoteNotYr;
                        _needNote += NoteNotYr;
                    }
                    if (isFP && !acceptable)
                    {
                        if (!string.IsNullOrEmpty(_workbookNotes[iConsol]))
                            _workbookNotes[iConsol] += ", ";
                        _workbookNotes[iConsol] += NoteVersion;
                        _needNote += NoteVersion;
                    }
                    // Note c marks a previously stored model that is now rejected by version or
                    // year.
                    if (isFP && (!acceptable || !correctYr))
                    {
                        if (_isSelected[iConsol])
                        {
                            if (!string.IsNullOrEmpty(_workbookNotes[iConsol]))
                                _workbookNotes[iConsol] += ", ";
                            _workbookNotes[iConsol] += NoteNotOpen;
                            _needNote += NoteNotOpen;
                        }
                    }
                    if (isFP && acceptable && !colAlign)
                    {
                        if (!string.IsNullOrEmpty(_workbookNotes[iConsol]))
                            _workbookNotes[iConsol] += ", ";
                        _workbookNotes[iConsol] += NoteMisalign;
                        _needNote += NoteMisalign;
                    }

                    // Stored last, after all checks, at the same index as the flags and the note.
                    _workbookNames[iConsol] = sName;
                    ++iConsol;
                }
            }
            // Some workbooks selected for consolidation may not be open.  In that case, we didn't
            // process that name above with the Workbook enumerator.  Pick that up here.
            for (wkbk = 0; wkbk < ConsCount; wkbk++)
            {
                // Names still left in cList are stored workbooks that are not open. They get note
                // c and no checkbox, so they cannot be chosen again. The note slot is still null
                // here, so no comma is added.
                if (!string.IsNullOrEmpty(cList[wkbk]))
                {
                    _wantCheckbox[iConsol] = false;
                    _isSelected[iConsol] = false;
                    if (!string.IsNullOrEmpty(_workbookNotes[iConsol]))
                        _workbookNotes[iConsol] += ", ";
                    _workbookNotes[iConsol] += NoteNotOpen;
                    _needNote += NoteNotOpen;
                    _workbookNames[iConsol] = cList[wkbk];
                    ++iConsol;
                }
            }
            // From here on the arrays are exactly as long as the filled rows, which the
            // GetUpperBound loops in BuildWorkbookSelectionList and workbookList rely on.
            _workbookCount = iConsol;
            if (iConsol < _workbookNames.Length)
            {
                Array.Resize(ref _workbookNames, iConsol);
                Array.Resize(ref _workbookNotes, iConsol);
                Array.Resize(ref _wantCheckbox, iConsol);
                Array.Resize(ref _isSelected, iConsol);
            }

            // Now sort them by workbook name
            if (_workbookCount > 1)
            {
                // Exchange sort by name that swaps all four arrays at once, so each row keeps its
                // own flags and note. For example, ["b","a"] swaps at wkbk 0, j 1.
                for (wkbk = 0; wkbk < (_workbookCount - 1); wkbk++)
                {
                    for (j = (UInt32)(wkbk + 1); j < _workbookCount; j++)
                    {
                        if (_workbookNames[j].CompareTo(_workbookNames[wkbk]) < 0)
                        {
                            sName = _workbookNames[j];
                            _workbookNames[j] = _workbookNames[wkbk];
                            _workbookNames[wkbk] = sName;

                            sName = _workbookNotes[j];
                            _workbookNotes[j] = _workbookNotes[wkbk];
                            _workbookNotes[wkbk] = sName;

                            acceptable = _wantCheckbox[j];
                            _wantCheckbox[j] = _wantCheckbox[wkbk];
                            _wantCheckbox[wkbk] = acceptable;
                            
                            acceptable = _isSelected[j];
                            _isSelected[j] = _isSelected[wkbk];
                            _isSelected[wkbk] = acceptable;

                        }
                    }
                }
            }

        }
        #endregion

        #region Form Events
        /// <summary>
        /// Builds the dynamic rows once the form is shown, then sets _cancel so that closing the
        /// form without the Consolidate button reads as cancelled.
        /// </summary>
        private void frmConsolidate_Activated(System.Object eventSender, System.EventArgs eventArgs)
        {
            StartPosition = FormStartPosition.CenterScreen;
            SizeGripStyle = SizeGripStyle.Hide;
            ControlBox = false;
            this.BringToFront();
            this.AutoScroll = true; ;
            BuildWorkbookSelectionList();

            _cancel = true;
        }

        /// <summary>
        /// Replaces the designer caption at load time.
        /// </summary>
        private void frmConsolidate_Load(System.Object eventSender, System.EventArgs eventArgs)
        {
            this.Text = "WELRERIO Future Perfect Consolidate";
        }
        /// <summary>
        /// Hide rather than Close keeps the form and its dynamic checkboxes alive for workbookList.
        /// </summary>
        private void butCancel_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            _cancel = true;
            this.Hide();
        }
        /// <summary>
        /// The only path that clears _cancel; the form is hidden so the caller can read the
        /// checkboxes.
        /// </summary>
        private void butConsolidate_Click(System.Object eventSender, System.EventArgs eventArgs)
        {
            _cancel = false;
            this.Hide();
        }
        #endregion

        #region Private Methods
        // See if form closure was normal or we were cancelled
        internal Boolean IsCancelled
        {
            get { return _cancel; }
        }
        
        // After form is Shown, go get the list of workbooks that are eligible for consolidation
        private void BuildWorkbookSelectionList()
        {
            try
            {
                // Centres the checkbox under the Select heading. With the designed Left 56 and
                // Width 48, that gives 56 + (48 - 17) / 2 = 71.
                Int32 col1 = lblSelect.Left + (lblSelect.Width - CheckWidth) / 2;
                Int32 col2 = lblWorkbooks.Left;
                Int32 col3 = lblNotes.Left;
                Int32 col3Width = lblNotes.Width;
                // Legend lines span from the notes column to the frame's right edge (481 - 8 =
                // 473); workbook names get 481 - 112 - 2 = 367.
                Int32 note3Width = frameLists.Width - lblNotes.Left;
                Int32 workbookWidth = frameLists.Width - lblWorkbooks.Left - FrameBorderWidth;
                // The first row starts below the column headings: 24 + 25 + 8 = 57 with the
                // designed sizes.
                Int32 yNext = (lblSelect.Top + lblSelect.Height + YSpace);
                for (Int32 i = _workbookNames.GetLowerBound(0); i <= _workbookNames.GetUpperBound(0); i++)
                {
                    String index = Convert.ToString(i);

                    // Each row gets a note label, an optional checkbox and a name label, all
                    // placed at the same yNext.
                    _oNotes = new System.Windows.Forms.Label();
                    frameLists.Controls.Add(_oNotes);

                    _oNotes.Name = "lblNote_" + index;
                    _oNotes.Top = yNext;
                    _oNotes.Left = col3;
                    _oNotes.Width = col3Width;
                    _oNotes.Height = LineHeight;
                    _oNotes.BackColor = frameLists.BackColor;
                    _oNotes.Font = new Font(_oNotes.Font.FontFamily, 7f);
                    _oNotes.Text = _workbookNotes[i];
                    _oNotes.Visible = true;

                    if (_wantCheckbox[i])
                    {
                        _oCheckbox = new System.Windows.Forms.CheckBox();
                        frameLists.Controls.Add(_oCheckbox);

                        _oCheckbox.Name = "chk_" + index;
                        _oCheckbox.Top = yNext;
                        _oCheckbox.Left = col1;
                        _oCheckbox.Width = CheckWidth;
                        _oCheckbox.Height = LineHeight;
                        _oCheckbox.BackColor = frameLists.BackColor;
                        _oCheckbox.Text = "";
                        // The row index is kept in Tag so workbookList can map a checked box back
                        // to _workbookNames after sorting.
                        _oCheckbox.Tag = i;
                        _oCheckbox.Visible = true;
                        if (_isSelected[i])
                            _oCheckbox.CheckState = CheckState.Checked;
                    }

                    _oWorkbook = new System.Windows.Forms.Label();
                    frameLists.Controls.Add(_oWorkbook);

                    _oWorkbook.Name = "lblWkb_" + index;
                    _oWorkbook.Top = yNext;
                    _oWorkbook.Left = col2;
                    _oWorkbook.Width = workbookWidth;
                    _oWorkbook.Height = LineHeight;
                    _oWorkbook.BackColor = frameLists.BackColor;
                    _oWorkbook.Font = new Font(_oNotes.Font.FontFamily, 8f);
                    _oWorkbook.Text = _workbookNames[i];
                    _oWorkbook.Visible = true;

                    // Each row advances by 24 pixels and the frame grows to enclose it; for
                    // example, 3 rows end at 57 + 72 = 129. With no rows, the frame keeps its
                    // designed height.
                    yNext += LineHeight + YSpace;
                    frameLists.Height = yNext;
                }

                // The note legend starts below the list frame
                Int32 YNoteRow = frameLists.Top + frameLists.Height + YSpace;
                if (!string.IsNullOrEmpty(_needNote))
                {
                    // Add the note text for each needed note to the bottom of the form
                    Int32 i = _needNote.IndexOf(NoteNotFP, StringComparison.OrdinalIgnoreCase);
                    string text;
                    if (i >= 0)
                    {
                        text = "a - This workbook appears not to be a Future Perfect model.";
                        _oWorkbook = new System.Windows.Forms.Label();
                        this.Controls.Add(_oWorkbook);
                        _oWorkbook.Name = "lblNoteText_a";
                        _oWorkbook.Top = YNoteRow;
                        _oWorkbook.Left = col3;
                        _oWorkbook.Width = note3Width;
                        _oWorkbook.Height = LineHeight;
                        _oWorkbook.BackColor = this.BackColor;
                        _oWorkbook.Font = new Font(_oNotes.Font.FontFamily, 7f);
                        _oWorkbook.Text = text;
                        _oWorkbook.Visible = true;
                        YNoteRow += _oWorkbook.Height + YSpaceSmall;
                    }
                    i = _needNote.IndexOf(NoteNotYr, StringComparison.OrdinalIgnoreCase);
                    if (i >= 0)
                    {
                        text = "b - The current year setting in this model does not align with that in the consolidation model.";
                        _oWorkbook = new System.Windows.Forms.Label();
                        this.Controls.Add(_oWorkbook);
                        _oWorkbook.Name = "lblNoteText_b";
                        _oWorkbook.Top = YNoteRow;
                        _oWorkbook.Left = col3;
                        _oWorkbook.Width = note3Width;
                        _oWorkbook.Height = LineHeight;
                        _oWorkbook.BackColor = this.BackColor;
                        _oWorkbook.Font = new Font(_oNotes.Font.FontFamily, 7f);
                        _oWorkbook.Text = text;
                        _oWorkbook.Visible = true;
                        YNoteRow += _oWorkbook.Height + YSpaceSmall;
                    }
                    i = _needNote.IndexOf(NoteNotOpen, StringComparison.OrdinalIgnoreCase);
                    if (i >= 0)
                    {
                        text = "c - This model was in the prior consolidation, but is unaligned or not open.";
                        _oWorkbook = new System.Windows.Forms.Label();
                        this.Controls.Add(_oWorkbook);
                        _oWorkbook.Name = "lblNoteText_c";
                        _oWorkbook.Top = YNoteRow;
                        _oWorkbook.Left = col3;
                        _oWorkbook.Width = note3Width;
                        // This legend text is longer, so its label is two lines high.
                        _oWorkbook.Height = LineHeight * 2;
                        _oWorkbook.BackColor = this.BackColor;
                        _oWorkbook.Font = new Font(_oNotes.Font.FontFamily, 7f);
                        _oWorkbook.Text = text;
                        _oWorkbook.Visible = true;
                        YNoteRow += _oWorkbook.Height + YSpaceSmall;
                    }
                    i = _needNote.IndexOf(NoteVersion, StringComparison.OrdinalIgnoreCase);
                    if (i >= 0)
                    {
                        text = "d - This model is not version 7.2 or later of Future Perfect.";
                        _oWorkbook = new System.Windows.Forms.Label();
                        this.Controls.Add(_oWorkbook);
                        _oWorkbook.Name = "lblNoteText_d";
                        _oWorkbook.Top = YNoteRow;
                        _oWorkbook.Left = col3;
                        _oWorkbook.Width = note3Width;
                        _oWorkbook.Height = LineHeight;
                        _oWorkbook.BackColor = this.BackColor;
                        _oWorkbook.Font = new Font(_oNotes.Font.FontFamily, 7f);
                        _oWorkbook.Text = text;
                        _oWorkbook.Visible = true;
                        YNoteRow += _oWorkbook.Height + YSpaceSmall;
                    }
                    i = _needNote.IndexOf(NoteMisalign, StringComparison.OrdinalIgnoreCase);
                    if (i >= 0)
                    {
                        text = "e - The columns in this model do not align with those in the Consolidator model.";
                        _oWorkbook = new System.Windows.Forms.Label();
                        this.Controls.Add(_oWorkbook);
                        _oWorkbook.Name = "lblNoteText_e";
                        _oWorkbook.Top = YNoteRow;
                        _oWorkbook.Left = col3;
                        _oWorkbook.Width = note3Width;
                        _oWorkbook.Height = LineHeight;
                        _oWorkbook.BackColor = this.BackColor;
                        _oWorkbook.Font = new Font(_oNotes.Font.FontFamily, 7f);
                        _oWorkbook.Text = text;
                        _oWorkbook.Visible = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during layout is reported with a message box; controls created
                // before it remain on the form.
                MessageBox.Show("There was a problem during dynamic creation of form consolidation.");
            }
        }
        
        // Form users call this after form closes to get the chance to add more information to selected workbooks
        internal Int32 workbookList(ref Excel.Workbook[] wkbs)
        {
            Int32 count = 0;
            // Row count, used both as the buffer size and as the cap on results.
            Int32 maxWbkIndex = _workbookNames.GetUpperBound(0) - _workbookNames.GetLowerBound(0) + 1;
            Excel.Workbook[] wbList = new Excel.Workbook[maxWbkIndex];

            foreach (Control c in frameLists.Controls)
            {
                Control ctl = c;
                String name = ctl.Name;
                String ctlType = ctl.GetType().ToString();
                // Only checkboxes are considered; the labels in the same frame are skipped by type
                // name.
                if (ctlType.Equals("System.Windows.Forms.CheckBox"))
                {
                    CheckBox oCheckbox = (CheckBox)ctl;
                    if (oCheckbox.Checked)
                    {
                        // Retrieve and save this individual checked workbook object
                        Int32 index = Convert.ToInt32(ctl.Tag);
                        String sName = _workbookNames[index];
                        // The workbook is looked up by name in the open workbooks, so a workbook
                        // closed since the rows were built is skipped.
                        foreach (Excel.Workbook wkb in ((Excel._Application)App).Workbooks)
                        {
                            if (((Excel._Workbook)wkb).Name == sName)
                            {
                                if (count >= maxWbkIndex)
                                {
                                    count = maxWbkIndex;
                                    break;
                                } 
                                else
                                {
                                    wbList[count] = wkb;
                                    ++count;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            if (count > 0)
            {
                // Copies the filled part of the buffer into a fresh array sized to count.
                wkbs = new Excel.Workbook[count];
                for (Int32 i2 = 0; i2 < count; i2++)
                {
                    wkbs[i2] = wbList[i2];
                }
            }
            return count;
        }

        #endregion

        #region Windows Form Designer generated code 
        [DebuggerNonUserCode()]
        protected override void Dispose(bool Disposing)
        {
            // Disposes the designer container, which owns ToolTip1, before the base form disposes
            // its controls.
            if (Disposing)
            {
                if ((components != null))
                {
                    components.Dispose();
                }
            }
            base.Dispose(Disposing);
        }
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.
        //Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.frameLists = new System.Windows.Forms.GroupBox();
            this.lblWorkbooks = new System.Windows.Forms.Label();
            this.lblSelect = new System.Windows.Forms.Label();
            this.lblNotes = new System.Windows.Forms.Label();
            this.butCancel = new System.Windows.Forms.Button();
            this.butConsolidate = new System.Windows.Forms.Button();
            this.lblHeading3 = new System.Windows.Forms.Label();
            this.lblHeading2 = new System.Windows.Forms.Label();
            this.lblHeading1 = new System.Windows.Forms.Label();
            this.frameLists.SuspendLayout();
            this.SuspendLayout();
            //
            //frameLists
            //
            this.frameLists.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(239)))), ((int)(((byte)(231)))));
            this.frameLists.Controls.Add(this.lblWorkbooks);
            this.frameLists.Controls.Add(this.lblSelect);
            this.frameLists.Controls.Add(this.lblNotes);
            this.frameLists.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.frameLists.ForeColor = System.Drawing.SystemColors.ControlText;
            this.frameLists.Location = new System.Drawing.Point(24, 144);
            this.frameLists.Name = "frameLists";
            this.frameLists.Padding = new Padding(0);
            this.frameLists.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.frameLists.Size = new System.Drawing.Size(481, 241);
            this.frameLists.TabIndex = 8;
            this.frameLists.TabStop = false;
            this.frameLists.Text = "Select models for consolidation";
            //
            //lblWorkbooks
            //
            this.lblWorkbooks.BackColor = System.Drawing.Color.Transparent;
            this.lblWorkbooks.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblWorkbooks.Font = new System.Drawing.Font("Tahoma", 9.75f, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWorkbooks.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblWorkbooks.Location = new System.Drawing.Point(112, 24);
            this.lblWorkbooks.Name = "lblWorkbooks";
            this.lblWorkbooks.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblWorkbooks.Size = new System.Drawing.Size(201, 25);
            this.lblWorkbooks.TabIndex = 11;
            this.lblWorkbooks.Text = "Model workbook files";
            //
            //lblSelect
            //
            this.lblSelect.BackColor = System.Drawing.Color.Transparent;
            this.lblSelect.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblSelect.Font = new System.Drawing.Font("Tahoma", 9.75f, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSelect.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblSelect.Location = new System.Drawing.Point(56, 24);
            this.lblSelect.Name = "lblSelect";
            this.lblSelect.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblSelect.Size = new System.Drawing.Size(48, 25);
            this.lblSelect.TabIndex = 10;
            this.lblSelect.Text = "Select";
            //
            //lblNotes
            //
            this.lblNotes.BackColor = System.Drawing.Color.Transparent;
            this.lblNotes.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblNotes.Font = new System.Drawing.Font("Tahoma", 9.75f, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNotes.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblNotes.Location = new System.Drawing.Point(8, 24);
            this.lblNotes.Name = "lblNotes";
            this.lblNotes.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblNotes.Size = new System.Drawing.Size(45, 25);
            this.lblNotes.TabIndex = 9;
            this.lblNotes.Text = "Notes";
            //
            //butCancel
            //
            this.butCancel.BackColor = System.Drawing.SystemColors.Control;
            this.butCancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.butCancel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butCancel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butCancel.Location = new System.Drawing.Point(208, 104);
            this.butCancel.Name = "butCancel";
            this.butCancel.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.butCancel.Size = new System.Drawing.Size(129, 25);
            this.butCancel.TabIndex = 1;
            this.butCancel.Text = "Cancel";
            this.butCancel.UseVisualStyleBackColor = false;
            this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
            //
            //butConsolidate
            //
            this.butConsolidate.BackColor = System.Drawing.SystemColors.Control;
            this.butConsolidate.Cursor = System.Windows.Forms.Cursors.Default;
            this.butConsolidate.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.butConsolidate.ForeColor = System.Drawing.SystemColors.ControlText;
            this.butConsolidate.Location = new System.Drawing.Point(32, 104);
            this.butConsolidate.Name = "butConsolidate";
            this.butConsolidate.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.butConsolidate.Size = new System.Drawing.Size(129, 25);
            this.butConsolidate.TabIndex = 0;
            this.butConsolidate.Text = "Create Consolidation";
            this.butConsolidate.UseVisualStyleBackColor = false;
            this.butConsolidate.Click += new System.EventHandler(this.butConsolidate_Click);
            //
            //lblHeading3
            //
            this.lblHeading3.BackColor = System.Drawing.Color.Transparent;
            this.lblHeading3.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblHeading3.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeading3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblHeading3.Location = new System.Drawing.Point(24, 64);
            this.lblHeading3.Name = "lblHeading3";
            this.lblHeading3.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblHeading3.Size = new System.Drawing.Size(473, 33);
            this.lblHeading3.TabIndex = 4;
            this.lblHeading3.Text = "- Once you\'ve selected the component models, click on the button below to create" + 
                " the consolidation .";
            //
            //lblHeading2
            //
            this.lblHeading2.BackColor = System.Drawing.Color.Transparent;
            this.lblHeading2.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblHeading2.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeading2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblHeading2.Location = new System.Drawing.Point(24, 32);
            this.lblHeading2.Name = "lblHeading2";
            this.lblHeading2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblHeading2.Size = new System.Drawing.Size(473, 65);
            this.lblHeading2.TabIndex = 3;
            this.lblHeading2.Text = "- In the list of open model files below, check the ones you want included in the c" + 
                "onsolidation.  The workbooks currently in this consolidation are shown as checked" +
                ".  ";
            //
            //lblHeading1
            //
            this.lblHeading1.BackColor = System.Drawing.Color.Transparent;
            this.lblHeading1.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblHeading1.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeading1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblHeading1.Location = new System.Drawing.Point(24, 0);
            this.lblHeading1.Name = "lblHeading1";
            this.lblHeading1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblHeading1.Size = new System.Drawing.Size(473, 33);
            this.lblHeading1.TabIndex = 2;
            this.lblHeading1.Text = "- The models to be consolidated must be open.  If you need to, Cancel this reques" + 
                "t, then open those models, then come back here.";
            //
            //FrmConsolidate
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 14f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(239)))), ((int)(((byte)(215)))));
            this.ClientSize = new System.Drawing.Size(542, 433);
            this.Controls.Add(this.frameLists);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butConsolidate);
            this.Controls.Add(this.lblHeading3);
            this.Controls.Add(this.lblHeading2);
            this.Controls.Add(this.lblHeading1);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Font = new System.Drawing.Font("Arial", 8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Location = new System.Drawing.Point(4, 23);
            this.Name = "FrmConsolidate";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "WELRERIO Future Perfect";
            this.frameLists.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
