namespace evnerel.fusion {
  /// <summary>
  /// A variable whose elements form symmetric matrices.
  /// </summary>
  public interface SymmetricVariable : Variable {
  }
}
