#pragma warning disable 1591

namespace QuaraRia.Droid
{
    // <summary>
    // Klasa utworzona na podstawie zasobów przez rozszerzenie Xamarina Androida.
    // Nie modyfikuj tego pliku ręcznie. Wprowadzaj zmiany za pomocą zasobu Android Designer
    // lub aktualizuj zasoby zgodnie z potrzebą i zbuduj ponownie, aby zaktualizować!
    // </summary>
    // The ids of QuaraRia.Droid/Resources as aapt assigns them (public.xml fixes the two layouts that
    // SplashScreenActivity names by number); QuaraRia.Droid.csproj checks them against aapt's R.txt on each build.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable
        {
            public const int ic_launcher = 2130837504;
            public const int icon = 2130837505;

            static Drawable()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Drawable()
            {
            }
        }

        public partial class Layout
        {
            public const int Tabbar = 2131427467;
            public const int Toolbar = 2131427483;

            static Layout()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Layout()
            {
            }
        }

        public partial class Style
        {
            public const int MainTheme = 2130903040;
            public const int Theme_Splash = 2130903041;

            static Style()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }

        public partial class Styleable
        {
            private Styleable()
            {
            }
        }

        public class Xml
        {
            public const int image_share_filepaths = 2131755008;
            public const int standalone_badge = 2131755009;
            public const int standalone_badge_gravity_bottom_end = 2131755010;
            public const int standalone_badge_gravity_bottom_start = 2131755011;
            public const int standalone_badge_gravity_top_start = 2131755012;
            public const int standalone_badge_offset = 2131755013;
            public const int xamarin_essentials_fileprovider_file_paths = 2131755014;

            static Xml()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Xml()
            {
            }
        }
    }
}
#pragma warning restore 1591
