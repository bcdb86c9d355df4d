// Stand-in for Mono.Android's Java bindings: Java.Lang.Object (the base of every Android object), Java.Lang.String
// and ICharSequence, and Java.Util's Locale and TimeZone, which here come from the machine.
using System;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>
    /// Base of every bound Android object.
    /// </summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// java.lang.CharSequence.
    /// </summary>
    public interface ICharSequence
    {
    }

    /// <summary>
    /// java.lang.String wrapping a .NET string.
    /// </summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// The phone's locale: the machine's current culture.
    /// </summary>
    public sealed class Locale : Java.Lang.Object
    {
        private Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                var country = culture.IsNeutralCulture || culture.Name.Length == 0 ? string.Empty : new RegionInfo(culture.Name).TwoLetterISORegionName;
                return new Locale(culture.TwoLetterISOLanguageName == "iv" ? "en" : culture.TwoLetterISOLanguageName, country);
            }
        }

        public string Language { get; }

        public string Country { get; }

        public override string ToString()
        {
            return Country.Length == 0 ? Language : Language + "_" + Country;
        }
    }

    /// <summary>
    /// The phone's time zone: the machine's local time zone (an IANA id on Linux).
    /// </summary>
    public sealed class TimeZone : Java.Lang.Object
    {
        private TimeZone(string id)
        {
            ID = id;
        }

        public static TimeZone Default
        {
            get { return new TimeZone(TimeZoneInfo.Local.Id); }
        }

        public string ID { get; }
    }
}
