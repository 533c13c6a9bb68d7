namespace evnerel
{
    /// <summary>
    /// Receives the text a task writes to a stream, such as its log.
    /// </summary>
    public abstract class Stream
    {
        public abstract void streamCB(string str);
    }
}
