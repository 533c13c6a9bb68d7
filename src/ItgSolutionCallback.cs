namespace evnerel
{
    /// <summary>
    /// Callback object a task keeps while it is registered.
    /// </summary>
    public class ItgSolutionCallback
    {
    }
}
