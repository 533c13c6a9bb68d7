/*
 * Wraps a pointer to a native optimization task in a disposable .NET class. The constructors
 * create or clone the native task, Dispose deletes it once, and the public wrappers lock the
 * instance, make one native call and hand its result code to handle_res, which turns any non-ok
 * code into an Error carrying the native library's last message. Native code calls back into
 * managed code through two static dispatchers that recover their target from a GCHandle passed as
 * an opaque pointer: stream_dispatch finds a Stream, and callback_dispatch finds the Task and runs
 * its progress and data callbacks. The GCHandle fields keep those targets and delegates reachable
 * while native code holds pointers to them, and Dispose frees them after the task is gone.
 */
using System;
using System.Runtime.InteropServices;

namespace evnerel
{
    public partial class Task : IDisposable
    {
        /// <summary>
        /// Native task pointer that every wrapper reads through Native. Dispose sets it to
        /// IntPtr.Zero, and that value is what stops Dispose from deleting the task a second time.
        /// </summary>
        private IntPtr native_task;

        /// <summary>
        /// Count of set callbacks among pgsCB and dataCB, so 0, 1 or 2. register_callbacks
        /// recomputes it, and a change between zero and nonzero decides whether the native callback
        /// is installed or removed.
        /// </summary>
        private int numcbs = 0;
        /// <summary>
        /// Read by callback_dispatch on each native callback. A nonzero return from it becomes the
        /// dispatcher's result, and dataCB is then skipped for that call.
        /// </summary>
        private Progress pgsCB;
        /// <summary>
        /// Called with the three information arrays only when pgsCB is null or returned 0 on that
        /// call.
        /// </summary>
        private DataCallback dataCB;
        private ItgSolutionCallback itgsolCB;

        /// <summary>
        /// One Stream per stream type, indexed by (int)streamtype. The first call to
        /// linkfunctotaskstream allocates it with slots for the values 0 through streamtype.log.
        /// </summary>
        private Stream[]        strmCB;
        /// <summary>
        /// Runs parallel to strmCB. Each allocated handle's IntPtr is the opaque pointer native
        /// code passes back to stream_dispatch, and IsAllocated is how linkfunctotaskstream tells
        /// that a slot is currently linked.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle[] strmHandle;
        /// <summary>
        /// Keeps the one StreamCBType delegate for stream_dispatch reachable. Native code holds
        /// only a function pointer to it, and a collected delegate would leave that pointer
        /// invalid. All linked streams share this one delegate.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle strmFuncHandle;

        /// <summary>
        /// Handle to this Task that is given to the native callback as its opaque pointer. It is
        /// allocated only while at least one of pgsCB and dataCB is set.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle   callbackHandle;
        /// <summary>
        /// Keeps the CallbackType delegate for callback_dispatch alive for as long as the native
        /// side has it installed.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle   callbackFuncHandle;
        /// <summary>
        /// Buffers reused across callbacks, sized at construction to num_dinfitem, num_iinfitem and
        /// num_liinfitem. callback_dispatch overwrites them on each data callback, so dataCB
        /// receives the same array objects every time, and what it read earlier changes on the next
        /// call.
        /// </summary>
        private double[] dinf_data;
        private int[] iinf_data;
        private long[] liinf_data;

        private System.Runtime.InteropServices.GCHandle task_handle;
        private System.Runtime.InteropServices.GCHandle exceptioncb_fun_handle;

        private Response response_obj;

        private ResponseCallbackType responseFuncHandle;

        #region Native dll imports
            
        /// <summary>
        /// Writes the last error's code to lastrescode and its length to msglen, and copies at most
        /// maxlen bytes of the message into msg. handle_res calls it after a failed call. U8
        /// marshals both lengths as 64-bit unsigned values.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern unsafe rescode MSK_XX_getlasterror64(IntPtr task, out rescode lastrescode, [MarshalAs(UnmanagedType.U8)] ulong maxlen, [MarshalAs(UnmanagedType.U8)] out ulong msglen, byte[] msg);
        #region MSK_XX_putresponsefunc
        /// <summary>
        /// Registers responsefunc together with an opaque handle. ResponseCallbackType is the
        /// delegate type also used for the responseFuncHandle field.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern unsafe rescode MSK_XX_putresponsefunc(IntPtr task, Task.ResponseCallbackType responsefunc, IntPtr handle);
        #endregion
        #region MSK_XX_linkfunctotaskstream
        /// <summary>
        /// Unlike putcallbackfunc, the opaque handle comes before the function here.
        /// linkfunctotaskstream passes a GCHandle pointer to a Stream as handle and the shared
        /// stream_dispatch delegate as func.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern unsafe rescode MSK_XX_linkfunctotaskstream(IntPtr task, streamtype whichstream, IntPtr handle, Task.StreamCBType func);
        #endregion
        #region MSK_XX_unlinkfuncfromtaskstream
        /// <summary>
        /// Returns a plain int rather than a rescode. linkfunctotaskstream calls it before freeing
        /// a slot's old handle, so the native side drops the pointer first.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern unsafe int MSK_XX_unlinkfuncfromtaskstream(IntPtr task, streamtype whichstream);
        #endregion
        #region MSK_XX_putcallbackfunc
        /// <summary>
        /// Returns an int rather than a rescode. register_callbacks passes either the dispatcher
        /// with this Task's handle, or null with IntPtr.Zero to remove it.
        /// </summary>
        [DllImport("mosekxx9_3", CharSet = CharSet.Unicode)]
        private static extern unsafe int MSK_XX_putcallbackfunc(IntPtr task, Task.CallbackType cb,IntPtr handle);
        #endregion

        /// <summary>
        /// The constructor passes 0 for both limits and gets the new task's pointer through the out
        /// argument. Any result other than ok makes handle_res throw.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_maketask(IntPtr env , int maxnumcon,int maxnumvar, out IntPtr task);

        /// <summary>
        /// The pointer is passed by ref, so the native call can write the caller's variable.
        /// Dispose still sets native_task to IntPtr.Zero afterwards.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        static private extern rescode MSK_XX_deletetask(ref IntPtr task);

        [DllImport("mosekxx9_3", CharSet=CharSet.Unicode)]
        private static unsafe extern void MSK_XX_freetask(IntPtr task,void * mem);

