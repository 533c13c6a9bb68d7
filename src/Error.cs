namespace evnerel
{
    /// <summary>
    /// Thrown when a native call returns a result code other than ok. It carries the code and the
    /// native library's message.
    /// </summary>
    public class Error : System.Exception
    {
        public rescode Code { get; private set; }

        public Error(rescode code, string msg) : base(msg)
        {
            Code = code;
        }
    }
}
