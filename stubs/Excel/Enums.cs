// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each enumeration here holds only a few of Excel's members; XlBorderWeight, for one, lacks
    /// xlMedium and xlThick.
    /// </summary>
    public enum XlBorderWeight { xlThin = 2 }
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
    public enum Constants { xlSolid = 1, xlNone = -4142 }
    public enum XlConstants { xlNone = -4142 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
    public enum XlCutCopyMode { xlCopy = 1 }
    public enum XlDeleteShiftDirection { xlShiftUp = -4162 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121 }
    public enum XlDirection { xlToRight = -4161 }
    public enum XlFileFormat { xlWorkbookNormal = -4143, xlOpenXMLWorkbookMacroEnabled = 52, xlExcel8 = 56 }
    public enum XlFormatConditionOperator { xlNotEqual = 4 }
    public enum XlFormatConditionType { xlExpression = 2 }
    public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignLeft = -4131 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteFormulas = -4123, xlPasteValues = -4163, xlPasteFormats = -4122, xlPasteComments = -4144, xlPasteValidation = 6 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
    public enum XlReferenceStyle { xlA1 = 1 }
    public enum XlSearchDirection { xlPrevious = 2 }
    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetVeryHidden = 2 }
    public enum XlSortDataOption { xlSortNormal = 0 }
    public enum XlSortMethod { xlPinYin = 1 }
    public enum XlSortOn { xlSortOnValues = 0 }
    public enum XlSortOrder { xlAscending = 1 }
    public enum XlSortOrientation { xlSortColumns = 1 }
    public enum XlSummaryRow { xlSummaryAbove = 0 }
    public enum XlYesNoGuess { xlGuess = 0, xlNo = 2 }
}