        /// <summary>
        /// Takes no task pointer, unlike the declarations around it. It maps a result code r to an
        /// out value rc.
        /// </summary>
        [DllImport("mosekxx9_3", CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_getresponseclass(rescode r, out rescodetype rc);

        /// <summary>
        /// Used by the copy constructor. The pointer written to clonedtask belongs to the new Task,
        /// which deletes it in its own Dispose independently of the source task.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_clonetask(IntPtr task, out IntPtr clonedtask);

        #region Analyzer functions
        /// <summary>
        /// These analyzer entry points take a stream selector, marshaled as a 32-bit int, and
        /// return nothing but a result code.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_analyzeproblem(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_analyzenames(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream,  [MarshalAs(UnmanagedType.I4)] nametype nametype);
        
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_analyzesolution(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream,  [MarshalAs(UnmanagedType.I4)] soltype whichsol);
        #endregion

        #region Basis solver functions
        /// <summary>
        /// The declaration has no count, so the native side decides how many entries of basis it
        /// uses. The caller has to size the array.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_initbasissolve(IntPtr task, int[] basis);


        /// <summary>
        /// numnz is passed by ref: the native call reads the count of valid entries in sub and val
        /// and can write a new count back. transp is an int flag marshaled as 32 bits.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_solvewithbasis(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int transp, ref int numnz, int[] sub, double[] val);

        /// <summary>
        /// Returns two norms through out doubles and uses the result code only for status.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_basiscond(IntPtr task, out double nrmbasis, out double nrminvbasis);
        #endregion

#region  Modification functions
        /// <summary>
        /// The I4 attribute makes num a 32-bit count of rows appended at the end of the task. The
        /// appendcons wrapper passes its argument through unchanged.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_appendcons(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_appendvars(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num);

        /// <summary>
        /// num is the number of indices read from subset. The same shape is used for removing
        /// variables, bar variables and cones.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_removecons(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subset);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_removevars(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subset);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_removebarvars(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subset);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_removecones(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subset);

        /// <summary>
        /// num dimensions are read from dim, and the appendbarvars wrapper passes dim.Length as
        /// num.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_appendbarvars(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num, int[] dim);

        /// <summary>
        /// nummem members are read from submem. The appendcone and putcone wrappers derive nummem
        /// from submem.Length, so the two always agree when the call comes through them.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_appendcone(IntPtr task,  [MarshalAs(UnmanagedType.I4)]conetype ct,double conepar,  [MarshalAs(UnmanagedType.I4)]int nummem,int[] submem);

        /// <summary>
        /// No member array is passed: the members are given by the count nummem and the start index
        /// j.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_appendconeseq(IntPtr task,  [MarshalAs(UnmanagedType.I4)]conetype ct,double conepar,  [MarshalAs(UnmanagedType.I4)]int nummem,  [MarshalAs(UnmanagedType.I4)]int j);

        /// <summary>
        /// Appends num cones at once. ct, conepar and nummem each supply one entry per cone, and j
        /// is the start index as in appendconeseq.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern rescode MSK_XX_appendconesseq(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num, conetype[] ct, double[] conepar, int[] nummem,  [MarshalAs(UnmanagedType.I4)] int j);
#endregion

#region  Problem modification and data input functions
        /// <summary>
        /// lower and finite are int flags marshaled as 32-bit values. Only one bound value is
        /// passed per call.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_chgconbound(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int lower,  [MarshalAs(UnmanagedType.I4)] int finite,double  value);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_chgvarbound(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I4)] int lower,  [MarshalAs(UnmanagedType.I4)] int finite,double  value);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getaij(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int j,out double  aij);


        /// <summary>
        /// Counts the nonzeros of A in a rectangular piece, from firsti..lasti and firstj..lastj,
        /// and returns the count through numnz.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getapiecenumnz(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int firsti,  [MarshalAs(UnmanagedType.I4)] int lasti,  [MarshalAs(UnmanagedType.I4)] int firstj,  [MarshalAs(UnmanagedType.I4)] int lastj,out int numnz);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getacolnumnz(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out int nzj);


        /// <summary>
        /// nzj comes back as out, and subj and valj must already have room for that many entries.
        /// getacolnumnz gives the count to allocate.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getacol(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,out int nzj,int[] subj,double[] valj);


        /// <summary>
        /// ptrb and ptre receive per-column start and end offsets into sub and val, and maxnumnz
        /// states their capacity. surp is passed by ref, so the native call both reads and updates
        /// it.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getacolslice64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I8)] long maxnumnz,ref  long surp,long[] ptrb,long[] ptre,int[] sub,double[] val);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getarownumnz(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out int nzi);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getarow(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out int nzi,int[] subi,double[] vali);

        /// <summary>
        /// The slice counts here and at getarowslicenumnz64 come back as 64-bit values. They size
        /// the sub and val buffers for the matching slice getters.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getacolslicenumnz64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,out long numnz);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getarowslicenumnz64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,out long numnz);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getarowslice64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I8)] long maxnumnz,ref  long surp,long[] ptrb,long[] ptre,int[] sub,double[] val);


        /// <summary>
        /// Same slice as getarowslice64, but in triplet form: each nonzero fills one entry of subi,
        /// subj and val, with no pointer arrays.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getarowslicetrip(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I8)] long maxnumnz,ref  long surp,int[] subi,int[] subj,double[] val);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getacolslicetrip(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I8)] long maxnumnz,ref  long surp,int[] subi,int[] subj,double[] val);


        /// <summary>
        /// Bound key and both bound values come back through out arguments. The variable form below
        /// has the same shape.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconbound(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out boundkey bk,out double  bl,out double  bu);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getvarbound(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out boundkey bk,out double  bl,out double  bu);


        /// <summary>
        /// bk, bl and bu are filled for each index in the range first..last, so each must hold that
        /// many entries.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconboundslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,boundkey[] bk, double[] bl, double[] bu);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getvarboundslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,boundkey[] bk, double[] bl, double[] bu);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getcj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,out double  cj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getc(IntPtr task,double[] c);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getcfix(IntPtr task,out double  cfix);


        /// <summary>
        /// submem is filled with nummem members. getconeinfo returns the same header without the
        /// member list, so the caller can size submem first.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getcone(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int k,out conetype ct,out double  conepar,out int nummem,int[] submem);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconeinfo(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int k,out conetype ct,out double  conepar,out int nummem);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getclist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subj,double[] c);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] c);

        /// <summary>
        /// Reads one information item by enum value. callback_dispatch instead receives all items
        /// of each kind at once as native arrays.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdouinf(IntPtr task,  [MarshalAs(UnmanagedType.I4)] dinfitem whichdinf,out double  dvalue);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdouparam(IntPtr task,  [MarshalAs(UnmanagedType.I4)] dparam param,out double  parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdualobj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out double  dualobj);


        /// <summary>
        /// The information name crosses as a byte array, as does every text argument in these
        /// declarations. The matching index comes back in infindex.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getinfindex(IntPtr task,  [MarshalAs(UnmanagedType.I4)] inftype inftype,byte[] infname,out  int infindex);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getintinf(IntPtr task,  [MarshalAs(UnmanagedType.I4)] iinfitem whichiinf,out int ivalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getlintinf(IntPtr task,  [MarshalAs(UnmanagedType.I4)] liinfitem whichliinf,out long ivalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getintparam(IntPtr task,  [MarshalAs(UnmanagedType.I4)] iparam param,out int parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getmaxnumanz64(IntPtr task,out long maxnumanz);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getmaxnumcon(IntPtr task,out int maxnumcon);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getmaxnumvar(IntPtr task,out int maxnumvar);


        /// <summary>
        /// Name getters come in pairs: the ...namelen call gives the length to allocate, and the
        /// name call then receives the buffer's size as sizename along with the buffer.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarvarnamelen(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out int len);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarvarname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int sizename,byte[] name);


        /// <summary>
        /// asgn reports through an int whether the name was found, and index holds the result. The
        /// con, var and cone forms below share this shape.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarvarnameindex(IntPtr task,byte[] somename,out int asgn,out int index);


        /// <summary>
        /// num indices are read from subj, and ndims sizes from dims. fmt is the format text as
        /// bytes, and sp is an optional array of linear indices; the wrapper lets it be null.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_generatevarnames(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subj,byte[] fmt,  [MarshalAs(UnmanagedType.I4)] int ndims,int[] dims,long[] sp);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_generateconnames(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subi,byte[] fmt,  [MarshalAs(UnmanagedType.I4)] int ndims,int[] dims,long[] sp);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_generateconenames(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subk,byte[] fmt,  [MarshalAs(UnmanagedType.I4)] int ndims,int[] dims,long[] sp);


        /// <summary>
        /// Names cross as byte arrays. The putvarname and putconename wrappers convert with
        /// Utils.String_to_UTF8 before the call.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,byte[] name);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvarname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,byte[] name);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconename(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,byte[] name);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbarvarname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,byte[] name);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getvarnamelen(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out int len);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getvarname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I4)] int sizename,byte[] name);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconnamelen(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out int len);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int sizename,byte[] name);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconnameindex(IntPtr task,byte[] somename,out int asgn,out int index);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getvarnameindex(IntPtr task,byte[] somename,out int asgn,out int index);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconenamelen(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,out int len);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconename(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int sizename,byte[] name);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getconenameindex(IntPtr task,byte[] somename,out int asgn,out int index);


        /// <summary>
        /// A 32-bit form and a 64-bit form (getnumanz64) of the same count are both declared.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumanz(IntPtr task,out int numanz);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumanz64(IntPtr task,out long numanz);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumcon(IntPtr task,out int numcon);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumcone(IntPtr task,out int numcone);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumconemem(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int k,out int nummem);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumintvar(IntPtr task,out int numintvar);


        /// <summary>
        /// Counts the parameters of one type, given by partype.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumparam(IntPtr task,  [MarshalAs(UnmanagedType.I4)] parametertype partype,out int numparam);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumqconknz64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int k,out long numqcnz);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumqobjnz64(IntPtr task,out long numqonz);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumvar(IntPtr task,out int numvar);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumbarvar(IntPtr task,out int numbarvar);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getmaxnumbarvar(IntPtr task,out int maxnumbarvar);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdimbarvarj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,out int dimbarvarj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getlenbarvarj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,out long lenbarvarj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getobjname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int sizeobjname,byte[] objname);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getobjnamelen(IntPtr task,out int len);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getprimalobj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out double  primalobj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getprobtype(IntPtr task,out problemtype probtype);


        /// <summary>
        /// maxnumqcnz gives the room in qcsubi, qcsubj and qcval, and qcsurp is read and updated
        /// through ref. numqcnz returns how many terms were written.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getqconk64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int k,  [MarshalAs(UnmanagedType.I8)] long maxnumqcnz,ref  long qcsurp,out long numqcnz,int[] qcsubi,int[] qcsubj,double[] qcval);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getqobj64(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long maxnumqonz,ref  long qosurp,out long numqonz,int[] qosubi,int[] qosubj,double[] qoval);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getqobjij(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int j,out double  qoij);


        /// <summary>
        /// Fills all arrays of solution whichsol in one call and returns the problem and solution
        /// status through out arguments.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsolution(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out prosta prosta,out  solsta solsta,stakey[] skc,stakey[] skx,stakey[] skn,double[] xc,double[] xx,double[] y,double[] slc,double[] suc,double[] slx,double[] sux,double[] snx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsolsta(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out  solsta solsta);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getprosta(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out prosta prosta);


        /// <summary>
        /// Each whole-solution getter fills one array for whichsol. The caller sizes it from the
        /// matching count, such as getnumcon or getnumvar.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getskc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,stakey[] skc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getskx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,stakey[] skx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getskn(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,stakey[] skn);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getxc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] xc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getxx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] xx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_gety(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] y);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getslc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] slc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsuc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] suc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getslx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] slx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsux(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] sux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsnx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] snx);


        /// <summary>
        /// Slice getters fill only the entries from first to last, so the array must hold that
        /// many. The put...slice forms below have the same range rule.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getskcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,stakey[] skc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getskxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,stakey[] skx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getxcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] xc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getxxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] xx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getyslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] y);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getslcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] slc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsucslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] suc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getslxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] slx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsuxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] sux);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsnxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] snx);


        /// <summary>
        /// barxj receives the packed values of one bar variable. getlenbarvarj gives the length to
        /// allocate.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarxj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int j,double[] barxj);


        /// <summary>
        /// slicesize passes the room in barxslice, since several bar variables are packed one after
        /// another into it.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I8)] long slicesize,double[] barxslice);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarsj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int j,double[] barsj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarsslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I8)] long slicesize,double[] barsslice);


        /// <summary>
        /// Setters for parts of a stored solution, one array per call, matching the getters above.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putskc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,stakey[] skc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putskx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,stakey[] skx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putxc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] xc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putxx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] xx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_puty(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] y);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putslc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] slc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsuc(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] suc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putslx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] slx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsux(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] sux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsnx(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double[] sux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putskcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,stakey[] skc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putskxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,stakey[] skx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putxcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] xc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putxxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] xx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putyslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] y);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putslcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] slc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsucslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] suc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putslxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] slx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsuxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] sux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsnxslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] snx);


        /// <summary>
        /// Writes one bar variable's packed values into solution whichsol. The array length follows
        /// getlenbarvarj.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbarxj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int j,double[] barxj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbarsj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int j,double[] barsj);


        /// <summary>
        /// num indices are read from sub, and viol receives one violation per index. All eight
        /// primal and dual forms share this shape.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getpviolcon(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getpviolvar(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getpviolbarvar(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getpviolcones(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdviolcon(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdviolvar(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdviolbarvar(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdviolcones(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,double[] viol);


        /// <summary>
        /// Returns the objective values and the per-kind violations of solution whichsol, all as
        /// out doubles, without the caller passing any arrays.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsolutioninfo(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out double  pobj,out double  pviolcon,out double pviolvar,out double pviolbarvar,out double pviolcone,out double pviolitg,out double  dobj,out double  dviolcon,out double dviolvar,out double dviolbarvar,out double dviolcone);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getdualsolutionnorms(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out double  nrmy,out double  nrmslc,out double  nrmsuc,out double  nrmslx,out double  nrmsux,out double  nrmsnx,out double  nrmbars);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getprimalsolutionnorms(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out double  nrmxc,out double  nrmxx,out double  nrmbarx);


        /// <summary>
        /// solitem selects which component of the solution fills values over the range first..last.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsolutionslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] solitem solitem,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] values);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getreducedcosts(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] redcosts);


        /// <summary>
        /// maxlen is the room in parvalue, and len comes back with the length. getstrparamlen gives
        /// the size to allocate.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getstrparam(IntPtr task,  [MarshalAs(UnmanagedType.I4)] sparam param,  [MarshalAs(UnmanagedType.I4)] int maxlen,out int len,byte[] parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getstrparamlen(IntPtr task,  [MarshalAs(UnmanagedType.I4)] sparam param,out int len);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_gettasknamelen(IntPtr task,out int len);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_gettaskname(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int sizetaskname,byte[] taskname);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getvartype(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,out variabletype vartype);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getvartypelist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subj,variabletype[] vartype);


        /// <summary>
        /// Loads a whole linear problem in one call, with A in compressed form through aptrb,
        /// aptre, asub and aval. inputdata64 differs only in 64-bit row pointers.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_inputdata(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int maxnumcon,  [MarshalAs(UnmanagedType.I4)] int maxnumvar,  [MarshalAs(UnmanagedType.I4)] int numcon,  [MarshalAs(UnmanagedType.I4)] int numvar,double[] c,double  cfix,int[] aptrb,int[] aptre,int[] asub, double[] aval,boundkey[] bkc, double[] blc,double[] buc,boundkey[] bkx, double[] blx, double[] bux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_inputdata64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int maxnumcon,  [MarshalAs(UnmanagedType.I4)] int maxnumvar,  [MarshalAs(UnmanagedType.I4)] int numcon,  [MarshalAs(UnmanagedType.I4)] int numvar,double[] c,double  cfix,long[] aptrb,long[] aptre,int[] asub, double[] aval,boundkey[] bkc, double[] blc,double[] buc,boundkey[] bkx, double[] blx, double[] bux);

        /// <summary>
        /// The parameter name crosses as bytes, and the matching enum value, if any, comes back
        /// through param.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_isdouparname(IntPtr task,byte[] parname,out dparam param);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_isintparname(IntPtr task,byte[] parname,out iparam param);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_isstrparname(IntPtr task,byte[] parname,out sparam param);


        /// <summary>
        /// append is an int flag marshaled as 32 bits, and filename crosses as a byte array.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_linkfiletotaskstream(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream,byte[] filename,  [MarshalAs(UnmanagedType.I4)] int append);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_primalrepair(IntPtr task,double[] wlc,double[] wuc,double[] wlx,double[] wux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_toconic(IntPtr task);
#endregion

#region  Optimization functions
        /// <summary>
        /// Two codes come back: the return value, which the optimize wrapper passes to handle_res,
        /// and trmcode, which optimize hands to its caller. A solve can therefore succeed as a call
        /// while ending with a non-ok termination code.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_optimizetrm(IntPtr task,out rescode trmcode);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_commitchanges(IntPtr task);


        /// <summary>
        /// Reads the value into the first element of tolzero rather than an out double, so the
        /// array needs at least one element.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getatruncatetol(IntPtr task,	double[] tolzero);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putatruncatetol(IntPtr task,double tolzero);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putaij(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int j,double  aij);


        /// <summary>
        /// num is marshaled as 64 bits. The putaijlist wrapper checks that subi, subj and valij
        /// each hold num entries.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putaijlist64(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long num,int[] subi,int[] subj, double[] valij);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putacol(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I4)] int nzj,int[] subj, double[] valj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putarow(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int nzi,int[] subi, double[] vali);


        /// <summary>
        /// Rows are given in compressed form: row sub[i] takes asub and aval from ptrb[i] up to
        /// ptre[i], with 64-bit offsets.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putarowlist64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,long[] ptrb,long[] ptre,int[] asub,double[] aval);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putacollist64(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,long[] ptrb,long[] ptre,int[] asub,double[] aval);


        /// <summary>
        /// Sets one barA entry to a weighted sum of num stored symmetric matrices, given by index
        /// in sub with weights.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbaraij(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I8)] long num,long[] sub, double[] weights);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbaraijlist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subi,int[] subj, long[] alphaptrb,long[] alphaptre,long[] matidx,double[] weights);


        /// <summary>
        /// For each row subi[i], the terms ptrb[i]..ptre[i] name a bar variable in subj. Each term
        /// has nummat matrices taken from matidx and weights.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbararowlist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subi,long[] ptrb,long[] ptre,int[] subj,long[] nummat,long[] matidx,double[] weights);


        /// <summary>
        /// Counts that size the buffers of the sparsity getters below.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumbarcnz(IntPtr task,out long nz);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumbaranz(IntPtr task,out long nz);

        /// <summary>
        /// maxnumnz gives the room in the index array, and numnz returns how many indices were
        /// written.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarcsparsity(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long maxnumnz,out long numnz,long[] idxj);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarasparsity(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long maxnumnz,out long numnz,long[] idxij);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarcidxinfo(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long idx,out long num);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarcidxj(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long idx,out int j);


        /// <summary>
        /// maxnum gives the room in sub and weights. j and num describe the entry found at position
        /// idx.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarcidx(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long idx,  [MarshalAs(UnmanagedType.I8)] long maxnum,out int j,out long num,long[] sub, double[] weights);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbaraidxinfo(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long idx,out long num);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbaraidxij(IntPtr task,  [MarshalAs(UnmanagedType.I8)]  long idx,out int i,out int j);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbaraidx(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long idx,  [MarshalAs(UnmanagedType.I8)] long maxnum,out int i,out int j,out long num,long[] sub, double[] weights);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumbarcblocktriplets(IntPtr task,out long num);


        /// <summary>
        /// Sets num barC entries from four parallel arrays. The putbarcblocktriplet wrapper passes
        /// subj.Length as num after checking the other three arrays.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbarcblocktriplet(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long num,int[] subj,int[] subk,int[] subl, double[] valjkl);


        /// <summary>
        /// maxnum gives the room in the four arrays, and num returns how many triplets were
        /// written. getnumbarcblocktriplets gives the size to allocate.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarcblocktriplet(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long maxnum,out long num,int[] subj,int[] subk,int[] subl, double[] valjkl);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbarablocktriplet(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long num,int[] subi,int[] subj,int[] subk,int[] subl, double[] valijkl);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumbarablocktriplets(IntPtr task,out long num);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getbarablocktriplet(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long maxnum,out long num,int[] subi,int[] subj,int[] subk,int[] subl, double[] valijkl);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconbound(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] boundkey bkc,double  blc,double  buc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconboundlist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,boundkey[] bkc, double[] blc,double[] buc);


        /// <summary>
        /// One bound key and one pair of bounds apply to all num constraints in sub. The slice form
        /// below does the same over a range.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconboundlistconst(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,  [MarshalAs(UnmanagedType.I4)] boundkey bkc,double  blc,double  buc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconboundslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,boundkey[] bkc, double[] blc,double[] buc);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconboundsliceconst(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I4)] boundkey bkc,double  blc,double  buc);


        /// <summary>
        /// Same shapes as the constraint bound setters above, applied to variables.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvarbound(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I4)] boundkey bkx,double  blx,double  bux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvarboundlist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,boundkey[] bkx, double[] blx,double[] bux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvarboundlistconst(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] sub,  [MarshalAs(UnmanagedType.I4)] boundkey bkx,double  blx,double  bux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvarboundslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,boundkey[] bkx, double[] blx,double[] bux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvarboundsliceconst(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,  [MarshalAs(UnmanagedType.I4)] boundkey bkx,double  blx,double  bux);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putcfix(IntPtr task,double  cfix);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putcj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,double  cj);


        /// <summary>
        /// Sets the objective sense, and getobjsense reads it back through an out argument.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putobjsense(IntPtr task,  [MarshalAs(UnmanagedType.I4)] objsense sense);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getobjsense(IntPtr task,out objsense sense);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putclist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subj,double[] val);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putcslice(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int first,  [MarshalAs(UnmanagedType.I4)] int last,double[] slice);


        /// <summary>
        /// Sets barC_j as a weighted sum of num stored symmetric matrices, whose indices come from
        /// appendsparsesymmat.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putbarcj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I8)] long num,long[] sub,double[] weights);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putcone(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int k,  [MarshalAs(UnmanagedType.I4)] conetype ct,double  conepar,  [MarshalAs(UnmanagedType.I4)] int nummem,int[] submem);


        /// <summary>
        /// Stores a dim by dim sparse symmetric matrix from nz triplets and returns its index in
        /// idx. That index is what putbarcj and putbaraij take in sub.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_appendsparsesymmat(IntPtr task,int dim, long nz, int[] subi, int[] subj, double[] valij,
            out long idx
            );


        /// <summary>
        /// Stores num matrices at once. nz holds per-matrix triplet counts into the shared subi,
        /// subj and valij arrays, and idx receives one index per matrix.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_appendsparsesymmatlist(IntPtr task,int num, int[] dims, long[] nz, int[] subi, int[] subj, double[] valij,
            long[] idx
            );

