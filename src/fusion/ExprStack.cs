/*
 * Stacks several expressions along dimension Dim. It either concatenates along an existing axis
 * or, when Dim equals their dimension count, adds a trailing axis whose length is the number of
 * operands. Getshape checks at construction that the operands agree in dimension count and in
 * every extent except along Dim, and computes the result shape. Eval evaluates all operands onto
 * ws, pops their layouts, and writes one result to rs listing each operand element's nonzeros and
 * code atoms in the result's row-major order. Dense inputs are interleaved directly. Sparse inputs
 * get each element's result index computed and are then ordered by a radix sort that uses scratch
 * space on xs.
 */
using evnerel.fusion.Utils;

namespace evnerel.fusion
{
  public class ExprStack : BaseExpression
  {
    int Dim;
    Expression[] Exprs;

    /// <summary>
    /// Getshape runs through the base call before the body, so an empty or nonconforming list
    /// throws before anything is stored. The operand references are copied into a new array, so
    /// later changes to the caller's array do not reach this object.
    /// </summary>
    public ExprStack(Expression[] exprs, int dim) : base(Getshape(exprs, dim))
    {
      this.Exprs = new Expression[exprs.Length];
      for (int i = 0, nelem = exprs.Length; i < nelem; ++i)
        this.Exprs[i] = exprs[i];

      this.Dim = dim;
    }

