/*
 * Builds an optimization model on top of a native task held by BaseModel. Variables, cones,
 * semidefinite matrix variables, constraints, parameters and an objective are translated into
 * blocks of native task indices, using LinkedBlocks allocators and parallel per-index and
 * per-block arrays. Each Variable or Constraint call validates shapes, evaluates expressions onto
 * a work stack, reserves native rows or columns through the *_alloc helpers, and writes bounds,
 * rows and cones through Task_* calls. Coefficients that depend on parameters are kept as small
 * stack programs per nonzero; Flush_parameters evaluates them into task coefficients, and Solve
 * and WriteTask run it before handing the task over. Initial values are buffered and pushed by
 * FlushSolutions, and results are read back from a solution cache chosen by Solutionptr and
 * checked against Acceptable_sol.
 */
using System;

namespace evnerel.fusion
{
  
  public class Model : evnerel.fusion.BaseModel
  {
    /// <summary>
    /// Three scratch stacks reused across calls. Constraint builders evaluate into Rs with Ws and
    /// Xs as helpers, Update and UpdateObjective evaluate into Ws, and Xs also hosts the value
    /// stack of Evaluate_parameterized. Builders call Pop_expr right after evaluating and read the
    /// fields they need before the stack is reused.
    /// </summary>
    private  WorkStack      Xs;  
    private  WorkStack      Ws;  
    private  WorkStack      Rs;  

    // Information for the constraint blocks
    private evnerel.fusion.Utils.StringIntMap Con_map;
    /// <summary>
    /// Constraint objects indexed by Natconmap block id; Con_map maps a name to that id. Slots for
    /// ids that were never filled are null, and GetConstraint by index returns whatever is stored
    /// there.
    /// </summary>
    private evnerel.fusion.ModelConstraint[]   Cons;

    // Native constraint parameterized part storage management
    private double[] Natconmap_objcconst;
    /// <summary>
    /// Parameterized objective code, laid out like the constraint code arrays below but for a
    /// single row. All four stay null when the objective has no parameterized terms;
    /// Flush_parameters and UpdateObjective test for that.
    /// </summary>
    private int[]    Natconmap_objcode;
    private int[]    Natconmap_objcodeptr;
    private long[]   Natconmap_objcodenidx;
    /// <summary>
    /// Shared store for parameterized constraint coefficients. Each stored nonzero e has a target
    /// native variable Natconmap_codenidx[e] and a program of atoms from Natconmap_codeptr[e] up to
    /// Natconmap_codeptr[e+1] in Natconmap_code, with operands at the same positions in
    /// Natconmap_cconst. The store only grows: rewriting a row appends new entries and moves that
    /// row's pointers.
    /// </summary>
    double[]         Natconmap_cconst;
    int[]            Natconmap_code;
    int[]            Natconmap_codeptr;
    long[]           Natconmap_codenidx;
    /// <summary>
    /// Per native constraint row, the half-open range [Natconmap_coderowptrb,
    /// Natconmap_coderowptre) of stored nonzeros in the code store. An empty range means the row
    /// has no parameterized coefficients.
    /// </summary>
    int[]            Natconmap_coderowptre;
    int[]            Natconmap_coderowptrb;
    /// <summary>
    /// Next free atom slot and next free nonzero slot in the code store; only Natconmap_codealloc
    /// advances them.
    /// </summary>
    int              Natconmap_codeatomtop;
    int              Natconmap_codenztop;
    /// <summary>
    /// Total length of all row ranges. Flush_parameters sizes its batch by it, and
    /// RemoveVariableBlock refuses to run while it is positive.
    /// </summary>
    int              Natconmap_numparameterized;

    // parameters
    double[]              Param_value;
    /// <summary>
    /// Number of parameter value slots handed out. Param_value may be longer; the part beyond
    /// Param_num is spare capacity.
    /// </summary>
    int                   Param_num;
    evnerel.fusion.Utils.StringIntMap Par_map;
    /// <summary>
    /// Named parameters only, in creation order; Par_map maps a name to its position here.
    /// </summary>
    int         Numparameter;
    Parameter[] Parameters;

    // Native constraints
    int[]           Natconmap_type;
    /// <summary>
    /// Per native constraint index; -1 marks a free or released index. The builders store either
    /// the block id or the position within the block here, depending on the constraint kind.
    /// </summary>
    int[]           Natconmap_idx;
    /// <summary>
    /// Encodes what a constraint row is tied to. 0 means a plain row, s &gt; 0 means the row
    /// carries slack variable s-1 (conic constraints), and s &lt; 0 means the row equals
    /// semidefinite element -(s+1). GetConstraintDuals, GetConstraintValues and Update decode it;
    /// for example -5 names element 4.
    /// </summary>
    long[]          Natconmap_slackidx;
    /// <summary>
    /// Per native constraint index, the owning block id; it is reset to -1 when the block is
    /// removed.
    /// </summary>
    int[]           Natconmap_blockid;
    /// <summary>
    /// Allocator of native constraint index ranges. Its block ids also index Cons and
    /// Natconmap_type.
    /// </summary>
    LinkedBlocks    Natconmap;


    // Information about initial solution
    bool[]  Initsol_xx_flag;
    /// <summary>
    /// Buffered user-supplied primal values by native variable index, with Initsol_xx_flag marking
    /// which entries were set. Both stay null until the first SetSolution_xx, and Flush_initsol
    /// applies them.
    /// </summary>
    double[] Initsol_xx;
    /// <summary>
    /// Maps a variable name to a Vars index v when v &gt;= 0, or to Barvars index -(v+1) when the
    /// stored value is negative.
    /// </summary>
    evnerel.fusion.Utils.StringIntMap  Var_map;
    /// <summary>
    /// Semidefinite variable objects indexed by Natbarvarmap block id.
    /// </summary>
    evnerel.fusion.ModelVariable[] Barvars;

    /// <summary>
    /// Per semidefinite block b, Natbarvarmap_ptr[b] is the first task barvar index of the block
    /// and Natbarvarmap_num[b] is how many barvars it holds. The ptr array has one extra entry so
    /// that ptr[b+1] = ptr[b] + num[b].
    /// </summary>
    int[]   Natbarvarmap_ptr;
    int[]   Natbarvarmap_num;
    /// <summary>
    /// Number of semidefinite blocks allocated so far, which is also the id the next block
    /// receives.
    /// </summary>
    int     Natbarvarmap_nblock;


    // mapping Barvar -> Natbar
    int[]   Natbarvar_dim;
    /// <summary>
    /// Natbarvar_ptr[v] is the first element index of barvar v in the element tables. A barvar of
    /// dimension d spans d(d+1)/2 elements, so ptr[v+1] = ptr[v] + d(d+1)/2.
    /// </summary>
    long[]  Natbarvar_ptr;
    /// <summary>
    /// Count of element slots already used in the element tables.
    /// </summary>
    int     Natbarvar_numbarvarelm;
    /// <summary>
    /// Per semidefinite element: its barvar index (Natbarvar_idx) and its lower-triangle row i and
    /// column j, with i &gt;= j. A negative native index -(e+1) in an expression points to entry e
    /// of these tables.
    /// </summary>
    int[]   Natbarvar_j;
    int[]   Natbarvar_i;
    int[]   Natbarvar_idx;


    // Native vars
    int[]                  Natvarmap_type;
    /// <summary>
    /// Per cone block, the size of each cone in it; set to 0 when the block is removed.
    /// </summary>
    int[]                  Natconemap_dim;
    LinkedBlocks           Natconemap;
    /// <summary>
    /// Variable objects indexed by Natvarmap block id. Unused ids hold null, and so do slack blocks
    /// created by conic constraints.
    /// </summary>
    evnerel.fusion.ModelVariable[]        Vars;

    // Fixed variable id
    int                    Bfixidx;

    // Native variables
    int[]   Natvarmap_idx;
    /// <summary>
    /// Per native variable index, Natvarmap_blockid and Natvarmap_idx are -1 when the index is
    /// free. Natvarmap is the range allocator whose block ids index Vars and Natvarmap_type.
    /// </summary>
    int[]   Natvarmap_blockid;
    LinkedBlocks    Natvarmap;

    // Solutions
    // The solution from which variables are read
    evnerel.fusion.SolutionType         Solutionptr;
    /// <summary>
    /// Minimum status a solution must have before Get_sol_cache hands out its values, unless
    /// nothrow is set.
    /// </summary>
    evnerel.fusion.AccSolutionStatus    Acceptable_sol;
    private string                    Model_name;
    
    static public string GetVersion()
    {
        return BaseModel.Env_getversion();
    }

    /// <summary>
    /// Returns sb unchanged; shape and idxs are not used here.
    /// </summary>
    protected internal virtual evnerel.fusion.Utils.StringBuffer FormstConstr(evnerel.fusion.Utils.StringBuffer sb, int[] shape, int[] idxs)
    {
        return sb;
    }

    /// <summary>
    /// Forwards name formatting for a range of native constraints to the task layer; Varnames and
    /// Varname do the same for variables.
    /// </summary>
    protected internal virtual void Connames(int [] nidxs, string format, int [] shape, long [] sp)
    {
        Task_format_con_names(nidxs,format,shape,sp);
    }

    protected internal virtual void Varnames(int [] nidxs, string format, int [] shape, long [] sp)
    {
        Task_format_var_names(nidxs,format,shape,sp);
    }

    protected internal virtual void Varname(int nidx, string name)
    {
        Task_var_name(nidx,name);
    }


    /// <summary>
    /// Fills res with the consecutive task barvar indices of block varid, so res needs at least
    /// Natbarvarmap_num[varid] slots. For example, ptr 4 and num 3 give 4, 5, 6.
    /// </summary>
    private void Natbarvarmap_get(int varid, int[] res)
    {
      int sdvarid = Natbarvarmap_ptr[varid];
      int anum = Natbarvarmap_num[varid];
      for (int i = 0; i < anum; ++i)
        res[i] = sdvarid + i;
    }

    /// <summary>
    /// Fills res with the element indices of every barvar in block varid. It takes the dimension of
    /// the block's first barvar for all of them and counts up from that barvar's first element, so
    /// the barvars must lie back to back. For example, 2 barvars of dimension 3 starting at element
    /// 10 give 10..21.
    /// </summary>
    private void Natbarvar_get(int varid, long[] res)
    {
      int sdvarid = Natbarvarmap_ptr[varid];
      int anum = Natbarvarmap_num[varid];
      int adim = Natbarvar_dim[Natbarvarmap_ptr[varid]];
      int numelem = anum * adim * (adim + 1) / 2;
      long basesdelmidx = Natbarvar_ptr[sdvarid];
      for (int i = 0; i < numelem; ++i)
        res[i] = basesdelmidx + i;
    }

    /// <summary>
    /// Appends n semidefinite barvars of dimension dim as one block and returns its id. It grows
    /// the element tables, the per-block arrays and the per-barvar arrays as needed, and registers
    /// the barvars with the task. It then fills the element tables and chains Natbarvar_ptr.
    /// </summary>
    private int Natbarvarmap_alloc(int n, int dim)
    {
      int curcapacity = Natbarvar_idx.Length;
      int curdim = Task_numbarvar();
      // Elements per barvar, the lower triangle; dim 3 gives 6.
      int delta = dim * (dim + 1) / 2;
      int deltaelem = n * delta;
      // Grows the three element tables by at least the current capacity, so repeated small
      // allocations double them. Example: capacity 0 with n 1 and dim 2 gives deltaelem 3 and a
      // new length of 3.
      if (Natbarvar_numbarvarelm + deltaelem >= curcapacity)
      {
        if (deltaelem < curcapacity) deltaelem = curcapacity;
        Natbarvar_idx = CommonTools.Resize(Natbarvar_idx, curcapacity + deltaelem);
        Natbarvar_i = CommonTools.Resize(Natbarvar_i, curcapacity + deltaelem);
        Natbarvar_j = CommonTools.Resize(Natbarvar_j, curcapacity + deltaelem);
      }
      // Needs room for the new entry in Natbarvarmap_num and for ptr[nblock+1]. Capacity doubles,
      // starting from 32, and Barvars grows along with it so that every block id can hold its
      // object.
      if (Natbarvarmap_nblock + 1 >= Natbarvarmap_num.Length)
      {
        int newlength = (Natbarvarmap_num.Length > 0)? 2 * Natbarvarmap_num.Length : 32;
        Natbarvarmap_num = CommonTools.Resize(Natbarvarmap_num, newlength);
        Natbarvarmap_ptr = CommonTools.Resize(Natbarvarmap_ptr, newlength + 1);
        evnerel.fusion.ModelVariable[] newbarvars = new evnerel.fusion.ModelVariable[newlength];
        for (int i = 0; i < Barvars.Length; ++i)
          newbarvars[i] = Barvars[i];
        Barvars = newbarvars;
      }

      // Natbarvar_dim must hold one entry per task barvar, including the n new ones.
      if (curdim + n > Natbarvar_dim.Length)
      {
        int newlength = (curdim + n < 2 * Natbarvar_dim.Length)? 2 * Natbarvar_dim.Length : curdim +n;
        Natbarvar_dim = CommonTools.Resize(Natbarvar_dim, newlength);
      }

      // Natbarvar_ptr needs curdim+n+1 entries because of the chained end pointer. Growing from
      // length 0 with n=2 gives a length of 0+2+1 = 3.
      if (curdim + n >= Natbarvar_ptr.Length)
      {
        int newlength = (n > Natbarvar_ptr.Length)? n : Natbarvar_ptr.Length;
        Natbarvar_ptr = CommonTools.Resize(Natbarvar_ptr,newlength + 1 + Natbarvar_ptr.Length);
      }

      for (int i = 0; i < n; ++i)
        Natbarvar_dim[curdim+i] = dim;

      // Records the block size and its end pointer before Task_append_barvar, so
      // Natbarvarmap_ptr[nblock] gives the first new barvar V0.
      Natbarvarmap_num[Natbarvarmap_nblock] = n;
      Natbarvarmap_ptr[Natbarvarmap_nblock+1] = Natbarvarmap_ptr[Natbarvarmap_nblock] + n;
      Task_append_barvar(dim,n);
      int V0 = Natbarvarmap_ptr[Natbarvarmap_nblock];
      // N0 is the first element of barvar curdim; the elements of barvar V0+k begin at N0 +
      // k*delta.
      long N0 = Natbarvar_ptr[curdim];
      // Walks the lower triangle column by column. For dim 2, offsets 0, 1, 2 get (i,j) = (0,0),
      // (1,0), (1,1), and each offset is written for all n barvars, delta apart.
      for (int j = 0; j < dim; ++j)
        for (int i = j; i < dim; ++i,++N0)
        {
          for (int k = 0; k<n;++k)
          {
            Natbarvar_idx[(int)(N0+k*delta)] = V0+k;
            Natbarvar_i[(int)(N0+k*delta)] = i;
            Natbarvar_j[(int)(N0+k*delta)] = j;
          }
        }
      // Chains the start pointers; start 0 with delta 3 and n=2 gives 0, 3, 6.
      for (int k=0; k<n; ++k)
      {
        Natbarvar_ptr[V0+k+1] = Natbarvar_ptr[V0+k] + delta;
      }
      Natbarvarmap_nblock++;
      Natbarvar_numbarvarelm += n*delta;
      return Natbarvarmap_nblock-1;
    }

    /// <summary>
    /// Reserves n native variable indices as a new block and returns its id. Per-index arrays grow
    /// to the allocator capacity, with new Natvarmap_idx slots set to -1. Per-block arrays grow to
    /// the block count, and the task gets extra columns when the block reaches past its current
    /// column count.
    /// </summary>
    private int Natvarmap_alloc(int n)
    {
      int B = Natvarmap.Alloc(n);
      int new_numvar = Natvarmap.Maxidx(B) + 1;
      int capacity = Natvarmap.Capacity();
      int new_num_block = Natvarmap.Numblocks();
      if (Natvarmap_idx.Length < capacity)
      {
        int oldlen = Natvarmap_idx.Length;
        Natvarmap_idx = CommonTools.Resize(Natvarmap_idx,capacity);
        for (int i = oldlen; i < capacity; ++i) Natvarmap_idx[i] = -1;
        Natvarmap_blockid = CommonTools.Resize(Natvarmap_blockid, capacity);
      }
      if (Vars.Length < new_num_block)
      {
        Natvarmap_type = CommonTools.Resize(Natvarmap_type,new_num_block);
        evnerel.fusion.ModelVariable[] newvars = new evnerel.fusion.ModelVariable[new_num_block];
        for (int i = 0; i < Vars.Length; ++i)
          newvars[i] = Vars[i];
        for (int i = Vars.Length; i < newvars.Length; ++i)
          newvars[i] = null;
        Vars = newvars;
      }
      // Columns are appended only for indices beyond the current end; a block ending at index 9 on
      // a task with 8 columns appends 2.
      if (Task_numvar() < new_numvar)
        Task_append_var(new_numvar - Task_numvar());
      return B;
    }


    /// <summary>
    /// Reserves nnz nonzero slots and ncodeatom atom slots at the top of the code store and
    /// advances both tops. Callers must read Natconmap_codenztop and Natconmap_codeatomtop before
    /// calling, because those old tops are where they write.
    /// </summary>
    void Natconmap_codealloc(int nnz, int ncodeatom)
    {
      int nnzneeded = nnz + Natconmap_codenztop;
      int natomneeded = ncodeatom + Natconmap_codeatomtop;


      // Natconmap_codeptr needs one more entry than Natconmap_codenidx, because entry e+1 ends
      // nonzero e. Growth takes at least double the current length; a length of 1024 that needs
      // 1100 grows to 2048.
      if (nnzneeded + 1 > Natconmap_codeptr.Length || nnzneeded > Natconmap_codenidx.Length)
      {
        if (nnzneeded < 2*Natconmap_codenidx.Length)
          nnzneeded = 2*Natconmap_codenidx.Length;

        long[] oldnidx = Natconmap_codenidx;
        int[] oldptr = Natconmap_codeptr;
        Natconmap_codenidx = new long[nnzneeded];
        Array.Copy(oldnidx,0,Natconmap_codenidx,0,oldnidx.Length);
        Natconmap_codeptr = new int[nnzneeded+1];
        Array.Copy(oldptr,0, Natconmap_codeptr, 0, oldptr.Length);

      }

      // Same rule for atoms: Natconmap_cconst keeps one extra slot, and the code arrays grow to at
      // least twice their length.
      if (natomneeded + 1 > Natconmap_cconst.Length || natomneeded > Natconmap_code.Length)
      {
        if (natomneeded < 2*Natconmap_code.Length)
          natomneeded = 2 * Natconmap_code.Length;

        int[] oldcode = Natconmap_code;
        double[] oldconst = Natconmap_cconst;
        Natconmap_code = new int[natomneeded];
        Array.Copy(oldcode,0,Natconmap_code,0,oldcode.Length);
        Natconmap_cconst = new double[natomneeded+1];
        Array.Copy(oldconst,0,Natconmap_cconst,0,oldconst.Length);

      }
      Natconmap_codenztop += nnz;
      Natconmap_codeatomtop += ncodeatom;
    }

    /// <summary>
    /// Reserves n native constraint indices as a block and returns its id. Per-index arrays grow as
    /// in Natvarmap_alloc, with new Natconmap_idx slots set to -1, and so do per-block arrays and
    /// task rows.
    /// </summary>
    private int Natconmap_alloc(int n)
    {
      int B = Natconmap.Alloc(n);
      int new_numcon = Natconmap.Maxidx(B) + 1;
      int capacity = Natconmap.Capacity();
      int new_num_block = Natconmap.Numblocks();
      if (Natconmap_idx.Length < capacity)
      {
        int oldlen = Natconmap_idx.Length;
        Natconmap_idx = CommonTools.Resize(Natconmap_idx, capacity);
        for (int i = oldlen; i < capacity; ++i)
          Natconmap_idx[i] = -1;
        Natconmap_blockid = CommonTools.Resize(Natconmap_blockid, capacity);
        Natconmap_slackidx = CommonTools.Resize(Natconmap_slackidx, capacity);
        Natconmap_coderowptrb = CommonTools.Resize(Natconmap_coderowptrb, capacity);
        Natconmap_coderowptre = CommonTools.Resize(Natconmap_coderowptre, capacity);
      }
      if (Cons.Length < new_num_block)
      {
        Natconmap_type = CommonTools.Resize(Natconmap_type, new_num_block);
        evnerel.fusion.ModelConstraint[] newcons = new evnerel.fusion.ModelConstraint[new_num_block];
        for (int i = 0; i < Cons.Length; ++i)
          newcons[i] = Cons[i];
        for (int i = Cons.Length; i < new_num_block; ++i)
          newcons[i] = null;
        Cons = newcons;
      }
      if (new_numcon > Task_numcon())
        Task_append_con(new_numcon - Task_numcon());
      return B;
    }

