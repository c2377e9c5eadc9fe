// Plain stand-in for Microsoft Excel's object model, written from Future Perfect's calls, so that the program runs without Excel.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
    public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlDashDot = 4, xlDashDotDot = 5, xlDot = -4118, xlDouble = -4119, xlSlantDashDot = 13, xlLineStyleNone = -4142 }
    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
    public enum Constants { xlSolid = 1, xlNone = -4142 }
    public enum XlConstants { xlNone = -4142 }
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }
    public enum XlCutCopyMode { xlCopy = 1, xlCut = 2 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlDirection { xlDown = -4121, xlToLeft = -4159, xlToRight = -4161, xlUp = -4162 }
    public enum XlFileFormat { xlWorkbookNormal = -4143, xlOpenXMLWorkbookMacroEnabled = 52, xlExcel8 = 56 }
    public enum XlFormatConditionOperator { xlBetween = 1, xlNotBetween = 2, xlEqual = 3, xlNotEqual = 4 }
    public enum XlFormatConditionType { xlCellValue = 1, xlExpression = 2 }
    public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteFormulas = -4123, xlPasteValues = -4163, xlPasteFormats = -4122, xlPasteComments = -4144, xlPasteValidation = 6 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142, xlPasteSpecialOperationAdd = 2, xlPasteSpecialOperationSubtract = 3, xlPasteSpecialOperationMultiply = 4, xlPasteSpecialOperationDivide = 5 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }
    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlSortDataOption { xlSortNormal = 0, xlSortTextAsNumbers = 1 }
    public enum XlSortMethod { xlPinYin = 1, xlStroke = 2 }
    public enum XlSortOn { xlSortOnValues = 0, xlSortOnCellColor = 1, xlSortOnFontColor = 2, xlSortOnIcon = 3 }
    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }
    public enum XlSortOrientation { xlSortColumns = 1, xlSortRows = 2 }
    public enum XlSummaryRow { xlSummaryAbove = 0, xlSummaryBelow = 1 }
    public enum XlYesNoGuess { xlGuess = 0, xlYes = 1, xlNo = 2 }
}
