namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// Application-wide constants (named by a <c>using static</c>; none are used).
    /// </summary>
    public static class ApplicationConstants
    {
    }
}
