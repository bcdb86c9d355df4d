// Stand-in for FFImageLoading (FFImageLoading, FFImageLoading.Work): the image service and the loading task the app
// uses to warm its cache, and its configuration (FFImageLoading.Config). Nothing is decoded or drawn here, so a preload
// has nothing to do and completes at once.
using System.Collections.Generic;
using System.Diagnostics;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    /// <summary>
    /// Loads images into the cache.
    /// </summary>
    public interface IImageService
    {
        /// <summary>
        /// Starts describing the load of an image compiled into the app (a drawable) by name.
        /// </summary>
        TaskParameter LoadCompiledResource(string resourceName);

        /// <summary>
        /// Sets the service up (the Android head does so at start).
        /// </summary>
        void Initialize(Configuration configuration);
    }

    /// <summary>
    /// The app's one image service.
    /// </summary>
    public sealed class ImageService : IImageService
    {
        private Configuration _configuration = new Configuration();

        private ImageService()
        {
        }

        public static IImageService Instance { get; } = new ImageService();

        /// <summary>
        /// With verbose logging on, each load is written to the debug log.
        /// </summary>
        public TaskParameter LoadCompiledResource(string resourceName)
        {
            if (_configuration.VerboseLogging)
            {
                Debug.WriteLine("FFImageLoading: loading compiled resource " + resourceName);
            }
            return new TaskParameter();
        }

        public void Initialize(Configuration configuration) => _configuration = configuration;
    }
}

namespace FFImageLoading.Config
{
    /// <summary>
    /// The image service's settings: which of its work it writes to the debug log.
    /// </summary>
    public class Configuration
    {
        public bool VerboseLogging { get; set; }

        public bool VerbosePerformanceLogging { get; set; }

        public bool VerboseMemoryCacheLogging { get; set; }

        public bool VerboseLoadingCancelledLogging { get; set; }
    }
}

namespace FFImageLoading.Work
{
    /// <summary>
    /// A change applied to an image after loading (tint, flip ...).
    /// </summary>
    public interface ITransformation
    {
    }

    /// <summary>
    /// One image load: which image and with which transformations.
    /// </summary>
    public class TaskParameter
    {
        public List<ITransformation> Transformations { get; } = new List<ITransformation>();

        /// <summary>
        /// Loads the image into the cache without showing it; with nothing to decode, it is done at once.
        /// </summary>
        public void Preload()
        {
        }
    }
}
