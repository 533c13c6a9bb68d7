namespace evnerel
{
    /// <summary>
    /// Progress callback: the optimizer calls progress once per iteration with the place it is
    /// called from. A non-zero return stops the optimizer.
    /// </summary>
    public abstract class Progress
    {
        public abstract int progress(callbackcode caller);
    }
}
