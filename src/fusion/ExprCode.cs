namespace evnerel.fusion {
  /// Helpers for ExpressionCode
  public class ExprCode { 
    
    public static void Inplace_relocate(int[] code, int from_offset, int num, int const_base) {
      var it = from_offset;
      while(it < from_offset + num) {
        if (code[it] == BinCodeEnv.CONST)
          code[it+1] += const_base;
        it += 2;
      }
    }
    public static string Op2str(/*OpCode*/int op) {
      if (op == BinCodeEnv.NOP) return "NOP";
      if (op == BinCodeEnv.VAR) return "PARAMREF";
      if (op == BinCodeEnv.CONST) return "CONST";
      if (op == BinCodeEnv.ADD) return "ADD";
      if (op == BinCodeEnv.NEG) return "NEG";
      if (op == BinCodeEnv.MUL) return "MUL";
      if (op == BinCodeEnv.INV) return "INV";
      if (op == BinCodeEnv.SUM) return "SUM";
      return new evnerel.fusion.Utils.StringBuffer().A("?(").A(op).A(")").ToString();
    }

    /** 
     * Go through the code list in list-of-lists format, and evaluate for
     * each entry. Add the results to target[offset]. This allocated only `code.length` memory from XS.
     * @param code The code stream
     * @param ptr  Stream indexes
     * @param consts The constant part
     * @param offset Output part of target.
     * @param target Target output to += the results
     * @param P Parameters (by id).
     * @param xs Non-trivial workstack, cleared by the routine.
     */
    static public void Eval_add_list(int/*CodeAtom*/[] code,int[] ptr,double[] consts,int offset,
                                     double[] target,double[] P, WorkStack xs) { 
      int i_base = xs.Allocf64(code.Length);
      int isp  = 0;
      double[] stack = xs.F64;
      for (int k = 0,ke = ptr.Length-1; k < ke; ++k) {
        int p = ptr[k], pe = ptr[k+1];
        for (; p < pe; p += 2) 
          switch (code[p]) {
          case BinCodeEnv.NOP: break;
          case BinCodeEnv.VAR: stack[i_base+isp] =  P[code[p+1]]; isp++; break;
          case BinCodeEnv.CONST: stack[i_base+isp] =  consts [code[p+1]];   isp++; break;
          case BinCodeEnv.ADD: stack[i_base+isp-2] = stack[i_base+isp-1] + stack[i_base+isp-2]; isp--; break;
          case BinCodeEnv.NEG: stack[i_base+isp-1] = -stack[i_base+isp-1]; break;
          case BinCodeEnv.MUL: stack[i_base+isp-2] = stack[i_base+isp-1] * stack[i_base+isp-2]; isp--; break;
          case BinCodeEnv.INV: stack[i_base+isp-1] = 1 / stack[i_base+isp-1]; break;
          case BinCodeEnv.SUM:
            double sum = 0.0;
            for (int i = 0, ie = code[p+1]; i < ie; ++i) {
              isp--;
              sum += stack[i_base+isp];
            }
            stack[i_base+isp] = sum; isp++;
            break;
          }
        target[offset+k] += stack[i_base+isp-1];
      }
      xs.Clear();
    }
    /** 
     * Go through the code list in list-of-lists format, and evaluate for
     * each entry. Add the results to target[offset]. This allocated only `code.length` memory from XS.
     * @param code The code stream
     * @param ptr  Stream indexes
     * @param consts The constant part
     * @param target Target output to += the results
     * @param P Parameters (by id).
     * @param xs Non-trivial workstack, cleared by the routine.
     */
    static public void Eval_add_list(int/*CodeAtom*/[] code,int[] ptr,double[] consts,
                                     double[] target,double[] P, WorkStack xs) 
      { Eval_add_list(code,ptr,consts,0,target,P,xs); }
    
    /// Emit ADD_N
    static public int Emit_sum(int[] tgt,int ofs,int num) {
      tgt[ofs+0] = BinCodeEnv.SUM; tgt[ofs+1] = num;
      return 2;
    }
    /// Emit INV
    static public int Emit_inv(int[] tgt,int ofs) {
      tgt[ofs+0] = BinCodeEnv.INV;
      tgt[ofs+1] = 0;
      return 2;
    }
    /// Emit MUL
    static public int Emit_mul(int[] tgt,int ofs) {
      tgt[ofs+0] = BinCodeEnv.MUL;
      tgt[ofs+1] = 0;
      return 2;
    }
    /// Emit NEG
    static public int Emit_neg(int[] tgt,int ofs) {
      tgt[ofs+0] = BinCodeEnv.NEG;
      tgt[ofs+1] = 0;
      return 2;
    }
    /// Emit ADD
    static public int Emit_add(int[] tgt,int ofs) {
      tgt[ofs+0] = BinCodeEnv.ADD;
      tgt[ofs+1] = 0;
      return 2;
    }
    /// Emit CONST(i)
    static public int Emit_constref(int[] tgt,int ofs, int i) {
      tgt[ofs+0] = BinCodeEnv.CONST;
      tgt[ofs+1] = i;
      return 2;
    }
    /// Emit PREF(i)
    static public int Emit_paramref(int[] tgt,int ofs, int i) {
      tgt[ofs+0] = BinCodeEnv.VAR;
      tgt[ofs+1] = i;
      return 2;
    }
    /// Emit NOP
    static public int Emit_nop(int[] tgt,int ofs) {
      tgt[ofs+0] = BinCodeEnv.NOP;
      tgt[ofs+1] = 0;
      return 2;
    }
    
  }
}
