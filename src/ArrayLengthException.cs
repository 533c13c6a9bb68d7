namespace evnerel
{
    /// <summary>
    /// Thrown when an array argument is shorter than the call needs.
    /// </summary>
    public class ArrayLengthException : System.Exception
    {
        public ArrayLengthException(string funcname, string argname)
            : base("Array argument " + argname + " of " + funcname + " is too short") { }
    }
}