    /// <summary>
    /// Reserves n native cone indices as a block and appends empty cones to the task when the block
    /// reaches past the current count. Natconemap_dim is then resized to the block count.
    /// </summary>
    private int Natconemap_alloc(int n)
    {
      int B = Natconemap.Alloc(n);
      int new_numcone = Natconemap.Maxidx(B) + 1;
      if (new_numcone > Task_numcone())
        Task_append_zerocones(new_numcone - Task_numcone());
      Natconemap_dim = CommonTools.Resize(Natconemap_dim, Natconemap.Numblocks());
      return B;
    }

    /// <summary>
    /// Reads parameter values by slot index; each index must be below the length of Param_value.
    /// </summary>
    protected internal virtual double[] GetParameterValue(int[] idxs)
    {
      double[] ret = new double[idxs.Length];
      for (int i = 0; i < idxs.Length; ++i)
        ret[i] = this.Param_value[idxs[i]];
      return ret;
    }

    /// <summary>
    /// Writes values into parameter slots; vals must be at least as long as idxs. Nothing reaches
    /// the task until Flush_parameters runs.
    /// </summary>
    protected internal virtual void SetParameterValue(int[] idxs, double[] vals)
    {
      for (int i = 0; i < idxs.Length; ++i)
        Param_value[idxs[i]] = vals[i];
    }

    /// <summary>
    /// Deep copy through the private copy constructor.
    /// </summary>
    public virtual evnerel.fusion.Model Clone()
    {
      return new Model(this);
    }


    /// <summary>
    /// Marks the listed native variables continuous. Indices of 0 and below are dropped, so
    /// negative (semidefinite) entries and index 0 are skipped; {3,-2,0,7} sends {3,7}.
    /// </summary>
    protected internal virtual void Make_continuous( long[] idxs )
    {
        int cnt = 0;
        for (int i = 0, ic = idxs.Length ; i < ic ; ++i)
            if (idxs[i] > 0) 
                ++cnt;

        int[] idx = new int[cnt];
        cnt = 0;
        for (int i = 0, ic = idxs.Length ; i < ic ; ++i)
            if (idxs[i] > 0) 
            {
                idx[cnt] = (int) idxs[i];
                ++cnt;
            }

        this.Task_var_putcontlist( idx );
    }

    /// <summary>
    /// Filters the same way as Make_continuous, then marks the remaining native variables integer.
    /// </summary>
    protected internal virtual void Make_integer( long[] idxs )
    {
        int cnt = 0;
        for (int i = 0, ic = idxs.Length ; i < ic ; ++i)
            if (idxs[i] > 0)
                ++cnt;

        int[] idx = new int[cnt];
        cnt = 0;
        for (int i = 0, ic = idxs.Length ; i < ic ; ++i)
            if (idxs[i] > 0)
            {
                idx[cnt] = (int) idxs[i];
                ++cnt;
            }

        this.Task_var_putintlist( idx );
    
    }

    /// <summary>
    /// These license settings apply to the environment, not to one model; they forward to BaseModel
    /// statics.
    /// </summary>
    public static void Putlicensewait(bool wait)
    {
        BaseModel.Env_putlicensewait(wait);        
    }

    public static void Putlicensepath(string licfile)
    {
        BaseModel.Env_putlicensepath(licfile);        
    }

     public static void Putlicensecode(int [] code)
    {
        BaseModel.Env_putlicensecode(code);        
    }


    /// <summary>
    /// Drops the model's references to variable, constraint and parameter objects before the base
    /// class disposes of the task.
    /// </summary>
    public override void Dispose()
    {
      for (int i = 0, ic = Vars.Length; i < ic; ++i)
        Vars[i] = null;
      for (int i = 0, ic = Cons.Length; i < ic; ++i)
        Cons[i] = null;
      for (int i = 0, ic = Barvars.Length; i < ic; ++i)
        Barvars[i] = null;
      if (Parameters != null)
        for (int i = 0, ic = Parameters.Length; i < ic; ++i)
          Parameters[i] = null;

      base.Dispose();
    }

    ///////// Constructors

    private Model(evnerel.fusion.Model m)
      : base(m)
    {
        /* New  work stacks */
        Xs = new WorkStack();
        // The copy gets its own work stacks, so no scratch data is shared with the source model.
        Ws = new WorkStack();
        Rs = new WorkStack();

        /* Basic properties */
        Model_name = m.Model_name;
        Acceptable_sol = m.Acceptable_sol;
        Solutionptr = m.Solutionptr;

        /* Variables */ 
        Natvarmap_blockid = evnerel.fusion.Utils.Tools.Arraycopy(m.Natvarmap_blockid);
        // Each array is taken through Tools.Arraycopy and each allocator through the LinkedBlocks
        // copy constructor. Later allocations in either model therefore do not move the other's
        // bookkeeping.
        Natvarmap_idx = evnerel.fusion.Utils.Tools.Arraycopy(m.Natvarmap_idx);
        Natvarmap_type = evnerel.fusion.Utils.Tools.Arraycopy(m.Natvarmap_type);
        Natvarmap = new LinkedBlocks(m.Natvarmap);
        // Variable objects are cloned against this model and null slots stay null, so block ids
        // keep pointing at the same positions as in the source.
        Vars = new evnerel.fusion.ModelVariable[m.Vars.Length];
        for (int i = 0; i < m.Vars.Length; ++i)
          Vars[i] = (m.Vars[i] != null) ? m.Vars[i].Clone(this) : null;
        Natconemap = new LinkedBlocks(m.Natconemap);
        Natconemap_dim = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconemap_dim);
        Natbarvar_numbarvarelm = m.Natbarvar_numbarvarelm;
        Natbarvar_ptr = evnerel.fusion.Utils.Tools.Arraycopy(m.Natbarvar_ptr);
        Natbarvar_i = evnerel.fusion.Utils.Tools.Arraycopy(m.Natbarvar_i);
        Natbarvar_j = evnerel.fusion.Utils.Tools.Arraycopy(m.Natbarvar_j);
        Natbarvar_idx = evnerel.fusion.Utils.Tools.Arraycopy(m.Natbarvar_idx);
        Natbarvarmap_nblock = m.Natbarvarmap_nblock;
        Natbarvar_dim = evnerel.fusion.Utils.Tools.Arraycopy(m.Natbarvar_dim);
        Natbarvarmap_num = evnerel.fusion.Utils.Tools.Arraycopy(m.Natbarvarmap_num);
        Natbarvarmap_ptr = evnerel.fusion.Utils.Tools.Arraycopy(m.Natbarvarmap_ptr);
        Barvars = new evnerel.fusion.ModelVariable[m.Barvars.Length];
        for (int i = 0; i < m.Barvars.Length; ++i)
          Barvars[i] = (m.Barvars[i] != null) ? m.Barvars[i].Clone(this) : null;

        // Hashmaps are cloned as well
        Var_map = m.Var_map.Clone();

