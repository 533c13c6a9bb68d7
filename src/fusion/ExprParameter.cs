/*
 * Wraps a parameter as an expression: evaluation is handed to the parameter with the same stacks,
 * and slicing is done on the parameter itself and rewrapped rather than going through ExprSlice.
 */
using evnerel.fusion;

namespace evnerel.fusion {
  public class ExprParameter : BaseExpression {
    Parameter P;
    public ExprParameter(Parameter p) : base(p.GetShape()) { P = p; }
    public override void Eval(WorkStack rs,WorkStack ws,WorkStack xs) { P.Eval(rs,ws,xs); }
    public override Expression Slice(int[]/*DimT*/ start,int[]/*DimT*/ stop) { return new ExprParameter(P.Slice(start,stop)); }
    public override Expression Slice(int/*DimT*/ start,int/*DimT*/ stop) { return new ExprParameter(P.Slice(start,stop)); }
    public override string ToString() { return new evnerel.fusion.Utils.StringBuffer().A("ExprParameter(").A(P.ToString()).A(")").ToString(); }
  }
}
