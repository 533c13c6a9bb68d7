/*
 * Builds new parameters by stacking existing ones along a dimension. Every Stack, Hstack, Vstack
 * and Repeat overload ends in Dstack, with Hstack on dimension 1, Vstack on 0, and the two-level
 * Stack doing Hstack per row then Vstack of the rows. Dstack works out the result shape, checks
 * the operands against it, moves each operand's nonzero positions into the result's linear index
 * space, and sorts them with a radix sort before building a ParameterImpl on the first operand's
 * model.
 */
using evnerel.fusion;

namespace evnerel.fusion {
  public class Param {

    /** 
     * Repeat a parameter \(n\) times along dimension `dim`.
     * This is equivalent to <tt>Stack(dim,p,p,p,..,p)</tt>.
     */
    static public Parameter Repeat(Parameter p,int/*DimT*/ n,int/*DimT*/ dim) { 
      Parameter[] ps = new Parameter[n > 0 ? n : 0];
      // Every slot holds the same parameter object, so the repeats share it.
      for (int i = 0; i != ps.Length; ++i) ps[i] = p;
      return Stack(dim,ps);
    }
    /// Stack 3 operands along dimension dim.
    static public Parameter Stack(int/*DimT*/ dim,Parameter p1,Parameter p2,Parameter p3) { 
      return Dstack(new Parameter[]/*Parameter[]*/ {p1,p2,p3},dim);
    }
    /// Stack 2 operands along dimension dim.
    static public Parameter Stack(int/*DimT*/ dim,Parameter p1,Parameter p2) { 
      return Dstack(new Parameter[]/*Parameter[]*/ {p1,p2},dim);
    }
    /// Stack along dimension dim from array of parameters
    static public Parameter Stack(int/*DimT*/ dim,Parameter[] p) { 
      return Dstack(p,dim);
    }
    static public Parameter Stack(Parameter[][] p) { 
      int rtot = 0;
      Parameter[] b = new Parameter[p.Length];
      for (int i = 0,ie = p.Length; i < ie; ++i) { 
        b[rtot] = Param.Hstack(p[i]);
        ++rtot;
      }
      return Param.Vstack(b);
    }
    /// Hstack from 3 operands
    static public Parameter Hstack(Parameter p1,Parameter p2,Parameter p3) { 
      return Dstack(new Parameter[]/*Parameter[]*/ {p1,p2,p3},1);
    }
    /// Hstack from 2 operands
    static public Parameter Hstack(Parameter p1,Parameter p2) { 
      return Dstack(new Parameter[]/*Parameter[]*/ {p1,p2},1);
    }
    /// Hstack from vector of parameters
    static public Parameter Hstack(Parameter[] p) { 
      return Dstack(p,1);
    }
    /// Vstack from 3 operands
    static public Parameter Vstack(Parameter p1,Parameter p2,Parameter p3) { 
      return Dstack(new Parameter[]/*Parameter[]*/ {p1,p2,p3},0);
    }
    /// Vstack from 2 operands
    static public Parameter Vstack(Parameter p1,Parameter p2) { 
      return Dstack(new Parameter[]/*Parameter[]*/ {p1,p2},0);
    }
    /// Vstack from vector of parameters
    static public Parameter Vstack(Parameter[] p) { 
      return Dstack(p,0);
    }

