/*
 * Wraps one native environment handle: the constructor creates it, each public wrapper passes it
 * with its arguments to the matching import, and handle_res turns any result other than ok into an
 * Error carrying the environment's last message. BaseModel keeps one static instance and builds
 * every model's task from it.
 */
using System;
using System.Runtime.InteropServices;

namespace evnerel
{
    /// <summary>
    /// The native environment: tasks are made in it, and it holds the licence settings and the
    /// linear algebra routines.
    /// </summary>
    public class Env : IDisposable
    {
        /// <summary>
        /// Zero before creation and again after Dispose; Dispose tests it, so a second call deletes
        /// nothing.
        /// </summary>
        private IntPtr native_env;

        #region Native dll imports
        /// <summary>
        /// Every import names the same native library, which the runtime loads on first use; the
        /// one string argument goes in as zero-terminated UTF-8 bytes from Utils.String_to_UTF8.
        /// </summary>
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_makeenv(out IntPtr env);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_deleteenv(ref IntPtr env);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_getenvlasterror(IntPtr env, [MarshalAs(UnmanagedType.U8)] ulong maxlen, byte[] msg);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_getversion(out int major, out int minor, out int revision);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_putlicensewait(IntPtr env, int licwait);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_putlicensepath(IntPtr env, byte[] licensepath);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_putlicensecode(IntPtr env, int[] code);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_axpy(IntPtr env, int n, double alpha, double[] x, double[] y);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_dot(IntPtr env, int n, double[] x, double[] y, out double xty);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_gemv(IntPtr env, transpose transa, int m, int n, double alpha, double[] a, double[] x, double beta, double[] y);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_gemm(IntPtr env, transpose transa, transpose transb, int m, int n, int k, double alpha, double[] a, double[] b, double beta, double[] c);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_syrk(IntPtr env, uplo ul, transpose trans, int n, int k, double alpha, double[] a, double beta, double[] c);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_syeig(IntPtr env, uplo ul, int n, double[] a, double[] w);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_syevd(IntPtr env, uplo ul, int n, double[] a, double[] w);
        [DllImport("mosekxx9_3")]
        private static extern rescode MSK_XX_potrf(IntPtr env, uplo ul, int n, double[] a);
        #endregion

        public Env()
        {
            handle_res(MSK_XX_makeenv(out native_env));
        }

        internal IntPtr Native { get { return native_env; } }

        public void Dispose()
        {
            // The delete's own result code is not checked, and the handle is zeroed either way.
            if (native_env != IntPtr.Zero)
                MSK_XX_deleteenv(ref native_env);
            native_env = IntPtr.Zero;
        }

        private void handle_res(rescode r)
        {
            if (r == rescode.ok)
                return;
            // The message is read into a 1024-byte buffer and cut at its first zero byte; for
            // example a call failing with err_data throws Error whose Code is err_data and whose
            // text is that message.
            byte[] msg = new byte[1024];
            MSK_XX_getenvlasterror(native_env, (ulong)msg.Length, msg);
            throw new Error(r, System.Text.Encoding.UTF8.GetString(msg, 0, Array.IndexOf(msg, (byte)0)));
        }

        /// <summary>
        /// The native library's version as major.minor.revision.
        /// </summary>
        public static string getversion()
        {
            int major, minor, revision;
            // Static and needs no environment; the result code is not checked, and parts 1, 2 and
            // 3 come back as "1.2.3".
            MSK_XX_getversion(out major, out minor, out revision);
            return major + "." + minor + "." + revision;
        }

        /// <summary>
        /// The flag reaches the native side as 1 for true and 0 for false.
        /// </summary>
        public void putlicensewait(bool licwait) { handle_res(MSK_XX_putlicensewait(native_env, licwait ? 1 : 0)); }
        public void putlicensepath(string licensepath) { handle_res(MSK_XX_putlicensepath(native_env, Utils.String_to_UTF8(licensepath))); }
        public void putlicensecode(int[] code) { handle_res(MSK_XX_putlicensecode(native_env, code)); }

        // Matrices are dense and stored column by column.
        public void axpy(int n, double alpha, double[] x, double[] y) { handle_res(MSK_XX_axpy(native_env, n, alpha, x, y)); }
        /// <summary>
        /// The only wrapper that returns a value, through xty; like the others it throws Error when
        /// the native call reports anything but ok.
        /// </summary>
        public void dot(int n, double[] x, double[] y, out double xty) { handle_res(MSK_XX_dot(native_env, n, x, y, out xty)); }
        public void gemv(transpose transa, int m, int n, double alpha, double[] a, double[] x, double beta, double[] y) { handle_res(MSK_XX_gemv(native_env, transa, m, n, alpha, a, x, beta, y)); }
        public void gemm(transpose transa, transpose transb, int m, int n, int k, double alpha, double[] a, double[] b, double beta, double[] c) { handle_res(MSK_XX_gemm(native_env, transa, transb, m, n, k, alpha, a, b, beta, c)); }
        public void syrk(uplo ul, transpose trans, int n, int k, double alpha, double[] a, double beta, double[] c) { handle_res(MSK_XX_syrk(native_env, ul, trans, n, k, alpha, a, beta, c)); }
        public void syeig(uplo ul, int n, double[] a, double[] w) { handle_res(MSK_XX_syeig(native_env, ul, n, a, w)); }
        public void syevd(uplo ul, int n, double[] a, double[] w) { handle_res(MSK_XX_syevd(native_env, ul, n, a, w)); }
        public void potrf(uplo ul, int n, double[] a) { handle_res(MSK_XX_potrf(native_env, ul, n, a)); }
    }
}
