/*
 * Six cone kinds: quadratic, rotated quadratic, and primal and dual exponential and power.
 */
namespace evnerel.fusion {
  public enum QConeKey {
    InQCone, InRotatedQCone, InPExpCone, InPPowCone, InDExpCone, InDPowCone
  }
}
