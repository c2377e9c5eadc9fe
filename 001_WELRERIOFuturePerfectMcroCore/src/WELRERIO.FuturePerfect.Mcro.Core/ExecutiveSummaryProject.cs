// For ExecutiveSummaryProject

namespace WELRERIO.FuturePerfect.Mcro.Core
{
    /// <summary>
    /// No validation here: every property is settable, and both object properties start null.
    /// </summary>
    public class ExecutiveSummaryProject
    {
        public PlanningSpinners.PlanningProjectType ProjectType { get; set; }
        public object NameFormula { get; set; }
        public object[,] ProjectData { get; set; } // bad practice to have multiple concerns in a class! but for legacy let's keep

    }

}
