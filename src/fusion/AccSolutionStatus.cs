namespace evnerel.fusion {
  /// <summary>
  /// Which solution statuses are accepted when a solution is read.
  /// </summary>
  public enum AccSolutionStatus {
    Anything = 0,
    Optimal = 1,
    Feasible = 2,
    Certificate = 3,
  }
}
