using System.Collections.Generic;

namespace evnerel.fusion.Utils {
  /// <summary>
  /// Maps names to indexes (Model's variable, constraint and parameter names).
  /// </summary>
  public class StringIntMap {
    private Dictionary<string,int> M = new Dictionary<string,int>();

    public StringIntMap Clone() {
      StringIntMap r = new StringIntMap();
      r.M = new Dictionary<string,int>(M);
      return r;
    }
    public bool HasItem(string key) { return M.ContainsKey(key); }
    public int GetItem(string key) { return M[key]; }
    public void SetItem(string key, int val) { M[key] = val; }
  }
}
