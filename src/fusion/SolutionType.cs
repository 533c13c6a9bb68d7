namespace evnerel.fusion {
  /// <summary>
  /// Which solution of a model is read.
  /// </summary>
  public enum SolutionType {
    Default = 0,
    Interior = 1,
    Basic = 2,
    Integer = 3,
  }
}
