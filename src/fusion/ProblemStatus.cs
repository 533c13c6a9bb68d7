namespace evnerel.fusion {
  /// <summary>
  /// Status of the problem a solution belongs to.
  /// </summary>
  public enum ProblemStatus {
    Unknown = 0,
    PrimalAndDualFeasible = 1,
    PrimalFeasible = 2,
    DualFeasible = 3,
    PrimalInfeasible = 4,
    DualInfeasible = 5,
    PrimalAndDualInfeasible = 6,
    IllPosed = 7,
    PrimalInfeasibleOrUnbounded = 8,
  }
}
