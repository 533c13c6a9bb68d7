/*
 * Holds one solution's arrays, objective values and statuses, and checks a primal or dual status
 * against an accepted level.
 */
namespace evnerel.fusion {
  /// <summary>
  /// One solution of a model as read from the task after a solve.
  /// </summary>
  public class SolutionStruct {
    public double[] Xc, Xx, Slc, Suc, Slx, Sux, Snx, Y, Yx, Barx, Bars;
    public double Pobj, Dobj;
    public SolutionStatus Pstatus, Dstatus;
    public ProblemStatus Probstatus;

    public bool IsPrimalAcceptable(AccSolutionStatus acc) { return IsAcceptable(Pstatus, acc); }
    public bool IsDualAcceptable(AccSolutionStatus acc) { return IsAcceptable(Dstatus, acc); }

    /// <summary>
    /// Anything accepts every status, Optimal accepts only Optimal, Feasible accepts Optimal or
    /// Feasible, and any other level accepts only Certificate.
    /// </summary>
    private static bool IsAcceptable(SolutionStatus sta, AccSolutionStatus acc) {
      if (acc == AccSolutionStatus.Anything) return true;
      if (acc == AccSolutionStatus.Optimal) return sta == SolutionStatus.Optimal;
      if (acc == AccSolutionStatus.Feasible) return sta == SolutionStatus.Optimal || sta == SolutionStatus.Feasible;
      return sta == SolutionStatus.Certificate;
    }
  }
}
