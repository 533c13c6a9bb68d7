/*
 * Relation kinds of a linear domain: free, at most, at least, equal.
 */
namespace evnerel.fusion {
  public enum RelationKey {
    IsFree, LessThan, GreaterThan, EqualsTo
  }
}
