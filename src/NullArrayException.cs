namespace evnerel
{
    /// <summary>
    /// Thrown when an array or string argument is null where the call needs one.
    /// </summary>
    public class NullArrayException : System.Exception
    {
        public NullArrayException(string msg) : base(msg) { }
    }
}
