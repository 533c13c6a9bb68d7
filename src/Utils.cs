namespace evnerel
{
    /// <summary>
    /// Helpers shared by the Task wrappers.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Converts a string to the zero-terminated UTF-8 bytes the native library reads.
        /// </summary>
        public static byte[] String_to_UTF8(string s)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] r = new byte[b.Length + 1];
            System.Array.Copy(b, r, b.Length);
            return r;
        }

        /// <summary>
        /// Converts zero-terminated UTF-8 bytes from the native library to a string.
        /// </summary>
        public static unsafe string UTF8_to_String(byte* msg)
        {
            int n = 0;
            while (msg[n] != 0) ++n;
            return System.Text.Encoding.UTF8.GetString(msg, n);
        }
    }
}
