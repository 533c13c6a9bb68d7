using System;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace evnerel
{
    public partial class Task : IDisposable
    {
        /// <summary>
        /// Obtains information on an asynchronous job.
        /// </summary>
        /// <param name="server">URL to server.</param>
        /// <param name="port">Port number of the server.</param>
        /// <param name="token">The token corresponding to the submitted job.</param>
        /// <param name="respavailable">Is non zero if a response is available.</param>
        /// <param name="resp">If respavailable is non-zero, then resp contains the response code of the call solving optimization problem.</param>
        /// <param name="trm">Is a termination response code.</param>
        public void asyncgetresult([MarshalAs(UnmanagedType.LPStr)] string server,
                                   [MarshalAs(UnmanagedType.LPStr)] string port,
                                   [MarshalAs(UnmanagedType.LPStr)] string token,
                                   out int respavailable,
                                   out rescode resp,
                                   out rescode trm)
        {
            // The lock on this instance serializes calls on the same task, so the native handle is
            // read and used by one thread at a time.
            lock (this)
            {
                rescode res_ = rescode.ok;
                IntPtr task_ = this.Native;
                byte[] server_ = null;
                byte[] port_ = null;
                byte[] token_ = null;

                // Each argument is checked before it is converted to UTF-8, so a null server, port
                // or token throws NullArrayException before any native call and the out values are
                // never set.
                if (server == null)
                    throw new NullArrayException("Array argument \"server\" cannot be null");
                if (server != null) server_ = Utils.String_to_UTF8(server);
                if (port == null)
                    throw new NullArrayException("Array argument \"port\" cannot be null");
                if (port != null) port_ = Utils.String_to_UTF8(port);
                if (token == null)
                    throw new NullArrayException("Array argument \"token\" cannot be null");
                if (token != null) token_ = Utils.String_to_UTF8(token);

                // The out parameters are filled by the native call. handle_res sees the result
                // code while the lock is still held.
                res_ = MSK_XX_asyncgetresult(task_, server_, port_, token_, out respavailable, out resp, out trm);
                handle_res(res_);
            }
        }

        /// <summary>
        /// Specifies the server used for remote optimization.
        /// </summary>
        /// <param name="host">URL of the server.</param>
        public void putoptserverhost([MarshalAs(UnmanagedType.LPStr)] string host)
        {
            lock (this)
            {
                rescode res_ = rescode.ok;
                IntPtr task_ = this.Native;
                byte[] host_ = null;

                // Unlike asyncgetresult, a null host is not rejected here; it reaches the native
                // call as a null byte array.
                if (host != null) host_ = Utils.String_to_UTF8(host);

                res_ = MSK_XX_putoptserverhost(task_, host_);
                handle_res(res_);
            }
        }

        #region Utils
        /// <summary>
        /// Number of double information items.
        /// </summary>
        private static int num_dinfitem = 90;

        /// <summary>
        /// Number of Integer information items
        /// </summary> 
        private static int num_iinfitem = 101;

        /// <summary>
        /// Number of long integer information items
        /// </summary> 
        private static int num_liinfitem = 13;

        #endregion

        #region Task.delegates
        /// <summary>
        /// Signatures for callbacks invoked from native code. The parameter types must match the
        /// native layout exactly, and the pointer parameters require an unsafe context.
        /// </summary>
        private unsafe delegate int CallbackType(IntPtr ignore_task,
                                                 IntPtr handle,
                                                 callbackcode caller,
                                                 double* dinf,
                                                 int* iinf,
                                                 long* linf);

        private unsafe delegate rescode ResponseCallbackType(IntPtr handle, rescode r, byte* msg);
        private unsafe delegate void StreamCBType(IntPtr handle, byte* msg);
        #endregion
    }
}
