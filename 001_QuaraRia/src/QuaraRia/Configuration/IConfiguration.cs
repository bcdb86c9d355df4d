namespace QuaraRia.Configuration
{
    /// <summary>
    /// The app's settings, read from the embedded config.json.
    /// </summary>
    public interface IConfiguration
    {
        string ApiBaseUrl { get; }
        string GuestApiBaseUrl { get; }
        string AppCenterConfig { get; }
        string EnvironmentOverlay { get; }
    }
}