        /// <summary>
        /// Returns the dimension, nonzero count and type of stored matrix idx. getsparsesymmat then
        /// fills up to maxlen triplets.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsymmatinfo(IntPtr task, [MarshalAs(UnmanagedType.I8)] long idx,

            out int dim,
            out long nz,
            out symmattype type
            );


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getnumsymmat(IntPtr task,out long num);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getsparsesymmat(IntPtr task, [MarshalAs(UnmanagedType.I8)] long idx, [MarshalAs(UnmanagedType.I8)] long maxlen,
            int[] subi, int[] subj, double[] valij
            );


        /// <summary>
        /// Unlike most of these declarations, the enum argument here has no MarshalAs attribute and
        /// uses its default marshaling.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putdouparam(IntPtr task,dparam param,double parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putintparam(IntPtr task,iparam param,int  parvalue);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putmaxnumcon(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int maxnumcon);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putmaxnumcone(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int maxnumcone);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getmaxnumcone(IntPtr task,out int maxnumcone);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putmaxnumvar(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int maxnumvar);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putmaxnumbarvar(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int maxnumbarvar);


        /// <summary>
        /// The nonzero capacities are 64-bit values, marshaled with I8.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putmaxnumanz(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long maxnumanz);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putmaxnumqnz(IntPtr task,  [MarshalAs(UnmanagedType.I8)] long maxnumqnz);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getmaxnumqnz64(IntPtr task,out long maxnumqnz);


