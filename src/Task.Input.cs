/*
 * Exposes a set of MSK_XX_ functions as instance methods of the partial Task class, covering
 * symmetric matrix storage, parameters, preallocation sizes, quadratic terms, solution values,
 * variable types, names and file reading. Every method takes the lock on its Task instance, copies
 * the Native handle into a local, checks and converts its arguments, calls one MSK_XX_ function,
 * passes the returned rescode to handle_res, and releases the lock in finally. getsparsesymmat is
 * the one method that makes two calls. Strings are turned into byte arrays by Utils.String_to_UTF8
 * after a null check. List methods either take an explicit count and check each array against it,
 * or derive the count from the common length of their parallel arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace evnerel
{
    public partial class Task           :System.IDisposable
    {
        /// <summary>
        /// Appends a semidefinite matrix to the storage.
        /// </summary>
        /// <param name="dims">Dimension of the appended symmetric matrices.</param>
        /// <param name="nz">Number of nonzeros per matrix.</param>
        /// <param name="subi">Matrix row indexes.</param>
        /// <param name="subj">Matrix column indexes.</param>
        /// <param name="valij">Matrix values.</param>
        /// <param name="idx">Indexes of appended matrices.</param>
        public void appendsparsesymmatlist(int[] dims,
                                           long[] nz,
                                           int[] subi,
                                           int[] subj,
                                           double[] valij,
                                           long[] idx)
        {
            try
            {
                // The lock on this Task is held for the whole method, so the checks, the MSK_XX_
                // call and handle_res run as one step relative to every other method here, since
                // all of them lock the same object. Two threads calling methods on one Task
                // therefore go one at a time through these wrappers.
                System.Threading.Monitor.Enter(this);
                // res starts as ok and is only overwritten by the result of the MSK_XX_ call;
                // nothing reads it before that assignment.
                rescode res = rescode.ok;

                // Native is read once, after the lock is taken, and this local copy is the handle
                // that the call receives.
                IntPtr NativePtr = Native;

                // num is the number of matrices being appended. It is set from dims or nz,
                // whichever is non-null first, and is both the count sent to the call and the
                // minimum length required of idx.
                int num = 0;

                // Each sum/maxnum pair ends up with two equal values: the total of all entries in
                // nz, which is the least length the matching triplet array may have.
                long sum_subi = 0;

                long maxnum_subi = 0;

                long sum_subj = 0;

                long maxnum_subj = 0;

                long sum_valij = 0;

                long maxnum_valij = 0;

                // i_idx and maxnum_idx both take the value num, the number of slots idx must
                // provide.
                int i_idx = 0;

                int maxnum_idx = 0;

                // If dims and nz are both given, their lengths must match. With dims of length 3
                // and nz of length 2, num is set to 3 by dims and the nz test throws
                // ArrayLengthException naming nz. With both null the block is skipped, num stays
                // 0, and the null check below throws.
                if (dims != null ||
                    nz != null)
                {
                    // len_ok records whether an earlier array has already fixed num, so later
                    // arrays are compared with it rather than replacing it.
                    bool len_ok = false;

                    if (dims != null)
                    {
                        if(!len_ok)
                        {
                            num = dims.Length;
                            len_ok = true;
                        }
                        else if(num != dims.Length)
                        {
                            throw new ArrayLengthException("appendsparsesymmatlist", "dims");
                        }
                    }

                    if (nz != null)
                    {
                        if(!len_ok)
                        {
                            num = nz.Length;
                            len_ok = true;
                        }
                        else if(num != nz.Length)
                        {
                            throw new ArrayLengthException("appendsparsesymmatlist", "nz");
                        }
                    }
                }

                // dims is null-checked before nz, so when both are missing the NullArrayException
                // names dims.
                if (dims == null)
                    throw new NullArrayException("Array argument \"dims\" may not be null");
                if (dims == null)
                    throw new ArrayLengthException("appendsparsesymmatlist", "dims");
                if (nz == null)
                    throw new NullArrayException("Array argument \"nz\" may not be null");

                if (nz == null)
                    throw new ArrayLengthException("appendsparsesymmatlist", "nz");
                if (subi == null)
                    throw new NullArrayException("Array argument \"subi\" may not be null");

                if (subi == null)
                {
                    throw new ArrayLengthException("appendsparsesymmatlist", "subi");
                }

                // subi must hold at least as many entries as all matrices' nonzeros together. For
                // nz = {3, 5} the total is 8, so a subi of length 7 throws ArrayLengthException
                // and a length of 8 or more passes. The total is added up in a long and compared
                // with LongLength.
                if (subi != null)
                {
                    sum_subi = 0;
                    // The loop runs over nz.Length, which equals num once the length check above
                    // has passed.
                    for (int l = 0; l < nz.Length; ++l)
                        sum_subi += nz[l];

                    maxnum_subi = sum_subi;

                    if (maxnum_subi > subi.LongLength)
                    {
                        throw new ArrayLengthException("appendsparsesymmatlist", "subi");
                    }
                }

                if (subj == null)
                    throw new NullArrayException("Array argument \"subj\" may not be null");

                if (subj == null)
                {
                    throw new ArrayLengthException("appendsparsesymmatlist", "subj");
                }

                // subj gets the same lower bound as subi, recomputed from nz. With nz = {3, 5}, a
                // subj of length 8 passes even when subi is longer.
                if (subj != null)
                {
                    sum_subj = 0;
                    for (int l = 0; l < nz.Length; ++l)
                        sum_subj += nz[l];

                    maxnum_subj = sum_subj;

                    if (maxnum_subj > subj.LongLength)
                    {
                        throw new ArrayLengthException("appendsparsesymmatlist", "subj");
                    }
                }

                if (valij == null)
                    throw new NullArrayException("Array argument \"valij\" may not be null");

                if (valij == null)
                {
                    throw new ArrayLengthException("appendsparsesymmatlist", "valij");
                }

                // valij gets the same nz-total bound. The three triplet arrays are each compared
                // with the total independently, so their lengths need not match one another, only
                // reach the total.
                if (valij != null)
                {
                    sum_valij = 0;
                    for (int l = 0; l < nz.Length; ++l)
                        sum_valij += nz[l];

                    maxnum_valij = sum_valij;

                    if (maxnum_valij > valij.LongLength)
                    {
                        throw new ArrayLengthException("appendsparsesymmatlist", "valij");
                    }
                }

                if (idx == null)
                    throw new NullArrayException("Array argument \"idx\" may not be null");

                if (idx == null)
                {
                    throw new ArrayLengthException("appendsparsesymmatlist", "idx");
                }

                // idx needs one slot per appended matrix. With dims of length 2, an idx of length
                // 1 throws ArrayLengthException naming idx, and length 2 or more passes.
                if (idx != null)
                {
                    i_idx = num;
                    maxnum_idx = i_idx;

                    if (maxnum_idx > idx.LongLength)
                    {
                        throw new ArrayLengthException("appendsparsesymmatlist", "idx");
                    }
                }

                // The arrays are passed as given, with num as the matrix count. None is trimmed to
                // the lengths checked above.
                res = MSK_XX_appendsparsesymmatlist(NativePtr,num, dims, nz, subi, subj, valij, idx);

                // The rescode returned by the call goes to handle_res, and res is not used after
                // that.
                handle_res(res);
            }
            finally
            {
                // Exiting the monitor in finally releases the lock whether the method returns
                // normally or any check or call throws.
                System.Threading.Monitor.Exit(this);
            }
        } // appendsparsesymmatlist

        /// <summary>
        /// Obtains information about a semidefinite matrix.
        /// </summary>
        /// <param name="idx">Matrix index.</param>
        /// <param name="dim">Returns the dimension.</param>
        /// <param name="nz">Returns the number of nonzeros.</param>
        /// <param name="type">Returns the matrix type.</param>
        public void getsymmatinfo(long idx,
                                  out int dim,
                                  out long nz,
                                  out symmattype type)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // dim, nz and type are out parameters filled straight from MSK_XX_getsymmatinfo
                // for the matrix at idx. No range check on idx is made here, so its validity is
                // left to the call and to handle_res.
                res = MSK_XX_getsymmatinfo(NativePtr,idx, out dim, out nz, out type);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // getsymmatinfo

        /// <summary>
        /// Obtains the number of symmetric matrices in the storage.
        /// </summary>
        /// <param name="num">Returns the number of symmetric matrices.</param>
        public void getnumsymmat(out long num)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // num is filled directly by MSK_XX_getnumsymmat. The value is read under the same
                // lock that appendsparsesymmatlist holds while appending.
                res = MSK_XX_getnumsymmat(NativePtr, out num);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // getnumsymmat

        /// <summary>
        /// Obtains a single symmetric matrix from the storage.
        /// </summary>
        /// <param name="idx">Matrix index.</param>
        /// <param name="subi">Matrix subscripts.</param>
        /// <param name="subj">Matrix subscripts.</param>
        /// <param name="valij">Matrix coefficients.</param>
        public void getsparsesymmat(long idx,
                                    int[] subi,
                                    int[] subj,
                                    double[] valij)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // num will hold the stored matrix's nonzero count, which is the length each
                // supplied output array must reach.
                long num;

                // Each len/max pair holds an output array's actual LongLength and the required
                // length num, for the comparison that follows. Both stay 0 when that array is
                // null.
                long subilen_   = 0;

                long maxsubi_   = 0;

                long subjlen_   = 0;

                long maxsubj_   = 0;

                long valijlen_  = 0;

                long maxvalij_  = 0;

                int dim_;
                long nz_;
                symmattype type_;
                // The nonzero count is queried first, under the same lock as the later fetch. As
                // far as the methods here are concerned, the size check and the fetch therefore
                // refer to the same stored matrix.
                res = MSK_XX_getsymmatinfo(NativePtr,
                                           idx,
                                           out dim_,
                                           out nz_,
                                           out type_);
                // The info query's rescode goes through handle_res before nz_ is copied into num
                // and used for the checks.
                handle_res(res);

                // Only nz_ is used from the query. dim_ and type_ are read but play no part in the
                // checks or the fetch.
                num = nz_;

                // A null subi is not checked and reaches the call as null. When subi is given it
                // must hold at least num entries: with nz_ = 4, a subi of length 3 throws
                // ArrayLengthException naming subi, and a length of 4 or more passes.
                if (subi != null)
                {

                    subilen_ = subi.LongLength;

                    maxsubi_ = num;

                    if (subilen_ < maxsubi_)
                    {
                        throw new ArrayLengthException("getsparsesymmat", "subi");
                    }
                }
                // subj follows the same rule as subi. It may be null, and otherwise must be at
                // least as long as the stored matrix's nonzero count.
                if (subj != null)
                {

                    subjlen_ = subj.LongLength;

                    maxsubj_ = num;

                    if (subjlen_ < maxsubj_)
                    {
                        throw new ArrayLengthException("getsparsesymmat", "subj");
                    }
                }
                // valij is checked last. With nz_ = 4 and both subi and subj long enough, a valij
                // of length 2 throws naming valij.
                if (valij != null)
                {

                    valijlen_ = valij.LongLength;

                    maxvalij_ = num;

                    if (valijlen_ < maxvalij_)
                    {
                        throw new ArrayLengthException("getsparsesymmat", "valij");
                    }
                }

                // num, not any array's length, is sent as the count, so arrays longer than the
                // nonzero count pass the checks above.
                res = MSK_XX_getsparsesymmat(NativePtr,idx, num, subi, subj, valij);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // getsparsesymmat

        /// <summary>
        /// Sets a double parameter.
        /// </summary>
        /// <param name="param">Which parameter.</param>
        /// <param name="parvalue">Parameter value.</param>
        public void putdouparam(dparam param,
                                double parvalue)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // param and parvalue are passed unchanged. Any check on the value's range is left
                // to MSK_XX_putdouparam and the rescode it returns.
                res = MSK_XX_putdouparam(NativePtr,param,parvalue);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putdouparam

        
        /// <summary>
        /// Sets an integer parameter.
        /// </summary>
        /// <param name="param">Which parameter.</param>
        /// <param name="parvalue">Parameter value.</param>
        public void putintparam(iparam param,
                                int parvalue)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                
                
                
                // The integer value is passed as is. Whether it suits the chosen parameter is
                // decided by MSK_XX_putintparam, not here.
                res = MSK_XX_putintparam(NativePtr,param,parvalue);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putintparam

        /// <summary>
        /// Sets the maximum number of constraints.
        /// </summary>
        /// <param name="maxnumcon">Number of constraints.</param>
        public void putmaxnumcon(int maxnumcon)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // maxnumcon is passed without any check, so zero or a negative count is not
                // rejected by this wrapper.
                res = MSK_XX_putmaxnumcon(NativePtr,maxnumcon);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putmaxnumcon

        /// <summary>
        /// Sets the number of preallocated conic constraints.
        /// </summary>
        /// <param name="maxnumcone">Number of preallocated conic constraints.</param>
        public void putmaxnumcone(int maxnumcone)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;
                // maxnumcone goes to the call unchecked, in the same way as the other
                // preallocation setters here.
                res = MSK_XX_putmaxnumcone(NativePtr,maxnumcone);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putmaxnumcone

        /// <summary>
        /// Fills maxnumcone from MSK_XX_getmaxnumcone, using the same lock, Native copy and
        /// handle_res sequence as the setters.
        /// </summary>
        public void getmaxnumcone(out int maxnumcone)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;
                res = MSK_XX_getmaxnumcone(NativePtr, out maxnumcone);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // getmaxnumcone

        

        /// <summary>
        /// Sets the number of preallocated variables in the optimization task.
        /// </summary>
        /// <param name="maxnumvar">Number of preallocated variables.</param>
        public void putmaxnumvar(int maxnumvar)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // maxnumvar is an int passed without a range check. Any effect it has on existing
                // variables is left to the call.
                res = MSK_XX_putmaxnumvar(NativePtr,maxnumvar);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putmaxnumvar

        /// <summary>
        /// Sets the number of preallocated symmetric matrix variables.
        /// </summary>
        /// <param name="maxnumbarvar">Number of preallocated symmetric matrix variables.</param>
        public void putmaxnumbarvar(int maxnumbarvar)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // maxnumbarvar is passed unchecked, like the other preallocation counts.
                res = MSK_XX_putmaxnumbarvar(NativePtr,maxnumbarvar);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putmaxnumbarvar

        /// <summary>
        /// Sets the number of preallocated non-zero entries in A.
        /// </summary>
        /// <param name="maxnumanz">New size of the storage reserved for storing A.</param>
        public void putmaxnumanz(long maxnumanz)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // The count here is a long, unlike the int counts for constraints, cones and
                // variables, and it is passed on without a check.
                res = MSK_XX_putmaxnumanz(NativePtr,maxnumanz);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putmaxnumanz

        /// <summary>
        /// Sets the number of preallocated non-zero entries in Q.
        /// </summary>
        /// <param name="maxnumqnz">Number of non-zeros allocated in the quadratic coefficient matrices.</param>
        public void putmaxnumqnz(long maxnumqnz)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // maxnumqnz is a long and reaches MSK_XX_putmaxnumqnz as given.
                res = MSK_XX_putmaxnumqnz(NativePtr,maxnumqnz);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putmaxnumqnz

        /// <summary>
        /// Gets the number of preallocated non-zeros in Q.
        /// </summary>
        /// <param name="maxnumqnz">Number of non-zeros allocated in the quadratic coefficient matrices.</param>
        public void getmaxnumqnz(out long maxnumqnz)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // The function called is MSK_XX_getmaxnumqnz64, which fills the long out parameter
                // directly.
                res = MSK_XX_getmaxnumqnz64(NativePtr, out maxnumqnz);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // getmaxnumqnz

        /// <summary>
        /// Sets a double parameter.
        /// </summary>
        /// <param name="paramname">Name of a parameter.</param>
        /// <param name="parvalue">Parameter value.</param>
        public void putnadouparam([MarshalAs(UnmanagedType.I1)] string paramname,
                                  double parvalue)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

    
                // str_paramname will hold the parameter name as the byte array from
                // Utils.String_to_UTF8. The call receives these bytes, not the managed string.
                byte[] str_paramname = null;

                // A null name throws NullArrayException before any conversion takes place. The
                // message calls it an array argument although paramname is a string.
                if (paramname == null)
                    throw new NullArrayException("Array argument \"paramname\" cannot be null");
                
                if (paramname != null)
                {
                    str_paramname = Utils.String_to_UTF8(paramname);
                }

                // The name bytes and the double value go to MSK_XX_putnadouparam. Whether the name
                // matches a parameter is decided by the call.
                res = MSK_XX_putnadouparam(NativePtr,str_paramname,parvalue);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putnadouparam

       
        /// <summary>
        /// Sets a parameter chosen by name to an integer value. The name gets the same null check
        /// and UTF-8 conversion as in putnadouparam before MSK_XX_putnaintparam is called with the
        /// int.
        /// </summary>
        public void putnaintparam([MarshalAs(UnmanagedType.I1)] string paramname,
                                  int parvalue)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_paramname = null;

                
                if (paramname == null)
                    throw new NullArrayException("Array argument \"paramname\" cannot be null");
                
                if (paramname != null)
                {
                    str_paramname = Utils.String_to_UTF8(paramname);
                }
                
                
                
                
                
                res = MSK_XX_putnaintparam(NativePtr,str_paramname,parvalue);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putnaintparam

        

        /// <summary>
        /// Sets a parameter chosen by name to a value given as text. Both strings are null-checked
        /// and converted to UTF-8 byte arrays before the call.
        /// </summary>
        public void putnastrparam([MarshalAs(UnmanagedType.I1)] string paramname,
                                  [MarshalAs(UnmanagedType.I1)] string parvalue)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_paramname = null;

                byte[] str_parvalue = null;
                
                // paramname is checked before parvalue, so when both are null the
                // NullArrayException names paramname and neither string is converted.
                if (paramname == null)
                    throw new NullArrayException("Array argument \"paramname\" cannot be null");
                
                if (paramname != null)
                {
                    str_paramname = Utils.String_to_UTF8(paramname);
                }
                
                
                if (parvalue == null)
                    throw new NullArrayException("Array argument \"parvalue\" cannot be null");

                if (parvalue != null)
                {
                    str_parvalue = Utils.String_to_UTF8(parvalue);
                }
                
                

                
                
                
                // Both byte arrays are passed together. Interpreting the text value for the named
                // parameter is left to MSK_XX_putnastrparam.
                res = MSK_XX_putnastrparam(NativePtr,
                                           str_paramname,
                                           str_parvalue);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putnastrparam

        /// <summary>
        /// Assigns a new name to the objective.
        /// </summary>
        /// <param name="objname">Name of the objective.</param>
        public void putobjname([MarshalAs(UnmanagedType.I1)] string objname)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_objname = null;

                
                // A null objective name throws NullArrayException. Any other string, the empty one
                // included, is converted and passed.
                if (objname == null)
                    throw new NullArrayException("Array argument \"objname\" cannot be null");

                if (objname != null)
                {
                    str_objname = Utils.String_to_UTF8(objname);
                }
                
                
                // Only the converted bytes reach MSK_XX_putobjname.
                res = MSK_XX_putobjname(NativePtr,
                                        str_objname);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putobjname

        

        /// <summary>
        /// Modifies the value of parameter.
        /// </summary>
        /// <param name="parname">Parameter name..</param>
        /// <param name="parvalue">Parameter value.</param>
        public void putparam([MarshalAs(UnmanagedType.I1)] string parname,
                             [MarshalAs(UnmanagedType.I1)] string parvalue)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;
                
                byte[] str_parname = null;

                byte[] str_parvalue = null;

                // parname is checked and converted before parvalue is looked at, so a null parname
                // is reported even when parvalue is also null.
                if (parname == null)
                    throw new NullArrayException("Array argument \"parname\" cannot be null");
                
                if (parname != null)
                {
                    str_parname = Utils.String_to_UTF8(parname);
                }

                
                

                // The value is always supplied as text here, whatever the parameter's type, and is
                // converted to UTF-8 bytes like the name.
                if (parvalue == null)
                    throw new NullArrayException("Array argument \"parvalue\" cannot be null");
                
                if (parvalue != null)
                {
                    str_parvalue = Utils.String_to_UTF8(parvalue);
                }
                
                

                
                
                
                // The two byte arrays go to MSK_XX_putparam, which is left to match the name and
                // read the text value.
                res = MSK_XX_putparam(NativePtr,
                                      str_parname,
                                      str_parvalue);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putparam

        /// <summary>
        /// Derives the nonzero count from the common length of qcsubi, qcsubj and qcval, then
        /// passes that count with all four arrays to MSK_XX_putqcon.
        /// </summary>
        public void putqcon(int[] qcsubk,
                            int[] qcsubi,
                            int[] qcsubj,
                            double[] qcval)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                int num = 0;

                
                
                
                

                if (qcsubi != null ||
                    qcsubj != null ||
                    qcval != null)
                {
                    // num is the shared length of qcsubi, qcsubj and qcval. The first non-null one
                    // of them sets it, and every later non-null one must match. The arrays are
                    // examined in that order, so with qcsubi of length 4 and qcsubj of length 3
                    // the exception names qcsubj. qcsubk must hold at least num entries; it is
                    // checked below, after its null check.
                    bool len_ok = false;

                    if (qcsubi != null)
                    {
                        if(!len_ok)
                        {
                            num = qcsubi.Length;
                            len_ok = true;
                        }
                        else if(num != qcsubi.Length)
                        {
                            throw new ArrayLengthException("putqcon", "qcsubi");
                        }
                    }

                    if (qcsubj != null)
                    {
                        if(!len_ok)
                        {
                            num = qcsubj.Length;
                            len_ok = true;
                        }
                        else if(num != qcsubj.Length)
                        {
                            throw new ArrayLengthException("putqcon", "qcsubj");
                        }
                    }

                    if (qcval != null)
                    {
                        if(!len_ok)
                        {
                            num = qcval.Length;
                            len_ok = true;
                        }
                        else if(num != qcval.Length)
                        {
                            throw new ArrayLengthException("putqcon", "qcval");
                        }
                    }
                }

                // qcsubk is tested before the other three arrays are null-checked. With qcsubk and
                // qcsubi both null, the NullArrayException names qcsubk.
                if (qcsubk == null)
                    throw new NullArrayException("Array argument \"qcsubk\" may not be null");

                // With num = 3, a qcsubk of length 2 throws naming qcsubk, and length 3 or more
                // passes. If qcsubi, qcsubj and qcval are all null, num is 0, this test passes,
                // and the qcsubi null check below throws instead.
                if (qcsubk.Length < num)
                {
                    throw new ArrayLengthException("putqcon", "qcsubk");
                }

                
                
                // A null qcsubi only reaches this check when qcsubj or qcval set num, or when all
                // three are null. Either way it is reported as NullArrayException.
                if (qcsubi == null)
                    throw new NullArrayException("Array argument \"qcsubi\" may not be null");

                if (qcsubi == null)
                {
                    throw new ArrayLengthException("putqcon", "qcsubi");
                }

                
                


                if (qcsubj == null)
                    throw new NullArrayException("Array argument \"qcsubj\" may not be null");

                if (qcsubj == null)
                {
                    throw new ArrayLengthException("putqcon", "qcsubj");
                }

                
                

                

                

                if (qcval == null)
                    throw new NullArrayException("Array argument \"qcval\" may not be null");
                if (qcval == null)
                {
                    throw new ArrayLengthException("putqcon", "qcval");
                }



                // num is the count sent, so a qcsubk longer than num is accepted and passed whole.
                res = MSK_XX_putqcon(NativePtr,
                                     num,
                                     qcsubk,
                                     qcsubi,
                                     qcsubj,
                                     qcval);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putqcon

        

        /// <summary>
        /// This overload takes the count from the caller instead of deriving it. qcsubk, qcsubi,
        /// qcsubj and qcval may be longer than numqcnz; for example, arrays of length 5 with
        /// numqcnz = 3 pass, and only 3 is sent to the native call.
        /// </summary>
        public void putqcon(int numqcnz,
                            int[] qcsubk,
                            int[] qcsubi,
                            int[] qcsubj,
                            double[] qcval)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                
                
                
                // A negative numqcnz passes every Length comparison and is sent as is. A null
                // array fails the combined test, so in this overload a null qcsubi, qcsubj or
                // qcval is reported as ArrayLengthException.
                if (qcsubi == null || qcsubi.Length < numqcnz)
                {
                    throw new ArrayLengthException("putqcon", "qcsubi");
                }
                
                if (qcsubj == null || qcsubj.Length < numqcnz)
                {
                    throw new ArrayLengthException("putqcon", "qcsubj");
                }
                
                if (qcval == null || qcval.Length < numqcnz)
                {
                    throw new ArrayLengthException("putqcon", "qcval");
                }
                

                // Unlike the derived overload, qcsubk is checked after the other three. A null
                // qcsubk gives NullArrayException, and one shorter than numqcnz gives
                // ArrayLengthException.
                if (qcsubk == null)
                    throw new NullArrayException("Array argument \"qcsubk\" may not be null");

                if (qcsubk.Length < numqcnz)
                {
                    throw new ArrayLengthException("putqcon", "qcsubk");
                }

                
                
                if (qcsubi == null)
                    throw new NullArrayException("Array argument \"qcsubi\" may not be null");

                if (qcsubi == null)
                {
                    throw new ArrayLengthException("putqcon", "qcsubi");
                }

                
                


                if (qcsubj == null)
                    throw new NullArrayException("Array argument \"qcsubj\" may not be null");

                if (qcsubj == null)
                {
                    throw new ArrayLengthException("putqcon", "qcsubj");
                }

                
                

                

                

                if (qcval == null)
                    throw new NullArrayException("Array argument \"qcval\" may not be null");
                if (qcval == null)
                {
                    throw new ArrayLengthException("putqcon", "qcval");
                }



                // The caller's numqcnz is sent as the count, together with the four arrays as
                // given.
                res = MSK_XX_putqcon(NativePtr,
                                     numqcnz,
                                     qcsubk,
                                     qcsubi,
                                     qcsubj,
                                     qcval);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putqcon

        /// <summary>
        /// Replaces all quadratic terms in a single constraint in the problem.
        /// </summary>
        /// <param name="k">The constraint in which the new Q terms is inserted.</param>
        /// <param name="qcsubi">Sub index list of Q term.</param>
        /// <param name="qcsubj">Sub index list of Q term.</param>
        /// <param name="qcval">Quadratic programming value list of Q term.</param>
        public void putqconk(int k,
                             int[] qcsubi,
                             int[] qcsubj,
                             double[] qcval)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // num, the number of quadratic terms for constraint k, comes from the common
                // length of qcsubi, qcsubj and qcval. The first non-null array sets it.
                int num = 0;

                // Example: with qcsubi of length 4, qcsubj null and qcval of length 5, qcsubi sets
                // num to 4, qcsubj is skipped, and qcval throws ArrayLengthException naming qcval.
                if (qcsubi != null ||
                    qcsubj != null ||
                    qcval != null)
                {
                    bool len_ok = false;

                    if (qcsubi != null)
                    {
                        if(!len_ok)
                        {
                            num = qcsubi.Length;
                            len_ok = true;
                        }
                        else if(num != qcsubi.Length)
                        {
                            throw new ArrayLengthException("putqconk", "qcsubi");
                        }
                    }

                    if (qcsubj != null)
                    {
                        if(!len_ok)
                        {
                            num = qcsubj.Length;
                            len_ok = true;
                        }
                        else if(num != qcsubj.Length)
                        {
                            throw new ArrayLengthException("putqconk", "qcsubj");
                        }
                    }

                    if (qcval != null)
                    {
                        if(!len_ok)
                        {
                            num = qcval.Length;
                            len_ok = true;
                        }
                        else if(num != qcval.Length)
                        {
                            throw new ArrayLengthException("putqconk", "qcval");
                        }
                    }
                }

                
                // If all three arrays were null, num is still 0 and this check throws
                // NullArrayException naming qcsubi.
                if (qcsubi == null)
                    throw new NullArrayException("Array argument \"qcsubi\" may not be null");

                if (qcsubi == null)
                {
                    throw new ArrayLengthException("putqconk", "qcsubi");
                }

                
                


                if (qcsubj == null)
                    throw new NullArrayException("Array argument \"qcsubj\" may not be null");

                if (qcsubj == null)
                {
                    throw new ArrayLengthException("putqconk", "qcsubj");
                }

                
                

                

                

                if (qcval == null)
                    throw new NullArrayException("Array argument \"qcval\" may not be null");
                if (qcval == null)
                {
                    throw new ArrayLengthException("putqconk", "qcval");
                }



                // k is passed unchecked, so whether it names an existing constraint is left to
                // MSK_XX_putqconk.
                res = MSK_XX_putqconk(NativePtr,k,num,qcsubi,qcsubj,qcval);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putqconk


        /// <summary>
        /// Takes the term count for constraint k from the caller. Each array must be non-null and
        /// at least numqcnz long, and a null one is reported as ArrayLengthException. For numqcnz =
        /// 2 with qcsubi and qcsubj of length 2 and qcval of length 1, the exception names qcval.
        /// </summary>
        public void putqconk(int k,
                             int numqcnz,
                             int[] qcsubi,
                             int[] qcsubj,
                             double[] qcval)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;
                
                

                
                
                if (qcsubi == null || qcsubi.Length < numqcnz)
                {
                    throw new ArrayLengthException("putqconk", "qcsubi");
                }
                
                if (qcsubj == null || qcsubj.Length < numqcnz)
                {
                    throw new ArrayLengthException("putqconk", "qcsubj");
                }
                
                if (qcval == null || qcval.Length < numqcnz)
                {
                    throw new ArrayLengthException("putqconk", "qcval");
                }
                

                if (qcsubi == null)
                    throw new NullArrayException("Array argument \"qcsubi\" may not be null");

                if (qcsubi == null)
                {
                    throw new ArrayLengthException("putqconk", "qcsubi");
                }

                
                

                if (qcsubj == null)
                    throw new NullArrayException("Array argument \"qcsubj\" may not be null");

                if (qcsubj == null)
                {
                    throw new ArrayLengthException("putqconk", "qcsubj");
                }

                
                

                

                

                if (qcval == null)
                    throw new NullArrayException("Array argument \"qcval\" may not be null");
                if (qcval == null)
                {
                    throw new ArrayLengthException("putqconk", "qcval");
                }



                // numqcnz, not the arrays' lengths, is the count sent, so longer arrays pass and
                // are passed whole.
                res = MSK_XX_putqconk(NativePtr,k,numqcnz,qcsubi,qcsubj,qcval);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putqconk

        

        

        /// <summary>
        /// Sets the objective's quadratic terms from three parallel arrays. Their common length
        /// becomes the count, and the first non-null array sets num, as in putqcon.
        /// </summary>
        public void putqobj(int[] qosubi,
                            int[] qosubj,
                            double[] qoval)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                int num = 0;

                // Example: with qosubi null and qosubj and qoval both of length 3, num becomes 3
                // from qosubj and both length tests pass. The null check on qosubi below then
                // throws NullArrayException.
                if (qosubi != null ||
                    qosubj != null ||
                    qoval != null)
                {
                    bool len_ok = false;

                    if (qosubi != null)
                    {
                        if(!len_ok)
                        {
                            num = qosubi.Length;
                            len_ok = true;
                        }
                        else if(num != qosubi.Length)
                        {
                            throw new ArrayLengthException("putqobj", "qosubi");
                        }
                    }

                    if (qosubj != null)
                    {
                        if(!len_ok)
                        {
                            num = qosubj.Length;
                            len_ok = true;
                        }
                        else if(num != qosubj.Length)
                        {
                            throw new ArrayLengthException("putqobj", "qosubj");
                        }
                    }

                    if (qoval != null)
                    {
                        if(!len_ok)
                        {
                            num = qoval.Length;
                            len_ok = true;
                        }
                        else if(num != qoval.Length)
                        {
                            throw new ArrayLengthException("putqobj", "qoval");
                        }
                    }
                }

                // When all three arrays are null the block above leaves num at 0, and this check
                // reports qosubi.
                if (qosubi == null)
                    throw new NullArrayException("Array argument \"qosubi\" may not be null");

                if (qosubi == null)
                {
                    throw new ArrayLengthException("putqobj", "qosubi");
                }

                
                
                if (qosubj == null)
                    throw new NullArrayException("Array argument \"qosubj\" may not be null");

                if (qosubj == null)
                {
                    throw new ArrayLengthException("putqobj", "qosubj");
                }

                
                


                if (qoval == null)
                    throw new NullArrayException("Array argument \"qoval\" may not be null");

                if (qoval == null)
                {
                    throw new ArrayLengthException("putqobj", "qoval");
                }

                
                

                // num is sent together with the arrays. An empty set of three arrays gives num = 0
                // and reaches the call with that count.
                res = MSK_XX_putqobj(NativePtr,
                                     num,
                                     qosubi,
                                     qosubj,
                                     qoval);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putqobj

        

        /// <summary>
        /// Takes the objective term count from the caller. Each of qosubi, qosubj and qoval must be
        /// non-null and hold at least numqonz entries.
        /// </summary>
        public void putqobj(int numqonz,
                            int[] qosubi,
                            int[] qosubj,
                            double[] qoval)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;
                
                

                
                
                
                // A null array fails the combined test, so it is reported as ArrayLengthException.
                // With numqonz = 3, a qosubi of length 2 throws naming qosubi.
                if (qosubi == null || qosubi.Length < numqonz)
                {
                    throw new ArrayLengthException("putqobj", "qosubi");
                }
                
                if (qosubj == null || qosubj.Length < numqonz)
                {
                    throw new ArrayLengthException("putqobj", "qosubj");
                }
                
                if (qoval == null || qoval.Length < numqonz)
                {
                    throw new ArrayLengthException("putqobj", "qoval");
                }
                

                if (qosubi == null)
                    throw new NullArrayException("Array argument \"qosubi\" may not be null");

                if (qosubi == null)
                {
                    throw new ArrayLengthException("putqobj", "qosubi");
                }

                
                
                if (qosubj == null)
                    throw new NullArrayException("Array argument \"qosubj\" may not be null");

                if (qosubj == null)
                {
                    throw new ArrayLengthException("putqobj", "qosubj");
                }

                
                


                if (qoval == null)
                    throw new NullArrayException("Array argument \"qoval\" may not be null");

                if (qoval == null)
                {
                    throw new ArrayLengthException("putqobj", "qoval");
                }

                
                

                // numqonz is sent as the count, so arrays longer than it are accepted.
                res = MSK_XX_putqobj(NativePtr,
                                     numqonz,
                                     qosubi,
                                     qosubj,
                                     qoval);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putqobj

        /// <summary>
        /// Modifies one coefficient in the quadratic term in the objective.
        /// </summary>
        /// <param name="i">Row position of the coefficient.</param>
        /// <param name="j">Column position of the coefficient.</param>
        /// <param name="qoij">New coefficient value.</param>
        public void putqobjij(int i,
                              int j,
                              double qoij)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // The single coefficient at (i, j) is passed directly. The wrapper neither orders
                // i and j nor range-checks them.
                res = MSK_XX_putqobjij(NativePtr,
                                       i,
                                       j,
                                       qoij);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putqobjij

        /// <summary>
        /// Inputs a complete solution.
        /// </summary>
        /// <param name="whichsol">Selects a solution.</param>
        /// <param name="skc">Status keys for the constraints.</param>
        /// <param name="skx">Status keys for the variables.</param>
        /// <param name="skn">Status keys for the conic constraints.</param>
        /// <param name="xc">Primal constraint solution.</param>
        /// <param name="xx">Primal variable solution.</param>
        /// <param name="y">Vector of dual variables corresponding to the constraints.</param>
        /// <param name="slc">Dual variables corresponding to the lower bounds on the constraints.</param>
        /// <param name="suc">Dual variables corresponding to the upper bounds on the constraints.</param>
        /// <param name="slx">Dual variables corresponding to the lower bounds on the variables.</param>
        /// <param name="sux">Dual variables corresponding to the upper bounds on the variables.</param>
        /// <param name="snx">Dual variables corresponding to the conic constraints on the variables.</param>
        public void putsolution(soltype whichsol,
                                stakey[] skc,
                                stakey[] skx,
                                stakey[] skn,
                                double[] xc,
                                double[] xx,
                                double[] y,
                                double[] slc,
                                double[] suc,
                                double[] slx,
                                double[] sux,
                                double[] snx)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // No array is checked here for null or length. All eleven arrays go to
                // MSK_XX_putsolution as given, so any size or null rule is left to the call and
                // handle_res.
                res = MSK_XX_putsolution(NativePtr,
                                         whichsol,
                                         skc, skx,
                                         skn,
                                         xc,
                                         xx,
                                         y,
                                         slc, suc,
                                         slx, sux,
                                         snx);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putsolution

        /// <summary>
        /// Inputs the primal and dual solution for a single constraint.
        /// </summary>
        /// <param name="i">Constraint index.</param>
        /// <param name="whichsol">Selects a solution.</param>
        /// <param name="sk">Status key of the constraint.</param>
        /// <param name="x">Solution value of the primal constraint.</param>
        /// <param name="sl">Solution value of the dual variable associated with the lower bound.</param>
        /// <param name="su">Solution value of the dual variable associated with the upper bound.</param>
        public void putconsolutioni(int i,
                                    soltype whichsol,
                                    stakey sk,
                                    double x,
                                    double sl,
                                    double su)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // The constraint index i and the solution selector are passed with the status key
                // and the three values, and no range check is made on i.
                res = MSK_XX_putconsolutioni(NativePtr,
                                             i,
                                             whichsol,
                                             sk,
                                             x,
                                             sl,
                                             su);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putconsolutioni

        /// <summary>
        /// Inputs the primal and dual solution for a single variable.
        /// </summary>
        /// <param name="j">Variable index..</param>
        /// <param name="whichsol">Selects a solution.</param>
        /// <param name="sk">Status key of the variable.</param>
        /// <param name="x">Solution value of the primal variable.</param>
        /// <param name="sl">Solution value of the dual variable associated with the lower bound.</param>
        /// <param name="su">Solution value of the dual variable associated with the upper bound.</param>
        /// <param name="sn">Solution value of the dual variable associated with the conic constraint.</param>
        public void putvarsolutionj(int j,
                                    soltype whichsol,
                                    stakey sk,
                                    double x,
                                    double sl,
                                    double su,
                                    double sn)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // The same pattern applies as for constraints, plus sn, the value for the conic
                // part. j is not checked here.
                res = MSK_XX_putvarsolutionj(NativePtr,
                                             j,
                                             whichsol,
                                             sk,
                                             x,
                                             sl,
                                             su,
                                             sn);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putvarsolutionj

        /// <summary>
        /// Inputs the dual variable of a solution.
        /// </summary>
        /// <param name="i">Index of the dual variable.</param>
        /// <param name="whichsol">Selects a solution.</param>
        /// <param name="y">Solution value of the dual variable.</param>
        public void putsolutionyi(int i,
                                  soltype whichsol,
                                  double y)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // A single dual value is written for index i of the selected solution, unchecked
                // on the managed side.
                res = MSK_XX_putsolutionyi(NativePtr,
                                           i,
                                           whichsol,
                                           y);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putsolutionyi

        /// <summary>
        /// Sets a string parameter.
        /// </summary>
        /// <param name="param">Which parameter.</param>
        /// <param name="parvalue">Parameter value.</param>
        public void putstrparam(sparam param,
                                [MarshalAs(UnmanagedType.I1)] string parvalue)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_parvalue = null;

                // parvalue must not be null. An empty string is converted and passed like any
                // other value.
                if (parvalue == null)
                    throw new NullArrayException("Array argument \"parvalue\" cannot be null");
                
                if (parvalue != null)
                {
                    str_parvalue = Utils.String_to_UTF8(parvalue);
                }
                
                

                
                
                // The enum parameter and the UTF-8 bytes of the value are passed together to
                // MSK_XX_putstrparam.
                res = MSK_XX_putstrparam(NativePtr,
                                         param,
                                         str_parvalue);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putstrparam

        /// <summary>
        /// Assigns a new name to the task.
        /// </summary>
        /// <param name="taskname">Name assigned to the task.</param>
        public void puttaskname([MarshalAs(UnmanagedType.I1)] string taskname)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                byte[] str_taskname = null;
                
                // A null task name throws NullArrayException before conversion.
                if (taskname == null)
                    throw new NullArrayException("Array argument \"taskname\" cannot be null");
                
                if (taskname != null)
                {
                    str_taskname = Utils.String_to_UTF8(taskname);
                }
                
                

                // Only the converted byte array reaches MSK_XX_puttaskname.
                res = MSK_XX_puttaskname(NativePtr,
                                         str_taskname);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // puttaskname

        

        /// <summary>
        /// Sets the variable type of one variable.
        /// </summary>
        /// <param name="j">Index of the variable.</param>
        /// <param name="vartype">The new variable type.</param>
        public void putvartype(int j,
                               variabletype vartype)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // j and vartype are passed unchanged, and the range of j is left to the call.
                res = MSK_XX_putvartype(NativePtr,
                                        j,
                                        vartype);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putvartype

        /// <summary>
        /// Sets the variable type for one or more variables.
        /// </summary>
        /// <param name="subj">A list of variable indexes for which the variable type should be changed.</param>
        /// <param name="vartype">A list of variable types corresponding to the variable indexes in subj.</param>
        public void putvartypelist(int[] subj,
                                   variabletype[] vartype)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // num comes from subj or vartype, whichever is non-null first, and the two must
                // agree in length. A subj of length 3 with a vartype of length 2 throws naming
                // vartype.
                int num = 0;

                if (subj != null ||
                    vartype != null)
                {
                    bool len_ok = false;

                    if (subj != null)
                    {
                        if(!len_ok)
                        {
                            num = subj.Length;
                            len_ok = true;
                        }
                        else if(num != subj.Length)
                        {
                            throw new ArrayLengthException("putvartypelist", "subj");
                        }
                    }

                    if (vartype != null)
                    {
                        if(!len_ok)
                        {
                            num = vartype.Length;
                            len_ok = true;
                        }
                        else if(num != vartype.Length)
                        {
                            throw new ArrayLengthException("putvartypelist", "vartype");
                        }
                    }
                }

                // If both arrays are null, num stays 0 and this check throws NullArrayException
                // naming subj.
                if (subj == null)
                    throw new NullArrayException("Array argument \"subj\" may not be null");

                if (subj == null)
                {
                    throw new ArrayLengthException("putvartypelist", "subj");
                }

                
                


                if (vartype == null)
                    throw new NullArrayException("Array argument \"vartype\" may not be null");

                if (vartype == null)
                {
                    throw new ArrayLengthException("putvartypelist", "vartype");
                }

                
                

                // num is sent as the count, and subj and vartype pair up entry by entry.
                res = MSK_XX_putvartypelist(NativePtr,
                                            num,
                                            subj,
                                            vartype);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putvartypelist

        

        /// <summary>
        /// Uses the caller's num. subj and vartype must each be non-null and hold at least num
        /// entries, and a null one throws ArrayLengthException. With num = 2, a subj of {4, 7, 9}
        /// passes and the whole array is passed.
        /// </summary>
        public void putvartypelist(int num,
                                   int[] subj,
                                   variabletype[] vartype)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;
                
                

                
                
                
                if (subj == null || subj.Length < num)
                {
                    throw new ArrayLengthException("putvartypelist", "subj");
                }
                
                if (vartype == null || vartype.Length < num)
                {
                    throw new ArrayLengthException("putvartypelist", "vartype");
                }
                

                if (subj == null)
                    throw new NullArrayException("Array argument \"subj\" may not be null");

                if (subj == null)
                {
                    throw new ArrayLengthException("putvartypelist", "subj");
                }

                
                


                if (vartype == null)
                    throw new NullArrayException("Array argument \"vartype\" may not be null");

                if (vartype == null)
                {
                    throw new ArrayLengthException("putvartypelist", "vartype");
                }

                
                

                // num is sent even when both arrays are longer.
                res = MSK_XX_putvartypelist(NativePtr,
                                            num,
                                            subj,
                                            vartype);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // putvartypelist

        /// <summary>
        /// Reads a file whose format and compression are given as plain ints and passed unchecked
        /// to MSK_XX_readdataformat. The file name is first null-checked and converted to UTF-8
        /// bytes.
        /// </summary>
        public void readdataformat([MarshalAs(UnmanagedType.I1)] string filename,
                                   int format,
                                   int compress)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_filename = null;
                
                if (filename == null)
                    throw new NullArrayException("Array argument \"filename\" cannot be null");
                
                if (filename != null)
                {
                    str_filename = Utils.String_to_UTF8(filename);
                }
                
                

                
                
                
                // Only the converted name bytes and the two ints are sent, and no path check is
                // done here.
                res = MSK_XX_readdataformat(NativePtr,
                                            str_filename,
                                            format,
                                            compress);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // readdataformat

        /// <summary>
        /// Reads data from a file prior to optimization.
        /// </summary>
        /// <param name="filename">A valid file name.</param>
        public void readdata([MarshalAs(UnmanagedType.I1)] string filename)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_filename = null;
                if (filename == null)
                    throw new NullArrayException("Array argument \"filename\" cannot be null");
                
                if (filename != null)
                {
                    str_filename = Utils.String_to_UTF8(filename);
                }
                
                
                
                
                
                // Only the file name is sent, to MSK_XX_readdataautoformat, with no format or
                // compression argument.
                res = MSK_XX_readdataautoformat(NativePtr,
                                                str_filename);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // readdata

        /// <summary>
        /// Reads a parameter file.
        /// </summary>
        /// <param name="filename">A valid file name..</param>
        public void readparamfile([MarshalAs(UnmanagedType.I1)] string filename)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_filename = null;
                if (filename == null)
                    throw new NullArrayException("Array argument \"filename\" cannot be null");
                
                if (filename != null)
                {
                    str_filename = Utils.String_to_UTF8(filename);
                }
                
                

                // The converted file name goes to MSK_XX_readparamfile, and the outcome comes back
                // through the rescode.
                res = MSK_XX_readparamfile(NativePtr,
                                           str_filename);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // readparamfile

        
        /// <summary>
        /// Reads a solution from a file.
        /// </summary>
        /// <param name="whichsol">Selects a solution.</param>
        /// <param name="filename">A valid file name.</param>
        public void readsolution(soltype whichsol,
                                 [MarshalAs(UnmanagedType.I1)] string filename)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                
                byte[] str_filename = null;
                if (filename == null)
                    throw new NullArrayException("Array argument \"filename\" cannot be null");
                
                if (filename != null)
                {
                    str_filename = Utils.String_to_UTF8(filename);
                }
                
                
                
                
                
                // whichsol is passed ahead of the converted file name, with no check on the file
                // here.
                res = MSK_XX_readsolution(NativePtr,
                                          whichsol,
                                          str_filename);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // readsolution

        /// <summary>
        /// Prints information about last file read.
        /// </summary>
        /// <param name="whichstream">Index of the stream.</param>
        public void readsummary(streamtype whichstream)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                rescode res = rescode.ok;

                IntPtr NativePtr = Native;

                // whichstream goes straight to MSK_XX_readsummary. This method takes no file name
                // and converts no string.
                res = MSK_XX_readsummary(NativePtr,whichstream);

                handle_res(res);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        } // readsummary

    } // Class Task
        
        
} // namespace
