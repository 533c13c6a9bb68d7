using System.Text;

namespace evnerel.fusion.Utils {
  /// <summary>
  /// Chainable string builder: every A overload appends and returns this, so
  /// new StringBuffer().A("n=").A(3).ToString() gives "n=3". Arrays print as "[1,2,3]".
  /// </summary>
  public class StringBuffer {
    private StringBuilder B = new StringBuilder();

    public StringBuffer A(string v) { B.Append(v); return this; }
    public StringBuffer A(int v) { B.Append(v); return this; }
    public StringBuffer A(bool v) { B.Append(v ? "true" : "false"); return this; }
    // Numbers are written culture-invariant, so 1.5 never prints as "1,5".
    public StringBuffer A(double v) { B.Append(v.ToString(System.Globalization.CultureInfo.InvariantCulture)); return this; }

    public StringBuffer A(int[] v) {
      B.Append("[");
      for (int i = 0; i < v.Length; ++i) { if (i > 0) B.Append(","); A(v[i]); }
      B.Append("]");
      return this;
    }
    public StringBuffer A(long[] v) {
      B.Append("[");
      for (int i = 0; i < v.Length; ++i) { if (i > 0) B.Append(","); B.Append(v[i]); }
      B.Append("]");
      return this;
    }
    public StringBuffer A(double[] v) {
      B.Append("[");
      for (int i = 0; i < v.Length; ++i) { if (i > 0) B.Append(","); A(v[i]); }
      B.Append("]");
      return this;
    }

    public override string ToString() { return B.ToString(); }
  }
}