    public override void Eval(WorkStack rs, WorkStack ws, WorkStack xs)
    {
      //
      // 1. Do the simple thing if numel(Exprs) = 1
      // 2. Check for conformal sizes.
      // 3. Compute the number of non-zero elements.  

      int nargs = Exprs.Length;

      // A single operand is its own result, so it is evaluated straight into rs with no copying.
      if (nargs == 1)
      {
        Exprs[0].Eval(rs, ws, xs);
        return;
      }

      // Evaluating in reverse leaves Exprs[0] on top of ws, so the pops below return operands in
      // index order 0, 1, 2 and so on.
      for (int i = 0; i < nargs; ++i)
        Exprs[nargs - 1 - i].Eval(ws, rs, xs);

      int[] arg_nd = new int[nargs];
      int[] arg_shape_base = new int[nargs];
      int[] arg_nelem = new int[nargs];
      int[] arg_nnz = new int[nargs];
      int[] arg_ncodeatom = new int[nargs];
      int[] arg_hassp = new int[nargs];
      int[] arg_ptr_base = new int[nargs];
      int[] arg_sp_base = new int[nargs];
      int[] arg_nidxs_base = new int[nargs];
      int[] arg_cof_base = new int[nargs];
      int[] arg_code_base = new int[nargs];
      int[] arg_codeptr_base = new int[nargs];
      int[] arg_cconst_base = new int[nargs];

      // Each Pop_expr replaces the layout exposed through ws's properties, so every operand's
      // offsets and counts are saved before the next pop.
      for (int i = 0; i < nargs; ++i)
      {
        ws.Pop_expr();

        arg_nd[i] = ws.Nd;
        arg_shape_base[i] = ws.Shape_base;
        arg_nelem[i] = ws.Nelem;
        arg_nnz[i] = ws.Nnz;
        arg_ncodeatom[i] = ws.Ncodeatom;
        arg_hassp[i] = ws.Hassp ? 1 : 0;
        arg_ptr_base[i] = ws.Ptr_base;
        arg_sp_base[i] = ws.Sp_base;
        arg_nidxs_base[i] = ws.Nidxs_base;
        arg_cof_base[i] = ws.Cof_base;
        arg_code_base[i] = ws.Code_base;
        arg_codeptr_base[i] = ws.Codeptr_base;
        arg_cconst_base[i] = ws.Cconst_base;
      }

      int[] ws_i32 = ws.I32;
      long[] ws_i64 = ws.I64;
      double[] ws_f64 = ws.F64;

      // 2. Check conformablility
      int arg_nd0 = arg_nd[0];
      int arg_shape_base0 = arg_shape_base[0];
      // The direct interleaving path below is used only when no operand has a sparsity pattern.
      bool dense = arg_hassp[0] == 0;
      bool mismatch = false;

      for (int i = 1; i < nargs; ++i)
      {
        mismatch = mismatch
                   || (!(Dim == i || arg_nd[i] == arg_nd0));
        if (!mismatch)
          for (int j = 0; j < Dim; ++j)
            mismatch = mismatch
                       || (!(ws_i32[arg_shape_base0 + j] == ws_i32[arg_shape_base[i] + j]));

        if (!mismatch)
          for (int j = Dim + 1; j < arg_nd0; ++j)
            mismatch = mismatch
                       || (!(ws_i32[arg_shape_base0 + j] == ws_i32[arg_shape_base[i] + j]));

        dense = dense && 0 == arg_hassp[i];
      }

      if (mismatch)
        throw new DimensionError("Mismatching expression dimensions");

      // Gives the result's extent along Dim: the sum of the operands' extents there, or the
      // operand count when Dim adds a new axis. Example: extents 1 and 2 give 3.
      int lastdim = 0;

      if (Dim < arg_nd0)
        for (int i = 0; i < nargs; ++i)
          lastdim += ws_i32[arg_shape_base[i] + Dim];
      else
        lastdim = nargs;

      // This must agree with the dimension count computed for the shape at construction.
      int rnd = Dim < arg_nd0 ? arg_nd0 : arg_nd0 + 1;
      if (rnd != GetND())
        throw new UnexpectedError("Internal: Mismatching dimensions");

      int rncodeatom = 0;
      int rnelem = 0;
      int rnnz = 0;
      bool has_code = false;

      for (int i = 0; i < nargs; ++i)
        has_code = has_code || arg_ncodeatom[i] > 0;
      for (int i = 0; i < nargs; ++i)
        rnnz += arg_nnz[i];
      for (int i = 0; i < nargs; ++i)
        rnelem += arg_nelem[i];
      // If any operand has code, every result nonzero needs a code range. Operands without code
      // therefore count one atom per nonzero, for the CONST placeholder written below.
      if (has_code)
        for (int i = 0; i < nargs; ++i)
          rncodeatom += arg_ncodeatom[i] > 0 ? arg_ncodeatom[i] : arg_nnz[i];

      // until_dim is the number of index combinations before Dim. blocks[i] is operand i's extent
      // along Dim (1 for a new axis), and block_begins[i] is where operand i starts along the
      // result's Dim. after_dim is the number of combinations after Dim.
      int until_dim = 1;
      for (int i = 0; i < Dim; ++i)
        until_dim *= ws_i32[arg_shape_base0 + i];

      int[] blocks = Dim < arg_nd0 ?
                        System.Array.ConvertAll(arg_shape_base, a => ws_i32[a + Dim]) :
                        System.Array.ConvertAll(arg_shape_base, a => 1);

      int[] block_begins = new int[nargs];
      block_begins[0] = 0;
      for (int i = 1; i < nargs; ++i)
        block_begins[i] = block_begins[i - 1] + blocks[i - 1];

      int since_dim = 0;
      for (int i = 0; i < nargs; ++i)
        since_dim += blocks[i];

      int after_dim = 1;
      for (int i = Dim + 1; i < arg_nd0; ++i)
        after_dim *= ws_i32[arg_shape_base0 + i];

      // 4. dense vs sparse
      if (dense)
      {
        rs.Alloc_expr(rnd, rnelem, rnnz, false, rncodeatom);

        int result_ptr_base = rs.Ptr_base;
        int result_shape_base = rs.Shape_base;
        int result_nidxs_base = rs.Nidxs_base;
        int result_cof_base = rs.Cof_base;
        int result_code_base = rs.Code_base;
        int result_codeptr_base = rs.Codeptr_base;
        int result_cconst_base = rs.Cconst_base;

        int[] rs_i32 = rs.I32;
        long[] rs_i64 = rs.I64;
        double[] rs_f64 = rs.F64;

        if (rncodeatom > 0)
          xs.Alloci32(rnelem + 1);

        int[] xs_i32 = xs.I32;

        // The shape is copied from the first operand with the Dim entry replaced by lastdim; when
        // Dim equals arg_nd0, this writes the new trailing extent.
        for (int i = 0; i < arg_nd0; ++i)
          rs_i32[result_shape_base + i] = ws_i32[arg_shape_base0 + i];
        rs_i32[result_shape_base + Dim] = lastdim;

        int ptr = 0;
        int ptr2 = 0;
        int ptr3 = 0;

        rs_i32[result_ptr_base + 0] = 0;

        if (rncodeatom > 0)
          rs_i32[result_codeptr_base] = 0;

        // Walks the result in row-major order: for each leading position, each operand's slice
        // along Dim in turn, then the trailing positions. Example: a of shape [2,1] and b of shape
        // [2,2] stacked on Dim 1 are emitted as a0, b0, b1, a1, b2, b3, forming shape [2,3].
        for (int i0 = 0, in0 = until_dim; i0 < in0; ++i0)
          for (int i1 = 0, in1 = nargs; i1 < in1; ++i1)
            for (int i2 = 0, in2 = blocks[i1]; i2 < in2; ++i2)
              for (int i3 = 0, in3 = after_dim; i3 < in3; ++i3)
              {
                // This is the row-major element index inside operand i1 for leading position i0,
                // position i2 along Dim and trailing position i3.
                int i = i0 * blocks[i1] * after_dim + i2 * after_dim + i3;
                int q = ws_i32[arg_ptr_base[i1] + i], qe = ws_i32[arg_ptr_base[i1] + i + 1];
                for (; q < qe; ++q)
                {
                  rs_i64[result_nidxs_base + ptr2] = ws_i64[arg_nidxs_base[i1] + q];
                  rs_f64[result_cof_base + ptr2] = ws_f64[arg_cof_base[i1] + q];
                  if (arg_ncodeatom[i1] > 0)
                  {
                    for (int j = ws_i32[arg_codeptr_base[i1] + q], je = ws_i32[arg_codeptr_base[i1] + q + 1]; j < je; ++j)
                    {
                      rs_i32[result_code_base + ptr] = ws_i32[arg_code_base[i1] + j];
                      rs_f64[result_cconst_base + ptr] = ws_f64[arg_cconst_base[i1] + j];
                      ++ptr;
                    }
                    rs_i32[result_codeptr_base + ptr2 + 1] = ptr;
                  }
                  else if (rncodeatom > 0)
                  {
                    // When an operand has no code but the result does, a single CONST atom with
                    // value 0 gives this nonzero its own code range, matching the count made
                    // above.
                    rs_i32[result_code_base + ptr] = (int)Opcode.CONST;
                    rs_f64[result_cconst_base + ptr++] = 0;
                    rs_i32[result_codeptr_base + ptr2 + 1] = ptr;
                  }
                  ++ptr2;
                }
                // ptr entry ptr3+1 holds the cumulative nonzero count through result element ptr3.
                rs_i32[result_ptr_base + ptr3 + 1] = ptr2;
                ++ptr3;
              }
      }
      else // have sp
      {
        // fullsize is the number of positions in the result shape. The result needs a sparsity
        // pattern only if fewer elements than that are present, for example 5 present out of 6.
        int fullsize = 1;
        for (int i = 0; i < Dim; ++i)
          fullsize *= ws_i32[arg_shape_base0 + i];
        fullsize *= lastdim;
        for (int i = Dim + 1; i < arg_nd0; ++i)
          fullsize *= ws_i32[arg_shape_base0 + i];

        bool rhassp = rnelem < fullsize;

        int rptr_base;
        int rnidxs_base;
        int rsp_base;
        int rcof_base;
        int rcode_base;
        int rcodeptr_base;
        int rcconst_base;

        rs.Alloc_expr(rnd, rnelem, rnnz, rhassp, rncodeatom);
        rptr_base = rs.Ptr_base;
        rnidxs_base = rs.Nidxs_base;
        // The build writes a linear index for every result element even when the result ends up
        // dense. In that case a temporary block of rnelem longs is pushed on rs and popped at the
        // end.
        rsp_base = rhassp ? rs.Sp_base : rs.Alloci64(rnelem);
        rcof_base = rs.Cof_base;
        rcode_base = rs.Code_base;
        rcodeptr_base = rs.Codeptr_base;
        rcconst_base = rs.Cconst_base;

        int result_shape_base = rs.Shape_base;
        for (int i = 0; i < arg_nd0; ++i)
          rs.I32[result_shape_base + i] = ws_i32[arg_shape_base0 + i];
        rs.I32[result_shape_base + Dim] = lastdim;

        int[] rs_i32 = rs.I32;
        long[] rs_i64 = rs.I64;
        double[] rs_f64 = rs.F64;

        // Stacking along the first axis gives each operand a contiguous range of result indices,
        // so concatenating the operands keeps elements sorted. Each index is shifted by offset,
        // the total size of the earlier operands; for shapes [2,3] and [1,3], the second operand
        // starts at 6.
        if (Dim == 0)
        {
          int ptr = 0;
          int ptr2 = 0;
          int ptr3 = 0;
          long offset = 0L;

          rs_i32[rptr_base] = 0;

          if (rncodeatom > 0)
            rs_i32[rcodeptr_base] = 0;

          for (int arg = 0; arg < nargs; ++arg)
          {
            for (int p = 0, pe = arg_nelem[arg]; p < pe; ++p)
            {
              for (int q = ws_i32[arg_ptr_base[arg] + p], qe = ws_i32[arg_ptr_base[arg] + p + 1]; q < qe; ++q)
              {
                rs_i64[rnidxs_base + ptr2] = ws_i64[arg_nidxs_base[arg] + q];
                rs_f64[rcof_base + ptr2] = ws_f64[arg_cof_base[arg] + q];
                if (arg_ncodeatom[arg] > 0)
                {
                  for (int j = ws_i32[arg_codeptr_base[arg] + q], je = ws_i32[arg_codeptr_base[arg] + q + 1]; j < je; ++j)
                  {
                    rs_i32[rcode_base + ptr] = ws_i32[arg_code_base[arg] + j];
                    rs_f64[rcconst_base + ptr] = ws_f64[arg_cconst_base[arg] + j];
                    ++ptr;
                  }
                  rs_i32[rcodeptr_base + ptr2 + 1] = ptr;
                }
                else if (rncodeatom > 0)
                {
                  rs_i32[rcode_base + ptr] = (int)Opcode.CONST;
                  rs_f64[rcconst_base + ptr++] = 0;
                  rs_i32[rcodeptr_base + ptr2 + 1] = ptr;
                }
                ++ptr2;
              }
              rs_i32[rptr_base + ptr3 + 1] = ptr2;
              // Sparse operands contribute their stored index and dense operands their position p,
              // both shifted into the result's index space.
              if (arg_hassp[arg] != 0)
                rs_i64[rsp_base + ptr3] = offset + ws_i64[arg_sp_base[arg] + p];
              else
                rs_i64[rsp_base + ptr3] = offset + p;
              ++ptr3;
            }

            long argsize = 1L;
            for (int i = 0; i < arg_nd0; ++i)
              argsize *= ws_i32[arg_shape_base[arg] + i];
            offset += argsize;
          }
        }
        else
        {
          // The count buffer is sized by the largest result extent plus one so that one buffer
          // serves the counting pass of every dimension.
          int maxextent = 0;
          for (int i = 0; i < rnd; ++i)
            maxextent = System.Math.Max(maxextent, rs_i32[result_shape_base + i]);

          // Scratch on xs holds each entry's key, its source operand and its element within that
          // operand, plus two index orderings swapped between passes and the counts.
          int temp_perm_key_base = xs.Alloci64(rnelem);
          int temp_perm_perm_base = xs.Alloci32(rnelem);
          int temp_perm_perm2_base = xs.Alloci32(rnelem);
          int temp_perm_idxptr_base = xs.Alloci32(rnelem);
          int temp_perm_idxptr2_base = xs.Alloci32(rnelem);
          int temp_perm_cnts_base = xs.Alloci32(maxextent + 1);

          int[] xs_i32 = xs.I32;
          long[] xs_i64 = xs.I64;

          int temp_perm_keys = 0;
          for (int i = 0; i < nargs; ++i)
          {
            // Splits an operand element's linear index into a leading part l0, a position l1 along
            // Dim and a trailing part l2. It then rebuilds the index with the result's Dim extent
            // and the operand's offset block_begins[i]. Example: for shapes [2,1] and [2,2] on Dim
            // 1, operand 1's element 3 gives l0=1, l1=1, l2=0 and key (1*3+1+1)*1+0 = 5, which is
            // row 1, column 2 of [2,3].
            int d = blocks[i];
            int f2 = d * after_dim;
            int f1 = after_dim;

            if (arg_hassp[i] != 0)
            {
              for (int j = 0, je = arg_nelem[i]; j < je; ++j)
              {
                long l0 = ws_i64[arg_sp_base[i] + j] / f2;
                long l1 = ws_i64[arg_sp_base[i] + j] / f1 % d;
                long l2 = ws_i64[arg_sp_base[i] + j] % after_dim;

                xs_i64[temp_perm_key_base + temp_perm_keys] = (l0 * lastdim + l1 + block_begins[i]) * after_dim + l2;
                xs_i32[temp_perm_perm_base + temp_perm_keys] = i;
                xs_i32[temp_perm_perm2_base + temp_perm_keys] = j;
                ++temp_perm_keys;
              }
            }
            else
            {
              // A dense operand stores every element, so position j is its own linear index.
              for (int j = 0, je = arg_nelem[i]; j < je; ++j)
              {
                long l0 = j / f2;
                long l1 = j / f1 % d;
                long l2 = j % after_dim;

                xs_i64[temp_perm_key_base + temp_perm_keys] = (l0 * lastdim + l1 + block_begins[i]) * after_dim + l2;
                xs_i32[temp_perm_perm_base + temp_perm_keys] = i;
                xs_i32[temp_perm_perm2_base + temp_perm_keys] = j;
                ++temp_perm_keys;
              }
            }
          }

          // These are the result's row-major strides; key / strides[dim] % extent extracts the
          // index along dim.
          long[] strides = new long[rnd];
          strides[rnd - 1] = 1L;
          for (int i = 1, n = rnd; i < n; ++i)
            strides[rnd - 1 - i] = strides[rnd - i] * rs_i32[result_shape_base + (rnd - i)];

          for (int p = 0; p < rnelem; ++p)
            xs_i32[temp_perm_idxptr_base + p] = p;

          // LSD radix sort: one stable counting sort per dimension, from the last dimension to the
          // first, keyed on that dimension's index. After every pass has run, the index buffer
          // lists entries in ascending key order.
          for (int d = 0; d < rnd; ++d)
          {
            int dim = rnd - 1 - d;
            int maxdim = rs_i32[result_shape_base + dim];

            for (int p = 0; p <= maxdim; ++p)
              xs_i32[temp_perm_cnts_base + p] = 0;

            for (int p = 0; p < rnelem; ++p)
            {
              int i = xs_i32[temp_perm_idxptr_base + p];

              long k = xs_i64[temp_perm_key_base + i] / strides[dim] % maxdim;
              // Counts are stored one slot higher, so after the prefix sum cnts[k] is the first
              // output slot for digit k.
              ++(xs_i32[(int)(temp_perm_cnts_base + k + 1)]);
            }

            for (int p = 0; p < maxdim; ++p)
            {
              xs_i32[temp_perm_cnts_base + p + 1] += xs_i32[temp_perm_cnts_base + p];
            }

            for (int p = 0; p < rnelem; ++p)
            {
              int i = xs_i32[temp_perm_idxptr_base + p];
              long k = xs_i64[temp_perm_key_base + i] / strides[dim] % maxdim;

              // Placing entries in their current scan order keeps each pass stable, which later
              // passes rely on to preserve the order earlier passes set.
              xs_i32[temp_perm_idxptr2_base + xs_i32[(int)(temp_perm_cnts_base + k)]] = i;
              ++(xs_i32[(int)(temp_perm_cnts_base + k)]);
            }

            // The buffers are swapped so that this pass's output becomes the next pass's input;
            // after the loop, temp_perm_idxptr_base names the final order.
            int tmp = temp_perm_idxptr_base;
            temp_perm_idxptr_base = temp_perm_idxptr2_base;
            temp_perm_idxptr2_base = tmp;
          }

          int ptr = 0;
          int ptr2 = 0;

          rs_i32[rptr_base] = 0;

          if (rncodeatom > 0)
            rs_i32[rcodeptr_base] = 0;

          // Copies nonzeros in sorted key order, and records each element's key as its linear
          // index in sp.
          for (int ip = 0; ip < rnelem; ++ip)
          {
            int pp = xs_i32[temp_perm_idxptr_base + ip];

            int arg = xs_i32[temp_perm_perm_base + pp];
            int p = xs_i32[temp_perm_perm2_base + pp];

            int qb = ws_i32[arg_ptr_base[arg] + p], qe = ws_i32[arg_ptr_base[arg] + p + 1];

            for (int q = qb; q < qe; ++q)
            {
              rs_i64[rnidxs_base + ptr2] = ws_i64[arg_nidxs_base[arg] + q];
              rs_f64[rcof_base + ptr2] = ws_f64[arg_cof_base[arg] + q];
              if (arg_ncodeatom[arg] > 0)
              {
                for (int j = ws_i32[arg_codeptr_base[arg] + q], je = ws_i32[arg_codeptr_base[arg] + q + 1]; j < je; ++j)
                {
                  rs_i32[rcode_base + ptr] = ws_i32[arg_code_base[arg] + j];
                  rs_f64[rcconst_base + ptr] = ws_f64[arg_cconst_base[arg] + j];
                  ++ptr;
                }
                rs_i32[rcodeptr_base + ptr2 + 1] = ptr;
              }
              else if (rncodeatom > 0)
              {
                rs_i32[rcode_base + ptr] = (int)Opcode.CONST;
                rs_f64[rcconst_base + ptr++] = 0;
                rs_i32[rcodeptr_base + ptr2 + 1] = ptr;
              }
              ++ptr2;
            }
            rs_i32[rptr_base + ip + 1] = ptr2;
            rs_i64[rsp_base + ip] = xs_i64[temp_perm_key_base + pp];
          }
        }

        // For a dense result this releases the temporary index block pushed on rs right after the
        // result was allocated.
        if (!rhassp)
          rs.Popi64(rnelem);
      }
    }