        /* Constraints */
        Natconmap_blockid = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_blockid);
        Natconmap_slackidx = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_slackidx);
        Natconmap_idx = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_idx);
        Natconmap_type = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_type);
        Natconmap = new LinkedBlocks(m.Natconmap);
        Cons = new evnerel.fusion.ModelConstraint[m.Cons.Length];
        for (int i = 0; i < m.Cons.Length; ++i)
          Cons[i] = (m.Cons[i] != null) ? m.Cons[i].Clone(this) : null;

        // hash maps are cloned as well
        Con_map = m.Con_map.Clone();

        /* Parameters */
        Numparameter = m.Numparameter;
        if (m.Parameters == null)
          Parameters = null;
        else
        {
          Parameters = new Parameter[m.Parameters.Length];
          for (int i = 0; i < m.Parameters.Length; ++i)
            Parameters[i] = (m.Parameters[i] != null) ? m.Parameters[i].Clone(this) : null;
        }
        // hash maps are cloned as well
        Par_map = m.Par_map.Clone();

        Param_num = m.Param_num;
        // Param_value may still be null when the source never created a parameter.
        Param_value = (m.Param_value != null) ? evnerel.fusion.Utils.Tools.Arraycopy(m.Param_value) : null;
        Natconmap_codenztop = m.Natconmap_codenztop;
        Natconmap_codeatomtop = m.Natconmap_codeatomtop;
        Natconmap_numparameterized = m.Natconmap_numparameterized;
        Natconmap_coderowptrb = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_coderowptrb);
        Natconmap_coderowptre = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_coderowptre);
        Natconmap_codenidx = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_codenidx);
        Natconmap_codeptr = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_codeptr);
        Natconmap_code = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_code);
        Natconmap_cconst = evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_cconst);
        // The objective code arrays stay null when the source objective is not parameterized.
        Natconmap_objcodenidx = (m.Natconmap_objcodenidx != null) ? evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_objcodenidx) : null;
        Natconmap_objcodeptr = (m.Natconmap_objcodeptr != null) ? evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_objcodeptr) : null;
        Natconmap_objcode = (m.Natconmap_objcode != null) ? evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_objcode) : null;
        Natconmap_objcconst = (m.Natconmap_objcconst != null) ? evnerel.fusion.Utils.Tools.Arraycopy(m.Natconmap_objcconst) : null;

        /* Initial solution*/
        Initsol_xx = null;
        // Buffered initial values are not carried over; the copy starts without any.
        Initsol_xx_flag = null;
        Bfixidx = m.Bfixidx;
    }


    /// <summary>
    /// Creates an empty model with room for 1024 native variables, constraints and code entries. It
    /// then reserves the first native variable, fixes it at 1.0 and names it "1.0"; Bfixidx keeps
    /// that index.
    /// </summary>
    public Model(string name)
        : base(name, "")
    {
        this.Model_name = name;
        this.Acceptable_sol = AccSolutionStatus.Optimal;
        this.Solutionptr      = SolutionType.Default;
        

        // Native variables map
        this.Natvarmap = new LinkedBlocks();
        this.Natvarmap_blockid = new int[1024];
        this.Natvarmap_idx = new int[1024];
        this.Natvarmap_type = new int[1024];
        this.Vars = new evnerel.fusion.ModelVariable[1024];
        this.Natconemap = new LinkedBlocks();
        this.Natconemap_dim = new int[] {};
        this.Barvars = new evnerel.fusion.ModelVariable[] {};
        this.Natbarvar_ptr = new long[] {};
        this.Natbarvar_numbarvarelm = 0;
        this.Natbarvar_i = new int[] {};
        this.Natbarvar_j = new int[] {};
        this.Natbarvar_idx = new int[] {};
        
        this.Natbarvarmap_nblock = 0;
        this.Natbarvar_dim = new int[] {};
        this.Natbarvarmap_num = new int[] {};
        // One entry, so that Natbarvarmap_ptr[0] = 0 exists before the first semidefinite block.
        this.Natbarvarmap_ptr = new int[1];

        this.Barvars = new evnerel.fusion.ModelVariable[] {};
    
        this.Var_map         = new evnerel.fusion.Utils.StringIntMap();

        // Initial sol_xx
        Initsol_xx = null;
        Initsol_xx_flag = null;

        // Native constraints map and map
        this.Natconmap = new LinkedBlocks();
        this.Natconmap_blockid = new int[1024];
        this.Natconmap_slackidx = new long[1024];
        this.Natconmap_idx = new int[1024];
        this.Natconmap_type = new int[1024];
        this.Natconmap_coderowptrb = new int[1024];
        this.Natconmap_coderowptre = new int[1024];
        this.Cons = new evnerel.fusion.ModelConstraint[1024];
        this.Con_map         = new evnerel.fusion.Utils.StringIntMap();

        // Parameters
        this.Numparameter = 0;
        this.Parameters = null;
        this.Par_map = new evnerel.fusion.Utils.StringIntMap();

        this.Param_num = 0;
        // Param_value is created by the first parameter.
        this.Param_value = null;

        // Parameterized code storage
        this.Natconmap_numparameterized = 0;
        this.Natconmap_codeatomtop = 0;
        this.Natconmap_codenztop   = 0;
        this.Natconmap_codenidx  = new long[1024];
        this.Natconmap_codeptr   = new int[1024];
        this.Natconmap_code      = new int[1024];
        this.Natconmap_cconst    = new double[1024];
        this.Natconmap_objcodenidx = null;
        this.Natconmap_objcodeptr  = null;
        this.Natconmap_objcode     = null;
        this.Natconmap_objcconst   = null;
        // Allocated after all maps exist, because Natvarmap_alloc grows the per-index arrays and
        // appends the task column.
        this.Bfixidx = Natvarmap_alloc(1);        

        Task_var_putboundlist_fx(new int[]{Bfixidx}, new double[]{1.0});
        Task_var_name(Bfixidx, "1.0");

        /* New work stacks */
        Rs = new WorkStack();
        Ws = new WorkStack();
        Xs = new WorkStack();
    }

    /// <summary>
    /// Unnamed model.
    /// </summary>
    public Model()
      : this("")
    {
    }

    /// <summary>
    /// Writes the element name of native variable nidx. It rejects indices outside Natvarmap_idx or
    /// marked free (-1), then asks the object in Vars at Natvarmap_blockid[nidx] for element
    /// Natvarmap_idx[nidx].
    /// </summary>
    protected internal virtual void NativeVarToStr(int nidx, evnerel.fusion.Utils.StringBuffer sb)
    {
      if (nidx < 0 || nidx >= Natvarmap_idx.Length || Natvarmap_idx[nidx] < 0)
        throw new IndexError("Native variable index is invalid");
      Vars[Natvarmap_blockid[nidx]].ElementName(Natvarmap_idx[nidx], sb);
    }

    public virtual evnerel.Task GetTask()
    {
      return Task_get();
    }

    /// <summary>
    /// Fills res[offset..offset+n) with constraint duals for the given native rows by decoding
    /// Natconmap_slackidx. Semidefinite rows read bars, rows with a slack return slx - sux of that
    /// slack, and plain rows read slc (lower) or -suc (upper). Example: slackidx 4 reads slx[3] -
    /// sux[3] whether lower is set or not.
    /// </summary>
    public virtual void GetConstraintDuals(bool lower, int[] nativeidxs, double[] res, int offset)
    {
      int n = nativeidxs.Length;
      // All five arrays are fetched first, so a missing or unacceptable dual solution throws
      // SolutionError before anything is written.
      double[] slx = GetSolution_slx(SolutionType.Default);
      double[] sux = GetSolution_sux(SolutionType.Default);
      double[] bars = GetSolution_bars(SolutionType.Default);
      double[] slc = GetSolution_slc(SolutionType.Default);
      double[] suc = GetSolution_suc(SolutionType.Default);
      for (int i = 0; i < n; ++i)
      {
        long slackidx = Natconmap_slackidx[nativeidxs[i]];
        if (slackidx < 0)
        {
          long baridx = -(slackidx + 1);
          if (lower)
            res[offset + i] = bars[(int)baridx];
          else
            res[offset + i] = -bars[(int)baridx];
        }
        else if (slackidx > 0)
          res[offset + i] = slx[(int)(slackidx - 1)] - sux[(int)(slackidx - 1)];
        else if (lower)
          res[offset + i] = slc[nativeidxs[i]];
        else
          res[offset + i] = -suc[nativeidxs[i]];
      }
    }

    /// <summary>
    /// Constraint activity (primal) or its dual counterpart. Semidefinite rows read barx or bars at
    /// element -(s+1), rows with a slack read xx or yx of variable s-1, and plain rows read xc or y
    /// at the row index.
    /// </summary>
    public virtual void GetConstraintValues(bool primal, int[] nativeidxs, double[] res, int offset)
    {
      int n = nativeidxs.Length;
      double[] xx = primal ? GetSolution_xx(SolutionType.Default) : GetSolution_yx(SolutionType.Default);
      double[] barx = primal ? GetSolution_barx(SolutionType.Default) : GetSolution_bars(SolutionType.Default);
      double[] xc = primal ? GetSolution_xc(SolutionType.Default) : GetSolution_y(SolutionType.Default);
      for (int i = 0; i < n; ++i)
      {
        long slackidx = Natconmap_slackidx[nativeidxs[i]];
        if (slackidx < 0)
        {
          long baridx = -(slackidx + 1);
          res[offset + i] = barx[(int)baridx];
        }
        else if (slackidx > 0)
          res[offset + i] = xx[(int)(slackidx - 1)];
        else
          res[offset + i] = xc[nativeidxs[i]];
      }
    }

    /// <summary>
    /// Variable duals: lower returns slx and upper returns -sux for indices above 0. Index 0 and
    /// negative (semidefinite) indices give 0.0.
    /// </summary>
    public virtual void GetVariableDuals(bool lower, long[] nativeidxs, double[] res, int offset)
    {
      int n = nativeidxs.Length;
      if (lower)
      {
        double[] slx = GetSolution_slx(SolutionType.Default);
        for (int i = 0; i < n; ++i)
        {
          if (nativeidxs[i] > 0)
            res[offset + i] = slx[(int)nativeidxs[i]];
          else
            res[offset + i] = 0.0;
        }
        return;
      }
      double[] sux = GetSolution_sux(SolutionType.Default);
      for (int i = 0; i < n; ++i)
      {
        if (nativeidxs[i] > 0)
          res[offset + i] = -sux[(int)nativeidxs[i]];
        else
          res[offset + i] = 0.0;
      }
    }

    /// <summary>
    /// Primal (xx) or dual (yx) values. Indices above 0 read xx or yx directly, negative indices
    /// read element -(idx+1) of barx or bars, and index 0 gives 0.0. barx is fetched only when
    /// semidefinite elements exist.
    /// </summary>
    public virtual void GetVariableValues(bool primal, long[] nativeidxs, double[] res, int offset)
    {
      int n = nativeidxs.Length;
      double[] xx = primal ? GetSolution_xx(SolutionType.Default) : GetSolution_yx(SolutionType.Default);
      double[] barx = (Natbarvar_numbarvarelm > 0) ? (primal ? GetSolution_barx(SolutionType.Default) : GetSolution_bars(SolutionType.Default)) : null;
      for (int i = 0; i < n; ++i)
      {
        if (nativeidxs[i] > 0)
          res[offset + i] = xx[(int)nativeidxs[i]];
        else if (nativeidxs[i] < 0)
        {
          long baridx = -(nativeidxs[i] + 1);
          res[offset + i] = barx[(int)baridx];
        }
        else
          res[offset + i] = 0.0;
      }
    }

    /// <summary>
    /// Buffers primal starting values for native indices &gt;= 0; index 0 is included and negative
    /// indices are skipped. Dual values are ignored, and the buffered values reach the task through
    /// FlushSolutions.
    /// </summary>
    public virtual void SetVariableValues(bool primal, long[] nativeidxs, double[] values)
    {
      if (primal)
      {
        int num = 0;
        for (int i = 0; i < nativeidxs.Length; ++i)
          if (nativeidxs[i] >= 0)
            ++num;
        int[] subj = new int[num];
        double[] val = new double[num];
        int k = 0;
        for (int i = 0; i < nativeidxs.Length; ++i)
          if (nativeidxs[i] >= 0)
          {
            subj[k] = (int)nativeidxs[i];
            val[k] = values[i];
            ++k;
          }
        SetSolution_xx(subj, val);
      }
    }

    /// <summary>
    /// Pushes pending names of every variable, semidefinite variable and constraint object to the
    /// task.
    /// </summary>
    public virtual void FlushNames()
    {
      for (int i = 0; i < Vars.Length; ++i)
        if (Vars[i] != null)
          Vars[i].FlushNames();
      for (int i = 0; i < Barvars.Length; ++i)
        if (Barvars[i] != null)
          Barvars[i].FlushNames();
      for (int i = 0; i < Cons.Length; ++i)
        if (Cons[i] != null)
          Cons[i].FlushNames();
    }

    /// <summary>
    /// Writes the task after flushing names but without evaluating parameters, so parameterized
    /// coefficients keep whatever was last put.
    /// </summary>
    public virtual void WriteTaskNoFlush(string filename)
    {
      FlushNames();
      Task_write(filename);
    }

    /// <summary>
    /// Names and parameter-derived coefficients are flushed first, so the file reflects the current
    /// parameter values.
    /// </summary>
    public virtual void WriteTask(string filename)
    {
      FlushNames();
      Flush_parameters();
      Task_write(filename);
    }

    public virtual long GetSolverLIntInfo(string name)
    {
      return Task_get_liinf(name);
    }

    public virtual int GetSolverIntInfo(string name)
    {
      return Task_get_iinf(name);
    }

    public virtual double GetSolverDoubleInfo(string name)
    {
      return Task_get_dinf(name);
    }

    public virtual void SetCallbackHandler(Progress h)
    {
      Task_setCallbackHandler(h);
    }

    public virtual void SetDataCallbackHandler(DataCallback h)
    {
      Task_setDataCallbackHandler(h);
    }

    public virtual void SetLogHandler(System.IO.TextWriter h)
    {
      Task_setLogHandler(h);
    }

    /// <summary>
    /// Solver parameters go to Parameters.SetParameter, with one overload per value type.
    /// </summary>
    public virtual void SetSolverParam(string name, double floatval)
    {
      evnerel.fusion.Parameters.SetParameter(this, name, floatval);
    }

    public virtual void SetSolverParam(string name, int intval)
    {
      evnerel.fusion.Parameters.SetParameter(this, name, intval);
    }

    public virtual void SetSolverParam(string name, string strval)
    {
      evnerel.fusion.Parameters.SetParameter(this, name, strval);
    }

    /// <summary>
    /// Asks the task to stop a running solve.
    /// </summary>
    public virtual void BreakSolver()
    {
      Task_break_solve();
    }

    public virtual void OptserverHost(string addr)
    {
      Task_putoptserver_host(addr);
    }

    /// <summary>
    /// Runs a remote solve on the given server and port. Initial values and then parameter-derived
    /// coefficients are pushed first, so the solver sees current data.
    /// </summary>
    public virtual void Solve(string server, string port)
    {
      FlushSolutions();
      Flush_parameters();
      Task_solve(true, server, port);
    }

    /// <summary>
    /// Local solve with the same two preparation steps in the same order.
    /// </summary>
    public virtual void Solve()
    {
      FlushSolutions();
      Flush_parameters();
      Task_solve(false, "", "");
    }

    /// <summary>
    /// Turns parameter values into task coefficients. For constraints, subi repeats row i once per
    /// stored nonzero, walking rows in index order, which matches the order in which
    /// Evaluate_parameterized emits subj and val. All pairs then go out in one putaijlist call. A
    /// parameterized objective is evaluated as a single row and written with putclist.
    /// </summary>
    private void Flush_parameters()
    {
      if (Natconmap_numparameterized > 0)
      {
        int numcon = Task_numcon();
        int[] subi = new int[Natconmap_numparameterized];
        int[] subj = new int[Natconmap_numparameterized];
        double[] val = new double[Natconmap_numparameterized];
        int pos = 0;
        // The arrays are sized by Natconmap_numparameterized, which the builders and Update keep
        // equal to the total of all row ranges. Example: rows 0 and 2 holding 2 and 1 entries give
        // subi {0,0,2}.
        for (int i = 0; i < numcon; ++i)
        {
          int num = Natconmap_coderowptre[i] - Natconmap_coderowptrb[i];
          if (num > 0)
          {
            for (int k = pos; k < pos + num; ++k)
              subi[k] = i;
            pos += num;
          }
        }
        Evaluate_parameterized(Xs, numcon, Natconmap_coderowptrb, Natconmap_coderowptre, Natconmap_codenidx, Natconmap_codeptr, Natconmap_code, Natconmap_cconst, subj, val);
        Task_putaijlist(subi, subj, val, Natconmap_numparameterized);
      }
      if (Natconmap_objcodenidx != null)
      {
        int num = Natconmap_objcodenidx.Length;
        int[] subj = new int[num];
        double[] val = new double[num];
        int[] rowptrb = new int[1];
        // A single row spanning every stored objective nonzero: it begins at 0 and ends at their
        // count.
        int[] rowptre = new int[] { Natconmap_objcodenidx.Length };
        Evaluate_parameterized(Xs, 1, rowptrb, rowptre, Natconmap_objcodenidx, Natconmap_objcodeptr, Natconmap_objcode, Natconmap_objcconst, subj, val);
        Task_putclist(subj, val);
      }
    }

    public virtual void FlushParameters()
    {
      Flush_parameters();
    }

    /// <summary>
    /// Evaluates each stored nonzero's program on a stack borrowed from xs and writes the resulting
    /// value and target variable into subj and val, in row order. VAR pushes Param_value[cconst],
    /// CONST pushes cconst, ADD and MUL combine the top two, NEG and INV change the top, and SUM
    /// pops cconst values and pushes their sum. code.Length slots suffice, since each atom pushes
    /// at most one value. Example: CONST 2, VAR p, MUL with p=3 yields 6.
    /// </summary>
    private void Evaluate_parameterized(WorkStack xs, int numrow, int[] rowptrb, int[] rowptre, long[] codenidx, int[] codeptr, int[] code, double[] cconst, int[] subj, double[] val)
    {
      int stack = xs.Allocf64(code.Length);
      int top = 0;
      double[] xf64 = xs.F64;
      int nz = 0;
      for (int r = 0; r < numrow; ++r)
      {
        for (int i = rowptrb[r]; i < rowptre[r]; ++i)
        {
          for (int j = codeptr[i]; j < codeptr[i + 1]; ++j)
          {
            if (code[j] == BinCodeEnv.NOP)
            {
            }
            else if (code[j] == BinCodeEnv.VAR)
            {
              xf64[stack + top] = Param_value[(int)cconst[j]];
              ++top;
            }
            else if (code[j] == BinCodeEnv.CONST)
            {
              xf64[stack + top] = cconst[j];
              ++top;
            }
            else if (code[j] == BinCodeEnv.ADD)
            {
              xf64[stack + top - 2] += xf64[stack + top - 1];
              --top;
            }
            else if (code[j] == BinCodeEnv.NEG)
            {
              xf64[stack + top - 1] = -xf64[stack + top - 1];
            }
            else if (code[j] == BinCodeEnv.MUL)
            {
              xf64[stack + top - 2] *= xf64[stack + top - 1];
              --top;
            }
            else if (code[j] == BinCodeEnv.INV)
            {
              xf64[stack + top - 1] = 1.0 / xf64[stack + top - 1];
            }
            else if (code[j] == BinCodeEnv.SUM)
            {
              // With stack [a,b,c] and cconst 2, SUM pops c and b and leaves [a, b+c].
              double sum = 0.0;
              for (int k = 0; k < (int)cconst[j]; ++k)
              {
                sum += xf64[stack + top - 1];
                --top;
              }
              xf64[stack + top] = sum;
              ++top;
            }
          }
          // The result is read from the bottom slot, then the stack is reset for the next nonzero.
          subj[nz] = (int)codenidx[i];
          val[nz] = xf64[stack];
          top = 0;
          ++nz;
        }
      }
      // Returns the borrowed slots to xs.
      xs.Popf64(code.Length);
    }

    /// <summary>
    /// Writes buffered initial values into the interior, integer and basic solution slots. Nothing
    /// happens until SetSolution_xx has been called at least once.
    /// </summary>
    public virtual void FlushSolutions()
    {
      Flush_initsol(SolutionType.Interior);
      Flush_initsol(SolutionType.Integer);
      Flush_initsol(SolutionType.Basic);
    }

    /// <summary>
    /// Starts from the cached solution's xx when there is one, overlays every buffered entry whose
    /// flag is set, and writes the full range 0..numvar. Both sources are cut to the task's
    /// variable count, and entries with no source stay 0.
    /// </summary>
    private void Flush_initsol(evnerel.fusion.SolutionType which)
    {
      if (Initsol_xx != null)
      {
        int numvar = Task_numvar();
        double[] xx = new double[numvar];
        try
        {
          // With primal set and no nothrow, a missing or unacceptable cached solution throws
          // SolutionError. The exception is swallowed here and the buffered values are still
          // written.
          SolutionStruct sol = Get_sol_cache(which, true);
          if (sol.Xx != null)
            Array.Copy(sol.Xx, 0, xx, 0, sol.Xx.Length <= numvar ? sol.Xx.Length : numvar);
        }
        catch (SolutionError)
        {
        }
        int num = Initsol_xx.Length <= numvar ? Initsol_xx.Length : numvar;
        for (int i = 0; i < num; ++i)
          if (Initsol_xx_flag[i])
            xx[i] = Initsol_xx[i];
        Task_putxx_slice(which, 0, numvar, xx);
      }
    }

    /// <summary>
    /// These status queries apply to the solution chosen by SelectedSolution.
    /// </summary>
    public virtual evnerel.fusion.SolutionStatus GetDualSolutionStatus()
    {
      return GetDualSolutionStatus(Solutionptr);
    }

    public virtual evnerel.fusion.ProblemStatus GetProblemStatus()
    {
      return GetProblemStatus(Solutionptr);
    }

    public virtual evnerel.fusion.SolutionStatus GetPrimalSolutionStatus()
    {
      return GetPrimalSolutionStatus(Solutionptr);
    }

    /// <summary>
    /// Objective values of the default solution; they throw SolutionError when it is missing or
    /// below Acceptable_sol.
    /// </summary>
    public virtual double DualObjValue()
    {
      return Get_sol_cache(SolutionType.Default, false).Dobj;
    }

    public virtual double PrimalObjValue()
    {
      return Get_sol_cache(SolutionType.Default, true).Pobj;
    }

    /// <summary>
    /// Picks a cached solution and enforces Acceptable_sol. Default first resolves to Solutionptr;
    /// if that is also Default, integer wins over basic and basic over interior. A missing solution
    /// throws. Otherwise the solution is returned when nothrow is set or its primal (or dual)
    /// status is acceptable, and in every other case an explanatory SolutionError is thrown.
    /// </summary>
    protected internal virtual SolutionStruct Get_sol_cache(evnerel.fusion.SolutionType which_, bool primal, bool nothrow)
    {
      SolutionStruct res = null;
      evnerel.fusion.SolutionType which = which_;
      if (which == SolutionType.Default)
        which = Solutionptr;

      if (which == SolutionType.Default)
      {
        if (Sol_itg != null)
          res = Sol_itg;
        else if (Sol_bas != null)
          res = Sol_bas;
        else
          res = Sol_itr;
      }
      else if (which == SolutionType.Interior)
        res = Sol_itr;
      else if (which == SolutionType.Basic)
        res = Sol_bas;
      else if (which == SolutionType.Integer)
        res = Sol_itg;

      if (res == null)
        throw new SolutionError("Solution not available");

      if (nothrow || (primal && res.IsPrimalAcceptable(Acceptable_sol)) || (!primal && res.IsDualAcceptable(Acceptable_sol)))
        return res;

      // The message names the status, the expected level, the solution kind and the problem
      // status; for example "Solution status is Feasible but Optimal is expected. Reason:
      // Accessing basic solution whose problem status is Unknown."
      evnerel.fusion.Utils.StringBuffer sb = new evnerel.fusion.Utils.StringBuffer();
      evnerel.fusion.SolutionStatus solsta = res.Pstatus;
      evnerel.fusion.ProblemStatus prosta = res.Probstatus;
      if (!primal)
        solsta = res.Dstatus;

      sb.A("Solution status is ");
      if (solsta == SolutionStatus.Undefined) sb.A("Undefined");
      else if (solsta == SolutionStatus.Unknown) sb.A("Unknown");
      else if (solsta == SolutionStatus.Optimal) sb.A("Optimal");
      else if (solsta == SolutionStatus.Feasible) sb.A("Feasible");
      else if (solsta == SolutionStatus.Certificate) sb.A("Certificate");
      else if (solsta == SolutionStatus.IllposedCert) sb.A("IllposedCert");
      sb.A(" but ");
      if (Acceptable_sol == AccSolutionStatus.Anything) sb.A("Anything");
      else if (Acceptable_sol == AccSolutionStatus.Optimal) sb.A("Optimal");
      else if (Acceptable_sol == AccSolutionStatus.Feasible) sb.A("at least Feasible");
      else if (Acceptable_sol == AccSolutionStatus.Certificate) sb.A("Certificate");
      sb.A(" is expected. Reason: Accessing ");
      if (object.ReferenceEquals(res, Sol_itr)) sb.A("interior-point solution");
      else if (object.ReferenceEquals(res, Sol_bas)) sb.A("basic solution");
      else if (object.ReferenceEquals(res, Sol_itg)) sb.A("integer solution");
      sb.A(" whose problem status is ");
      if (prosta == ProblemStatus.Unknown) sb.A("Unknown");
      else if (prosta == ProblemStatus.PrimalAndDualFeasible) sb.A("PrimalAndDualFeasible");
      else if (prosta == ProblemStatus.PrimalFeasible) sb.A("PrimalFeasible");
      else if (prosta == ProblemStatus.DualFeasible) sb.A("DualFeasible");
      else if (prosta == ProblemStatus.PrimalInfeasible) sb.A("PrimalInfeasible");
      else if (prosta == ProblemStatus.DualInfeasible) sb.A("DualInfeasible");
      else if (prosta == ProblemStatus.PrimalAndDualInfeasible) sb.A("PrimalAndDualInfeasible");
      else if (prosta == ProblemStatus.IllPosed) sb.A("IllPosed");
      else if (prosta == ProblemStatus.PrimalInfeasibleOrUnbounded) sb.A("PrimalInfeasibleOrUnbounded");
      sb.A(".");
      throw new SolutionError(sb.ToString());
    }

    protected internal virtual SolutionStruct Get_sol_cache(evnerel.fusion.SolutionType which_, bool primal)
    {
      return Get_sol_cache(which_, primal, false);
    }

    /// <summary>
    /// Buffers values by native variable index and flags them as set; each index must be below the
    /// capacity chosen by Ensure_initsol_xx.
    /// </summary>
    protected internal virtual void SetSolution_xx(int[] subj, double[] val)
    {
      Ensure_initsol_xx();
      for (int i = 0; i < subj.Length; ++i)
      {
        Initsol_xx[subj[i]] = val[i];
        Initsol_xx_flag[subj[i]] = true;
      }
    }

    /// <summary>
    /// Sizes the buffers to the current native variable capacity (the length of Natvarmap_idx).
    /// When they are too short they grow, keeping earlier values and flags.
    /// </summary>
    protected internal virtual void Ensure_initsol_xx()
    {
      int numvar = Natvarmap_idx.Length;
      if (Initsol_xx == null)
      {
        Initsol_xx = new double[numvar];
        Initsol_xx_flag = new bool[numvar];
        return;
      }
      if (Initsol_xx.Length < numvar)
      {
        double[] oldxx = Initsol_xx;
        bool[] oldflag = Initsol_xx_flag;
        Initsol_xx = new double[numvar];
        Initsol_xx_flag = new bool[numvar];
        Array.Copy(oldxx, 0, Initsol_xx, 0, oldxx.Length);
        for (int i = 0; i < oldflag.Length; ++i)
          Initsol_xx_flag[i] = oldflag[i];
      }
    }

    /// <summary>
    /// Typed accessors over Get_sol_cache. Dual arrays are checked against dual acceptability, and
    /// primal arrays (xx, xc, barx) against primal acceptability.
    /// </summary>
    protected internal virtual double[] GetSolution_bars(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Bars;
    }

    protected internal virtual double[] GetSolution_barx(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, true).Barx;
    }

    protected internal virtual double[] GetSolution_y(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Y;
    }

    protected internal virtual double[] GetSolution_xc(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, true).Xc;
    }

    protected internal virtual double[] GetSolution_snx(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Snx;
    }

    protected internal virtual double[] GetSolution_suc(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Suc;
    }

    protected internal virtual double[] GetSolution_slc(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Slc;
    }

    protected internal virtual double[] GetSolution_sux(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Sux;
    }

    protected internal virtual double[] GetSolution_slx(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Slx;
    }

    protected internal virtual double[] GetSolution_yx(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, false).Yx;
    }

    protected internal virtual double[] GetSolution_xx(evnerel.fusion.SolutionType which)
    {
      return Get_sol_cache(which, true).Xx;
    }

    /// <summary>
    /// Chooses which solution Default refers to in later reads.
    /// </summary>
    public virtual void SelectedSolution(evnerel.fusion.SolutionType soltype)
    {
      Solutionptr = soltype;
    }

    public virtual evnerel.fusion.AccSolutionStatus GetAcceptedSolutionStatus()
    {
      return Acceptable_sol;
    }

    public virtual void AcceptedSolutionStatus(evnerel.fusion.AccSolutionStatus what)
    {
      Acceptable_sol = what;
    }

    /// <summary>
    /// Uses the same precedence as Get_sol_cache for Default, but does not resolve Default through
    /// Solutionptr. A missing solution gives Unknown instead of throwing.
    /// </summary>
    public virtual evnerel.fusion.ProblemStatus GetProblemStatus(evnerel.fusion.SolutionType which)
    {
      SolutionStruct sol = null;
      if (which == SolutionType.Default)
      {
        if (Sol_itg != null)
          sol = Sol_itg;
        else if (Sol_bas != null)
          sol = Sol_bas;
        else
          sol = Sol_itr;
      }
      else if (which == SolutionType.Interior)
        sol = Sol_itr;
      else if (which == SolutionType.Basic)
        sol = Sol_bas;
      else if (which == SolutionType.Integer)
        sol = Sol_itg;

      if (sol == null)
        return ProblemStatus.Unknown;
      return sol.Probstatus;
    }

    public virtual evnerel.fusion.SolutionStatus GetDualSolutionStatus(evnerel.fusion.SolutionType which)
    {
      return GetSolutionStatus(which, false);
    }

    public virtual evnerel.fusion.SolutionStatus GetPrimalSolutionStatus(evnerel.fusion.SolutionType which)
    {
      return GetSolutionStatus(which, true);
    }

    /// <summary>
    /// nothrow skips the acceptance check, so only a missing solution yields Undefined.
    /// </summary>
    protected internal virtual evnerel.fusion.SolutionStatus GetSolutionStatus(evnerel.fusion.SolutionType which, bool primal)
    {
      try
      {
        SolutionStruct sol = Get_sol_cache(which, primal, true);
        if (primal)
          return sol.Pstatus;
        return sol.Dstatus;
      }
      catch (SolutionError)
      {
        return SolutionStatus.Undefined;
      }
    }

    /// <summary>
    /// Replaces the linear rows of the existing constraints conidxs with expr, one expression
    /// element per row. Each row gets the expression's plain variable terms (semidefinite terms are
    /// dropped) plus -1 on the row's slack variable when it has one, and putarowlist replaces the
    /// rows. Parameterized code for each row is then cleared or rewritten.
    /// </summary>
    protected internal virtual void Update(int[] conidxs, evnerel.fusion.Expression expr)
    {
      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(expr))).Eval(Ws,Rs,Xs);
      Ws.Pop_expr();
      int      wsnelem   = Ws.Nelem;
      int      wsnatom   = Ws.Ncodeatom;
      int      wsptr     = Ws.Ptr_base;
      int      wsnidxp   = Ws.Nidxs_base;
      int      wscofp    = Ws.Cof_base;
      int      wsatomp   = Ws.Code_base;
      int      wscodep   = Ws.Codeptr_base;
      int      wsconstp  = Ws.Cconst_base;
      int[]    wsi32     = Ws.I32;
      long[]   wsi64     = Ws.I64;
      double[] wsf64     = Ws.F64;

      // ptr is first filled with per-row counts, then prefix-summed; counts 2 and 3 give ptr
      // {0,2,5}.
      long[] ptr = new long[wsnelem + 1];
      for (int i = 0; i < wsnelem; ++i)
      {
        for (int k = wsi32[wsptr + i]; k < wsi32[wsptr + i + 1]; ++k)
          if (wsi64[wsnidxp + k] >= 0)
            ptr[i + 1] += 1;
        if (Natconmap_slackidx[conidxs[i]] > 0)
          ptr[i + 1] += 1;
      }
      for (int i = 0; i < wsnelem; ++i)
        ptr[i + 1] += ptr[i];

      long numnz = ptr[wsnelem];
      int[] subj = new int[numnz];
      double[] val = new double[numnz];
      int pos = 0;
      for (int i = 0; i < wsnelem; ++i)
      {
        for (int k = wsi32[wsptr + i]; k < wsi32[wsptr + i + 1]; ++k)
          if (wsi64[wsnidxp + k] >= 0)
          {
            subj[pos] = (int)wsi64[wsnidxp + k];
            val[pos] = wsf64[wscofp + k];
            ++pos;
          }
        if (Natconmap_slackidx[conidxs[i]] > 0)
        {
          subj[pos] = (int)(Natconmap_slackidx[conidxs[i]] - 1);
          val[pos] = -1.0;
          ++pos;
        }
      }
      Task_putarowlist(conidxs, ptr, subj, val);

      // No parameterized atoms: every row's code range is emptied, and the count drops by each
      // row's old length.
      if (wsnatom == 0)
      {
        for (int r = 0; r < wsnelem; ++r)
        {
          Natconmap_numparameterized -= Natconmap_coderowptre[conidxs[r]] - Natconmap_coderowptrb[conidxs[r]];
          Natconmap_coderowptre[conidxs[r]] = Natconmap_coderowptrb[conidxs[r]];
        }
      }
      else
      {
        bool notpar = true;
        int numcodeatom = 0, numcodenz = 0;
        // A term is kept as code unless its program is a single atom equal to 10 or CONST; those
        // terms are plain coefficients and were already written above.
        for (int r = 0 ; r < wsnelem ; ++r)
          for (int i = wsi32[wsptr+r] ; i < wsi32[wsptr+r+1] ; ++i)
            if (wsi32[wscodep+i+1] - wsi32[wscodep+i] != 1 || (wsi32[wsatomp + wsi32[wscodep+i]] != 10 && wsi32[wsatomp + wsi32[wscodep+i]] != BinCodeEnv.CONST))
            {
              numcodenz += 1;
              numcodeatom += wsi32[wscodep+i+1] - wsi32[wscodep+i];
            }

        // The old tops are read before codealloc moves them, and new code is written from there.
        // Earlier ranges of these rows remain in the store; only the row pointers move.
        int codenztop = Natconmap_codenztop;
        int codeatomtop = Natconmap_codeatomtop;
        Natconmap_codealloc(numcodenz,numcodeatom);

        for (int r = 0 ; r < wsnelem ; ++r)
        {
          Natconmap_numparameterized -= Natconmap_coderowptre[conidxs[r]] - Natconmap_coderowptrb[conidxs[r]];
          Natconmap_coderowptrb[conidxs[r]] = codenztop;
          for (int i = wsi32[wsptr+r] ; i < wsi32[wsptr+r+1] ; ++i)
            if (wsi32[wscodep+i+1] - wsi32[wscodep+i] != 1 || (wsi32[wsatomp + wsi32[wscodep+i]] != 10 && wsi32[wsatomp + wsi32[wscodep+i]] != BinCodeEnv.CONST))
            {
              for (int j = wsi32[wscodep+i] ; j < wsi32[wscodep+i+1] ; ++j)
              {
                Natconmap_code[codeatomtop] = wsi32[wsatomp + j];
                Natconmap_cconst[codeatomtop] = wsf64[wsconstp+j];
                codeatomtop++;
              }
              Natconmap_codeptr[codenztop+1] = codeatomtop;
              Natconmap_codenidx[codenztop] = wsi64[wsnidxp+i];
              // notpar ends up reflecting the last stored nonzero. A negative target there raises
              // ParameterError after the store and row pointers have been updated.
              notpar = wsi64[wsnidxp+i] >= 0;
              codenztop++;
            }
          Natconmap_coderowptre[conidxs[r]] = codenztop;
        }
        Natconmap_numparameterized += numcodenz;
        if (!notpar)
          throw new ParameterError("Expression contains parameterized SDP non-zero");
      }
    }

    /// <summary>
    /// Replaces the coefficients of every (constraint, variable) pair in conidxs × varidxs and
    /// leaves the rest of each row untouched. Rows with parameterized code are rejected first, and
    /// pairs absent from expr are written as 0.
    /// </summary>
    protected internal virtual void Update(int[] conidxs, evnerel.fusion.Expression expr, int[] varidxs)
    {
      for (int i = 0; i < conidxs.Length; ++i)
        if (Natconmap_coderowptrb[conidxs[i]] < Natconmap_coderowptre[conidxs[i]])
          throw new UpdateError("Cannot update parameterized constraint");

      // Pairs are laid out row by row: pair (i,j) goes to i*varidxs.Length + j, so 2 rows and 3
      // variables give 6 entries.
      int num = conidxs.Length * varidxs.Length;
      double[] val = new double[num];
      int[] subi = new int[num];
      int[] subj = new int[num];
      for (int i = 0; i < conidxs.Length; ++i)
        for (int j = 0; j < varidxs.Length; ++j)
        {
          subi[i * varidxs.Length + j] = conidxs[i];
          subj[i * varidxs.Length + j] = varidxs[j];
        }

      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(expr))).Eval(Ws,Rs,Xs);
      Ws.Pop_expr();
      int      wsnelem   = Ws.Nelem;
      int      wsnatom   = Ws.Ncodeatom;
      int      wsptr     = Ws.Ptr_base;
      int      wsnidxp   = Ws.Nidxs_base;
      int      wscofp    = Ws.Cof_base;
      int      wsatomp   = Ws.Code_base;
      int      wscodep   = Ws.Codeptr_base;
      int      wsconstp  = Ws.Cconst_base;
      int[]    wsi32     = Ws.I32;
      long[]   wsi64     = Ws.I64;
      double[] wsf64     = Ws.F64;

      int offset = 0;
      for (int i = 0; i < wsnelem; ++i)
      {
        int k = wsi32[wsptr + i];
        int k1 = wsi32[wsptr + i + 1];
        int jj = 0;
        // Two-pointer merge of varidxs with the element's variable indices; both must be ascending
        // for matches to be found. Example: varidxs {1,4,6} against terms {2,4,6} fills positions
        // 1 and 2.
        while (jj < varidxs.Length && k < k1)
        {
          if (varidxs[jj] < wsi64[wsnidxp + k])
            ++jj;
          else if (varidxs[jj] > wsi64[wsnidxp + k])
            ++k;
          else
          {
            val[offset + jj] = wsf64[wscofp + k];
            ++jj;
            ++k;
          }
        }
        offset += varidxs.Length;
      }
      Task_putaijlist(subi, subj, val, num);

      if (wsnatom == 0)
      {
        for (int r = 0; r < wsnelem; ++r)
        {
          Natconmap_numparameterized -= Natconmap_coderowptre[conidxs[r]] - Natconmap_coderowptrb[conidxs[r]];
          Natconmap_coderowptre[conidxs[r]] = Natconmap_coderowptrb[conidxs[r]];
        }
      }
      else
      {
        bool notpar = true;
        int numcodeatom = 0, numcodenz = 0;
        for (int r = 0 ; r < wsnelem ; ++r)
          for (int i = wsi32[wsptr+r] ; i < wsi32[wsptr+r+1] ; ++i)
            if (wsi32[wscodep+i+1] - wsi32[wscodep+i] != 1 || (wsi32[wsatomp + wsi32[wscodep+i]] != 10 && wsi32[wsatomp + wsi32[wscodep+i]] != BinCodeEnv.CONST))
            {
              numcodenz += 1;
              numcodeatom += wsi32[wscodep+i+1] - wsi32[wscodep+i];
            }

        int codenztop = Natconmap_codenztop;
        int codeatomtop = Natconmap_codeatomtop;
        Natconmap_codealloc(numcodenz,numcodeatom);

        for (int r = 0 ; r < wsnelem ; ++r)
        {
          Natconmap_numparameterized -= Natconmap_coderowptre[conidxs[r]] - Natconmap_coderowptrb[conidxs[r]];
          Natconmap_coderowptrb[conidxs[r]] = codenztop;
          for (int i = wsi32[wsptr+r] ; i < wsi32[wsptr+r+1] ; ++i)
            if (wsi32[wscodep+i+1] - wsi32[wscodep+i] != 1 || (wsi32[wsatomp + wsi32[wscodep+i]] != 10 && wsi32[wsatomp + wsi32[wscodep+i]] != BinCodeEnv.CONST))
            {
              for (int j = wsi32[wscodep+i] ; j < wsi32[wscodep+i+1] ; ++j)
              {
                Natconmap_code[codeatomtop] = wsi32[wsatomp + j];
                Natconmap_cconst[codeatomtop] = wsf64[wsconstp+j];
                codeatomtop++;
              }
              Natconmap_codeptr[codenztop+1] = codeatomtop;
              Natconmap_codenidx[codenztop] = wsi64[wsnidxp+i];
              notpar = wsi64[wsnidxp+i] >= 0;
              codenztop++;
            }
          Natconmap_coderowptre[conidxs[r]] = codenztop;
        }
        Natconmap_numparameterized += numcodenz;
        if (!notpar)
          throw new ParameterError("Expression contains parameterized SDP non-zero");
      }
    }

    /// <summary>
    /// The Parameter overloads differ only in name and shape, and all of them go through
    /// Parameter_.
    /// </summary>
    public virtual evnerel.fusion.Parameter Parameter(string name)
    {
      return Parameter_(name, new int[] { }, (long[]) null);
    }

    public virtual evnerel.fusion.Parameter Parameter(string name, int d1, int d2, int d3)
    {
      return Parameter_(name, new int[] { d1, d2, d3 }, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(string name, int d1, int d2)
    {
      return Parameter_(name, new int[] { d1, d2 }, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(string name, int d1)
    {
      return Parameter_(name, new int[] { d1 }, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(string name, int[] shape)
    {
      return Parameter_(name, shape, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(string name, int[] shape, long[] sp)
    {
      return Parameter_(name, shape, sp);
    }
    public virtual evnerel.fusion.Parameter Parameter(string name, int[] shape, int[,] sparsity)
    {
      return Parameter_(name, shape, sparsity);
    }


    public virtual evnerel.fusion.Parameter Parameter()
    {
      return Parameter_("", new int[] { }, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(int d1, int d2, int d3)
    {
      return Parameter_("", new int[] { d1, d2, d3 }, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(int d1, int d2)
    {
      return Parameter_("", new int[] { d1, d2 }, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(int d1)
    {
      return Parameter_("", new int[] { d1 }, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(int[] shape)
    {
      return Parameter_("", shape, (long[]) null);
    }
    public virtual evnerel.fusion.Parameter Parameter(int[] shape, long[] sp)
    {
      return Parameter_("", shape, sp);
    }
    public virtual evnerel.fusion.Parameter Parameter(int[] shape, int[,] sparsity)
    {
      return Parameter_("", shape, sparsity);
    }

    /// <summary>
    /// Reserves num value slots for a parameter (the sparsity length, or the full size without one)
    /// and wraps them in a ParameterImpl. Param_value grows to the larger of twice its length or
    /// what is needed, keeping the used slots. Named parameters are also stored in Parameters and
    /// Par_map; unnamed ones only get slots. Example: Param_num 4, length 8 and num 6 give length
    /// 16 and slots 4..9.
    /// </summary>
    private evnerel.fusion.Parameter Parameter_unchecked(string name, int[] shape, long[] sp)
    {
      if (name.Length > 0 && Par_map.HasItem(name))
        throw new NameError("Duplicate parameter name");
      long size = Set.Size(shape);
      int num = (sp != null) ? sp.Length : (int)size;
      if (Param_value == null)
        Param_value = new double[num];
      else if (Param_num + num > Param_value.Length)
      {
        double[] oldvalue = Param_value;
        int newlength = (2 * oldvalue.Length > oldvalue.Length + num) ? 2 * oldvalue.Length : oldvalue.Length + num;
        Param_value = new double[newlength];
        if (Param_num > 0)
          Array.Copy(oldvalue, 0, Param_value, 0, Param_num);
      }
      int[] idxs = new int[num];
      for (int i = 0; i < num; ++i)
        idxs[i] = Param_num + i;
      ParameterImpl par = new ParameterImpl(this, shape, sp, idxs);
      Param_num += num;
      if (name.Length > 0)
      {
        if (Parameters == null || Numparameter == Parameters.Length)
        {
          Parameter[] oldparameters = Parameters;
          // Parameters grows to 2*count+64, so 0 becomes 64 and 64 becomes 192.
          Parameters = new Parameter[Numparameter * 2 + 64];
          for (int i = 0; i < Numparameter; ++i)
            Parameters[i] = oldparameters[i];
        }
        Parameters[Numparameter] = par;
        Par_map.SetItem(name, Numparameter);
        Numparameter++;
      }
      return par;
    }

    /// <summary>
    /// Rejects a sparsity list that is not strictly increasing or whose last entry is not below the
    /// shape's size; {0,3,3} fails. An empty list passes and gives a parameter with no slots.
    /// </summary>
    private evnerel.fusion.Parameter Parameter_(string name, int[] shape, long[] sp)
    {
      if (sp != null && sp.Length > 0)
      {
        bool b = sp[sp.Length - 1] < Set.Size(shape);
        for (int i = 1; i < sp.Length; ++i)
          b = b && (sp[i - 1] < sp[i]);
        if (!b)
          throw new IndexError("Unordered sparsity pattern");
      }
      return Parameter_unchecked(name, shape, sp);
    }

    /// <summary>
    /// Converts a coordinate sparsity table into row-major linear indices and validates them
    /// through Parameter_. With shape {2,3} the bases are {3,1}, so coordinate (1,2) becomes 5. The
    /// rows are not sorted here, so a table out of order raises IndexError.
    /// </summary>
    private evnerel.fusion.Parameter Parameter_(string name, int[] shape, int[,] sparsity)
    {
      if (sparsity == null)
        return Parameter_unchecked(name, shape, null);
      int num = sparsity.GetLength(0), ndim = sparsity.GetLength(1);
      if (shape.Length != ndim)
        throw new LengthError("Invalid sparsity");
      long[] idxs = new long[num];
      long[] base_ = new long[ndim];
      base_[ndim - 1] = 1;
      for (int i = 1; i < ndim; ++i)
        base_[ndim - 1 - i] = base_[ndim - i] * shape[ndim - i];

      for (int k = 0; k < num; ++k)
      {
        idxs[k] = 0;
        for (int j = 0; j < ndim; ++j)
          idxs[k] += sparsity[k, j] * base_[j];

      }
      return Parameter_(name, shape, idxs);
    }

    public virtual bool HasParameter(string name)
    {
      return Par_map.HasItem(name);
    }

    public virtual bool HasConstraint(string name)
    {
      return Con_map.HasItem(name);
    }

    public virtual bool HasVariable(string name)
    {
      return Var_map.HasItem(name);
    }

    /// <summary>
    /// Returns null for unknown names, as GetConstraint and GetVariable do below.
    /// </summary>
    public virtual evnerel.fusion.Parameter GetParameter(string name)
    {
      if (!Par_map.HasItem(name))
        return null;
      return Parameters[Par_map.GetItem(name)];
    }

    /// <summary>
    /// Reads the slot for a block id directly, with no range check.
    /// </summary>
    public virtual evnerel.fusion.Constraint GetConstraint(int index)
    {
      return Cons[index];
    }

    public virtual evnerel.fusion.Constraint GetConstraint(string name)
    {
      if (!Con_map.HasItem(name))
        return null;
      return Cons[Con_map.GetItem(name)];
    }

    public virtual evnerel.fusion.Variable GetVariable(int index)
    {
      return Vars[index];
    }

    /// <summary>
    /// Negative map values select from Barvars, so -1 is Barvars[0].
    /// </summary>
    public virtual evnerel.fusion.Variable GetVariable(string name)
    {
      if (Var_map.HasItem(name))
      {
        int idx = Var_map.GetItem(name);
        if (idx < 0)
          return Barvars[-(idx + 1)];
        return Vars[idx];
      }
      return null;
    }

    public virtual string GetName()
    {
      return Model_name;
    }

    /// <summary>
    /// The Variable overloads fill in the name (empty for none), a shape and a domain; the domain
    /// defaults to an unbounded linear one.
    /// </summary>
    public virtual evnerel.fusion.Variable Variable()
    {
      return Variable_("", new int[] { }, evnerel.fusion.Domain.Unbounded());
    }
    public virtual evnerel.fusion.Variable Variable(string name)
    {
      return Variable_(name, new int[] { }, evnerel.fusion.Domain.Unbounded());
    }

    public virtual evnerel.fusion.Variable Variable(int size)
    {
      return Variable_("", new int[] { size }, evnerel.fusion.Domain.Unbounded());
    }
    public virtual evnerel.fusion.Variable Variable(string name, int size)
    {
      return Variable_(name, new int[] { size }, evnerel.fusion.Domain.Unbounded());
    }

    public virtual evnerel.fusion.Variable Variable(int[] shp)
    {
      return Variable_("", shp, evnerel.fusion.Domain.Unbounded());
    }
    public virtual evnerel.fusion.Variable Variable(string name, int[] shp)
    {
      return Variable_(name, shp, evnerel.fusion.Domain.Unbounded());
    }

    public virtual evnerel.fusion.Variable Variable(int[] shp, evnerel.fusion.LinearDomain ldom)
    {
      return Variable_("", shp, ldom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int[] shp, evnerel.fusion.LinearDomain ldom)
    {
      return Variable_(name, shp, ldom);
    }


    public virtual evnerel.fusion.Variable Variable(int size, evnerel.fusion.LinearDomain ldom)
    {
      return Variable_("", new int[] { size }, ldom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int size, evnerel.fusion.LinearDomain ldom)
    {
      return Variable_(name, new int[] { size }, ldom);
    }


    /// <summary>
    /// A null shape lets Variable_ take the shape from the domain.
    /// </summary>
    public virtual evnerel.fusion.Variable Variable(evnerel.fusion.LinearDomain ldom)
    {
      return Variable_("", null, ldom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, evnerel.fusion.LinearDomain ldom)
    {
      return Variable_(name, null, ldom);
    }     
    



    public virtual evnerel.fusion.Variable Variable(evnerel.fusion.ConeDomain qdom)
    {
      return Variable_("", null, qdom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, evnerel.fusion.ConeDomain qdom)
    {
      return Variable_(name, null, qdom);
    }     
    

    public virtual evnerel.fusion.RangedVariable Variable(evnerel.fusion.RangeDomain rdom)
    {
      return Ranged_variable("", null, rdom);
    }
    public virtual evnerel.fusion.RangedVariable Variable(string name, evnerel.fusion.RangeDomain rdom)
    {
      return Ranged_variable(name, null, rdom);
    }




    public virtual evnerel.fusion.Variable Variable(int size, evnerel.fusion.ConeDomain qdom)
    {
      return Variable_("", new int[] { size }, qdom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int size, evnerel.fusion.ConeDomain qdom)
    {
      return Variable_(name, new int[] { size }, qdom);
    }     
    

    public virtual evnerel.fusion.RangedVariable Variable(int size, evnerel.fusion.RangeDomain rdom)
    {
      return Ranged_variable("", new int[] { size }, rdom);
    }
    public virtual evnerel.fusion.RangedVariable Variable(string name, int size, evnerel.fusion.RangeDomain rdom)
    {
      return Ranged_variable(name, new int[] { size }, rdom);
    }     
    

    public virtual evnerel.fusion.Variable Variable(int[] shp, evnerel.fusion.ConeDomain qdom)
    {
      return Variable_("", shp, qdom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int[] shp, evnerel.fusion.ConeDomain qdom)
    {
      return Variable_(name, shp, qdom);
    }     
    

    public virtual evnerel.fusion.RangedVariable Variable(int[] shp, evnerel.fusion.RangeDomain rdom)
    {
      return Ranged_variable("", shp, rdom);
    }
    public virtual evnerel.fusion.RangedVariable Variable(string name, int[] shp, evnerel.fusion.RangeDomain rdom)
    {
      return Ranged_variable(name, shp, rdom);
    }     
    


    /// <summary>
    /// The unnamed form takes the domain's shape; the named form passes null, and Variable_ then
    /// falls back to the same shape.
    /// </summary>
    public virtual evnerel.fusion.Variable Variable(evnerel.fusion.PSDDomain psddom)
    {
      return Variable_("", psddom.Shape, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, evnerel.fusion.PSDDomain psddom)
    {
      return Variable_(name, null, psddom);
    }     
    

    /// <summary>
    /// n gives one n×n matrix; adding m stacks m such matrices on the first axis, giving shape
    /// {m,n,n}.
    /// </summary>
    public virtual evnerel.fusion.Variable Variable(int n, evnerel.fusion.PSDDomain psddom)
    {
      return Variable_("", new int[] { n, n }, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int n, evnerel.fusion.PSDDomain psddom)
    {
      return Variable_(name, new int[] { n, n }, psddom);
    }     

    public virtual evnerel.fusion.Variable Variable(int n, int m, evnerel.fusion.PSDDomain psddom)
    {
      return Variable_("", new int[] { m, n, n }, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int n, int m, evnerel.fusion.PSDDomain psddom)
    {
      return Variable_(name, new int[] { m, n, n }, psddom);
    }     
    

    public virtual evnerel.fusion.Variable Variable(int[] shp, evnerel.fusion.PSDDomain psddom)
    {
      return Variable_("", shp, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int[] shp, evnerel.fusion.PSDDomain psddom)
    {
      return Variable_(name, shp, psddom);
    }     
    


    public virtual evnerel.fusion.Variable Variable(evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_("", psddom.Shape, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_(name, null, psddom);
    }     
    

    /// <summary>
    /// Linear PSD variables are vectors of the n(n+1)/2 lower-triangle entries; n 3 gives length 6.
    /// </summary>
    public virtual evnerel.fusion.Variable Variable(int n, evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_("", new int[] { n * (n + 1) / 2 }, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int n, evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_(name, new int[] { n * (n + 1) / 2 }, psddom);
    }     

    public virtual evnerel.fusion.Variable Variable(int n, int m, evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_("", new int[] { m, n * (n + 1) / 2 }, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int n, int m, evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_(name, new int[] { m, n * (n + 1) / 2 }, psddom);
    }     
    

    public virtual evnerel.fusion.Variable Variable(int[] shp, evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_("", shp, psddom);
    }
    public virtual evnerel.fusion.Variable Variable(string name, int[] shp, evnerel.fusion.LinPSDDomain psddom)
    {
      return Variable_(name, shp, psddom);
    }     

    /// <summary>
    /// Each Constraint overload forwards to the Constraint_ builder for its domain kind.
    /// </summary>
    public virtual evnerel.fusion.Constraint Constraint(evnerel.fusion.Expression expr, evnerel.fusion.ConeDomain qdom)
    {
      return Constraint_("", expr, qdom);
    }
    public virtual evnerel.fusion.Constraint Constraint(string name, evnerel.fusion.Expression expr, evnerel.fusion.ConeDomain qdom)
    {
      return Constraint_(name, expr, qdom);
    }

    public virtual evnerel.fusion.RangedConstraint Constraint(evnerel.fusion.Expression expr, evnerel.fusion.RangeDomain rdom)
    {
      return Constraint_("", expr, rdom);
    }
    public virtual evnerel.fusion.RangedConstraint Constraint(string name, evnerel.fusion.Expression expr, evnerel.fusion.RangeDomain rdom)
    {
      return Constraint_(name, expr, rdom);
    }

    public virtual evnerel.fusion.Constraint Constraint(evnerel.fusion.Expression expr, evnerel.fusion.LinearDomain ldom)
    {
      return Constraint_("", expr, ldom);
    }
    public virtual evnerel.fusion.Constraint Constraint(string name, evnerel.fusion.Expression expr, evnerel.fusion.LinearDomain ldom)
    {
      return Constraint_(name, expr, ldom);
    }

    public virtual evnerel.fusion.Constraint Constraint(evnerel.fusion.Expression expr, evnerel.fusion.LinPSDDomain lpsddom)
    {
      return Constraint_("", expr, lpsddom);
    }
    public virtual evnerel.fusion.Constraint Constraint(string name, evnerel.fusion.Expression expr, evnerel.fusion.LinPSDDomain lpsddom)
    {
      return Constraint_(name, expr, lpsddom);
    }

    public virtual evnerel.fusion.Constraint Constraint(evnerel.fusion.Expression expr, evnerel.fusion.PSDDomain psddom)
    {
      return Constraint_("", expr, psddom);
    }
    public virtual evnerel.fusion.Constraint Constraint(string name, evnerel.fusion.Expression expr, evnerel.fusion.PSDDomain psddom)
    {
      return Constraint_(name, expr, psddom);
    }

    /// <summary>
    /// Removes the constraint block with the given id
    /// </summary>
    /// <param name="blockid"></param>
    protected internal virtual void RemoveConstraintBlock(int blockid)
    {
        // Releases the block's indices, resets their bookkeeping and removes any parameterized
        // code from the count. The task rows are then made free and emptied, but they stay in the
        // task, so other native indices keep their positions.
        int nidx = Natconmap.Blocksize(blockid);
        int[] idx = new int[nidx];
        Natconmap.Get(blockid,idx,0);
        Natconmap.Free(blockid);

        for (int i = 0 ; i < nidx ; ++i)
        {
            Natconmap_blockid[ idx[i] ] = -1;
            Natconmap_slackidx[ idx[i] ] = 0;
            Natconmap_idx[ idx[i] ] = -1;
            // Update parameter info
            if (Natconmap_coderowptrb[idx[i]] < Natconmap_coderowptre[idx[i]])
            {
              Natconmap_numparameterized -= Natconmap_coderowptre[idx[i]] - Natconmap_coderowptrb[idx[i]];
              Natconmap_coderowptrb[idx[i]] = Natconmap_coderowptre[idx[i]];
            }
        }                   
        
        // Bounds are freed before the rows are cleared, leaving rows with no terms and no bounds.
        Task_con_putboundlist_fr(idx);
        Task_cleararowlist(idx);

    }


    /// <summary>
    /// Removes the native variable block with the given id.
    /// Semidefinite variables cannot be removed.
    /// </summary>
    /// <param name="varid64"></param>
    protected internal virtual void RemoveVariableBlock(long varid64)
    {
      // Removal is refused while any parameterized nonzero exists, since the stored code refers to
      // native variable indices.
      if (Natconmap_numparameterized > 0)
        throw new DeletionError("Cannot remove variables in parameterized model");

      if (varid64 < 0)
        throw new DeletionError("PSD variables cannot be removed");
      
      else // If variable is native variable
      {
          int varid = (int) varid64;
          int n = Natvarmap.Blocksize(varid);
          int[] idx = new int[n];
          Natvarmap.Get(varid,idx, 0);
          Natvarmap.Free(varid);

          // A type above 5 encodes a conic block as cone block id + 6; its cones are released and
          // cleared in the task.
          if (Natvarmap_type[varid] > 5)
          {
              // cones
              int cnd = Natvarmap_type[varid] - 6;
              int nidx = Natconemap.Blocksize(cnd);
              int[] cones = new int[nidx];
              Natconemap.Get(cnd,cones,0);
              Natconemap.Free(cnd);
              Natconemap_dim[cnd] =  0;

              Task_clear_cones(cones);
          }

          Natvarmap_type[varid] = 0;
          for (int i = 0 ; i < n ; ++i)
          {
              Natvarmap_blockid[idx[i]] = -1;
              Natvarmap_idx[idx[i]] = -1;
          }

          // As with constraints, the task columns are freed and cleared rather than deleted; they
          // are also left continuous for the next variable that reuses them.
          Task_var_putboundlist_fr(idx);
          Task_clearacollist(idx);          
          Task_var_putcontlist(idx);
      }
    }

    /// <summary>
    /// Creates variables bounded by lb &lt;= x &lt;= ub. The shape comes from shp or the domain,
    /// and a mismatch is rejected. A sparsity pattern is range-checked, sorted with Sparsity_sort
    /// and linearized row-major, and only listed entries get native variables. Scalable domains
    /// repeat their first bounds; otherwise the bounds are reordered to match the sorted pattern.
    /// </summary>
    private evnerel.fusion.RangedVariable Ranged_variable(string name, int[] shp, evnerel.fusion.RangeDomain dom)
    {
      if (name.Length > 0 && HasVariable(name))
        throw new NameError("Duplicate variable name '" + name + "'");
      int[] shape = (shp != null) ? shp : dom.Shape;
      if (dom.Shape != null && !Set.Match(dom.Shape, shape))
        throw new DimensionError("Mismatching shape and domain");
      if (shape == null)
        shape = new int[0];

      // Row-major strides; shape {2,3} gives {3,1}.
      int nd = shape.Length;
      int[] strides = new int[nd];
      if (nd > 0)
      {
        strides[nd - 1] = 1;
        for (int i = 1; i < nd; ++i)
          strides[nd - i - 1] = strides[nd - i] * shape[nd - i];
      }
      int size = 1;
      for (int i = 0; i < shape.Length; ++i)
        size *= shape[i];

      long[] sparsity = null;
      int[] perm = null;
      if (dom.Sparsity != null)
      {
        if (dom.Sparsity.GetLength(1) != nd)
          throw new SparseFormatError("Sparsity pattern is not correct");
        sparsity = new long[dom.Sparsity.GetLength(0)];
        for (int k = 0; k < dom.Sparsity.GetLength(0); ++k)
        {
          for (int j = 0; j < dom.Sparsity.GetLength(1); ++j)
            if (dom.Sparsity[k, j] < 0 || dom.Sparsity[k, j] >= shape[j])
              throw new SparseFormatError("Sparsity pattern is not correct");
        }
        perm = Sparsity_sort(dom.Sparsity, shape);
        for (int k = 0; k < dom.Sparsity.GetLength(0); ++k)
        {
          long linidx = 0;
          for (int j = 0; j < dom.Sparsity.GetLength(1); ++j)
            linidx += strides[j] * dom.Sparsity[perm[k], j];
          sparsity[k] = linidx;
        }
      }

      // Shape {2,3} with 2 pattern entries gives 2 native variables instead of 6.
      int numvar = (sparsity != null) ? sparsity.Length : size;
      double[] lb, ub;
      if (dom.Scalable)
      {
        lb = new double[numvar];
        for (int i = 0; i < numvar; ++i)
          lb[i] = dom.Lb[0];
        ub = new double[numvar];
        for (int i = 0; i < numvar; ++i)
          ub[i] = dom.Ub[0];
      }
      else
      {
        lb = dom.Lb;
        ub = dom.Ub;
        // Per-element bounds follow the sorted pattern.
        if (perm != null)
        {
          lb = new double[numvar];
          ub = new double[numvar];
          for (int i = 0; i < numvar; ++i)
          {
            lb[i] = dom.Lb[perm[i]];
            ub[i] = dom.Ub[perm[i]];
          }
        }
      }

      // Each new native index records the block id in Natvarmap_idx.
      int varid = Natvarmap_alloc(numvar);
      int[] nativeidxs = new int[Natvarmap.Blocksize(varid)];
      Natvarmap.Get(varid, nativeidxs, 0);
      for (int i = 0; i < numvar; ++i)
        Natvarmap_idx[nativeidxs[i]] = varid;
      Task_var_putboundlist_ra(nativeidxs, lb, ub);
      evnerel.fusion.RangedVariable res = new evnerel.fusion.RangedVariable(this, name, varid, shape, sparsity, nativeidxs);
      if (dom.Cardinal_flag)
        Task_var_putintlist(nativeidxs);
      Vars[varid] = res;
      if (name.Length > 0)
        Var_map.SetItem(name, varid);
      return res;
    }

    /// <summary>
    /// Creates variables constrained to cones. The cone axis is the domain's axis, or else the last
    /// one, and each position along the other axes forms one cone of size shape[axis]. Sizes are
    /// checked per cone kind, the variables are made free, and the cones get consecutive member
    /// lists. The block type is set to cone block id + 6, which RemoveVariableBlock decodes.
    /// </summary>
    private evnerel.fusion.Variable Variable_(string name, int[] shp, evnerel.fusion.ConeDomain dom)
    {
      int[] shape = (shp != null) ? shp : dom.Shape;
      if (name.Length > 0 && HasVariable(name))
        throw new NameError("Duplicate variable name '" + name + "'");
      if (shape == null)
        throw new DimensionError("Missing shape");
      if (dom.Shape != null && !Set.Match(shape, dom.Shape))
        throw new DimensionError("Mismatching shape and domain");
      if (dom.GetAxis() >= shape.Length)
        throw new DimensionError("Invalid cone dimension");

      // Without an axis set the cone runs along the last axis.
      int coneaxis = dom.AxisIsSet() ? dom.GetAxis() : shape.Length - 1;
      int conesize = shape[coneaxis];
      int nd = shape.Length;

      int size = shape[0];
      for (int i = 1; i < shape.Length; ++i)
        size *= shape[i];
      int fromel = 1;
      for (int i = 0; i < coneaxis; ++i)
        fromel *= shape[i];
      int toel = 1;
      for (int i = coneaxis + 1; i < nd; ++i)
        toel *= shape[i];
      int numcone = fromel * toel;

      // Minimum cone sizes: quadratic 2, rotated 3, power 2; exponential cones need exactly 3.
      if ((dom.Key == QConeKey.InQCone && conesize < 2) ||
          (dom.Key == QConeKey.InRotatedQCone && conesize < 3) ||
          (dom.Key == QConeKey.InPExpCone && conesize != 3) ||
          (dom.Key == QConeKey.InPPowCone && conesize < 2) ||
          (dom.Key == QConeKey.InDExpCone && conesize != 3) ||
          (dom.Key == QConeKey.InDPowCone && conesize < 2))
        throw new DimensionError("Invalid size for cone");

      int varid = Natvarmap_alloc(size);
      int coneid = Natconemap_alloc(numcone);
      Natvarmap_type[varid] = coneid + 6;
      int[] nativeidxs = new int[Natvarmap.Blocksize(varid)];
      Natvarmap.Get(varid, nativeidxs, 0);
      for (int i = 0; i < size; ++i)
        Natvarmap_idx[nativeidxs[i]] = varid;
      Task_var_putboundlist_fr(nativeidxs);
      if (dom.Int_flag)
        Task_var_putintlist(nativeidxs);

      // Cone members must be consecutive
      int[] conemembers = nativeidxs;
      // For any axis other than the last, members are gathered cone by cone. Shape {3,2} with axis
      // 0 gives fromel 1, toel 2 and conesize 3, so row-major indices 0..5 become cones {0,2,4}
      // and {1,3,5}.
      if (coneaxis < shape.Length - 1)
      {
        conemembers = new int[nativeidxs.Length];
        int k = 0;
        for (int i0 = 0; i0 < fromel; ++i0)
          for (int i2 = 0; i2 < toel; ++i2)
            for (int i1 = 0; i1 < conesize; ++i1)
            {
              conemembers[k] = nativeidxs[(i0 * conesize + i1) * toel + i2];
              ++k;
            }
      }

      int[] natcones = new int[numcone];
      Natconemap.Get(coneid, natcones, 0);
      Natconemap_dim[coneid] = conesize;

      if (dom.Key == QConeKey.InQCone)
        Task_put_quadcones(natcones, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InRotatedQCone)
        Task_put_rquadcones(natcones, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InPExpCone)
        Task_put_pexpcones(natcones, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InPPowCone)
      {
        // Every cone in the block gets the same alpha.
        double[] alpha = new double[numcone];
        for (int i = 0; i < numcone; ++i)
          alpha[i] = dom.Alpha;
        Task_put_ppowcones(natcones, conesize, numcone, conemembers, alpha);
      }
      else if (dom.Key == QConeKey.InDExpCone)
        Task_put_dexpcones(natcones, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InDPowCone)
      {
        double[] alpha = new double[numcone];
        for (int i = 0; i < numcone; ++i)
          alpha[i] = dom.Alpha;
        Task_put_dpowcones(natcones, conesize, numcone, conemembers, alpha);
      }

      // Each cone is named after its own native index, written as text.
      for (int i = 0; i < natcones.Length; ++i)
        Task_cone_name(natcones[i], new evnerel.fusion.Utils.StringBuffer().A(natcones[i]).ToString());

      evnerel.fusion.ConicVariable res = new evnerel.fusion.ConicVariable(this, name, varid, shape, nativeidxs);
      Vars[varid] = res;
      if (name.Length > 0)
        Var_map.SetItem(name, varid);
      return res;
    }

    // Sorts a sparsity pattern lexicographically: one counting sort pass per dimension, last
    // dimension first. Returns the permutation; entry i is the pattern row that goes to place i.
    private static int[] Sparsity_sort(int[,] spm, int[] shape)
    {
      // Example: rows (1,0), (0,1), (0,0) in shape {2,2}. The pass on dimension 1 orders them r0,
      // r2, r1, and the pass on dimension 0 gives r2, r1, r0, so perm is {2,1,0}. Each pass is
      // stable, which keeps the earlier order among ties.
      int nd = shape.Length;
      int numnz = spm.GetLength(0);
      int maxdim = 0;
      for (int i = 0; i < nd; ++i)
        if (maxdim < shape[i])
          maxdim = shape[i];
      int[] perm = new int[numnz];
      for (int i = 0; i < numnz; ++i)
        perm[i] = i;
      int[] nextperm = new int[numnz];
      int[] count = new int[maxdim + 1];
      for (int d = 0; d < nd; ++d)
      {
        int dim = nd - d - 1;
        for (int i = 0; i < shape[dim] + 1; ++i)
          count[i] = 0;
        // Keys are counted into slot key+1 so that, after the prefix sum, count[key] is the first
        // output position for that key; count therefore needs maxdim+1 slots.
        for (int i = 0; i < numnz; ++i)
          count[spm[i, dim] + 1]++;
        for (int i = 0; i < shape[dim]; ++i)
          count[i + 1] += count[i];
        for (int i = 0; i < numnz; ++i)
        {
          int q = perm[i];
          nextperm[count[spm[q, dim]]] = q;
          count[spm[q, dim]]++;
        }
        int[] tmp = perm;
        perm = nextperm;
        nextperm = tmp;
      }
      return perm;
    }

    /// <summary>
    /// Creates linear variables with a free, upper, lower or fixed bound. An empty domain yields
    /// zero native variables, and a sparsity pattern is checked, sorted and linearized as in
    /// Ranged_variable. Bnd may be one value for all entries, one value per variable (reordered to
    /// the sorted pattern), or absent, which gives zeros.
    /// </summary>
    private evnerel.fusion.Variable Variable_(string name, int[] shp, evnerel.fusion.LinearDomain dom)
    {
      if (name.Length > 0 && HasVariable(name))
        throw new NameError("Duplicate variable name '" + name + "'");
      int[] shape = (shp != null) ? shp : dom.Shape;
      if (dom.Shape != null && !Set.Match(dom.Shape, shape))
        throw new DimensionError("Mismatching shape and domain");
      if (shape == null)
        shape = new int[0];

      int nd = shape.Length;
      int[] strides = new int[nd];
      if (nd > 0)
      {
        strides[nd - 1] = 1;
        for (int i = 1; i < nd; ++i)
          strides[nd - i - 1] = strides[nd - i] * shape[nd - i];
      }
      int size = 1;
      for (int i = 0; i < shape.Length; ++i)
        size *= shape[i];

      long[] sparsity = null;
      int[] perm = null;
      if (dom.Empty)
      {
        sparsity = new long[0];
      }
      else if (dom.Sparsity != null)
      {
        if (dom.Sparsity.GetLength(1) != nd)
          throw new SparseFormatError("Sparsity pattern is not correct");
        int numnz = dom.Sparsity.GetLength(0);
        sparsity = new long[numnz];
        int[,] spm = dom.Sparsity;

        bool outofbounds = false;
        for (int p = 0; p < numnz; ++p)
          for (int s = 0; s < spm.GetLength(1); ++s)
            outofbounds = outofbounds || spm[p, s] < 0 || !(spm[p, s] < shape[s]);
        if (outofbounds)
          throw new SparseFormatError("Sparsity pattern is out of bounds");

        perm = Sparsity_sort(spm, shape);

        for (int i = 0; i < numnz; ++i)
        {
          int q = perm[i];
          long linidx = 0;
          for (int k = 0; k < nd; ++k)
            linidx += strides[k] * spm[q, k];
          sparsity[i] = linidx;
        }
      }

      int numvar = (sparsity != null) ? sparsity.Length : size;
      double[] bnd = new double[numvar];
      if (dom.Bnd != null)
      {
        if (dom.Bnd.Length == 1)
        {
          for (int i = 0; i < numvar; ++i)
            bnd[i] = dom.Bnd[0];
        }
        else if (dom.Bnd.Length == numvar)
        {
          // Per-element bounds follow the sorted pattern.
          for (int i = 0; i < numvar; ++i)
            bnd[i] = dom.Bnd[perm != null ? perm[i] : i];
        }
        else
          throw new DimensionError("Invalid right hand side shape in domain");
      }

      int varid = Natvarmap_alloc(numvar);
      int[] nativeidxs = new int[Natvarmap.Blocksize(varid)];
      Natvarmap.Get(varid, nativeidxs, 0);
      for (int i = 0; i < numvar; ++i)
        Natvarmap_idx[nativeidxs[i]] = varid;

      // Natvarmap_type records the relation: 1 free, 2 lower, 3 upper, 5 fixed.
      if (dom.Key == RelationKey.IsFree)
      {
        Task_var_putboundlist_fr(nativeidxs);
        Natvarmap_type[varid] = 1;
      }
      if (dom.Key == RelationKey.LessThan)
      {
        Task_var_putboundlist_up(nativeidxs, bnd);
        Natvarmap_type[varid] = 3;
      }
      else if (dom.Key == RelationKey.GreaterThan)
      {
        Task_var_putboundlist_lo(nativeidxs, bnd);
        Natvarmap_type[varid] = 2;
      }
      else if (dom.Key == RelationKey.EqualsTo)
      {
        Task_var_putboundlist_fx(nativeidxs, bnd);
        Natvarmap_type[varid] = 5;
      }

      evnerel.fusion.LinearVariable res = new evnerel.fusion.LinearVariable(this, name, varid, shape, sparsity, nativeidxs);
      // Integer marking is applied after the bounds.
      if (dom.Cardinal_flag)
        Task_var_putintlist(nativeidxs);
      Vars[varid] = res;
      if (name.Length > 0)
        Var_map.SetItem(name, varid);
      return res;
    }

    /// <summary>
    /// Builds a variable whose entries along the cone axis are the n(n+1)/2 lower-triangle elements
    /// of a new semidefinite barvar, with one barvar per position along the other axes. Conesize 6
    /// gives n = (sqrt(49)-1)/2 = 3, while conesize 5 fails the check.
    /// </summary>
    private evnerel.fusion.Variable Variable_(string name, int[] shp, evnerel.fusion.LinPSDDomain dom)
    {
      if (name.Length > 0 && HasVariable(name))
        throw new NameError("Duplicate variable name '" + name + "'");
      int[] shape = (shp != null) ? shp : dom.Shape;
      if (shape == null)
        throw new DimensionError("Missing shape for variable");
      if (dom.Shape != null && !Set.Match(dom.Shape, shape))
        throw new DimensionError("Mismatching shape and domain");

      int nd = shape.Length;
      // Without a domain shape the cone axis is the last one.
      int conedim = (dom.Shape != null) ? dom.Conedim : nd - 1;
      if (conedim < 0 || conedim >= nd)
        throw new DimensionError("Invalid cone direction dimension");
      int conesize = shape[conedim];
      int n = (int)((evnerel.fusion.Utils.Tools.Sqrt(1 + 8 * conesize) - 1.0) / 2.0);
      if (n * (n + 1) / 2 != conesize)
        throw new DimensionError("Invalid size for semidefinite variable");

      int toel = 1;
      int fromel = 1;
      for (int i = 0; i < conedim; ++i)
        fromel *= shape[i];
      for (int i = conedim + 1; i < nd; ++i)
        toel *= shape[i];

      int numbarvar = fromel * toel;
      int barvarid = Natbarvarmap_alloc(numbarvar, n);
      int[] barvaridxs = new int[numbarvar];
      Natbarvarmap_get(barvarid, barvaridxs);

      // Element indices are listed in row-major order of the shape: (i0,i2) selects the barvar and
      // i1 is the offset from its first element.
      long[] nativeidxs = new long[numbarvar * conesize];
      int k = 0;
      for (int i0 = 0; i0 < fromel; ++i0)
        for (int i1 = 0; i1 < conesize; ++i1)
          for (int i2 = 0; i2 < toel; ++i2)
          {
            nativeidxs[k] = Natbarvar_ptr[barvaridxs[i0 * toel + i2]] + i1;
            ++k;
          }

      evnerel.fusion.LinearPSDVariable res = new evnerel.fusion.LinearPSDVariable(this, name, barvarid, shape, conedim, nativeidxs);
      Barvars[barvarid] = res;
      // Stored negated in Var_map so that GetVariable looks in Barvars.
      if (name.Length > 0)
        Var_map.SetItem(name, -(barvarid + 1));
      return res;
    }

    /// <summary>
    /// Builds a symmetric-matrix variable. The two cone axes must be distinct, in range and of
    /// equal size n, and every position along the remaining axes gets its own n×n barvar. Shape
    /// {4,3,3} with axes 1 and 2 gives 4 barvars of 6 elements each, 24 element indices.
    /// </summary>
    private evnerel.fusion.SymmetricVariable Variable_(string name, int[] shp, evnerel.fusion.PSDDomain dom)
    {
      if (name.Length > 0 && HasVariable(name))
        throw new NameError("Duplicate variable name '" + name + "'");
      int[] shape = shp;
      if (shape == null)
        shape = dom.Shape;
      if (shape == null)
        throw new DimensionError("Missing shape for variable");

      // The axes are put in ascending order for the checks, but the variable object still receives
      // the domain's original order.
      int cone1 = dom.Conedim1;
      int cone2 = dom.Conedim2;
      int nd = shape.Length;
      if (cone1 > cone2)
      {
        int tmp = cone1;
        cone1 = cone2;
        cone2 = tmp;
      }
      if (cone1 == cone2 || cone1 < 0 || cone2 >= nd)
        throw new DimensionError("Invalid cone order dimensions for semidefinite variables");
      // Both axes must have the same size, as checked below.
      int n = shape[cone1];
      if (shape[cone1] != shape[cone2])
        throw new DimensionError("Mismatching shape in cone order dimensions");

      int numbarvar = 1;
      for (int i = 0; i < cone1; ++i)
        numbarvar *= shape[i];
      for (int i = cone1 + 1; i < cone2; ++i)
        numbarvar *= shape[i];
      for (int i = cone2 + 1; i < nd; ++i)
        numbarvar *= shape[i];

      int numelm = numbarvar * n * (n + 1) / 2;
      int barvarid = Natbarvarmap_alloc(numbarvar, n);
      long[] nativeidxs = new long[numelm];
      Natbarvar_get(barvarid, nativeidxs);
      evnerel.fusion.PSDVariable res = new evnerel.fusion.PSDVariable(this, name, barvarid, shape, dom.Conedim1, dom.Conedim2, nativeidxs);
      Barvars[barvarid] = res;
      if (name.Length > 0)
        Var_map.SetItem(name, -(barvarid + 1));
      return res;
    }


    /// <summary>
    ///  Stores the parameterized part of the rows given by nativeidxs from the expression on the stack
    /// </summary>
    private void Replace_row_code(WorkStack rs, int[] nativeidxs, int ptr, int nidxs, int codeptr, int code, int cconst)
    {
        // Counts the kept terms and their atoms, reserves that space, then copies each kept term's
        // program and target into the store and sets the row's range. The same rule as in Update
        // decides which terms are kept.
        int numrow = nativeidxs.Length;
        int[] rsi32 = rs.I32;
        long[] rsi64 = rs.I64;
        double[] rsf64 = rs.F64;
        
        bool notpar = true;
        int numcodeatom = 0;
        int numcodenz = 0;

        for (int r = 0; r < numrow; ++r)
          for (int i = rsi32[ptr +r] ; i < rsi32[ptr +r+1]; ++i)
            if ( rsi32[codeptr+i+1] - rsi32[codeptr+i] != 1 || (rsi32[code + rsi32[codeptr+i]] != 10  &&  rsi32[code + rsi32[codeptr+i]] != BinCodeEnv.CONST) )
            {
              numcodeatom += rsi32[codeptr+i+1] - rsi32[codeptr+i];
              numcodenz += 1;
            }
        int codenztop = Natconmap_codenztop;
        int codeatomtop = Natconmap_codeatomtop;
        Natconmap_codealloc(numcodenz,numcodeatom);

        for (int r = 0; r < numrow; ++r)
        {
          Natconmap_coderowptrb[nativeidxs[r]] = codenztop;

          for (int i = rsi32[ptr+r] ; i < rsi32[ptr + r+1] ; ++i)
            if ( rsi32[codeptr+i+1] - rsi32[codeptr+i] != 1 || (rsi32[code + rsi32[codeptr+i]] != 10  &&  rsi32[code + rsi32[codeptr+i]] != BinCodeEnv.CONST) )
            {
              for (int j = rsi32[codeptr+i] ; j < rsi32[codeptr+i+1] ; ++j)
              {
                Natconmap_code[codeatomtop] = rsi32[code + j];
                Natconmap_cconst[codeatomtop] = rsf64[cconst+j];
                codeatomtop++;
              }

              Natconmap_codeptr[codenztop+1] = codeatomtop;
              Natconmap_codenidx[codenztop] = rsi64[nidxs+i];
              notpar = rsi64[nidxs+i] >= 0;
              codenztop++;
            }
          Natconmap_coderowptre[nativeidxs[r]] = codenztop;
        }
        Natconmap_numparameterized += numcodenz;
        if (!notpar)
          throw new ParameterError("Expression contains parameterized SDP non-zero");
    }    


    /// <summary>
    /// Ranged constraint. It evaluates expr into Rs, checks the shape against the domain, allocates
    /// one native row per element with type 4 and no slack, writes the rows, then sets both bounds.
    /// Scalable domains repeat the first bounds, sparse domains scatter theirs by row-major
    /// position, empty domains keep zeros, and otherwise bounds are copied one per row.
    /// Parameterized code is recorded last.
    /// </summary>
    private evnerel.fusion.RangedConstraint Constraint_(String name, evnerel.fusion.Expression expr, evnerel.fusion.RangeDomain dom)
    {
      if (name.Length > 0 && HasConstraint(name))
        throw new NameError("Duplicate constraint name '" + name + "'");

      if (dom.Cardinal_flag) 
        throw new DomainError("Integer domain not allowed in a constraint");
      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(expr))).Eval(Rs,Ws,Xs);

      // Now, be aware of the order things are being popped off the Rs stack!
      Rs.Pop_expr();
      int[]    rsi32     = Rs.I32;
      long[]   rsi64     = Rs.I64;
      double[] rsf64     = Rs.F64;
      int      rsnd      = Rs.Nd;
      int      rsshapep  = Rs.Shape_base;
      int      rsnelem   = Rs.Nelem;
      int      rsnz      = Rs.Nnz;
      int      rsnatom   = Rs.Ncodeatom;
      int      rsptr     = Rs.Ptr_base;
      int      rsnidxp   = Rs.Nidxs_base;
      int      rscofp    = Rs.Cof_base;
      int      rscodep   = Rs.Codeptr_base;
      int      rsatomp   = Rs.Code_base;
      int      rsconstp  = Rs.Cconst_base;

      if (dom.Shape != null)
      {
          if (dom.Shape.Length != rsnd)
            throw new DimensionError("Mismatching expression and domain");
          for (int i = 0; i<rsnd;++i)
            if (dom.Shape[i] != rsi32[rsshapep+i])
              throw new DimensionError("Mismatching expression and domain");
      }


      int n = 1;
      for (int i = 0 ; i < rsnd ; ++i)
          n *= rsi32[rsshapep + i];

      // Natconmap_alloc has to come before Putarows, because it makes sure the task has these
      // rows.
      int idx = this.Natconmap_alloc(n);

      int[] natidxs = new int[n];
      Natconmap.Get(idx,natidxs, 0);
      for (int i = 0 ; i < n ; ++i)
      {
        Natconmap_idx[natidxs[i]] = idx;
        Natconmap_slackidx[natidxs[i]] = 0;
      }
      Natconmap_type[idx] = 4;

      Putarows(natidxs, Rs, rsnelem, rsnz, rsptr, rsnidxp, rscofp, null);

      // We can forget the expression now
      Xs.Clear();

      double[] lb = new double[n];
      double[] ub = new double[n];

      double[] lbexpr = dom.Lb;
      double[] ubexpr = dom.Ub;


      if (dom.Scalable)
      {
        for (int i = 0 ; i < n ; ++i)
        {
          lb[i] = lbexpr[0];
          ub[i] = ubexpr[0];
        }
      }
      else
      {
        if (dom.Empty)
        {
          // If the domain is empty, we just don't touch the bounds
        }
        else
          if (dom.Sparsity != null)
          {            
            // Sparsity pattern is given by the domain
            int[] dim = new int[rsnd];
            // Row-major multipliers for the expression shape; pattern entry (1,2) in shape {2,3}
            // lands at row 5.
            dim[rsnd-1] = 1;
            for (int i = 1 ; i < rsnd ; ++i) 
              dim[rsnd -i - 1] = dim[rsnd -i]*rsi32[rsshapep+rsnd-i];

            for (int i = 0 ; i < lbexpr.Length ; ++i)
            {
              int jdxexpr = 0;
              for (int j= 0 ; j < rsnd ; ++j) jdxexpr += dim[j]*dom.Sparsity[i,j];
              lb[jdxexpr] = lbexpr[i];
              ub[jdxexpr] = ubexpr[i];
            }
          }
          else
            // All values are stored one after another
            for (int i = 0 ; i < n ; ++i)
            {
              lb[i] = lbexpr[i];
              ub[i] = ubexpr[i];
            }
      }

      Task_con_putboundlist_ra(natidxs,lb,ub);
      if ( rsnatom  == 0)
      {
          // Set all exprs to be empty (not parameterized and zero)
          for (int r = 0 ; r < rsnelem ; ++r)
          {
            // An empty range at the current atom top marks rows without code.
            Natconmap_coderowptrb[natidxs[r]] = Natconmap_codeatomtop;
            Natconmap_coderowptre[natidxs[r]] = Natconmap_codeatomtop; // Zero code_len
          }
      }
      else
      {
          bool notpar = true;
          int numcodeatom = 0, numcodenz = 0;
          for (int r = 0 ; r < rsnelem ; ++r)
              for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
                  if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
                  {
                    numcodeatom += rsi32[rscodep+i+1] - rsi32[rscodep+i]; 
                    numcodenz += 1;
                  }
    
          int codenztop = Natconmap_codenztop;
          int codeatomtop = Natconmap_codeatomtop;
          Natconmap_codealloc(numcodenz,numcodeatom);

          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natidxs[r]] = codenztop;
            if (numcodenz > 0)
              for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
                if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
                {
                  for (int j = rsi32[rscodep+i] ; j < rsi32[rscodep+i+1] ; ++j)
                  {
                    Natconmap_code[codeatomtop] = rsi32[rsatomp + j];
                    Natconmap_cconst[codeatomtop] = rsf64[rsconstp+j];
                    codeatomtop++;
                  }

                  Natconmap_codeptr[codenztop+1] = codeatomtop;
                  Natconmap_codenidx[codenztop] = rsi64[rsnidxp+i];
                  notpar = rsi64[rsnidxp+i] >= 0;
                  codenztop++;
                }
            Natconmap_coderowptre[natidxs[r]] = codenztop;
          }              
          Natconmap_numparameterized += numcodenz;
          if (!notpar)
            throw new ParameterError("Expression contains parameterized SDP non-zero");
      }

      int[] shape = new int[rsnd];
      for (int i = 0; i < rsnd; ++i)
        shape[i] = rsi32[rsshapep+i];

      evnerel.fusion.RangedConstraint ret = new evnerel.fusion.RangedConstraint(this,name,shape,natidxs,idx);
      Cons[idx] = ret;
      if (name.Length>0)
        Con_map.SetItem(name,idx);
      return ret;
    }

    /// <summary>
    /// Writes expression elements as task rows. Terms with negative indices are semidefinite
    /// elements and must come first in each element; each run sharing a barvar becomes one
    /// symmetric matrix. Plain terms become row entries, followed by -1 on slack[i] when slack is
    /// given, and putarowlist replaces the rows. When semidefinite terms exist, the matrices are
    /// appended and attached with putbararowlist.
    /// </summary>
    private void Putarows(int[] nativeidxs, WorkStack rs, int nelem, int nnz, int ptr_base, int nidxs_base, int cof_base, int[] slack)
    {
      int[] rsi32 = rs.I32;
      long[] rsi64 = rs.I64;
      double[] rsf64 = rs.F64;

      /* Calculate number of written elements */
      int numelm_pre = 0;
      int symnumelm = 0;
      int symmatnz = 0;

      for (int i = 0 ; i < nelem ; ++i)
      {
        int k0 = rsi32[ptr_base+i];
        int k1 = rsi32[ptr_base+i+1];

        int k = k0;
        // Counts runs of consecutive semidefinite terms that share a barvar. Terms mapping to
        // barvars 2, 2, 5 followed by one plain term give 2 matrices holding 3 entries, plus 1
        // plain entry.
        while (k < k1 && rsi64[nidxs_base+k] < 0)
        {
          int ii = Natbarvar_idx[(int)(-(rsi64[nidxs_base+k]+1))];
          ++k;
          while (k < k1 && rsi64[nidxs_base+k] < 0 && ii == Natbarvar_idx[(int)(-(rsi64[nidxs_base+k]+1))])
            ++k;
          symnumelm += 1;
        }
        symmatnz += k - k0;
        numelm_pre += k1 - k;
      }

      // The array size is an upper bound; ptr records how many entries each row really uses.
      numelm_pre += nelem;
      if (slack != null)
        numelm_pre += nelem;

      int p = nativeidxs.Length;
      long[] ptr = new long[p+1];
      int[] subj = new int[numelm_pre];
      double[] subv = new double[numelm_pre];
      if (slack != null)
      {
        int numelmtooff = 0;                
        for (int i = 0; i < nelem; ++i)
        {
          int numelmtoffset = 0;

          for (int k = rsi32[ptr_base+i]; k < rsi32[ptr_base+i+1]; ++k)
            if (rsi64[nidxs_base+k] >= 0)
            {
              subj[numelmtooff+numelmtoffset] = (int)(rsi64[nidxs_base+k]);
              subv[numelmtooff+numelmtoffset] = rsf64[cof_base+k];
              numelmtoffset++;
            }

          subj[numelmtooff+numelmtoffset] = slack[i];
          subv[numelmtooff+numelmtoffset] = -1.0;
          numelmtoffset++;
          ptr[i+1] = ptr[i] +  numelmtoffset;
          numelmtooff += numelmtoffset;
        }
      }
      else
      {
        int numelmtooff = 0;        
        for (int i = 0; i < nelem; ++i)
        {
          int numelmtoffset = 0;

          for (int k = rsi32[ptr_base+i]; k < rsi32[ptr_base+i+1]; ++k)
            if (rsi64[nidxs_base+k] >= 0)
            {
              subj[numelmtooff+numelmtoffset] = (int)(rsi64[nidxs_base+k]);
              subv[numelmtooff+numelmtoffset] = rsf64[cof_base+k];
              numelmtoffset++;
            }
          ptr[i+1] = ptr[i] +  numelmtoffset;
          numelmtooff += numelmtoffset;
        }
      }
      Task_putarowlist(nativeidxs,ptr,subj,subv);

      if (symnumelm > 0) 
      {
        long[] symptr = new long[p+1];
        int[] symidx = new int[symnumelm];
        int[] symdim = new int[symnumelm];
        long[] symnumnz = new long[symnumelm];

        int[] symi = new int[symmatnz];
        int[] symj = new int[symmatnz];
        double[] symv = new double[symmatnz];

        int ptrsym = 0;
        int psdnelm = 0;

        for (int i = 0 ; i < p ; ++i)
        {
          int k = rsi32[ptr_base+i];
          int k1 = rsi32[ptr_base+i+1];

          while (k < k1 && rsi64[nidxs_base+k] < 0)
          {
            int k0 = k;
            int ii = Natbarvar_idx[(int)(-(rsi64[nidxs_base+k]+1))];
            for ( ; k < k1 && rsi64[nidxs_base+k] < 0 && Natbarvar_idx[(int)(-(rsi64[nidxs_base+k]+1))] == ii; ++k )
            {
              symi[psdnelm] = Natbarvar_i[(int)(-(rsi64[nidxs_base+k]+1))];
              symj[psdnelm] = Natbarvar_j[(int)(-(rsi64[nidxs_base+k]+1))];
              // Off-diagonal coefficients are halved because a symmetric matrix holds them at both
              // (i,j) and (j,i), so the inner product counts them twice.
              if (symi[psdnelm] == symj[psdnelm])
                symv[psdnelm] = rsf64[cof_base+k];
              else
                symv[psdnelm] = 0.5*rsf64[cof_base+k];
              psdnelm += 1;
            }
            symidx[ptrsym] = ii;
            symdim[ptrsym] = Natbarvar_dim[ii];
            symnumnz[ptrsym] = k - k0;
            ++ptrsym;
          }
          symptr[i+1] = ptrsym;
        }

        // Returns one matrix id per run, in symidx order; putbararowlist pairs them with rows
        // through symptr.
        long[] symmatidx = Task_appendsymmatlist(symdim,symnumnz,symi,symj,symv);

        Task_putbararowlist(nativeidxs,symptr,symidx,symmatidx);
      }
    }


    /// <summary>
    /// Constraint_ constructor for semidefinite constraints
    /// </summary>
    /// <param name="name"></param>
    /// <param name="expr"></param>
    /// <param name="dom"></param>
    /// <returns></returns>
    private evnerel.fusion.Constraint Constraint_(String name, evnerel.fusion.Expression expr, evnerel.fusion.PSDDomain dom)
    {
      // Constrains expr to a positive semidefinite matrix over two axes. The lower triangle of the
      // expression (symmetrized first for IsSymPSD) becomes rows fixed at zero, each minus one
      // element of a new barvar, so every row reads expression entry minus matrix entry.
      // Natconmap_slackidx of each row records that element, so dual and value queries read it
      // back. Parameterized code is recorded afterwards.
      if (name.Length > 0 && HasConstraint(name))
        throw new NameError("Duplicate constraint name '" + name + "'");
      int[] shape = expr.GetShape();

      // Scalable domain, no shape checking
      if (dom.Shape != null && !Set.Match(shape,dom.Shape))
        throw new DimensionError("Mismatching expression and domain");
      
      bool swapped;
      int cone1,cone2;
      // swapped is true when Conedim1 is the smaller axis; without a set axis, the last two axes
      // are used.
      if (dom.AxisIsSet)
      {
        swapped = dom.Conedim1 < dom.Conedim2;
        cone1 = swapped? dom.Conedim1 : dom.Conedim2; // Cone1 will hold the smaller of the two
        cone2 = swapped? dom.Conedim2 : dom.Conedim1;
      }
      else
      {
        // Defaults to last two dims
        swapped = true;
        cone1 = shape.Length-2;
        cone2 = shape.Length-1;
      }

      // The two axes must have equal size; shape {2,3,3} passes with the default axes.
      if (cone2 >= shape.Length  || shape[cone1] != shape[cone2])
        throw new DimensionError("Mismatching expression and domain");

      evnerel.fusion.ExprOptimizeCode et_opt = new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(new evnerel.fusion.ExprDenseTril(swapped? cone1 : cone2,swapped? cone2 : cone1,(dom.Key == PSDKey.IsSymPSD)? new evnerel.fusion.ExprSymmetrize(cone1,cone2,expr) : expr)));
      et_opt.Eval(Rs,Ws,Xs);

      int[]    rsi32     = Rs.I32;
      long[]   rsi64     = Rs.I64;
      double[] rsf64     = Rs.F64;
      int      rsnd      = Rs.Nd;
      int      rsnelem   = Rs.Nelem;
      int      rsnz      = Rs.Nnz;
      bool     hassparsity = Rs.Hassp;
      int      rsnatom   = Rs.Ncodeatom;
      int      rsptr     = Rs.Ptr_base;
      int      rsnidxp   = Rs.Nidxs_base;
      int      rscofp    = Rs.Cof_base;
      int      rscodep   = Rs.Codeptr_base;
      int      rsatomp   = Rs.Code_base;
      int      rsconstp  = Rs.Cconst_base;

      int conedim = shape[cone2];
      // Rows per matrix are n(n+1)/2, multiplied by every other axis; shape {2,3,3} gives 6*2 =
      // 12.
      int n = conedim*(conedim+1)/2;


      for (int i = 0 ; i < rsnd ; ++i)
        if (i != cone1 && i != cone2)
          n = n*shape[i];

      int idx = this.Natconmap_alloc(n);

      int[] natidxs = new int[n];
      Natconmap.Get(idx,natidxs, 0);

      Putarows(natidxs, Rs, rsnelem, rsnz, rsptr, rsnidxp, rscofp, null);
      Xs.Clear();

      // dim holds the sizes before cone1, of cone1, between the two axes, of cone2, and after
      // cone2.
      int[] dim = new int[5];
      dim[0] = 1; dim[1] = 1; dim[2] = 1; dim[3] = 1; dim[4] = 1;

      for ( int i = 0 ; i < cone1 ; ++i)
        dim[0] *= shape[i];
      dim[1] = shape[cone1];
      for (int i = cone1+1; i < cone2 ; ++i)
        dim[2] *= shape[i];
      dim[3] = shape[cone2];
      for (int i = cone2+1; i < rsnd ; ++i)
        dim[4] *= shape[i];

      // Set all constraints to equal zeros
      double[] zeros = new double[n];
      if (!hassparsity)
        throw new UnexpectedError("Unexpected case!");
      Task_con_putboundlist_fx(natidxs, zeros);

      int totalvaridxsize = dim[0]*dim[2]*dim[4];
      int matdim = dim[1];
     
      int baridxslot = Natbarvarmap_alloc(totalvaridxsize,matdim);

      int[] barvaridxs = new int[totalvaridxsize];
      Natbarvarmap_get(baridxslot,barvaridxs);

      {
        // One single-entry matrix per lower-triangle position (i,j), stored in row order so that
        // (i,j) sits at i(i+1)/2 + j. Diagonal entries are -1 and off-diagonal ones -0.5, so with
        // both symmetric halves each matrix picks out minus the element. The loop at i sets
        // position i(i+1)/2 - 1, the diagonal of row i-1, which gives 0, 2, 5 for size 3.
        int nummat = matdim*(matdim+1)/2;
        int[] matbarvarnumelm = new int[nummat];
        for (int i = 0; i < nummat; ++i)
          matbarvarnumelm[i] = matdim;

        long[] matbarvarnumelm_nzz = new long[nummat];
        for (int i = 0; i < nummat; ++i)
          matbarvarnumelm_nzz[i] = 1L;

        int[] matbarvarnumelm_arri = new int[nummat]; 
        int[] matbarvarnumelm_arrj = new int[nummat];
        double[] matbarvarnumelm_arrf = new double[nummat];
        for (int i = 0; i < nummat; ++i)
          matbarvarnumelm_arrf[i] = -0.5;
        for (int i = 1; i < matdim+1; ++i)
          matbarvarnumelm_arrf[i*(i+1)/2-1] = -1.0;

        int nz_i0j0_ptr = 0;
        for (int i = 0 ; i < matdim ; ++i)
          for (int j = 0 ; j <= i ; ++j)
            {matbarvarnumelm_arri[nz_i0j0_ptr] = i; matbarvarnumelm_arrj[nz_i0j0_ptr] = j; ++nz_i0j0_ptr;}

        long[] symmatidx = Task_appendsymmatlist(matbarvarnumelm,matbarvarnumelm_nzz,
                                                             matbarvarnumelm_arri,matbarvarnumelm_arrj,
                                                             matbarvarnumelm_arrf);
        
        // Setting up the barvar coordinates
        int[] asymi = natidxs;
        int[] asymj = new int[n];
        long[] asymv = new long[n];

        int cur = 0;
        // cur walks the rows in the order the loops nest. The slack offset maps (row, col) with
        // col <= row into the barvar's column-major lower-triangle layout as col*d - col(col-1)/2
        // + row - col; for d 3, (2,1) gives 4.
        if (swapped)
            for (int i = 0 ; i < dim[0] ; ++i)
              for (int j = 0 ; j < dim[1] ; ++j)
                for (int k = 0 ; k < dim[2] ; ++k)
                  for (int l = 0 ; l <= j; ++l)
                  {
                    for (int m = 0 ; m < dim[4] ; ++m,++cur)
                    {
                      asymv[cur] = symmatidx[j*(j+1)/2+l];
                      asymj[cur] = barvaridxs[(i*dim[2]+k)*dim[4]+m];
                      Natconmap_slackidx[natidxs[cur]] = -(Natbarvar_ptr[asymj[cur]]+l*dim[1]-l*(l-1)/2+j-l)-1;
                    }
                  }
        else
            for (int i = 0 ; i < dim[0] ; ++i)
              for (int j = 0 ; j < dim[1] ; ++j)
                for (int k = 0 ; k < dim[2] ; ++k)
                  for (int l = j ; l < dim[1]; ++l)
                  {
                    for (int m = 0 ; m < dim[4] ; ++m,++cur)
                    {
                      asymv[cur] = symmatidx[l*(l+1)/2+j];
                      asymj[cur] = barvaridxs[(i*dim[2]+k)*dim[4]+m];
                      Natconmap_slackidx[natidxs[cur]] = -(Natbarvar_ptr[asymj[cur]]+j*dim[1]-j*(j-1)/2+l-j)-1;
                    }
                  }
        Task_putbaraijlist(asymi,asymj,asymv);

        // A negative block type marks a semidefinite block as -(id+1).
        Natconmap_type[idx] = -(baridxslot+1);
      }

      if (rsnatom == 0)
      {
          // Set all exprs to be empty (not parameterized and zero)
          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natidxs[r]] = Natconmap_codeatomtop;
            Natconmap_coderowptre[natidxs[r]] = Natconmap_codeatomtop;
          }
      }
      else
      {
          bool notpar = true;
          int numcodeatom = 0, numcodenz = 0;
          for (int r = 0 ; r < rsnelem ; ++r)
              for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
                  if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
                  {
                    numcodeatom += rsi32[rscodep+i+1] - rsi32[rscodep+i]; 
                    numcodenz += 1;
                  }
    
          int codenztop = Natconmap_codenztop;
          int codeatomtop = Natconmap_codeatomtop;
          Natconmap_codealloc(numcodenz,numcodeatom);

          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natidxs[r]] = codenztop;
            for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
              if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
              {
                for (int j = rsi32[rscodep+i] ; j < rsi32[rscodep+i+1] ; ++j)
                {
                  Natconmap_code[codeatomtop] = rsi32[rsatomp + j];
                  Natconmap_cconst[codeatomtop] = rsf64[rsconstp+j];
                  codeatomtop++;
                }

                Natconmap_codeptr[codenztop+1] = codeatomtop;
                Natconmap_codenidx[codenztop] = rsi64[rsnidxp+i];
                notpar = rsi64[rsnidxp+i] >= 0;
                codenztop++;
              }
            Natconmap_coderowptre[natidxs[r]] = codenztop;
          }
          Natconmap_numparameterized += numcodenz;
          if (!notpar)
            throw new ParameterError("Expression contains parameterized SDP non-zero");
      }

      long[] slackidxs = new long[n];
      for (int i = 0; i < n; ++i)
        slackidxs[i] = Natconmap_slackidx[natidxs[i]];

      evnerel.fusion.PSDConstraint ret = new evnerel.fusion.PSDConstraint(this,name,idx,shape,cone1,cone2,slackidxs,natidxs);
      Cons[idx] = ret;
      if (name.Length>0)
        Con_map.SetItem(name,idx);
      return ret;
    }

    /// <summary>
    /// Constraint_ constructor for linear semidefinite constraints
    /// </summary>
    /// <param name="name"></param>
    /// <param name="expr"></param>
    /// <param name="dom"></param>
    /// <returns></returns>
    private evnerel.fusion.Constraint Constraint_(String name, evnerel.fusion.Expression expr, evnerel.fusion.LinPSDDomain dom)
    {
      // Linear PSD constraint: the values along the cone axis must equal the lower triangle of a
      // new barvar, one barvar per position on the other axes. Rows are expression minus element
      // and fixed at zero, and slackidx points at the element. The barvar block has no variable
      // object, so its Barvars slot is cleared.
      if (name.Length > 0 && HasConstraint(name))
        throw new NameError("Duplicate constraint name '" + name + "'");
      if (name.Length > 0 && HasConstraint(name))
        throw new NameError("Duplicate constraint name '" + name + "'");
      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(expr))).Eval(Rs,Ws,Xs);

      int[]    rsi32     = Rs.I32;
      long[]   rsi64     = Rs.I64;
      double[] rsf64     = Rs.F64;
      int      rsnd      = Rs.Nd;
      int      rsnelem   = Rs.Nelem;
      int      rsnz      = Rs.Nnz;
      int      rsnatom   = Rs.Ncodeatom;            
      int      rsshapep  = Rs.Shape_base;
      int      rsptr     = Rs.Ptr_base;
      int      rsnidxp   = Rs.Nidxs_base;
      int      rscofp    = Rs.Cof_base;
      int      rscodep   = Rs.Codeptr_base;
      int      rsatomp   = Rs.Code_base;
      int      rsconstp  = Rs.Cconst_base;

      int[] shape = new int[rsnd];
      for (int i = 0; i < rsnd; ++i)
        shape[i] = rsi32[rsshapep+i];

      if (dom.Shape != null && !Set.Match(shape,dom.Shape))
        throw new DimensionError("Mismatching expression and domain");

      int numcon = 1;
      for (int i = 0 ; i < rsnd ; ++i)
        numcon *= shape[i];
      int cone1 = (dom.Shape != null)?dom.Conedim:(shape.Length-1);
      int conedim = shape[cone1];

      // The length of the cone axis must be a triangular number; 10 gives n 4.
      int n = (int)((evnerel.fusion.Utils.Tools.Sqrt(1+8*conedim)-1.0)/2.0);
      if ((n*(n+1)/2 != conedim))
          throw new DimensionError("Invalid size for semidefinite variable");

      int fromel = 1;
      for (int i = 0 ; i < cone1; ++i)
        fromel *= shape[i];
      int toel = 1;
      for (int i = cone1+1; i < rsnd ; ++i) 
        toel *= shape[i];

      int totalsize = fromel*toel;

      int idx = Natconmap_alloc(numcon);
      int[] natidxs = new int[numcon];
      Natconmap.Get(idx, natidxs, 0);
      Putarows(natidxs, Rs, rsnelem, rsnz, rsptr, rsnidxp, rscofp, null);

      int matbarvaridx_initslot = Natbarvarmap_alloc(totalsize,n);
      int[]      barvars = new int[totalsize];
      Natbarvarmap_get(matbarvaridx_initslot,barvars);

      Barvars[matbarvaridx_initslot] = null;

      int nummat = conedim*fromel*toel;
      int[] symdim = new int[nummat];
      for (int i = 0; i < nummat; ++i)
        symdim[i] = n;

      long[] symnumnz = new long[nummat];
      for (int i = 0; i < nummat; ++i)
        symnumnz[i] = 1L;

      double[] subf = new double[nummat];
      int[] subk = new int[nummat];
      int[] subl = new int[nummat];
      int[] subj = new int[nummat];

      int cnt = 0;
      // Loops over barvar groups, then triangle positions in column-major lower order, then
      // trailing positions. cnt follows the rows while elm counts the element offset; for n 2, elm
      // 0, 1, 2 are (0,0), (1,0), (1,1).
      for (int jjj = 0 ; jjj < fromel ; ++jjj)
      {
        int elm = 0;
        for (int j = 0 ; j < n ; ++j)
        {
          for (int i = j ; i < n ; ++i)
          {
            for (int kkk = 0 ; kkk < toel ; ++kkk)
            {
              subj[cnt] = barvars[jjj*toel + kkk];
              subk[cnt] = i;
              subl[cnt] = j;
              subf[cnt] = (i == j) ? -1.0 : -0.5;
              Natconmap_slackidx[natidxs[cnt]] = -(Natbarvar_ptr[barvars[jjj*toel + kkk]] + elm) - 1;
              cnt += 1;
            }
            elm++;
          }
        }
      }

      Natconmap_type[idx] = -(matbarvaridx_initslot+1);
      // Here Natconmap_idx holds the position within the block.
      for (int i = 0 ; i < numcon ; ++i)
      {
        Natconmap_blockid[natidxs[i]] = idx;
        Natconmap_idx[natidxs[i]] = i;
      }

      long[] offset = Task_appendsymmatlist(symdim,symnumnz,subk,subl,subf);
      Task_putbaraijlist(natidxs,subj,offset);
      Task_con_putboundlist_fx(natidxs, new double[numcon]);

      if (rsnatom == 0)
      {
          // Set all exprs to be empty (not parameterized and zero)
          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natidxs[r]] = Natconmap_codeatomtop;
            Natconmap_coderowptre[natidxs[r]] = Natconmap_codeatomtop;
          }
      }
      else
      {
          bool notpar = true;
          int numcodeatom = 0, numcodenz = 0;
          for (int r = 0 ; r < rsnelem ; ++r)
              for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
                  if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
                  {
                    numcodeatom += rsi32[rscodep+i+1] - rsi32[rscodep+i]; 
                    numcodenz += 1;
                  }
    
          int codenztop = Natconmap_codenztop;
          int codeatomtop = Natconmap_codeatomtop;
          Natconmap_codealloc(numcodenz,numcodeatom);

          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natidxs[r]] = codenztop;
            for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
              if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
              {
                for (int j = rsi32[rscodep+i] ; j < rsi32[rscodep+i+1] ; ++j)
                {
                  Natconmap_code[codeatomtop] = rsi32[rsatomp + j];
                  Natconmap_cconst[codeatomtop] = rsf64[rsconstp+j];
                  codeatomtop++;
                }

                Natconmap_codeptr[codenztop+1] = codeatomtop;
                Natconmap_codenidx[codenztop] = rsi64[rsnidxp+i];
                notpar = rsi64[rsnidxp+i] >= 0;
                codenztop++;
              }
            Natconmap_coderowptre[natidxs[r]] = codenztop;
          }
          Natconmap_numparameterized += numcodenz;
          if (!notpar)
            throw new ParameterError("Expression contains parameterized SDP non-zero");
      }

      long[] slackidxs = new long[numcon];
      for (int i = 0; i < numcon; ++i)
        slackidxs[i] = Natconmap_slackidx[natidxs[i]];

      evnerel.fusion.LinearPSDConstraint ret = new evnerel.fusion.LinearPSDConstraint(this,name,idx,shape,cone1,natidxs,slackidxs);
      Cons[idx] = ret;
      if (name.Length>0)
        Con_map.SetItem(name,idx);
      return ret;
    }




    /// <summary>
    /// Constrains expr to a cone by adding free slack variables in the cone and rows fixed at zero
    /// that read expr minus slack. The slack block gets no variable object, and Natconmap_slackidx
    /// records slack+1 so that queries read the slack. Block type varid+6 links the constraint
    /// block to its slack variable block.
    /// </summary>
    private evnerel.fusion.Constraint Constraint_(String name, evnerel.fusion.Expression expr, evnerel.fusion.ConeDomain dom)
    {
      if (name.Length > 0 && HasConstraint(name))
        throw new NameError("Duplicate constraint name '" + name + "'");
      if (name.Length > 0 && HasConstraint(name))
        throw new NameError("Duplicate constraint name '" + name + "'");
      if (dom.Int_flag) 
        throw new DomainError("Integer domain not allowed in a constraint");

      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(expr))).Eval(Rs,Ws,Xs);

      // Now, be aware of the order things are being popped off the Rs stack!
      Rs.Pop_expr();
      int[]    rsi32     = Rs.I32;
      long[]   rsi64     = Rs.I64;
      double[] rsf64     = Rs.F64;
      int      rsnd      = Rs.Nd;
      int      rsshapep  = Rs.Shape_base;
      int      rsnelem   = Rs.Nelem;
      int      rsnz      = Rs.Nnz;
      int      rsnatom   = Rs.Ncodeatom;            
      int      rsptr     = Rs.Ptr_base;
      int      rsnidxp   = Rs.Nidxs_base;
      int      rscofp    = Rs.Cof_base;
      int      rscodep   = Rs.Codeptr_base;
      int      rsatomp   = Rs.Code_base;
      int      rsconstp  = Rs.Cconst_base;

      int[] shape = new int[rsnd];
      for (int i = 0; i < rsnd; ++i)
        shape[i] = rsi32[rsshapep+i];

      if (dom.Shape != null && !Set.Match(shape,dom.Shape))
          throw new DimensionError("Mismatching expression and domain");

      // The cone axis defaults to the last dimension.
      int cone1 = (dom.AxisIsSet())? dom.GetAxis() : rsnd-1; // Default to last
      int conesize = shape[cone1];

      int toel = 1; int fromel = 1; int size = 1;
      for (int i = 0 ; i < rsnd ; ++i)
        size *= shape[i];
      for (int i = 0 ; i < cone1; ++i)
        fromel *= shape[i];
      for (int i = cone1+1; i < rsnd ; ++i) 
        toel *= shape[i];
      int numcone = fromel*toel;

      if (dom.Key == QConeKey.InQCone && conesize < 2)
          throw new DimensionError(String.Format("Invalid size ({0}) for quadratic cone",conesize));
      if (dom.Key == QConeKey.InRotatedQCone && conesize < 3)
          throw new DimensionError(String.Format("Invalid size ({0}) for rotated quadratic cone",conesize));
      if (dom.Key == QConeKey.InPExpCone && conesize != 3)
          throw new DimensionError(String.Format("Invalid size ({0}) for exponential cone",conesize));
      if (dom.Key == QConeKey.InPPowCone && conesize < 2)
          throw new DimensionError(String.Format("Invalid size ({0}) for power cone",conesize));
      if (dom.Key == QConeKey.InDExpCone && conesize != 3)
          throw new DimensionError(String.Format("Invalid size ({0}) for dual exponential cone",conesize));
      if (dom.Key == QConeKey.InDPowCone && conesize < 2)
          throw new DimensionError(String.Format("Invalid size ({0}) for dual power cone",conesize));

      /* Allocate new variable(s) */
      int varid = this.Natvarmap_alloc(size);

      int[] natvar = new int[size];
      Natvarmap.Get(varid, natvar, 0);
      int coneid = Natconemap_alloc(numcone);
      for (int i = 0 ; i < size ; ++i)
        Natvarmap_idx[natvar[i]] = varid;
      Task_var_putboundlist_fr(natvar);

      // Cone members must be consecutive
      int[] conemembers = (cone1 < shape.Length - 1) ? new int[natvar.Length] : natvar;
      if (cone1 < shape.Length - 1)
      {
        int k = 0;
        for (int i0 = 0; i0 < fromel; ++i0)
          for (int i2 = 0; i2 < toel; ++i2)
            for (int i1 = 0; i1 < conesize; ++i1)
            {
              conemembers[k] = natvar[(i0 * conesize + i1) * toel + i2];
              ++k;
            }
      }

      int[] natcone = new int[numcone];
      Natconemap.Get(coneid, natcone, 0);
      Natconemap_dim[coneid] = conesize;

      if (dom.Key == QConeKey.InQCone)
        Task_put_quadcones(natcone, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InRotatedQCone)
        Task_put_rquadcones(natcone, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InPExpCone)
        Task_put_pexpcones(natcone, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InPPowCone)
      {
        double[] alpha = new double[numcone];
        for (int i = 0; i < numcone; ++i)
          alpha[i] = dom.Alpha;
        Task_put_ppowcones(natcone, conesize, numcone, conemembers, alpha);
      }
      else if (dom.Key == QConeKey.InDExpCone)
        Task_put_dexpcones(natcone, conesize, numcone, conemembers);
      else if (dom.Key == QConeKey.InDPowCone)
      {
        double[] alpha = new double[numcone];
        for (int i = 0; i < numcone; ++i)
          alpha[i] = dom.Alpha;
        Task_put_dpowcones(natcone, conesize, numcone, conemembers, alpha);
      }
      else
        throw new UnexpectedError("Internal error: Invalid cone type");


      // The slack block is not exposed as a Variable.
      Vars[varid] = null;
      // Fixing expression
      int idx = Natconmap_alloc(size);
      int[] natcon = new int[size];
      Natconmap.Get(idx,natcon, 0);
      Natconmap_type[idx] = varid + 6;
      for (int i = 0 ; i < size ; ++i)
        Natconmap_slackidx[natcon[i]] = natvar[i] + 1;
      for (int i = 0 ; i < size ; ++i)
        Natconmap_blockid[natcon[i]] = idx;
      for (int i = 0 ; i < size ; ++i)
        Natconmap_idx[natcon[i]] = i;

      double[] vals = new double[size];
      Task_con_putboundlist_fx(natcon,vals);
      // Passing natvar as slack adds -1 on each row's slack variable.
      Putarows(natcon, Rs, rsnelem, rsnz, rsptr, rsnidxp, rscofp, natvar);


      if (rsnatom == 0)
      {
          // Set all exprs to be empty (not parameterized and zero)
          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natcon[r]] = Natconmap_codeatomtop;
            Natconmap_coderowptre[natcon[r]] = Natconmap_codeatomtop; // Zero code_len
          }
      }
      else
      {
          bool notpar = true;
          int numcodeatom = 0, numcodenz = 0;
          for (int r = 0 ; r < rsnelem ; ++r)
              for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
                  if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
                  {
                    numcodeatom += rsi32[rscodep+i+1] - rsi32[rscodep+i]; 
                    numcodenz += 1;
                  }
    
          int codenztop = Natconmap_codenztop;
          int codeatomtop = Natconmap_codeatomtop;
          Natconmap_codealloc(numcodenz,numcodeatom);

          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natcon[r]] = codenztop;
            for (int i = rsi32[rsptr+r] ; i < rsi32[rsptr+r+1] ; ++i)
              if (rsi32[rscodep+i+1] - rsi32[rscodep+i] != 1 || (rsi32[rsatomp + rsi32[rscodep+i]] != 10  &&  rsi32[rsatomp + rsi32[rscodep+i]] != BinCodeEnv.CONST) )
              {
                for (int j = rsi32[rscodep+i] ; j < rsi32[rscodep+i+1] ; ++j)
                {
                  Natconmap_code[codeatomtop] = rsi32[rsatomp + j];
                  Natconmap_cconst[codeatomtop] = rsf64[rsconstp+j];
                  codeatomtop++;
                }

                Natconmap_codeptr[codenztop+1] = codeatomtop;
                Natconmap_codenidx[codenztop] = rsi64[rsnidxp+i];
                notpar = rsi64[rsnidxp+i] >= 0;
                codenztop++;
              }
            Natconmap_coderowptre[natcon[r]] = codenztop;
          }
          Natconmap_numparameterized += numcodenz;
          if (!notpar)
            throw new ParameterError("Expression contains parameterized SDP non-zero");
      }

      evnerel.fusion.ConicConstraint ret = new evnerel.fusion.ConicConstraint(this,name,dom,shape,idx,natcon,natvar);
      Cons[idx] = ret;
      if (name.Length>0)
        Con_map.SetItem(name,idx);
      return ret;

    }

    /// <summary>
    /// Linear constraint with a free, upper, lower or fixed bound. After the rows are written, the
    /// right-hand side is zeros without Bnd, repeated when scalable, scattered by row-major
    /// position for a sparse pattern, zeros for an empty domain, and otherwise one value per row.
    /// The type codes match the variable builder: 1 free, 2 lower, 3 upper, 5 fixed.
    /// </summary>
    private evnerel.fusion.Constraint Constraint_(String name, evnerel.fusion.Expression expr, evnerel.fusion.LinearDomain dom)
    {
      if (name.Length > 0 && HasConstraint(name))
        throw new NameError("Duplicate constraint name '" + name + "'");
      if (dom.Cardinal_flag) 
        throw new DomainError("Integer domain not allowed in a constraint");
      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(expr))).Eval(Rs,Ws,Xs);

      // Now, be aware of the order things are being popped off the Rs stack!
      Rs.Pop_expr();
      int[]    rsi32     = Rs.I32;
      int      rsnd      = Rs.Nd;
      int      rsnelem   = Rs.Nelem;
      int      rsnz      = Rs.Nnz;
      int      rsnatom   = Rs.Ncodeatom;            
      int      rsshapep  = Rs.Shape_base;
      int      rsptr     = Rs.Ptr_base;
      int      rsnidxp   = Rs.Nidxs_base;
      int      rscofp    = Rs.Cof_base;
      int      rscodep   = Rs.Codeptr_base;
      int      rsatomp   = Rs.Code_base;
      int      rsconstp  = Rs.Cconst_base;

      int[] shape = new int[rsnd];
      for (int i = 0; i < rsnd; ++i)
        shape[i] = rsi32[rsshapep+i];

      int n = 1;
      for (int i= 0 ; i < rsnd ; ++i)
        n *= shape[i];

      if (dom.Shape != null && !Set.Match(shape,dom.Shape))
        throw new DimensionError("Mismatching expression and domain");

      int idx = Natconmap_alloc(n);
      int[] natidxs = new int[n];
      Natconmap.Get(idx, natidxs, 0);
      Putarows(natidxs, Rs, rsnelem, rsnz, rsptr, rsnidxp, rscofp, null);

      int[,] spm     = dom.Sparsity;
      bool isempty = dom.Empty;
      double[] bnd = dom.Bnd;
      bool isscal  = dom.Scalable;

      double[] retval;
      if (bnd == null)
      {
        retval = new double[natidxs.Length];
      }
      else if (isscal)
      {
        retval = new double[natidxs.Length];
        for (int i = 0; i < natidxs.Length; ++i)
          retval[i] = bnd[0];
      }
      else if (spm != null)
      {
        int[] dim = new int[rsnd];
        dim[rsnd-1] = 1;
        for (int i = 1 ; i < rsnd ; ++i)
          dim[rsnd-i-1] = dim[rsnd-i]*shape[rsnd-i];
        retval = new double[natidxs.Length];
        for (int i = 0 ; i < spm.GetLength(0) ; ++i)
        {
          int jdx = 0;
          for (int j = 0 ; j < rsnd ; ++j)
            jdx += dim[j]*spm[i,j];
          retval[jdx] = bnd[i];
        }
      }
      else if (isempty)
      {
        retval = new double[natidxs.Length];
      }
      else
      {
        retval = new double[natidxs.Length];
        for (int i = 0; i < natidxs.Length; ++i)
          retval[i] = bnd[i];
      }

      for (int i = 0 ; i < n ; ++i)
      {
          Natconmap_idx[natidxs[i]] = idx;
          Natconmap_slackidx[natidxs[i]] = 0;
      }
      if (dom.Key == RelationKey.IsFree)
      {
        Natconmap_type[idx] = 1;
        Task_con_putboundlist_fr(natidxs);
      }
      if (dom.Key == RelationKey.LessThan)
      {
        Natconmap_type[idx] = 3;
        Task_con_putboundlist_up(natidxs,retval);
      }
      else if (dom.Key == RelationKey.GreaterThan)
      {
        Natconmap_type[idx] = 2;
        Task_con_putboundlist_lo(natidxs,retval);
      }
      else if (dom.Key == RelationKey.EqualsTo)
      {
        Natconmap_type[idx] = 5;
        Task_con_putboundlist_fx(natidxs,retval);
      }

      if (rsnatom == 0)
      {
          // Set all exprs to be empty (not parameterized and zero)
          for (int r = 0 ; r < rsnelem ; ++r)
          {
            Natconmap_coderowptrb[natidxs[r]] = Natconmap_codeatomtop;
            Natconmap_coderowptre[natidxs[r]] = Natconmap_codeatomtop; // Zero code_len
          }
      }
      else
      {
          // Parameterized terms are stored through Replace_row_code.
          Replace_row_code(Rs, natidxs, rsptr, rsnidxp, rscodep, rsatomp,rsconstp);
      }


      evnerel.fusion.LinearConstraint ret = new evnerel.fusion.LinearConstraint(this, name, idx, shape, natidxs);

      Cons[idx] = ret;
      if (name.Length>0)
        Con_map.SetItem(name,idx);
      return ret;
        
    }

    /// <summary>
    /// The constant-objective overloads default to minimization.
    /// </summary>
    public virtual void Objective(double c)
    {
      this.Objective_("",evnerel.fusion.ObjectiveSense.Minimize, Expr.ConstTerm(c));
    }

    public virtual void Objective(evnerel.fusion.ObjectiveSense sense, double c)
    {
      Objective_("",sense, Expr.ConstTerm(c));
    }


    public virtual void Objective(evnerel.fusion.ObjectiveSense sense, evnerel.fusion.Expression expr)
    {
      Objective_("", sense, expr);
    }

    public virtual void Objective(String name, double c)
    {
      this.Objective_(name,evnerel.fusion.ObjectiveSense.Minimize, Expr.ConstTerm(c));
    }

    public virtual void Objective(String name, evnerel.fusion.ObjectiveSense sense, double c)
    {
      Objective_(name,sense, Expr.ConstTerm(c));
    }


    public virtual void Objective(String name, evnerel.fusion.ObjectiveSense sense, evnerel.fusion.Expression expr)
    {
      Objective_(name, sense, expr);
    }

    /// <summary>
    /// Sets the objective from a scalar expression. Plain terms go to the linear objective with
    /// constant 0.0, and semidefinite terms become barc entries with off-diagonal coefficients
    /// halved. Parameterized terms replace the stored objective code, or clear it when there are
    /// none; Flush_parameters evaluates them later.
    /// </summary>
    private void Objective_(String name, evnerel.fusion.ObjectiveSense sense, evnerel.fusion.Expression expr)
    {

      Task_putobjectivename(name);
      // Uses fresh work stacks, so the member stacks Ws and Rs are left untouched.
      evnerel.fusion.WorkStack ws = new evnerel.fusion.WorkStack();
      evnerel.fusion.WorkStack rs = new evnerel.fusion.WorkStack();
      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprOptimizeCode(new evnerel.fusion.ExprCompress(expr))).Eval(ws,rs,Xs);

      ws.Pop_expr();
      int[]    wsi32     = ws.I32;
      long[]   wsi64     = ws.I64;
      double[] wsf64     = ws.F64;
      int      wsnd      = ws.Nd;
      int      wsnelem   = ws.Nelem;
      int      wsnz      = ws.Nnz;
      int      wsnatom   = ws.Ncodeatom;            
      int      wsptr     = ws.Ptr_base;
      int      wsshapep  = ws.Shape_base;
      int      wsnidxp   = ws.Nidxs_base;
      int      wscofp    = ws.Cof_base;
      int      wsatomp   = ws.Code_base;
      int      wscodep   = ws.Codeptr_base;
      int      wsconstp  = ws.Cconst_base;


      long nummat = 1;
      for (int i = 0 ; i < wsnd ; ++i)
          nummat *= wsi32[wsshapep+i];

      // The expression must be exactly one element.
      if (nummat != 1)
        throw new LengthError("Invalid expression size for objective");

      if (wsnelem != 1)
        throw new LengthError("Invalid expression for objective");

      int numplainnz = 0;
      int numbarnz = 0;


      for (int i = 0 ; i < wsnz ; ++i)
          if (wsi64[wsnidxp+i] < 0)
              ++numbarnz;
          else if (wsi64[wsnidxp+i] >= 0)
              ++numplainnz;

      int[] subj_a = new int[numplainnz];
      double[] val_a = new double[numplainnz];


      int ptr = 0;
      for (int i = 0 ; i < wsnz ; ++i)
        if (wsi64[wsnidxp + i] >= 0)
        {
          subj_a[ptr] = (int)wsi64[wsnidxp + i];
          val_a[ptr] = wsf64[wscofp + i];
          ++ptr;
        }

      Task_putobjective(sense == evnerel.fusion.ObjectiveSense.Maximize, subj_a, val_a, 0.0);


      if (numbarnz > 0)
      {
          int[] barj = new int[numbarnz];
          int[] bari = new int[numbarnz];
          int[] barl = new int[numbarnz];
          double[] barf = new double[numbarnz];

          // The first numbarnz terms are taken to be the semidefinite ones, so they must come
          // first in the element.
          for (int i = 0 ; i < numbarnz ; ++i)
          {
            long valuei = -(wsi64[i+wsnidxp]+1);
            barj[i] = Natbarvar_idx[(int)valuei];
            bari[i] = Natbarvar_i[(int)valuei];
            barl[i] = Natbarvar_j[(int)valuei];
            barf[i] = (bari[i] == barl[i])? wsf64[i+wscofp] :(0.5*wsf64[i+wscofp]);
          }

          Task_putbarc(barj,bari,barl,barf);
      }

      // With the code cleared, a later Flush_parameters leaves the objective alone and
      // UpdateObjective is allowed.
      if (wsnatom == 0)
      {
          // Not parameterized
          Natconmap_objcodenidx = null;
          Natconmap_objcodeptr = null;
          Natconmap_objcode = null;
          Natconmap_objcconst = null;
      }
      else
      {
          bool notpar = true;
          int numcodeatom = 0, numcodenz = 0;
          for (int i = wsi32[wsptr] ; i < wsi32[wsptr+1] ; ++i)
              if (wsi32[wscodep+i+1] - wsi32[wscodep+i] != 1 || (wsi32[wsatomp + wsi32[wscodep+i]] != 10  &&  wsi32[wsatomp + wsi32[wscodep+i]] != BinCodeEnv.CONST) )
              {
                  numcodeatom += wsi32[wscodep+i+1] - wsi32[wscodep+i]; 
                  numcodenz += 1;
              }
    
          if (numcodenz > 0)
          {
            long[]   objcodenidx = new long[numcodenz];
            int[]    objcodeptr  = new int[numcodenz+1];
            int[]    objcode     = new int[numcodeatom];
            double[] objcconst   = new double[numcodeatom];
          
            int codeatomtop = 0;
            int codenztop = 0;
          
            for (int i = wsi32[wsptr] ; i < wsi32[wsptr+1] ; ++i)
                if (wsi32[wscodep+i+1] - wsi32[wscodep+i] != 1 || (wsi32[wsatomp + wsi32[wscodep+i]] != 10  &&  wsi32[wsatomp + wsi32[wscodep+i]] != BinCodeEnv.CONST) )
                {
                    for (int j = wsi32[wscodep+i] ; j < wsi32[wscodep+i+1] ; ++j)
                    {
                        objcode[codeatomtop] = wsi32[wsatomp + j];
                        objcconst[codeatomtop] = wsf64[wsconstp+j];
                        codeatomtop++;
                    }

                    objcodeptr[codenztop+1] = codeatomtop;
                    objcodenidx[codenztop] = wsi64[wsnidxp+i];
                    notpar = objcodenidx[codenztop] >= 0;
                    codenztop++;
                }
            Natconmap_objcodenidx = objcodenidx;
            Natconmap_objcodeptr = objcodeptr;
            Natconmap_objcode = objcode;
            Natconmap_objcconst = objcconst;
          }
          else
          {
            Natconmap_objcodenidx = null;
            Natconmap_objcodeptr = null;
            Natconmap_objcode = null;
            Natconmap_objcconst = null;
          }
          if (!notpar)
            throw new ParameterError("Expression contains parameterized SDP non-zero");
      }
    }

    /// <summary>
    /// Rewrites the objective coefficients of x's native variables from a scalar expression. It is
    /// refused for parameterized objectives and for semidefinite entries. Indices are sorted if
    /// needed, then merged with the expression's terms; variables of x absent from expr get 0, and
    /// all other coefficients stay as they are.
    /// </summary>
    public virtual void UpdateObjective(evnerel.fusion.Expression expr, evnerel.fusion.Variable x)
    {
      if (expr.GetSize() != 1 )
        throw new DimensionError("Invalid expression size for objective");
      if (Natconmap_objcodenidx != null)
        throw new UpdateError("Cannot update parameterized objective");

      // For sparse variables only instantiated entries are collected; sp receives their positions
      // and is not used further.
      int xnum = x.NumInst();
      long[] nidxs = new long[xnum];
      if (xnum < x.GetSize())
      {
        long[] sp = new long[xnum];
        x.Inst(0, sp, 0, nidxs);
      }
      else
        x.Inst(0, nidxs);

      for (int i = 0; i < xnum; ++i)
        if(nidxs[i] < 0)
          throw new UpdateError("Updating semidefinite terms is currently not possible");

      // Is the nidxs list sorted?
      bool issorted = true;                        
      for (int i = 0 ; i < xnum-1 ; ++i)
        issorted = issorted && ( nidxs[i] < nidxs[i+1] );

      // subj will hold the variable indexes to update
      int[] subj = null;

      if (issorted)
      {
        subj = new int[xnum];
        for (int i = 0; i < xnum; ++i)
          subj[i] = (int) nidxs[i];
      }
      else
      {
        // subj ends up in ascending order, so {7,2,5} becomes {2,5,7}.
        long[] ordering = new long[xnum];
        for (int i = 0; i < xnum; ++i)
          ordering[i] = i;

        CommonTools.ArgQsort(ordering,nidxs,null,0L,xnum);
        subj = new int[xnum];
        for (int i = 0; i < xnum; ++i)
          subj[i] = (int) nidxs[(int) ordering[i]];
      }

      double[] val = new double[subj.Length];

      // There is no code optimization pass here; any atoms make the update fail below.
      new evnerel.fusion.ExprDense(new evnerel.fusion.ExprCompress(expr)).Eval(Ws,Rs,Xs);

      Ws.Pop_expr();
      int n_nelems = Ws.Nelem;
      int n_codeatom = Ws.Ncodeatom;
      int n_ptr = Ws.Ptr_base;
      int n_nidxs = Ws.Nidxs_base;      
      int n_cof = Ws.Cof_base;
      if ( n_codeatom > 0)
        throw new UpdateError("Cannot update parameterized objective");

      int[]       ptr = Ws.I32;
      long[]       nidxs0 = Ws.I64;
      double[]    cof = Ws.F64;

      int offset = 0;
      for (int k = 0 ; k < n_nelems ; ++k)
      {
        int base0 = ptr[n_ptr + k];
        int base1 = ptr[n_ptr + k + 1];

        int ii = base0, jj = 0;

        // Merges the ascending subj with the expression's indices, as Update does with varidxs.
        while (jj < subj.Length && ii < base1)
        {
          if (subj[jj] < nidxs0[n_nidxs + ii])
            ++jj;
          else if (subj[jj] > nidxs0[n_nidxs + ii])
            ++ii;
          else
          {
            val[offset + jj] = cof[n_cof + ii];
            ++jj;
            ++ii;
          }
        }
        offset += subj.Length;
      }

      Task_putclist(subj,val);
    }
  }
}
