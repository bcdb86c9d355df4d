// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: colours as ARGB ints, and the
// drawing types the head's renderers compile against. Nothing is drawn.
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Red
        {
            get { return new Color(unchecked((int)0xFFFF0000)); }
        }

        /// <summary>
        /// Parses #RRGGBB or #AARRGGBB.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Only hex strings are read, and a seven-character one gets full alpha; Android also
            // accepts colour names such as red.
            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }
    }

    public sealed class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public bool AntiAlias { get; set; }

        public void SetStyle(Style style)
        {
        }

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
        }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public sealed class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Always a zero-sized rectangle, unlike Android, where it gives the canvas's current clip.
        /// </summary>
        public Rect ClipBounds { get; } = new Rect();

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public virtual int Opacity
        {
            get { return 0; }
        }

        public virtual void Draw(Canvas canvas)
        {
        }

        public virtual void SetAlpha(int alpha)
        {
        }

        public virtual void SetColorFilter(ColorFilter colorFilter)
        {
        }

        public void InvalidateSelf()
        {
        }
    }

    public enum ShapeType
    {
        Rectangle = 0
    }

    public class GradientDrawable : Drawable
    {
        public void SetShape(ShapeType shape)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }

        public void SetColor(int argb)
        {
        }

        public void SetStroke(int width, int color)
        {
        }
    }
}
