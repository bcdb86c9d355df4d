/*
 * A Drawable that paints a filled, anti-aliased dot in the top-right corner of its canvas clip,
 * and only after SetVisible(true). Alpha and colour filters are ignored, so the paint colour is
 * fixed.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace QuaraRia.Droid.Renderers.Utils
{
    public class BadgeDrawable : Drawable
    {
        private readonly Android.Graphics.Paint mBadgePaint;
        private bool mWillDraw;

        public BadgeDrawable(Context context)
        {
            mBadgePaint = new Android.Graphics.Paint();
            mBadgePaint.Color = Android.Graphics.Color.ParseColor("#E43E5C");
            mBadgePaint.AntiAlias = true;
            mBadgePaint.SetStyle(Android.Graphics.Paint.Style.Fill);
        }


        public override int Opacity
        {
            get { return 100; }
        }

        public override void Draw(Canvas canvas)
        {
            if (!mWillDraw)
            {
                return;
            }

            Android.Graphics.Rect bounds = canvas.ClipBounds;
            float width = bounds.Right - bounds.Left;
            float height = bounds.Bottom - bounds.Top;

            // Position the badge in the top-right quadrant of the icon.
            float radius = ((Math.Min(width, height) / 2) - 10) / 2;
            float centerX = width - radius;
            float centerY = radius;

            //Draw badge
            canvas.DrawCircle(centerX, centerY, radius, mBadgePaint);
        }

        public override void SetAlpha(int alpha)
        {
            // Do nothing
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            // Do nothing
        }

        /// <summary>
        /// InvalidateSelf asks the host view to redraw, so a visibility change shows without
        /// waiting for another invalidation.
        /// </summary>
        public void SetVisible(bool visible)
        {
            mWillDraw = visible;
            InvalidateSelf();
        }
    }
}