    /// <summary>
    /// When dim equals the dimension count, a trailing axis of length es.Length is added; otherwise
    /// the extents along dim are summed. Example: [2,1] and [2,2] with dim 1 give [2,3], while two
    /// [2,3] with dim 2 give [2,3,2]. An empty list throws, and a single expression returns its own
    /// shape unchecked.
    /// </summary>
    private static int[] Getshape(Expression[] es, int dim)
    {
      if (es.Length == 0)
        throw new LengthError("Cannot stack empty list");
      else if (es.Length == 1)
        return es[0].GetShape();
      else
      {
        int[][] shapes = new int[es.Length][];
        for (int i = 0, n = es.Length; i < n; ++i)
          shapes[i] = es[i].GetShape();

        int[] fstshape = shapes[0];
        int nd = fstshape.Length;

        for (int i = 1, n = shapes.Length; i < n; ++i)
        {
          if (nd != shapes[i].Length)
            throw new DimensionError("Mismatching expression dimensions");

          for (int j = 0; j < dim; ++j)
            if (fstshape[j] != shapes[i][j])
              throw new DimensionError("mismatching expression dimensions");

          for (int j = dim + 1; j < nd; ++j)
            if (fstshape[j] != shapes[i][j])
              throw new DimensionError("mismatching expression dimensions");
        }

        if (dim == nd)
        {
          int[] tmp = new int[nd + 1];
          for (int i = 0; i < nd; ++i)
            tmp[i] = fstshape[i];
          tmp[nd] = shapes.Length;
          return tmp;
        }
        else
        {
          int[] tmp = fstshape;
          for (int i = 1, n = shapes.Length; i < n; ++i)
            tmp[dim] += shapes[i][dim];
          return tmp;
        }
      }
    }

    /// <summary>
    /// Exprs[0] always exists here because Getshape rejects an empty list at construction.
    /// </summary>
    public override string ToString()
    {
      evnerel.fusion.Utils.StringBuffer sb = new Utils.StringBuffer();
      sb.A("ExprStack(dim=").A(Dim).A(",[").A(Exprs[0].ToString());
      for (int i = 1, s = Exprs.Length; i < s; ++i)
        sb.A(",").A(Exprs[i].ToString());
      sb.A("])");
      return sb.ToString();
    }

  }
}
