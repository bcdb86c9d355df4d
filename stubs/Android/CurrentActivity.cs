// Stand-in for Plugin.CurrentActivity: the activity the app's Application lifecycle callbacks last recorded.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            /// <summary>
            /// A plain property here; the plugin's Init records it from lifecycle callbacks.
            /// </summary>
            public Activity Activity { get; set; }
        }
    }
}
