namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// What the phone has.
    /// </summary>
    public interface IDeviceConfiguration
    {
        /// <summary>Whether the camera has a torch.</summary>
        bool HasTorch();
    }
}
