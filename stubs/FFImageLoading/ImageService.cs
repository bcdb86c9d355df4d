// Stand-in for FFImageLoading (FFImageLoading, FFImageLoading.Work): the image service and the loading task the app
// uses to warm its cache. Nothing is decoded or drawn here, so a preload has nothing to do and completes at once.
using System.Collections.Generic;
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
    }

    /// <summary>
    /// The app's one image service.
    /// </summary>
    public sealed class ImageService : IImageService
    {
        private ImageService()
        {
        }

        public static IImageService Instance { get; } = new ImageService();

        public TaskParameter LoadCompiledResource(string resourceName) => new TaskParameter();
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
