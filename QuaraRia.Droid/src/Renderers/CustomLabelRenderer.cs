/*
 * Renderer for StaticLabel and LabelWithBindableAttributes that sets the native text size in dip.
 * A StaticLabel uses its fixed StaticSize; any other label uses its FontSize times the system font
 * scale, clamped between 0.85 and 1.5. The size is applied on element change and again when IsBold
 * or StaticSize changes, and each pass first syncs FontAttributes from IsBold for
 * LabelWithBindableAttributes. Errors are logged, not thrown.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Util;
using Android.Views;

using Resource = QuaraRia.Droid.Resource;
using QuaraRia.Controls;
using MobileControls.Controls;
using MobileControls.Common.Utils;

[assembly: ExportRenderer(typeof(StaticLabel), typeof(QuaraRia.Droid.Renderers.CustomLabelRenderer))]
[assembly: ExportRenderer(typeof(LabelWithBindableAttributes), typeof(QuaraRia.Droid.Renderers.CustomLabelRenderer))]

namespace QuaraRia.Droid.Renderers
{
    public class CustomLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Bounds on the system font scale. At a scale of 2.0 the factor is 1.5, so size 14 becomes
        /// 21; at 0.8 it is 0.85.
        /// </summary>
        private const double MaxPointSize = 1.5;
        private const double MinPointSize = 0.85;

        public CustomLabelRenderer(global::Android.Content.Context context) : base(context)
        {
        }
        
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                if (Control == null)
                {
                    return;
                }

                switch (e.PropertyName)
                {
                    case "IsBold":
                        SetFontForAccessibility(Element.FontSize);
                        break;
                    case "StaticSize":
                        SetFontForAccessibility(Element.FontSize);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CustomLabelRenderer", "OnElementPropertyChanged");
            }
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null)
                {
                    SetFontForAccessibility(e.NewElement.FontSize);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CustomLabelRenderer", "OnElementChanged");
            }
        }

        /// <summary>
        /// Both steps run on every call: SetNewFont before the size, then the size inside its own
        /// try.
        /// </summary>
        protected void SetFontForAccessibility(double fontsize)
        {
            var newFontSize = GetNewFontSize(fontsize);
            SetNewFont();
            try
            {
                // Dip units are not scaled by the system font setting (sp units would be), so
                // GetNewFontSize's clamped factor is the only font scaling applied.
                Control.SetTextSize(ComplexUnitType.Dip, (float)newFontSize);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CustomLabelRenderer", "SetFontForAccessibility");
            }
        }

        /// <summary>
        /// The fontsize argument is ignored for a StaticLabel. Otherwise, FontSize 16 at system
        /// scale 1.3 gives 20.8; at scale 0.7 the factor is raised to 0.85, giving 13.6.
        /// </summary>
        protected double GetNewFontSize(double fontsize)
        {
            if (Element is StaticLabel)
            {
                var labelElement = Element as StaticLabel;
                return labelElement.StaticSize;
            }

            var fontscale = global::Android.Content.Res.Resources.System.Configuration.FontScale;
            if (fontscale > MaxPointSize)
            {
                fontscale = (float)(MaxPointSize);
            }
            else if (fontscale < MinPointSize)
            {
                fontscale = (float)(MinPointSize);
            }
            return fontsize * fontscale;
        }

        /// <summary>
        /// For LabelWithBindableAttributes, IsBold alone decides between Bold and None. For any
        /// other label, exactly Bold stays Bold, and any other value, including Italic or Bold with
        /// Italic, becomes None.
        /// </summary>
        protected void SetNewFont()
        {
            if (Element is LabelWithBindableAttributes)
            {
                var labelElement = Element as LabelWithBindableAttributes;
                if (labelElement.IsBold)
                {
                    labelElement.FontAttributes = FontAttributes.Bold;
                }
                else
                {
                    labelElement.FontAttributes = FontAttributes.None;
                }
                return;
            }
            if (Element.FontAttributes == FontAttributes.Bold)
            {
                Element.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                Element.FontAttributes = FontAttributes.None;
            }
        }
    }
}
