namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// Keys of the in-memory cache.
    /// </summary>
    public static class DataKeys
    {
        /// <summary>
        /// This is the same string as CacheKeys.AddApplianceRequest, so both names reach one cache
        /// entry.
        /// </summary>
        public const string AddApplianceRequest = CacheKeys.AddApplianceRequest;
    }
}