        /// <summary>
        /// Parameters set by name: both the name and, for strings, the value cross as byte arrays.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putnadouparam(IntPtr task,byte[] paramname, double parvalue);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putnaintparam(IntPtr task,byte[] paramname,  [MarshalAs(UnmanagedType.I4)] int parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putnastrparam(IntPtr task,byte[] paramname,byte[] parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putobjname(IntPtr task,byte[] objname);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putparam(IntPtr task,byte[] parname,byte[] parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putqcon(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int numqcnz,int[] qcsubk,int[] qcsubi, int[] qcsubj, double[] qcval);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putqconk(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int k,  [MarshalAs(UnmanagedType.I4)] int numqcnz,int[] qcsubi,int[] qcsubj,double[] qcval);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putqobj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int numqonz,int[] qosubi,int[] qosubj, double[] qoval);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putqobjij(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] int j,double qoij);


        /// <summary>
        /// Writes all parts of solution whichsol at once, mirroring getsolution without the status
        /// outputs.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsolution(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,stakey[] skc,stakey[] skx,stakey[] skn,double[] xc,double[] xx,double[] y,double[] slc,double[] suc,double[] slx,double[] sux,double[] snx);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putconsolutioni(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] stakey sk,double  x,double  sl,double  su);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvarsolutionj(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,  [MarshalAs(UnmanagedType.I4)] stakey sk,double  x,double  sl,double  su,double  sn);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putsolutionyi(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int i,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,double y);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putstrparam(IntPtr task,  [MarshalAs(UnmanagedType.I4)] sparam param,byte[] parvalue);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_puttaskname(IntPtr task,byte[] taskname);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvartype(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int j,  [MarshalAs(UnmanagedType.I4)] variabletype vartype);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putvartypelist(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int num,int[] subj,variabletype[] vartype);


