namespace evnerel
{
  public partial class Task : System.IDisposable
    {
        /// <summary>
        ///   <para>Retrieves the status of a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="solsta"><para>Solution status.</para></param>
        public void getsolsta(evnerel.soltype whichsol, out evnerel.solsta solsta)
        {
          // Each method here takes the lock on this task, reads the native handle, makes its
          // native calls, and passes each result code to handle_res. Monitor.Exit sits in finally,
          // so the lock is released even when handle_res throws. Without that, one failed call
          // would block every later call on this task.
          try
          {
            // The lock is on the Task instance itself. Any two of these methods on the same task
            // therefore run one after the other across threads. Any other code that locks on this
            // object joins the same queue.
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            // The handle is read only after the lock is held. The value used is the one in force
            // for the whole call, and no other locked method on this task can act in between.
            System.IntPtr ntask = this.Native;
            // solsta is an out parameter assigned by the native call. C# requires it to be set on
            // every normal exit, and this call is the only place that sets it.
            res = MSK_XX_getsolsta(ntask, whichsol, out solsta);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Retrieves the problem status for the requested solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <returns><para>Problem status.</para></returns>

        public evnerel.prosta getprosta(evnerel.soltype whichsol)
        {
          // prosta is left unassigned here. The out argument of the native call below satisfies
          // definite assignment. The return after the finally block runs only when handle_res did
          // not throw, so a caller never receives a value from a failed query.
          evnerel.prosta prosta;
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            res = MSK_XX_getprosta(ntask, whichsol, out prosta);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
          return prosta;
        }

        /// <summary>
        /// This makes the same native query as the overload above but hands the status back through
        /// an out parameter instead of a return value. Both overloads take the same lock.
        /// </summary>
        public void getprosta(evnerel.soltype whichsol, out evnerel.prosta prosta)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            res = MSK_XX_getprosta(ntask, whichsol, out prosta);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the status keys for the constraints.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="skc"><para>Status keys for the constraints.</para></param>

        public void getskc(evnerel.soltype whichsol, evnerel.stakey[] skc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // OPTIONAL_LENGTH(getskc,skc,int,num)
            int skc_numtotal__tmp_get_0 = 0;
            // The count stays 0 unless skc is non-null. A null skc skips both the count query and
            // the length check and goes to the native call as given.
            int skc_numtotal = 0;
            { if (skc != null)
              {
                // skc holds one status key per constraint, so the required length comes from
                // getnumcon. That query's result goes through handle_res before the count is used.
                // A failed count query stops the method before the data call.
                res = MSK_XX_getnumcon(ntask, out skc_numtotal__tmp_get_0); handle_res(res);

                skc_numtotal = skc_numtotal__tmp_get_0;
                // Only a lower bound is enforced, and longer arrays are accepted. Example: with 5
                // constraints, arrays of length 5 or 8 pass, and length 4 throws
                // ArrayLengthException before any data call.
                if (skc_numtotal > skc.Length)
                  throw new evnerel.ArrayLengthException("getskc", "skc");
              }
            }
              
            // The native call receives no length argument. The comparison above is the only thing
            // in this method that matches the array to the count the native side works with.
            res = MSK_XX_getskc(ntask, whichsol, skc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the status keys for the variables.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="skx"><para>Status keys for the variables.</para></param>

        public void getskx(evnerel.soltype whichsol, evnerel.stakey[] skx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // OPTIONAL_LENGTH(getskx,skx,int,num)
            int skx_numtotal__tmp_get_2 = 0;
            int skx_numtotal = 0;
            { if (skx != null)
              {
                // skx is sized by the number of variables, not constraints. For the non-null case
                // it follows the same rule and checks as getskc.
                res = MSK_XX_getnumvar(ntask, out skx_numtotal__tmp_get_2); handle_res(res);

                skx_numtotal = skx_numtotal__tmp_get_2;
                if (skx_numtotal > skx.Length)
                  throw new evnerel.ArrayLengthException("getskx", "skx");
              }
            }
              
            res = MSK_XX_getskx(ntask, whichsol, skx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the status keys for the conic constraints.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="skn"><para>The status keys of the conic constraints.</para></param>

        public void getskn(evnerel.soltype whichsol, evnerel.stakey[] skn)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // OPTIONAL_LENGTH(getskn,skn,int,num)
            int skn_numtotal__tmp_get_4 = 0;
            int skn_numtotal = 0;
            { if (skn != null)
              {
                // skn is sized by the number of cones from getnumcone. A null skn skips the check,
                // as in getskc and getskx.
                res = MSK_XX_getnumcone(ntask, out skn_numtotal__tmp_get_4); handle_res(res);

                skn_numtotal = skn_numtotal__tmp_get_4;
                if (skn_numtotal > skn.Length)
                  throw new evnerel.ArrayLengthException("getskn", "skn");
              }
            }
              
            res = MSK_XX_getskn(ntask, whichsol, skn);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the xc vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="xc"><para>Solution for the constraints.</para></param>

        public void getxc(evnerel.soltype whichsol, double[] xc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int xc_numtotal__tmp_get_6 = 0;
            int xc_numtotal = 0;
            
            // ALLOC_BOUNDARY(getxc,xc,double)
            // Always check that the array is allocated
            if (xc == null)
              throw new evnerel.NullArrayException("Array argument \"xc\" may not be null");
            {// OPTIONAL_LENGTH(getxc,xc,long,num)
              if (xc == null)
                throw new evnerel.ArrayLengthException("getxc", "xc");
              
            }
            
             if(xc != null)
              {
                // xc holds one value per constraint, so the count comes from getnumcon. Unlike
                // getskc, a null xc has already been rejected with NullArrayException, so this
                // count query runs on every call that gets this far.
                res = MSK_XX_getnumcon(ntask, out xc_numtotal__tmp_get_6); handle_res(res);

                xc_numtotal = xc_numtotal__tmp_get_6;
                // Example: with 12 constraints, an xc of length 12 or more passes, and length 11
                // throws before the native call.
                if (xc_numtotal > xc.Length)
                  throw new evnerel.ArrayLengthException("getxc", "xc");
              }
            
            // The managed array goes to the native call with no length. Checking it first keeps
            // the native side from writing past the end of the array.
            res = MSK_XX_getxc(ntask, whichsol, xc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the xx vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="xx"><para>Solution for the variables.</para></param>

        public void getxx(evnerel.soltype whichsol, double[] xx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int xx_numtotal__tmp_get_7 = 0;
            int xx_numtotal = 0;
            
            // ALLOC_BOUNDARY(getxx,xx,double)
            // Always check that the array is allocated
            if (xx == null)
              throw new evnerel.NullArrayException("Array argument \"xx\" may not be null");
            {// OPTIONAL_LENGTH(getxx,xx,long,num)
              if (xx == null)
                throw new evnerel.ArrayLengthException("getxx", "xx");
              
            }
            
             if(xx != null)
              {
                // xx holds one value per variable, so the count comes from getnumvar rather than
                // getnumcon.
                res = MSK_XX_getnumvar(ntask, out xx_numtotal__tmp_get_7); handle_res(res);

                xx_numtotal = xx_numtotal__tmp_get_7;
                if (xx_numtotal > xx.Length)
                  throw new evnerel.ArrayLengthException("getxx", "xx");
              }
            
            // The array length is at least the variable count at this point, and both the count
            // query and this call run under the same lock.
            res = MSK_XX_getxx(ntask, whichsol, xx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the y vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="y"><para>Solution for the dual constraints associated with equalities.</para></param>

        public void gety(evnerel.soltype whichsol, double[] y)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int y_numtotal__tmp_get_8 = 0;
            int y_numtotal = 0;
            
            // ALLOC_BOUNDARY(gety,y,double)
            // Always check that the array is allocated
            if (y == null)
              throw new evnerel.NullArrayException("Array argument \"y\" may not be null");
            {// OPTIONAL_LENGTH(gety,y,long,num)
              if (y == null)
                throw new evnerel.ArrayLengthException("gety", "y");
              
            }
            
             if(y != null)
              {
                // y holds one dual value per constraint, so the length rule matches xc: at least
                // getnumcon entries.
                res = MSK_XX_getnumcon(ntask, out y_numtotal__tmp_get_8); handle_res(res);

                y_numtotal = y_numtotal__tmp_get_8;
                if (y_numtotal > y.Length)
                  throw new evnerel.ArrayLengthException("gety", "y");
              }
            
            res = MSK_XX_gety(ntask, whichsol, y);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the slc vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="slc"><para>Solution for the lower limits on the constraints.</para></param>

        public void getslc(evnerel.soltype whichsol, double[] slc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int slc_numtotal__tmp_get_10 = 0;
            int slc_numtotal = 0;
            
            // ALLOC_BOUNDARY(getslc,slc,double)
            // Always check that the array is allocated
            if (slc == null)
              throw new evnerel.NullArrayException("Array argument \"slc\" may not be null");
            {// OPTIONAL_LENGTH(getslc,slc,long,num)
              if (slc == null)
                throw new evnerel.ArrayLengthException("getslc", "slc");
              
            }
            
             if(slc != null)
              {
                // slc holds one value per constraint, sized by getnumcon like xc and y.
                res = MSK_XX_getnumcon(ntask, out slc_numtotal__tmp_get_10); handle_res(res);

                slc_numtotal = slc_numtotal__tmp_get_10;
                if (slc_numtotal > slc.Length)
                  throw new evnerel.ArrayLengthException("getslc", "slc");
              }
            
            res = MSK_XX_getslc(ntask, whichsol, slc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the suc vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="suc"><para>Solution for the upper limits on the constraints.</para></param>

        public void getsuc(evnerel.soltype whichsol, double[] suc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int suc_numtotal__tmp_get_12 = 0;
            int suc_numtotal = 0;
            
            // ALLOC_BOUNDARY(getsuc,suc,double)
            // Always check that the array is allocated
            if (suc == null)
              throw new evnerel.NullArrayException("Array argument \"suc\" may not be null");
            {// OPTIONAL_LENGTH(getsuc,suc,long,num)
              if (suc == null)
                throw new evnerel.ArrayLengthException("getsuc", "suc");
              
            }
            
             if(suc != null)
              {
                // suc holds one value per constraint, sized by getnumcon like slc.
                res = MSK_XX_getnumcon(ntask, out suc_numtotal__tmp_get_12); handle_res(res);

                suc_numtotal = suc_numtotal__tmp_get_12;
                if (suc_numtotal > suc.Length)
                  throw new evnerel.ArrayLengthException("getsuc", "suc");
              }
            
            res = MSK_XX_getsuc(ntask, whichsol, suc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the slx vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="slx"><para>Solution for the lower bounds on the variables.</para></param>

        public void getslx(evnerel.soltype whichsol, double[] slx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int slx_numtotal__tmp_get_14 = 0;
            int slx_numtotal = 0;
            
            // ALLOC_BOUNDARY(getslx,slx,double)
            // Always check that the array is allocated
            if (slx == null)
              throw new evnerel.NullArrayException("Array argument \"slx\" may not be null");
            {// OPTIONAL_LENGTH(getslx,slx,long,num)
              if (slx == null)
                throw new evnerel.ArrayLengthException("getslx", "slx");
              
            }
            
             if(slx != null)
              {
                // slx holds one value per variable, sized by getnumvar like xx.
                res = MSK_XX_getnumvar(ntask, out slx_numtotal__tmp_get_14); handle_res(res);

                slx_numtotal = slx_numtotal__tmp_get_14;
                if (slx_numtotal > slx.Length)
                  throw new evnerel.ArrayLengthException("getslx", "slx");
              }
            
            res = MSK_XX_getslx(ntask, whichsol, slx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the sux vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="sux"><para>Solution for the upper bounds on the variables.</para></param>

        public void getsux(evnerel.soltype whichsol, double[] sux)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int sux_numtotal__tmp_get_16 = 0;
            int sux_numtotal = 0;
            
            // ALLOC_BOUNDARY(getsux,sux,double)
            // Always check that the array is allocated
            if (sux == null)
              throw new evnerel.NullArrayException("Array argument \"sux\" may not be null");
            {// OPTIONAL_LENGTH(getsux,sux,long,num)
              if (sux == null)
                throw new evnerel.ArrayLengthException("getsux", "sux");
              
            }
            
             if(sux != null)
              {
                // sux holds one value per variable, sized by getnumvar like slx.
                res = MSK_XX_getnumvar(ntask, out sux_numtotal__tmp_get_16); handle_res(res);

                sux_numtotal = sux_numtotal__tmp_get_16;
                if (sux_numtotal > sux.Length)
                  throw new evnerel.ArrayLengthException("getsux", "sux");
              }
            
            res = MSK_XX_getsux(ntask, whichsol, sux);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the snx vector for a solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="snx"><para>Solution for the conic constraints.</para></param>

        public void getsnx(evnerel.soltype whichsol, double[] snx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int snx_numtotal__tmp_get_18 = 0;
            int snx_numtotal = 0;
            
            // ALLOC_BOUNDARY(getsnx,snx,double)
            // Always check that the array is allocated
            if (snx == null)
              throw new evnerel.NullArrayException("Array argument \"snx\" may not be null");
            {// OPTIONAL_LENGTH(getsnx,snx,long,num)
              if (snx == null)
                throw new evnerel.ArrayLengthException("getsnx", "snx");
              
            }
            
             if(snx != null)
              {
                // snx is sized here by the variable count, the same as xx, slx and sux, not by the
                // cone count that getskn uses.
                res = MSK_XX_getnumvar(ntask, out snx_numtotal__tmp_get_18); handle_res(res);

                snx_numtotal = snx_numtotal__tmp_get_18;
                if (snx_numtotal > snx.Length)
                  throw new evnerel.ArrayLengthException("getsnx", "snx");
              }
            
            res = MSK_XX_getsnx(ntask, whichsol, snx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the skc vector for a slice of the constraints.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="skc"><para>Status keys for the constraints.</para></param>

        public void getskcslice(evnerel.soltype whichsol, int first, int last, evnerel.stakey[] skc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getskcslice,skc,evnerel.stakey)
            // OPTIONAL_LENGTH(getskcslice,skc,long,last-first)
            int skc_numtotal__tmp_get_20 = 0;
            // The slice methods never query the task for a count. The required length is taken
            // from the arguments alone.
            int skc_numtotal = 0;
            { if (skc != null)
              {
                // The slice is half-open, so the count is last-first. Example: first 3 and last 7
                // give 4 keys, for indices 3 through 6, and skc needs length 4 or more. If last is
                // below first the count is negative and no array fails the check. A null skc is
                // let through unchecked.
                var tmp_skc_numtotal=last-first; skc_numtotal = tmp_skc_numtotal;
                if (skc_numtotal > skc.Length)
                  throw new evnerel.ArrayLengthException("getskcslice", "skc");
              }
            }
            
            // first and last go to the native call exactly as given. This wrapper does not compare
            // them with the number of constraints.
            res = MSK_XX_getskcslice(ntask, whichsol, first, last, skc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the skx vector for a slice of the variables.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="skx"><para>Status keys for the variables.</para></param>

        public void getskxslice(evnerel.soltype whichsol, int first, int last, evnerel.stakey[] skx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getskxslice,skx,evnerel.stakey)
            // OPTIONAL_LENGTH(getskxslice,skx,long,last-first)
            int skx_numtotal__tmp_get_22 = 0;
            int skx_numtotal = 0;
            { if (skx != null)
              {
                // The count is last-first, as in getskcslice. Example: first 0 and last 10 need
                // skx length 10 or more. A null skx is not checked here.
                var tmp_skx_numtotal=last-first; skx_numtotal = tmp_skx_numtotal;
                if (skx_numtotal > skx.Length)
                  throw new evnerel.ArrayLengthException("getskxslice", "skx");
              }
            }
            
            res = MSK_XX_getskxslice(ntask, whichsol, first, last, skx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the xc vector for a slice of constraints from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="xc"><para>Solution for the constraints.</para></param>

        public void getxcslice(evnerel.soltype whichsol, int first, int last, double[] xc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getxcslice,xc,double)
            // OPTIONAL_LENGTH(getxcslice,xc,long,last-first)
            int xc_numtotal__tmp_get_23 = 0;
            int xc_numtotal = 0;
            { if (xc != null)
              {
                // The count is last-first, the number of constraint entries from first up to but
                // not including last. A null xc skips the check.
                var tmp_xc_numtotal=last-first; xc_numtotal = tmp_xc_numtotal;
                if (xc_numtotal > xc.Length)
                  throw new evnerel.ArrayLengthException("getxcslice", "xc");
              }
            }
            
            res = MSK_XX_getxcslice(ntask, whichsol, first, last, xc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the xx vector for a slice of variables from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="xx"><para>Solution for the variables.</para></param>

        public void getxxslice(evnerel.soltype whichsol, int first, int last, double[] xx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getxxslice,xx,double)
            // OPTIONAL_LENGTH(getxxslice,xx,long,last-first)
            int xx_numtotal__tmp_get_24 = 0;
            int xx_numtotal = 0;
            { if (xx != null)
              {
                // The count is last-first, the number of variable entries in the half-open range.
                // A null xx skips the check.
                var tmp_xx_numtotal=last-first; xx_numtotal = tmp_xx_numtotal;
                if (xx_numtotal > xx.Length)
                  throw new evnerel.ArrayLengthException("getxxslice", "xx");
              }
            }
            
            res = MSK_XX_getxxslice(ntask, whichsol, first, last, xx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the y vector for slice of constraints from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="y"><para>Solution for the dual constraint associated with equalities.</para></param>

        public void getyslice(evnerel.soltype whichsol, int first, int last, double[] y)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getyslice,y,double)
            // OPTIONAL_LENGTH(getyslice,y,long,last-first)
            int y_numtotal__tmp_get_25 = 0;
            int y_numtotal = 0;
            { if (y != null)
              {
                // The count is last-first. Example: first 2 and last 5 ask for 3 dual values, so y
                // needs length 3 or more.
                var tmp_y_numtotal=last-first; y_numtotal = tmp_y_numtotal;
                if (y_numtotal > y.Length)
                  throw new evnerel.ArrayLengthException("getyslice", "y");
              }
            }
            
            res = MSK_XX_getyslice(ntask, whichsol, first, last, y);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the slc vector for a slice of constraints from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="slc"><para>Solution for the lower limit on the constraints.</para></param>

        public void getslcslice(evnerel.soltype whichsol, int first, int last, double[] slc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getslcslice,slc,double)
            // OPTIONAL_LENGTH(getslcslice,slc,long,last-first)
            int slc_numtotal__tmp_get_26 = 0;
            int slc_numtotal = 0;
            { if (slc != null)
              {
                // The count is last-first. A shorter slc throws ArrayLengthException before the
                // native call.
                var tmp_slc_numtotal=last-first; slc_numtotal = tmp_slc_numtotal;
                if (slc_numtotal > slc.Length)
                  throw new evnerel.ArrayLengthException("getslcslice", "slc");
              }
            }
            
            res = MSK_XX_getslcslice(ntask, whichsol, first, last, slc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the suc vector for a slice of constraints from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="suc"><para>Solution for the upper limit on the constraints.</para></param>

        public void getsucslice(evnerel.soltype whichsol, int first, int last, double[] suc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getsucslice,suc,double)
            // OPTIONAL_LENGTH(getsucslice,suc,long,last-first)
            int suc_numtotal__tmp_get_27 = 0;
            int suc_numtotal = 0;
            { if (suc != null)
              {
                // The count is last-first, with the same half-open rule as the other slice
                // getters.
                var tmp_suc_numtotal=last-first; suc_numtotal = tmp_suc_numtotal;
                if (suc_numtotal > suc.Length)
                  throw new evnerel.ArrayLengthException("getsucslice", "suc");
              }
            }
            
            res = MSK_XX_getsucslice(ntask, whichsol, first, last, suc);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the slx vector for a slice of variables from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="slx"><para>Solution for the lower bounds on the variables.</para></param>

        public void getslxslice(evnerel.soltype whichsol, int first, int last, double[] slx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getslxslice,slx,double)
            // OPTIONAL_LENGTH(getslxslice,slx,long,last-first)
            int slx_numtotal__tmp_get_28 = 0;
            int slx_numtotal = 0;
            { if (slx != null)
              {
                // The count is last-first, the number of variable lower-bound entries requested.
                var tmp_slx_numtotal=last-first; slx_numtotal = tmp_slx_numtotal;
                if (slx_numtotal > slx.Length)
                  throw new evnerel.ArrayLengthException("getslxslice", "slx");
              }
            }
            
            res = MSK_XX_getslxslice(ntask, whichsol, first, last, slx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the sux vector for a slice of variables from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="sux"><para>Solution for the upper bounds on the variables.</para></param>

        public void getsuxslice(evnerel.soltype whichsol, int first, int last, double[] sux)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getsuxslice,sux,double)
            // OPTIONAL_LENGTH(getsuxslice,sux,long,last-first)
            int sux_numtotal__tmp_get_29 = 0;
            int sux_numtotal = 0;
            { if (sux != null)
              {
                // The count is last-first, the number of variable upper-bound entries requested.
                var tmp_sux_numtotal=last-first; sux_numtotal = tmp_sux_numtotal;
                if (sux_numtotal > sux.Length)
                  throw new evnerel.ArrayLengthException("getsuxslice", "sux");
              }
            }
            
            res = MSK_XX_getsuxslice(ntask, whichsol, first, last, sux);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains the snx vector for a slice from the solution.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="snx"><para>Solution for the conic constraints with respect to an
        /// auxiliary variable.</para></param>

        public void getsnxslice(evnerel.soltype whichsol, int first, int last, double[] snx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            
            
            // ALLOC_BOUNDARY(getsnxslice,snx,double)
            // OPTIONAL_LENGTH(getsnxslice,snx,long,last-first)
            int snx_numtotal__tmp_get_30 = 0;
            int snx_numtotal = 0;
            { if (snx != null)
              {
                // The count is last-first. This slice getter checks only that snx holds that many
                // entries and makes no query of the task.
                var tmp_snx_numtotal=last-first; snx_numtotal = tmp_snx_numtotal;
                if (snx_numtotal > snx.Length)
                  throw new evnerel.ArrayLengthException("getsnxslice", "snx");
              }
            }
            
            res = MSK_XX_getsnxslice(ntask, whichsol, first, last, snx);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para><p>Obtains barx<sub>j</sub> for a solution.</p> </para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="j"><para>Index of the semidefinite variable.</para></param>
        /// <param name="barxj"><para><p>Value of barx<sub>j</sub> for the requested solution.</p>
        /// </para></param>

        public void getbarxj(evnerel.soltype whichsol, int j, double[] barxj)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            long barxj_numtotal__tmp_get_31 = 0;
            // The length here is a long because getlenbarvarj reports it as one. The comparison
            // below promotes the int array Length to long.
            long barxj_numtotal = 0;
            
            // ALLOC_BOUNDARY(getbarxj,barxj,double)
            // Always check that the array is allocated
            if (barxj == null)
              throw new evnerel.NullArrayException("Array argument \"barxj\" may not be null");
            {// OPTIONAL_LENGTH(getbarxj,barxj,long,num)
              if (barxj == null)
                throw new evnerel.ArrayLengthException("getbarxj", "barxj");
              
            }
            
             if(barxj != null)
              {
                // j is not range-checked in this method. It goes first to getlenbarvarj, and that
                // result passes through handle_res before the array is compared. The array must
                // hold getlenbarvarj(j) entries for this j.
                res = MSK_XX_getlenbarvarj(ntask, j, out barxj_numtotal__tmp_get_31); handle_res(res);

                barxj_numtotal = barxj_numtotal__tmp_get_31;
                // Example: if getlenbarvarj reports 6 for j, a barxj of length 6 or more passes,
                // and length 5 throws.
                if (barxj_numtotal > barxj.Length)
                  throw new evnerel.ArrayLengthException("getbarxj", "barxj");
              }
            
            res = MSK_XX_getbarxj(ntask, whichsol, j, barxj);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains barx<sub>j</sub> for a slice of semidefinite variables.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="slicesize"><para>Denotes the size of barxslice and must be at least
        /// ∑<sub>j=first</sub><sup>last-1 </sup>getlenbarvarj(j)</para></param>
        /// <param name="barxslice"><para>Value of barx<sub>j</sub> for the requested
        /// solution.</para></param>

        public void getbarxslice(evnerel.soltype whichsol, int first, int last, long slicesize, double[] barxslice)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            long slicesize_sz__tmp_get_32 = 0;
            // slicesize is not derived here. The value checked is the caller's own argument.
            long slicesize_sz = 0;
            // Argument: slicesize is a length parameter and it cannot be explicitly modified since the value depends on other arguments
            
            // ALLOC_BOUNDARY(getbarxslice,barxslice,double)
            // Always check that the array is allocated
            if (barxslice == null)
              throw new evnerel.NullArrayException("Array argument \"barxslice\" may not be null");
            {// OPTIONAL_LENGTH(getbarxslice,barxslice,long,slicesize)
              if (barxslice == null)
                throw new evnerel.ArrayLengthException("getbarxslice", "barxslice");
              
            }
            
             if(barxslice != null)
              {
                // The check only ensures that barxslice has room for slicesize entries. Example:
                // with variables of lengths 6 and 3 in the range, slicesize should be at least 9,
                // and the array must then be at least slicesize long.
                var tmp_barxslice_sz=slicesize; slicesize_sz = tmp_barxslice_sz;
                if (slicesize_sz > barxslice.Length)
                  throw new evnerel.ArrayLengthException("getbarxslice", "barxslice");
              }
            
            // slicesize is passed on unchanged, so the native side learns the room available. The
            // documented rule that slicesize must cover the sum of getlenbarvarj over
            // first..last-1 is not computed in this wrapper.
            res = MSK_XX_getbarxslice(ntask, whichsol, first, last, slicesize, barxslice);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para><p>Obtains bars<sub>j</sub> for a solution.</p> </para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="j"><para>Index of the semidefinite variable.</para></param>
        /// <param name="barsj"><para><p>Value of bars<sub>j</sub> for the requested
        /// solution.</p> </para></param>

        public void getbarsj(evnerel.soltype whichsol, int j, double[] barsj)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            long barsj_numtotal__tmp_get_33 = 0;
            long barsj_numtotal = 0;
            
            // ALLOC_BOUNDARY(getbarsj,barsj,double)
            // Always check that the array is allocated
            if (barsj == null)
              throw new evnerel.NullArrayException("Array argument \"barsj\" may not be null");
            {// OPTIONAL_LENGTH(getbarsj,barsj,long,num)
              if (barsj == null)
                throw new evnerel.ArrayLengthException("getbarsj", "barsj");
              
            }
            
             if(barsj != null)
              {
                // barsj is sized the same way as barxj, from getlenbarvarj for the same j. One
                // buffer size therefore fits both calls for a given variable.
                res = MSK_XX_getlenbarvarj(ntask, j, out barsj_numtotal__tmp_get_33); handle_res(res);

                barsj_numtotal = barsj_numtotal__tmp_get_33;
                if (barsj_numtotal > barsj.Length)
                  throw new evnerel.ArrayLengthException("getbarsj", "barsj");
              }
            
            res = MSK_XX_getbarsj(ntask, whichsol, j, barsj);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Obtains bars<sub>j</sub> for a slice of semidefinite variables.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="slicesize"><para>Denotes the size of barsslice and must be at least
        /// ∑<sub>j=first</sub><sup>last-1 </sup>getlenbarvarj(j)</para></param>
        /// <param name="barsslice"><para>Value of bars<sub>j</sub> for the requested
        /// solution.</para></param>

        public void getbarsslice(evnerel.soltype whichsol, int first, int last, long slicesize, double[] barsslice)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            long slicesize_sz__tmp_get_34 = 0;
            long slicesize_sz = 0;
            // Argument: slicesize is a length parameter and it cannot be explicitly modified since the value depends on other arguments
            
            // ALLOC_BOUNDARY(getbarsslice,barsslice,double)
            // Always check that the array is allocated
            if (barsslice == null)
              throw new evnerel.NullArrayException("Array argument \"barsslice\" may not be null");
            {// OPTIONAL_LENGTH(getbarsslice,barsslice,long,slicesize)
              if (barsslice == null)
                throw new evnerel.ArrayLengthException("getbarsslice", "barsslice");
              
            }
            
             if(barsslice != null)
              {
                // This works as in getbarxslice. slicesize comes from the caller, and the array
                // must hold at least that many entries.
                var tmp_barsslice_sz=slicesize; slicesize_sz = tmp_barsslice_sz;
                if (slicesize_sz > barsslice.Length)
                  throw new evnerel.ArrayLengthException("getbarsslice", "barsslice");
              }
            
            res = MSK_XX_getbarsslice(ntask, whichsol, first, last, slicesize, barsslice);
            handle_res(res);
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the status keys for the constraints.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="skc"><para>Status keys for the constraints.</para></param>

        public void putskc(evnerel.soltype whichsol, evnerel.stakey[] skc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int skc_numtotal__tmp_put_0 = 0;
            // For the put methods the native call reads from the array. A short array would be
            // read past its end, so the same count check runs before the data is handed over.
            int skc_numtotal = 0;
            
            // ALLOC_BOUNDARY(putskc,skc,evnerel.stakey)
            // Always check that the array is allocated
            if (skc == null)
              throw new evnerel.NullArrayException("Array argument \"skc\" may not be null");
            {// OPTIONAL_LENGTH(putskc,skc,int,num)
              if (skc == null)
                throw new evnerel.ArrayLengthException("putskc", "skc");
              
            }
            
             if(skc != null)
              {
                // Each constraint takes one status key, so skc must hold at least getnumcon
                // entries. Extra entries beyond that count are accepted by this check.
                res = MSK_XX_getnumcon(ntask, out skc_numtotal__tmp_put_0); handle_res(res);

                skc_numtotal = skc_numtotal__tmp_put_0;
                if (skc_numtotal > skc.Length)
                  throw new evnerel.ArrayLengthException("putskc", "skc");
              }
            
            // The data call runs only after the count query succeeded and the length check passed,
            // all under the one lock.
            res = MSK_XX_putskc(ntask, whichsol, skc);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the status keys for the variables.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="skx"><para>Status keys for the variables.</para></param>

        public void putskx(evnerel.soltype whichsol, evnerel.stakey[] skx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int skx_numtotal__tmp_put_1 = 0;
            int skx_numtotal = 0;
            
            // ALLOC_BOUNDARY(putskx,skx,evnerel.stakey)
            // Always check that the array is allocated
            if (skx == null)
              throw new evnerel.NullArrayException("Array argument \"skx\" may not be null");
            {// OPTIONAL_LENGTH(putskx,skx,int,num)
              if (skx == null)
                throw new evnerel.ArrayLengthException("putskx", "skx");
              
            }
            
             if(skx != null)
              {
                // Each variable takes one status key, so skx must hold at least getnumvar entries.
                res = MSK_XX_getnumvar(ntask, out skx_numtotal__tmp_put_1); handle_res(res);

                skx_numtotal = skx_numtotal__tmp_put_1;
                if (skx_numtotal > skx.Length)
                  throw new evnerel.ArrayLengthException("putskx", "skx");
              }
            
            res = MSK_XX_putskx(ntask, whichsol, skx);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the xc solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="xc"><para>Solution for the constraints.</para></param>

        public void putxc(evnerel.soltype whichsol, double[] xc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int xc_numtotal__tmp_put_2 = 0;
            int xc_numtotal = 0;
            
            // ALLOC_BOUNDARY(putxc,xc,double)
            // Always check that the array is allocated
            if (xc == null)
              throw new evnerel.NullArrayException("Array argument \"xc\" may not be null");
            {// OPTIONAL_LENGTH(putxc,xc,long,num)
              if (xc == null)
                throw new evnerel.ArrayLengthException("putxc", "xc");
              
            }
            
             if(xc != null)
              {
                // xc supplies one value per constraint and must hold at least getnumcon entries.
                res = MSK_XX_getnumcon(ntask, out xc_numtotal__tmp_put_2); handle_res(res);

                xc_numtotal = xc_numtotal__tmp_put_2;
                if (xc_numtotal > xc.Length)
                  throw new evnerel.ArrayLengthException("putxc", "xc");
              }
            
            res = MSK_XX_putxc(ntask, whichsol, xc);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the xx solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="xx"><para>Solution for the variables.</para></param>

        public void putxx(evnerel.soltype whichsol, double[] xx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int xx_numtotal__tmp_put_3 = 0;
            int xx_numtotal = 0;
            
            // ALLOC_BOUNDARY(putxx,xx,double)
            // Always check that the array is allocated
            if (xx == null)
              throw new evnerel.NullArrayException("Array argument \"xx\" may not be null");
            {// OPTIONAL_LENGTH(putxx,xx,long,num)
              if (xx == null)
                throw new evnerel.ArrayLengthException("putxx", "xx");
              
            }
            
             if(xx != null)
              {
                // xx supplies one value per variable and must hold at least getnumvar entries.
                res = MSK_XX_getnumvar(ntask, out xx_numtotal__tmp_put_3); handle_res(res);

                xx_numtotal = xx_numtotal__tmp_put_3;
                if (xx_numtotal > xx.Length)
                  throw new evnerel.ArrayLengthException("putxx", "xx");
              }
            
            res = MSK_XX_putxx(ntask, whichsol, xx);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets solution values for the dual constraints corresponding to equalities.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="y"><para>Solution for the dual constraint associated with
        /// equalities.</para></param>

        public void puty(evnerel.soltype whichsol, double[] y)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int y_numtotal__tmp_put_4 = 0;
            int y_numtotal = 0;
            
            // ALLOC_BOUNDARY(puty,y,double)
            // Always check that the array is allocated
            if (y == null)
              throw new evnerel.NullArrayException("Array argument \"y\" may not be null");
            {// OPTIONAL_LENGTH(puty,y,long,num)
              if (y == null)
                throw new evnerel.ArrayLengthException("puty", "y");
              
            }
            
             if(y != null)
              {
                // y supplies one dual value per constraint and must hold at least getnumcon
                // entries.
                res = MSK_XX_getnumcon(ntask, out y_numtotal__tmp_put_4); handle_res(res);

                y_numtotal = y_numtotal__tmp_put_4;
                if (y_numtotal > y.Length)
                  throw new evnerel.ArrayLengthException("puty", "y");
              }
            
            res = MSK_XX_puty(ntask, whichsol, y);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the slc solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="slc"><para>Solution for the lower limits on the constraints.</para></param>

        public void putslc(evnerel.soltype whichsol, double[] slc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int slc_numtotal__tmp_put_5 = 0;
            int slc_numtotal = 0;
            
            // ALLOC_BOUNDARY(putslc,slc,double)
            // Always check that the array is allocated
            if (slc == null)
              throw new evnerel.NullArrayException("Array argument \"slc\" may not be null");
            {// OPTIONAL_LENGTH(putslc,slc,long,num)
              if (slc == null)
                throw new evnerel.ArrayLengthException("putslc", "slc");
              
            }
            
             if(slc != null)
              {
                // slc supplies one value per constraint and must hold at least getnumcon entries.
                res = MSK_XX_getnumcon(ntask, out slc_numtotal__tmp_put_5); handle_res(res);

                slc_numtotal = slc_numtotal__tmp_put_5;
                if (slc_numtotal > slc.Length)
                  throw new evnerel.ArrayLengthException("putslc", "slc");
              }
            
            res = MSK_XX_putslc(ntask, whichsol, slc);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the suc solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="suc"><para>Solution for the upper limits on the constraints.</para></param>

        public void putsuc(evnerel.soltype whichsol, double[] suc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int suc_numtotal__tmp_put_6 = 0;
            int suc_numtotal = 0;
            
            // ALLOC_BOUNDARY(putsuc,suc,double)
            // Always check that the array is allocated
            if (suc == null)
              throw new evnerel.NullArrayException("Array argument \"suc\" may not be null");
            {// OPTIONAL_LENGTH(putsuc,suc,long,num)
              if (suc == null)
                throw new evnerel.ArrayLengthException("putsuc", "suc");
              
            }
            
             if(suc != null)
              {
                // suc supplies one value per constraint and must hold at least getnumcon entries.
                res = MSK_XX_getnumcon(ntask, out suc_numtotal__tmp_put_6); handle_res(res);

                suc_numtotal = suc_numtotal__tmp_put_6;
                if (suc_numtotal > suc.Length)
                  throw new evnerel.ArrayLengthException("putsuc", "suc");
              }
            
            res = MSK_XX_putsuc(ntask, whichsol, suc);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the slx solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="slx"><para>Solution for the lower bounds on the variables.</para></param>

        public void putslx(evnerel.soltype whichsol, double[] slx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int slx_numtotal__tmp_put_7 = 0;
            int slx_numtotal = 0;
            
            // ALLOC_BOUNDARY(putslx,slx,double)
            // Always check that the array is allocated
            if (slx == null)
              throw new evnerel.NullArrayException("Array argument \"slx\" may not be null");
            {// OPTIONAL_LENGTH(putslx,slx,long,num)
              if (slx == null)
                throw new evnerel.ArrayLengthException("putslx", "slx");
              
            }
            
             if(slx != null)
              {
                // slx supplies one value per variable and must hold at least getnumvar entries.
                res = MSK_XX_getnumvar(ntask, out slx_numtotal__tmp_put_7); handle_res(res);

                slx_numtotal = slx_numtotal__tmp_put_7;
                if (slx_numtotal > slx.Length)
                  throw new evnerel.ArrayLengthException("putslx", "slx");
              }
            
            res = MSK_XX_putslx(ntask, whichsol, slx);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the sux solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="sux"><para>Solution for the upper bounds on the variables.</para></param>

        public void putsux(evnerel.soltype whichsol, double[] sux)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int sux_numtotal__tmp_put_8 = 0;
            int sux_numtotal = 0;
            
            // ALLOC_BOUNDARY(putsux,sux,double)
            // Always check that the array is allocated
            if (sux == null)
              throw new evnerel.NullArrayException("Array argument \"sux\" may not be null");
            {// OPTIONAL_LENGTH(putsux,sux,long,num)
              if (sux == null)
                throw new evnerel.ArrayLengthException("putsux", "sux");
              
            }
            
             if(sux != null)
              {
                // sux supplies one value per variable and must hold at least getnumvar entries.
                res = MSK_XX_getnumvar(ntask, out sux_numtotal__tmp_put_8); handle_res(res);

                sux_numtotal = sux_numtotal__tmp_put_8;
                if (sux_numtotal > sux.Length)
                  throw new evnerel.ArrayLengthException("putsux", "sux");
              }
            
            res = MSK_XX_putsux(ntask, whichsol, sux);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets the snx solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="sux"><para>Solution for the conic constraints.</para></param>

        public void putsnx(evnerel.soltype whichsol, double[] sux)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int sux_numtotal__tmp_put_9 = 0;
            int sux_numtotal = 0;
            
            // ALLOC_BOUNDARY(putsnx,sux,double)
            // Always check that the array is allocated
            if (sux == null)
              throw new evnerel.NullArrayException("Array argument \"sux\" may not be null");
            {// OPTIONAL_LENGTH(putsnx,sux,long,num)
              if (sux == null)
                throw new evnerel.ArrayLengthException("putsnx", "sux");
              
            }
            
             if(sux != null)
              {
                // The array for this method is sized by the variable count, as in getsnx.
                res = MSK_XX_getnumvar(ntask, out sux_numtotal__tmp_put_9); handle_res(res);

                sux_numtotal = sux_numtotal__tmp_put_9;
                if (sux_numtotal > sux.Length)
                  throw new evnerel.ArrayLengthException("putsnx", "sux");
              }
            
            res = MSK_XX_putsnx(ntask, whichsol, sux);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets a slice of the skc solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="skc"><para>Status keys for the constraints.</para></param>

        public void putskcslice(evnerel.soltype whichsol, int first, int last, evnerel.stakey[] skc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int skc_sz__tmp_put_10 = 0;
            // In this method a null skc is not rejected. It skips the length check and is handed
            // to the native call as given. The other put slice methods below throw
            // NullArrayException instead.
            int skc_sz = 0;
            
            // ALLOC_BOUNDARY(putskcslice,skc,evnerel.stakey)
            // OPTIONAL_LENGTH(putskcslice,skc,long,last-first)
            if(skc != null)
            { var skc_sz_tmp_0= last-first ; skc_sz = skc_sz_tmp_0;
              // Always check that the array is big enough
              if (skc.Length < skc_sz) throw new evnerel.ArrayLengthException("putskcslice", "skc");
            }
            
            // When skc is non-null it holds at least last-first keys here. Example: first 4 and
            // last 9 need 5 keys.
            res = MSK_XX_putskcslice(ntask, whichsol, first, last, skc);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets a slice of the skx solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="skx"><para>Status keys for the variables.</para></param>

        public void putskxslice(evnerel.soltype whichsol, int first, int last, evnerel.stakey[] skx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int skx_sz__tmp_put_11 = 0;
            int skx_sz = 0;
            
            // ALLOC_BOUNDARY(putskxslice,skx,evnerel.stakey)
            // Always check that the array is allocated
            if (skx == null)
              throw new evnerel.NullArrayException("Array argument \"skx\" may not be null");
            {// OPTIONAL_LENGTH(putskxslice,skx,long,last-first)
              // The count is last-first. Example: first 10 and last 12 need skx to hold at least 2
              // keys. If last is below first the count is negative and the length check cannot
              // fail.
              if(skx != null)
              { var skx_sz_tmp_0= last-first ; skx_sz = skx_sz_tmp_0; }
              // Always check that the array is big enough
              if (skx.Length < skx_sz) throw new evnerel.ArrayLengthException("putskxslice", "skx");
            }
            
            // first and last are passed as given. This wrapper does not check them against the
            // number of variables.
            res = MSK_XX_putskxslice(ntask, whichsol, first, last, skx);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets a slice of the xc solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="xc"><para>Solution for the constraints.</para></param>

        public void putxcslice(evnerel.soltype whichsol, int first, int last, double[] xc)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int xc_sz__tmp_put_12 = 0;
            int xc_sz = 0;
            
            // ALLOC_BOUNDARY(putxcslice,xc,double)
            // Always check that the array is allocated
            if (xc == null)
              throw new evnerel.NullArrayException("Array argument \"xc\" may not be null");
            {// OPTIONAL_LENGTH(putxcslice,xc,long,last-first)
              // The count is last-first, the number of constraint values supplied for the
              // half-open range. Example: first 0 and last 3 need xc length 3 or more.
              if(xc != null)
              { var xc_sz_tmp_0= last-first ; xc_sz = xc_sz_tmp_0; }
              // Always check that the array is big enough
              if (xc.Length < xc_sz) throw new evnerel.ArrayLengthException("putxcslice", "xc");
            }
            
            res = MSK_XX_putxcslice(ntask, whichsol, first, last, xc);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets a slice of the xx solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="xx"><para>Solution for the variables.</para></param>

        public void putxxslice(evnerel.soltype whichsol, int first, int last, double[] xx)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int xx_sz__tmp_put_13 = 0;
            int xx_sz = 0;
            
            // ALLOC_BOUNDARY(putxxslice,xx,double)
            // Always check that the array is allocated
            if (xx == null)
              throw new evnerel.NullArrayException("Array argument \"xx\" may not be null");
            {// OPTIONAL_LENGTH(putxxslice,xx,long,last-first)
              // The count is last-first, the number of variable values supplied. A longer xx is
              // accepted.
              if(xx != null)
              { var xx_sz_tmp_0= last-first ; xx_sz = xx_sz_tmp_0; }
              // Always check that the array is big enough
              if (xx.Length < xx_sz) throw new evnerel.ArrayLengthException("putxxslice", "xx");
            }
            
            res = MSK_XX_putxxslice(ntask, whichsol, first, last, xx);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
        /// <summary>
        ///   <para>Sets a slice of the y solution vector.</para>
        /// </summary>
        /// <param name="whichsol"><para>Selects a solution.</para></param>
        /// <param name="first"><para>First index in the sequence.</para></param>
        /// <param name="last"><para>Last index plus 1 in the sequence.</para></param>
        /// <param name="y"><para>Solution for the dual constraint associated with
        /// equalities.</para></param>

        public void putyslice(evnerel.soltype whichsol, int first, int last, double[] y)
        {
          try
          {
            System.Threading.Monitor.Enter(this);
            rescode res = rescode.ok;
            System.IntPtr ntask = this.Native;
            // Lengths of arguments
            int y_sz__tmp_put_14 = 0;
            int y_sz = 0;
            
            // ALLOC_BOUNDARY(putyslice,y,double)
            // Always check that the array is allocated
            if (y == null)
              throw new evnerel.NullArrayException("Array argument \"y\" may not be null");
            {// OPTIONAL_LENGTH(putyslice,y,long,last-first)
              // The count is last-first, the number of dual values supplied. Example: first 5 and
              // last 8 need y length 3 or more.
              if(y != null)
              { var y_sz_tmp_0= last-first ; y_sz = y_sz_tmp_0; }
              // Always check that the array is big enough
              if (y.Length < y_sz) throw new evnerel.ArrayLengthException("putyslice", "y");
            }
            
            res = MSK_XX_putyslice(ntask, whichsol, first, last, y);
            handle_res(res);
            
          }
          finally { System.Threading.Monitor.Exit(this); }
        }
    }
}
