/*
 * Builds the domains that Model attaches to variables and constraints: linear, range, cone and
 * semidefinite ones. Scalar bounds are wrapped in one-element arrays and marked scalable, while
 * array bounds are passed on as not scalable. Shape, axis, sparsity and integrality are set
 * afterwards through each domain's chained setters.
 */
namespace evnerel.fusion {
  /// <summary>
  /// Factories for the domains of variables and constraints. A scalar bound applies to every
  /// element; an array bound gives one bound per element.
  /// </summary>
  public class Domain {
    /// <summary>
    /// Null bounds with scalable true, so LinearDomain leaves Empty false.
    /// </summary>
    public static LinearDomain Unbounded() { return new LinearDomain(RelationKey.IsFree, null, true); }

    /// <summary>
    /// For example, GreaterThan(2.0) gives Bnd {2.0} with Scalable true, one bound for all
    /// elements.
    /// </summary>
    public static LinearDomain GreaterThan(double b) { return new LinearDomain(RelationKey.GreaterThan, new double[] { b }, true); }
    /// <summary>
    /// Not scalable, so a zero-length array makes the domain Empty.
    /// </summary>
    public static LinearDomain GreaterThan(double[] b) { return new LinearDomain(RelationKey.GreaterThan, evnerel.fusion.Utils.Tools.Arraycopy(b), false); }
    public static LinearDomain LessThan(double b) { return new LinearDomain(RelationKey.LessThan, new double[] { b }, true); }
    public static LinearDomain LessThan(double[] b) { return new LinearDomain(RelationKey.LessThan, evnerel.fusion.Utils.Tools.Arraycopy(b), false); }
    public static LinearDomain EqualsTo(double b) { return new LinearDomain(RelationKey.EqualsTo, new double[] { b }, true); }
    public static LinearDomain EqualsTo(double[] b) { return new LinearDomain(RelationKey.EqualsTo, evnerel.fusion.Utils.Tools.Arraycopy(b), false); }

    /// <summary>
    /// Both one-element bound arrays share the scalable flag.
    /// </summary>
    public static RangeDomain InRange(double lb, double ub) { return new RangeDomain(new double[] { lb }, new double[] { ub }, true); }
    public static RangeDomain InRange(double[] lb, double[] ub) { return new RangeDomain(evnerel.fusion.Utils.Tools.Arraycopy(lb), evnerel.fusion.Utils.Tools.Arraycopy(ub), false); }

    /// <summary>
    /// These cones get alpha 0.0; only the power cones take a parameter.
    /// </summary>
    public static ConeDomain InQCone() { return new ConeDomain(QConeKey.InQCone, 0.0); }
    public static ConeDomain InRotatedQCone() { return new ConeDomain(QConeKey.InRotatedQCone, 0.0); }
    public static ConeDomain InPExpCone() { return new ConeDomain(QConeKey.InPExpCone, 0.0); }
    public static ConeDomain InDExpCone() { return new ConeDomain(QConeKey.InDExpCone, 0.0); }
    public static ConeDomain InPPowCone(double alpha) { return new ConeDomain(QConeKey.InPPowCone, alpha); }
    public static ConeDomain InDPowCone(double alpha) { return new ConeDomain(QConeKey.InDPowCone, alpha); }

    public static PSDDomain IsSymPSD() { return new PSDDomain(PSDKey.IsSymPSD); }
    public static PSDDomain IsTrilPSD() { return new PSDDomain(PSDKey.IsTrilPSD); }
    /// <summary>
    /// No axis set here, so WithShape later picks the last axis.
    /// </summary>
    public static LinPSDDomain InSVecPSDCone() { return new LinPSDDomain(); }
  }
}