        /// <summary>
        /// format and compress are int codes marshaled as 32 bits. readdataautoformat takes only
        /// the file name.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readdataformat(IntPtr task,byte[] filename,  [MarshalAs(UnmanagedType.I4)] int format,  [MarshalAs(UnmanagedType.I4)] int compress);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readdataautoformat(IntPtr task,byte[] filename);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readparamfile(IntPtr task,byte[] filename);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readsolution(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,byte[] filename);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readsummary(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream);


        /// <summary>
        /// Resets all five capacities in one call, with the two nonzero counts as 64-bit values.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_resizetask(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int maxnumcon, [MarshalAs(UnmanagedType.I4)] int maxnumvar, [MarshalAs(UnmanagedType.I4)] int maxnumcone,  [MarshalAs(UnmanagedType.I8)] long maxnumanz,  [MarshalAs(UnmanagedType.I8)] long maxnumqnz);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_checkmemtask(IntPtr task,byte[] file,  [MarshalAs(UnmanagedType.I4)] int line);


        /// <summary>
        /// Returns the current and the peak memory use as 64-bit out values.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getmemusagetask(IntPtr task,out long meminuse,out long maxmemuse);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_setdefaults(IntPtr task);


        /// <summary>
        /// isdef comes back as an int. The solutiondef wrapper maps nonzero to true.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_solutiondef(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out int isdef);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_deletesolution(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_onesolutionsummary(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream,  [MarshalAs(UnmanagedType.I4)] soltype whichsol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_solutionsummary(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_updatesolutioninfo(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_optimizersummary(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_strtoconetype(IntPtr task,byte[] str,out conetype conetype);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_strtosk(IntPtr task,byte[] str,out stakey sk);


        /// <summary>
        /// The file name crosses as bytes. The writedata wrapper converts it with
        /// Utils.String_to_UTF8.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_writedata(IntPtr task,byte[] filename);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_writetask(IntPtr task,byte[] filename);
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readtask(IntPtr task,byte[] filename);
        /// <summary>
        /// The read...string entry points take the model text itself as a byte array instead of a
        /// file name.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readopfstring(IntPtr task,byte[] data);
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readlpstring(IntPtr task,byte[] data);
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readjsonstring(IntPtr task,byte[] data);
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_readptfstring(IntPtr task,byte[] data);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_writeparamfile(IntPtr task,byte[] filename);


        /// <summary>
        /// Returns a new native task pointer in inftask. Nothing in this class wraps it in a Task
        /// or deletes it.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_getinfeasiblesubproblem(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,out IntPtr inftask);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_writesolution(IntPtr task,  [MarshalAs(UnmanagedType.I4)] soltype whichsol,byte[] filename);

        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_writejsonsol(IntPtr task,byte[] filename);


        /// <summary>
        /// The row part (numi, subi, marki) and the column part (numj, subj, markj) each fill four
        /// result arrays of matching length.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_primalsensitivity(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int numi,int[] subi,mark[] marki,  [MarshalAs(UnmanagedType.I4)] int numj,int[] subj,mark[] markj,
                                                              double[] leftpricei,double[] rightpricei,double[] leftrangei,double[] rightrangei,
                                                              double[] leftpricej,double[] rightpricej,double[] leftrangej,double[] rightrangej);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_sensitivityreport(IntPtr task,  [MarshalAs(UnmanagedType.I4)] streamtype whichstream);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_dualsensitivity(IntPtr task,  [MarshalAs(UnmanagedType.I4)] int numj,int[] subj,
                                                            double[] leftpricej,double[] rightpricej,double[] leftrangej,double[] rightrangej);


        /// <summary>
        /// The server and port cross as byte arrays, and the termination code comes back as in
        /// optimizetrm.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_optimizermt(IntPtr task,byte[] server,byte[] port,out rescode trmcode);


        /// <summary>
        /// The asynchronous calls identify a job by token. asyncpoll and asyncgetresult report
        /// through respavailable whether resp and trm hold a result.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_asyncoptimize(IntPtr task,byte[] server,byte[] port,byte[] token);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_asyncstop(IntPtr task,byte[] server,byte[] port, byte[] token );


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_asyncpoll(IntPtr task,byte[] server,byte[] port,byte[] token,out int respavailable,out rescode resp,out rescode trm);


        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_asyncgetresult(IntPtr task,byte[] server,byte[] port,byte[] token,out int respavailable,out  rescode resp,out  rescode trm);


        /// <summary>
        /// The host crosses as a byte array, like every text argument here.
        /// </summary>
        [DllImport("mosekxx9_3",CharSet = CharSet.Unicode)]
        private static extern  rescode MSK_XX_putoptserverhost(IntPtr task,byte[] host);
