namespace evnerel
{
    /// <summary>
    /// Data callback: the optimizer calls callback once per iteration with the place it is called
    /// from and the double, integer and long integer information items. A non-zero return stops
    /// the optimizer.
    /// </summary>
    public abstract class DataCallback
    {
        public abstract int callback(callbackcode caller, double[] douinf, int[] intinf, long[] lintinf);
    }
}
