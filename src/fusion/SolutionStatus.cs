namespace evnerel.fusion {
  /// <summary>
  /// Status of the primal or the dual part of a solution.
  /// </summary>
  public enum SolutionStatus {
    Undefined = 0,
    Unknown = 1,
    Optimal = 2,
    Feasible = 3,
    Certificate = 4,
    IllposedCert = 5,
  }
}
