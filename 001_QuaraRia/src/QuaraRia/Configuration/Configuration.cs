namespace QuaraRia.Configuration
{
    /// <summary>
    /// The settings of config.json (embedded as QuaraRia.Configuration.config.json).
    /// </summary>
    public class Configuration : IConfiguration
    {
        public string ApiBaseUrl { get; set; }
        public string GuestApiBaseUrl { get; set; }
        public string AppCenterConfig { get; set; }
        public string EnvironmentOverlay { get; set; }
    }
}
