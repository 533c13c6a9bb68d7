/*
 * Marks a semidefinite domain as symmetrized or as lower triangle only.
 */
namespace evnerel.fusion {
  public enum PSDKey {
    IsSymPSD, IsTrilPSD
  }
}
