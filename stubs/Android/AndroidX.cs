// Stand-in for AndroidX.Core (Xamarin.AndroidX.Core): NotificationCompat.Builder, which builds the notification
// that NotificationManager shows.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            /// <summary>
            /// Ignores the icon, and SetColor ignores the colour, unlike the real builder, which
            /// stores both on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetColor(int argb)
            {
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }
}
