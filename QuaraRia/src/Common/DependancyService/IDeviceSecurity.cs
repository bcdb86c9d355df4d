namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's integrity.
    /// </summary>
    public interface IDeviceSecurity
    {
        /// <summary>Whether the phone is rooted.</summary>
        bool HasDeviceBeenCompromised();
    }
}