    static protected internal Parameter Dstack(Parameter[] p,int/*DimT*/ dim) { 
      if (dim < 0) throw new IndexError("Invalid stacking dimension");
      int[]/*DimT*/ nelem = new int[p.Length];
      long[] psize = new long[p.Length];
      int[]/*DimT*/ resshape;
      // The operand with the most dimensions sets the base shape; p must hold at least one
      // parameter, since p[0] is read.
      int/*DimT*/ nd = p[0].GetND();
      for (int i = 1,ie = p.Length; i != ie; ++i)
        if (nd < p[i].GetND()) nd = p[i].GetND();
      if (dim < nd) {
        int i = 0; for (; i < p.Length && nd != p[i].GetND(); ++i) {} { resshape = p[i].GetShape(); }
      }
      else {
        // Stacking past the last dimension pads the shape with ones up to dim+1 and takes the
        // leading entries from the highest-dimensional operand, so stacking two 3-vectors along 1
        // starts from [3,1] and ends as [3,2].
        int[]/*DimT*/ ishape = new int[dim+1];
        for (int i = 0; i != ishape.Length; ++i) ishape[i] = 1;
        resshape = ishape;
        int j1 = 0; for (; j1 < p.Length && nd != p[j1].GetND(); ++j1) {} { int/*DimT*/ add_dims = p[j1].GetND();int[]/*DimT*/ add_shape = p[j1].GetShape(); for (int j2 = 0; j2 < add_dims; ++j2) resshape[j2] = add_shape[j2]; }
      }
      nd = resshape.Length;
      int/*DimT*/ sum_dims = 0;
      bool bad_shape = false;
      for (int i = 0,ie = p.Length; i != ie; ++i) {
        int[]/*DimT*/ ssh = p[i].GetShape();
        psize[i] = Set.Size(ssh);
        for (int j = 0,je = ssh.Length; j != je; j++) 
          bad_shape = bad_shape || (j != dim && ssh[j] != resshape[j]);
        if (dim < ssh.Length) {
          nelem[i] = ssh[dim];
          sum_dims += ssh[dim];
          for (int j = ssh.Length,je = nd; j != je; ++j) 
            bad_shape = bad_shape || (j != dim && resshape[j] != 1);
        } else {
          // An operand with no axis at dim counts as extent 1 along it.
          ++sum_dims;
          nelem[i] = 1;
          for (int j = ssh.Length,je = nd; j != je; ++j) 
            bad_shape = bad_shape || (j != dim && resshape[j] != 1);
        }
      }
      if (bad_shape) throw new DimensionError("Mismatching dimensions for stacking");
      resshape[dim] = sum_dims;
      int nNnz = 0;
      for (int i = 0,ie = p.Length; i != ie; ++i) 
        nNnz += p[i].GetNumNonzero();
      long[] rs_sp =  new long[nNnz]/*long*/;
      int[]/*DimT*/ rs_idxs =  new int[nNnz]/*DimT*/;
      long post = 1;
      // post is the number of linear positions spanned by one step along dim, the product of the
      // result extents after dim.
      for (int i = dim + 1,ie = nd; i != ie; ++i) post *= resshape[i];
      int rtot_nnz = 0;
      long rtot_elem = 0;
      for (int k = 0,ke = p.Length; k < ke; ++k) {
        int Knnz = p[k].GetNumNonzero();
        p[k].GetSp(rs_sp,rtot_nnz);
        p[k].GetAllIndexes(rs_idxs,rtot_nnz);
        // Along dimension 0 operands are contiguous blocks, so a nonzero only shifts by the sizes
        // of earlier operands.
        if (dim == 0) {
          for (int i = rtot_nnz,ie = rtot_nnz + Knnz; i != ie; ++i) 
            rs_sp[i] += rtot_elem;
          rtot_elem += psize[k];
        } else {
          for (int i = rtot_nnz,ie = rtot_nnz + Knnz; i != ie; ++i) {
            // Otherwise each position is split into the part before dim, the coordinate along dim
            // and the part after, then reassembled with the coordinate offset by earlier operands'
            // extents. Example: hstacking two 2x3 operands gives post 1 and sum_dims 6; position 4
            // of the second (row 1, column 1) splits into 1, 1, 0 and becomes 1*6 + (1+3)*1 + 0 =
            // 10, row 1 column 4.
            long outidx = rs_sp[i] / (nelem[k]*post);
            long inidx  = (rs_sp[i] / post) % nelem[k];
            long lidx   = rs_sp[i] % post;
    
            rs_sp[i] = outidx*(sum_dims * post)
              + (inidx + rtot_elem) * post
              + lidx;
          }
          rtot_elem += nelem[k];
        }
        rtot_nnz += Knnz;
      }
      // The histogram must cover the largest extent of any dimension, since the sort digits are
      // coordinates.
      int Dstack_max = resshape[0];
      for (int i = 1,ie = nd; i != ie; ++i)
        if (Dstack_max < resshape[i]) Dstack_max = resshape[i];
      int[]/*DimT*/  Hist          = new int[Dstack_max + 1]/*DimT*/;
      int[]/*DimT*/  perm          = new int[nNnz]/*DimT*/;
      int[]/*DimT*/  perm_tmp      = new int[nNnz]/*DimT*/;
      long[] idxsteps = new long[nd];
      idxsteps[nd-1] = 1;
      for (int i = 1,ie = nd; i != ie; ++i)
        idxsteps[nd-i-1] = idxsteps[nd-i] * resshape[nd-i];
      for (int j = 0,je = nNnz; j != je; ++j) perm[j] = j;
      // Least significant digit radix sort: one stable counting sort per dimension from last to
      // first, so positions end in increasing row-major order and perm records where each nonzero
      // came from.
      for (int j = 0,je = nd; j != je; ++j) {
        int d = nd-j-1;
        for (int i = 0,ie = Dstack_max+1; i != ie; ++i) Hist[i] = 0;
        for (int k = 0,ke = nNnz; k < ke; ++k) 
          Hist[(int)(1 + rs_sp[k] / idxsteps[d] % resshape[d])]++;
        for (int i = 0,ie = Dstack_max; i != ie; ++i) 
          Hist[i+1] += Hist[i];
        for (int k = 0,ke = nNnz; k < ke; ++k) {
          long digit = rs_sp[perm[k]] / idxsteps[d] % resshape[d];
          perm_tmp[Hist[(int)digit]] = perm[k];
          Hist[(int) digit]++;
        }
        int[]/*DimT*/ swap = perm;
        perm = perm_tmp;
        perm_tmp = swap;
      }
      // Positions and parameter indexes are permuted together so each index stays with its
      // nonzero.
      long[] ssp =  new long[nNnz]/*long*/;
      int[]/*DimT*/ sidxs =  new int[nNnz]/*DimT*/;
      for (int i = 0,ie = nNnz; i < ie; ++i) {
        ssp[i] = rs_sp[perm[i]];
        sidxs [i] = rs_idxs[perm[i]];
      }
      return new ParameterImpl(p[0].GetModel(),resshape,ssp,sidxs);
    }
  }
}
