/*
 * Keeps two lookup tables of integer options keyed by name: one for a trial setup and one for a
 * client setup. Both are static fields, built when the class is first used, that any code in the
 * assembly can read or change.
 */
using System.Collections.Generic;

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    class ProgramPublicOptions
    {
        /// <summary>
        /// Every trial feature switch is 0, and only lastModifiedDate is non-zero. Keys match
        /// case-sensitively, and the indexer throws KeyNotFoundException for names not listed.
        /// </summary>
        internal static Dictionary<string, int> TrialOptions = new Dictionary<string, int>
        {
            { "trial", 0 },                      //61
            { "allOptions", 0 },               	//62 -   1 = trial has all features enabled
            { "multiCurrentYear",0 },            // 63
            { "multipleBaseCases", 0 },    //64
            { "planningModule", 0 },            //65
            { "sqlPlanning", 0 },               //66
            { "budgetModule", 0 },              //67
            { "budgetReport", 0 },              //68
            { "budgetResults", 0 },             //69
            { "budgetStudies", 0 },             //70
            { "additionalBudgetReports", 0},    //75
            { "executiveSummary", 0 },          //71
            { "debtAnalyzer", 0 },              //72
            { "whatifManager", 0 },             //73
            { "lastModifiedDate",  12260 }                 //74 LocalLicense - DaysFromBeginning
        };
        internal static Dictionary<string, int> ClientOptions = new Dictionary<string, int>
        {
            { "client", 1 },         
            { "localLicense",1 },  
            {"IntVersion", 406000000 }
        };
    }
}