#endregion
        #endregion


        #region Task core
        /// <summary>
        /// Makes an empty task in the environment.
        /// </summary>
        public Task(Env env)
        {
            // If maketask fails, handle_res throws before the info buffers are made, so no Task is
            // returned.
            handle_res(MSK_XX_maketask(env.Native, 0, 0, out native_task));
            // One slot per information item, matching the counts that callback_dispatch copies
            // from the native arrays.
            dinf_data = new double[num_dinfitem];
            iinf_data = new int[num_iinfitem];
            liinf_data = new long[num_liinfitem];
        }

        /// <summary>
        /// Makes a copy of a task: its data, parameters and solutions, not its callbacks or
        /// streams.
        /// </summary>
        public Task(Task task)
        {
            // Callbacks and streams live in per-instance fields, so the clone starts with none of
            // them set, whatever the source had linked.
            handle_res(MSK_XX_clonetask(task.Native, out native_task));
            dinf_data = new double[num_dinfitem];
            iinf_data = new int[num_iinfitem];
            liinf_data = new long[num_liinfitem];
        }

        /// <summary>
        /// Handle exposed to the rest of the assembly, for example to wrappers that pass this task
        /// to another native call.
        /// </summary>
        internal IntPtr Native { get { return native_task; } }

        /// <summary>
        /// Throws an Error with the native library's last message unless r is ok.
        /// </summary>
        private void handle_res(rescode r)
        {
            // The ok case returns at once, so the error buffer below is only allocated on failure.
            if (r == rescode.ok)
                return;
            rescode lastrescode;
            ulong msglen;
            // Fixed 1024-byte buffer. The message is cut at the first zero byte and decoded as
            // UTF-8.
            byte[] msg = new byte[1024];
            MSK_XX_getlasterror64(native_task, out lastrescode, (ulong)msg.Length, out msglen, msg);
            // The Error carries r, the code of the call that failed, and not lastrescode as
            // reported by getlasterror64.
            throw new Error(r, System.Text.Encoding.UTF8.GetString(msg, 0, Array.IndexOf(msg, (byte)0)));
        }

        /// <summary>
        /// Throws ArrayLengthException naming the first of arrays (argnames lists their names,
        /// comma-separated) that holds fewer than num elements, since the native call reads num
        /// elements of each. A null array is passed over.
        /// </summary>
        private static void Check_lengths(string funcname, long num, string argnames, params Array[] arrays)
        {
            // The names are split on commas without trimming, in the same order as arrays.
            // Example: putvarboundlist with sub.Length 3, bkx of length 3 and blx of length 2
            // throws at i = 1, naming "blx".
            string[] names = argnames.Split(',');
            // The comparison uses LongLength against a long num, so 64-bit counts such as
            // putaijlist's num are checked without truncation.
            for (int i = 0; i < arrays.Length; ++i)
                if (arrays[i] != null && arrays[i].LongLength < num)
                    throw new ArrayLengthException(funcname, names[i]);
        }

        /// <summary>
        /// Deletes the native task and frees the handles that its callbacks and streams held.
        /// </summary>
        public void Dispose()
        {
            // The lock keeps Dispose from running while a wrapper holds this instance inside a
            // native call.
            lock (this)
            {
                // The task is deleted before the handles are freed, so the native side no longer
                // has pointers to them when they go.
                if (native_task != IntPtr.Zero)
                    MSK_XX_deletetask(ref native_task);
                // Setting the pointer to Zero makes a later Dispose skip the native delete.
                native_task = IntPtr.Zero;
                if (strmHandle != null)
                    foreach (GCHandle h in strmHandle)
                        if (h.IsAllocated) h.Free();
                // Each handle is freed only if allocated, since streams and callbacks may never
                // have been set.
                if (strmFuncHandle.IsAllocated) strmFuncHandle.Free();
                if (callbackHandle.IsAllocated) callbackHandle.Free();
                if (callbackFuncHandle.IsAllocated) callbackFuncHandle.Free();
            }
        }
        #endregion

        #region Wrappers used by the modelling layer
        // Each wrapper locks the task, makes its native call and passes the result to handle_res,
        // like the wrappers in Task.Remote.cs. Counts are taken from the array lengths.

        public void appendvars(int num) { lock (this) { handle_res(MSK_XX_appendvars(Native, num)); } }
        /// <summary>
        /// Each wrapper holds the lock only around its native call and the handle_res check.
        /// </summary>
        public void appendcons(int num) { lock (this) { handle_res(MSK_XX_appendcons(Native, num)); } }
        /// <summary>
        /// dim.Length becomes num, so the number of bar variables appended equals the number of
        /// dimensions given.
        /// </summary>
        public void appendbarvars(int[] dim) { lock (this) { handle_res(MSK_XX_appendbarvars(Native, dim.Length, dim)); } }
        /// <summary>
        /// submem.Length becomes nummem, so the member count cannot disagree with the array.
        /// </summary>
        public void appendcone(conetype ct, double conepar, int[] submem) { lock (this) { handle_res(MSK_XX_appendcone(Native, ct, conepar, submem.Length, submem)); } }
        /// <summary>
        /// Replaces cone k with the given type, parameter and members. The member count comes from
        /// submem.Length.
        /// </summary>
        public void putcone(int k, conetype ct, double conepar, int[] submem) { lock (this) { handle_res(MSK_XX_putcone(Native, k, ct, conepar, submem.Length, submem)); } }

        /// <summary>
        /// The count is written inside the lock and returned after it is released.
        /// </summary>
        public int getnumvar() { int n; lock (this) { handle_res(MSK_XX_getnumvar(Native, out n)); } return n; }
        public int getnumcon() { int n; lock (this) { handle_res(MSK_XX_getnumcon(Native, out n)); } return n; }
        public int getnumcone() { int n; lock (this) { handle_res(MSK_XX_getnumcone(Native, out n)); } return n; }
        public int getnumbarvar() { int n; lock (this) { handle_res(MSK_XX_getnumbarvar(Native, out n)); } return n; }
        /// <summary>
        /// Gives the number of packed entries for bar variable j, which is what getbarxj and
        /// putbarxj arrays must hold.
        /// </summary>
        public long getlenbarvarj(int j) { long n; lock (this) { handle_res(MSK_XX_getlenbarvarj(Native, j, out n)); } return n; }

        /// <summary>
        /// sub.Length sets the count, and each of bkx, blx and bux must hold at least that many
        /// entries. A null one passes Check_lengths and reaches the native call as null.
        /// </summary>
        public void putvarboundlist(int[] sub, boundkey[] bkx, double[] blx, double[] bux) { lock (this) { Check_lengths("putvarboundlist", sub.Length, "bkx,blx,bux", bkx, blx, bux); handle_res(MSK_XX_putvarboundlist(Native, sub.Length, sub, bkx, blx, bux)); } }
        /// <summary>
        /// One key and one pair of bounds apply to every variable listed in sub, so no length check
        /// is needed.
        /// </summary>
        public void putvarboundlistconst(int[] sub, boundkey bkx, double blx, double bux) { lock (this) { handle_res(MSK_XX_putvarboundlistconst(Native, sub.Length, sub, bkx, blx, bux)); } }
        /// <summary>
        /// Same checks as putvarboundlist, applied to the constraint arrays bkc, blc and buc.
        /// </summary>
        public void putconboundlist(int[] sub, boundkey[] bkc, double[] blc, double[] buc) { lock (this) { Check_lengths("putconboundlist", sub.Length, "bkc,blc,buc", bkc, blc, buc); handle_res(MSK_XX_putconboundlist(Native, sub.Length, sub, bkc, blc, buc)); } }
        /// <summary>
        /// Constraint form of putvarboundlistconst: one key and one pair of bounds for every index
        /// in sub.
        /// </summary>
        public void putconboundlistconst(int[] sub, boundkey bkc, double blc, double buc) { lock (this) { handle_res(MSK_XX_putconboundlistconst(Native, sub.Length, sub, bkc, blc, buc)); } }

        /// <summary>
        /// Replaces the rows sub[i] of A by asub/aval[ptrb[i] .. ptre[i]).
        /// </summary>
        public void putarowlist(int[] sub, long[] ptrb, long[] ptre, int[] asub, double[] aval) { lock (this) { Check_lengths("putarowlist", sub.Length, "ptrb,ptre", ptrb, ptre); handle_res(MSK_XX_putarowlist64(Native, sub.Length, sub, ptrb, ptre, asub, aval)); } }
        /// <summary>
        /// Replaces the columns sub[j] of A by asub/aval[ptrb[j] .. ptre[j]).
        /// </summary>
        public void putacollist(int[] sub, long[] ptrb, long[] ptre, int[] asub, double[] aval) { lock (this) { Check_lengths("putacollist", sub.Length, "ptrb,ptre", ptrb, ptre); handle_res(MSK_XX_putacollist64(Native, sub.Length, sub, ptrb, ptre, asub, aval)); } }
        /// <summary>
        /// Sets the first num entries A(subi[k],subj[k]) = valij[k].
        /// </summary>
        public void putaijlist(long num, int[] subi, int[] subj, double[] valij) { lock (this) { Check_lengths("putaijlist", num, "subi,subj,valij", subi, subj, valij); handle_res(MSK_XX_putaijlist64(Native, num, subi, subj, valij)); } }

        /// <summary>
        /// val must hold at least subj.Length values, one objective coefficient per index.
        /// </summary>
        public void putclist(int[] subj, double[] val) { lock (this) { Check_lengths("putclist", subj.Length, "val", val); handle_res(MSK_XX_putclist(Native, subj.Length, subj, val)); } }
        /// <summary>
        /// The slice must hold last - first values. For example, first 2 and last 5 need at least 3
        /// entries in slice.
        /// </summary>
        public void putcslice(int first, int last, double[] slice) { lock (this) { Check_lengths("putcslice", last - first, "slice", slice); handle_res(MSK_XX_putcslice(Native, first, last, slice)); } }
        /// <summary>
        /// Sets the constant term of the objective.
        /// </summary>
        public void putcfix(double cfix) { lock (this) { handle_res(MSK_XX_putcfix(Native, cfix)); } }
        /// <summary>
        /// Sets the objective sense, for example minimize or maximize, through putobjsense.
        /// </summary>
        public void putobjsense(objsense sense) { lock (this) { handle_res(MSK_XX_putobjsense(Native, sense)); } }

        /// <summary>
        /// Sets barC_j to the weighted sum of the stored symmetric matrices sub.
        /// </summary>
        public void putbarcj(int j, long[] sub, double[] weights) { lock (this) { Check_lengths("putbarcj", sub.Length, "weights", weights); handle_res(MSK_XX_putbarcj(Native, j, sub.Length, sub, weights)); } }
        /// <summary>
        /// Sets barC from triplets (barvar, row, column) in the lower triangles.
        /// </summary>
        public void putbarcblocktriplet(int[] subj, int[] subk, int[] subl, double[] valjkl) { lock (this) { Check_lengths("putbarcblocktriplet", subj.Length, "subk,subl,valjkl", subk, subl, valjkl); handle_res(MSK_XX_putbarcblocktriplet(Native, subj.Length, subj, subk, subl, valjkl)); } }
        /// <summary>
        /// Replaces the bar part of the rows subi[i] by barA(subi[i], subj[t]) = sum of weights times
        /// matrices matidx over the terms t in [ptrb[i], ptre[i]).
        /// </summary>
        public void putbararowlist(int[] subi, long[] ptrb, long[] ptre, int[] subj, long[] nummat, long[] matidx, double[] weights) { lock (this) { Check_lengths("putbararowlist", subi.Length, "ptrb,ptre", ptrb, ptre); handle_res(MSK_XX_putbararowlist(Native, subi.Length, subi, ptrb, ptre, subj, nummat, matidx, weights)); } }
        /// <summary>
        /// Sets barA(subi[k], subj[k]) to the weighted sum of matrices matidx[alphaptrb[k] .. alphaptre[k]).
        /// </summary>
        public void putbaraijlist(int[] subi, int[] subj, long[] alphaptrb, long[] alphaptre, long[] matidx, double[] weights) { lock (this) { Check_lengths("putbaraijlist", subi.Length, "subj,alphaptrb,alphaptre", subj, alphaptrb, alphaptre); handle_res(MSK_XX_putbaraijlist(Native, subi.Length, subi, subj, alphaptrb, alphaptre, matidx, weights)); } }

        /// <summary>
        /// The string is converted with Utils.String_to_UTF8 before the native call, which takes a
        /// byte array.
        /// </summary>
        public void putvarname(int j, string name) { lock (this) { handle_res(MSK_XX_putvarname(Native, j, Utils.String_to_UTF8(name))); } }
        /// <summary>
        /// Same conversion as putvarname, for the name of cone j.
        /// </summary>
        public void putconename(int j, string name) { lock (this) { handle_res(MSK_XX_putconename(Native, j, Utils.String_to_UTF8(name))); } }
        /// <summary>
        /// Names the variables subj from fmt, where %0, %1, ... stand for the element's index in
        /// each dimension of dims; sp, if not null, holds the elements' linear indices.
        /// </summary>
        public void generatevarnames(int[] subj, string fmt, int[] dims, long[] sp) { lock (this) { Check_lengths("generatevarnames", subj.Length, "sp", sp); handle_res(MSK_XX_generatevarnames(Native, subj.Length, subj, Utils.String_to_UTF8(fmt), dims.Length, dims, sp)); } }
        /// <summary>
        /// Same checks and conversion as generatevarnames, applied to constraint indices subi.
        /// </summary>
        public void generateconnames(int[] subi, string fmt, int[] dims, long[] sp) { lock (this) { Check_lengths("generateconnames", subi.Length, "sp", sp); handle_res(MSK_XX_generateconnames(Native, subi.Length, subi, Utils.String_to_UTF8(fmt), dims.Length, dims, sp)); } }

        /// <summary>
        /// Optimizes the task and returns the termination code.
        /// </summary>
        public rescode optimize() { rescode trm; lock (this) { handle_res(MSK_XX_optimizetrm(Native, out trm)); } return trm; }
        /// <summary>
        /// Optimizes the task on the server and returns the termination code.
        /// </summary>
        public rescode optimizermt(string server, string port) { rescode trm; lock (this) { handle_res(MSK_XX_optimizermt(Native, Utils.String_to_UTF8(server), Utils.String_to_UTF8(port), out trm)); } return trm; }
        /// <summary>
        /// The native int result is mapped to a bool: any nonzero value gives true.
        /// </summary>
        public bool solutiondef(soltype whichsol) { int isdef; lock (this) { handle_res(MSK_XX_solutiondef(Native, whichsol, out isdef)); } return isdef != 0; }
        /// <summary>
        /// Reads the objective value of solution whichsol, and getdualobj below reads the dual one.
        /// </summary>
        public double getprimalobj(soltype whichsol) { double v; lock (this) { handle_res(MSK_XX_getprimalobj(Native, whichsol, out v)); } return v; }
        public double getdualobj(soltype whichsol) { double v; lock (this) { handle_res(MSK_XX_getdualobj(Native, whichsol, out v)); } return v; }

        /// <summary>
        /// Reads one item outside any callback. During a solve, dataCB receives all items at once
        /// instead.
        /// </summary>
        public double getdouinf(dinfitem whichdinf) { double v; lock (this) { handle_res(MSK_XX_getdouinf(Native, whichdinf, out v)); } return v; }
        /// <summary>
        /// Same as getdouinf, for int items.
        /// </summary>
        public int getintinf(iinfitem whichiinf) { int v; lock (this) { handle_res(MSK_XX_getintinf(Native, whichiinf, out v)); } return v; }
        /// <summary>
        /// Same as getdouinf, for long items.
        /// </summary>
        public long getlintinf(liinfitem whichliinf) { long v; lock (this) { handle_res(MSK_XX_getlintinf(Native, whichliinf, out v)); } return v; }

        /// <summary>
        /// Writes the task to a file.
        /// </summary>
        public void writedata(string filename) { lock (this) { handle_res(MSK_XX_writedata(Native, Utils.String_to_UTF8(filename))); } }

        /// <summary>
        /// Sends what the task writes to whichstream to s; null unlinks the stream.
        /// </summary>
        public unsafe void linkfunctotaskstream(streamtype whichstream, Stream s)
        {
            // The lock guards the stream arrays, which register_callbacks does not touch but other
            // wrappers of this instance may run alongside.
            lock (this)
            {
                // The arrays and the shared delegate are created on first use and reused for every
                // later link and unlink.
                if (strmCB == null)
                {
                    // Slots run from 0 through (int)streamtype.log, so whichstream is used
                    // directly as an index.
                    strmCB = new Stream[1 + (int)streamtype.log];
                    strmHandle = new GCHandle[strmCB.Length];
                    // A single delegate serves every stream. The per-stream handle passed with it
                    // tells stream_dispatch which Stream to call.
                    strmFuncHandle = GCHandle.Alloc(new StreamCBType(stream_dispatch));
                }
                int i = (int)whichstream;
                // An existing link is removed before its handle is freed, so the native side does
                // not keep a pointer to a freed handle.
                if (strmHandle[i].IsAllocated)
                {
                    MSK_XX_unlinkfuncfromtaskstream(Native, whichstream);
                    strmHandle[i].Free();
                }
                // Stored even when s is null, which clears the slot on unlink.
                strmCB[i] = s;
                if (s != null)
                {
                    // The handle keeps s reachable, and its IntPtr is what native code passes back
                    // to stream_dispatch.
                    strmHandle[i] = GCHandle.Alloc(s);
                    // The delegate is taken from strmFuncHandle.Target, so the native side gets
                    // the same delegate the handle keeps alive.
                    handle_res(MSK_XX_linkfunctotaskstream(Native, whichstream, GCHandle.ToIntPtr(strmHandle[i]), (StreamCBType)strmFuncHandle.Target));
                }
            }
        }

        /// <summary>
        /// Static, so the delegate holds no Task. The Stream comes from the handle, and msg is a
        /// native byte pointer converted with Utils.UTF8_to_String.
        /// </summary>
        private static unsafe void stream_dispatch(IntPtr handle, byte* msg)
        {
            ((Stream)GCHandle.FromIntPtr(handle).Target).streamCB(Utils.UTF8_to_String(msg));
        }

        /// <summary>
        /// Registers a progress callback; null removes it.
        /// </summary>
        public void putcallbackfunc(Progress cb) { lock (this) { pgsCB = cb; register_callbacks(); } }
        /// <summary>
        /// Registers a callback that receives the information items; null removes it.
        /// </summary>
        public void putcallbackfunc(DataCallback cb) { lock (this) { dataCB = cb; register_callbacks(); } }

        /// <summary>
        /// Installs or removes the native callback according to how many managed callbacks are set,
        /// using numcbs.
        /// </summary>
        private unsafe void register_callbacks()
        {
            // Example: pgsCB set and dataCB null gives 1, and setting both gives 2.
            numcbs = (pgsCB != null ? 1 : 0) + (dataCB != null ? 1 : 0);
            // Installs only on the move from none to some. A second callback added later needs no
            // new install, because callback_dispatch reads both fields on every call.
            if (numcbs > 0 && !callbackHandle.IsAllocated)
            {
                callbackHandle = GCHandle.Alloc(this);
                callbackFuncHandle = GCHandle.Alloc(new CallbackType(callback_dispatch));
                MSK_XX_putcallbackfunc(Native, (CallbackType)callbackFuncHandle.Target, GCHandle.ToIntPtr(callbackHandle));
            }
            else if (numcbs == 0 && callbackHandle.IsAllocated)
            {
                // Uninstalls before freeing the handles, so the native side no longer holds their
                // pointers once they are freed.
                MSK_XX_putcallbackfunc(Native, null, IntPtr.Zero);
                callbackHandle.Free();
                callbackFuncHandle.Free();
            }
        }

        /// <summary>
        /// Static, so the Task is recovered from handle. The native task pointer in the first
        /// argument is not used. The int returned goes back to the native caller.
        /// </summary>
        private static unsafe int callback_dispatch(IntPtr ignore_task, IntPtr handle, callbackcode caller, double* dinf, int* iinf, long* linf)
        {
            Task t = (Task)GCHandle.FromIntPtr(handle).Target;
            // 0 is the result when no callback changes it, for example when only dataCB is set and
            // it returns 0.
            int r = 0;
            // The progress callback runs first, and its result decides whether dataCB runs on this
            // call.
            if (t.pgsCB != null)
                r = t.pgsCB.progress(caller);
            // A nonzero result from pgsCB skips the copies and dataCB, and is returned as is.
            if (r == 0 && t.dataCB != null)
            {
                // Fixed counts are copied from the native arrays into the reused buffers made in
                // the constructor.
                Marshal.Copy((IntPtr)dinf, t.dinf_data, 0, num_dinfitem);
                Marshal.Copy((IntPtr)iinf, t.iinf_data, 0, num_iinfitem);
                Marshal.Copy((IntPtr)linf, t.liinf_data, 0, num_liinfitem);
                // dataCB's result replaces r and is returned to native code.
                r = t.dataCB.callback(caller, t.dinf_data, t.iinf_data, t.liinf_data);
            }
            // Returns 0 when no callback ran or when each callback that ran returned 0.
            return r;
        }
        #endregion
    }
}
