/*
 * Extends the Syncfusion carousel renderer to give screen-reader users per-item hints. As each
 * item view appears inside a carousel frame, it takes the text of its label as its description, is
 * recorded under that text in accessibilityKeys, and gets a SelectAccessibilityDelegate marked
 * selected or unselected by position. When the selection changes, the delegates under the selected
 * label text are marked selected with selectedInstruction and all others unselected with
 * selectInstruction, then an accessibility event is sent so services pick up the change. The
 * instruction strings and DoVoiceOver are read from CustomSfCarousel on element change; with
 * DoVoiceOver off, items are hidden from accessibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using FormsView = Xamarin.Forms.View;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AResource = Android.Resource;

using Syncfusion.SfCarousel.XForms.Droid;
using Com.Syncfusion.Carousel;

using Android.Content;
using Android.Util;
using Android.Widget;
using Resource = QuaraRia.Droid.Resource;
using Android.Views.Accessibility;
using Android.Views;
using MobileControls.Controls;
using QuaraRia.Controls;

[assembly: ExportRenderer(typeof(CustomSfCarousel), typeof(QuaraRia.Droid.Renderers.CustomSfCarouselRenderer))]

namespace QuaraRia.Droid.Renderers
{
    public class CustomSfCarouselRenderer : SfCarouselRenderer
    {
        /// <summary>
        /// Keyed by label text, so items sharing a text are selected together. Frame_ChildViewAdded
        /// also picks a key by its position in this dictionary's enumeration order.
        /// </summary>
        private Dictionary<string, List<AView>> accessibilityKeys = new Dictionary<string, List<AView>>();
        private string selectedInstruction = string.Empty;
        private string selectInstruction = string.Empty;

        private bool doVoiceOver = false;

        public CustomSfCarouselRenderer(Context context) : base(context)
        {
        }

        public override void OnViewAdded(AView child)
        {
            base.OnViewAdded(child);
            // Each direct child must be a FrameLayout or the cast throws; the hook lets items be
            // processed as they are added.
            var frame = (FrameLayout)child;
            frame.ChildViewAdded += Frame_ChildViewAdded;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Syncfusion.SfCarousel.XForms.SfCarousel> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Read once here, so later changes to these properties do not reach the renderer.
                selectInstruction = ((CustomSfCarousel)e.NewElement).SelectAccessibilityAndroidInstruction;
                selectedInstruction = ((CustomSfCarousel)e.NewElement).SelectedAccessibilityAndroidInstruction;
                doVoiceOver = ((CustomSfCarousel)e.NewElement).DoVoiceOver;

                ((Syncfusion.SfCarousel.XForms.SfCarousel)((CustomSfCarousel)e.NewElement)).SelectionChanged += CustomSfCarouselRenderer_SelectionChanged;


            }
        }

        private void CustomSfCarouselRenderer_SelectionChanged(object sender, Syncfusion.SfCarousel.XForms.SelectionChangedEventArgs e)
        {
            var item = (Syncfusion.SfCarousel.XForms.SfCarouselItem)e.SelectedItem;
            if (item.ItemContent is StaticLabel)
            {
                // A selected text with no recorded views falls back to an empty list and changes
                // nothing. The cast relies on each recorded view having been given a
                // SelectAccessibilityDelegate in Frame_ChildViewAdded.
                foreach (var view in accessibilityKeys.TryGetValue(((MobileControls.Controls.StaticLabel)item.ItemContent).Text, out var views) ? views : new List<AView>())
                {
                    var node = (SelectAccessibilityDelegate)view.GetAccessibilityDelegate();
                    node.IsSelected = true;
                    node.Instruction = selectedInstruction;
                }

                // All other keys, including any that share nothing with the selected item, are
                // reset to unselected.
                var theOtherOnes = accessibilityKeys.Where(x => x.Key != ((MobileControls.Controls.StaticLabel)item.ItemContent).Text);

                foreach (var keypair in theOtherOnes)
                {
                    foreach (var view in keypair.Value)
                    {
                        var node = (SelectAccessibilityDelegate)view.GetAccessibilityDelegate();
                        node.IsSelected = false;
                        node.Instruction = selectInstruction;
                    }
                }
            }

            // Sent even when the content is not a StaticLabel, so services re-read node info built
            // from the updated delegate fields.
            this.SendAccessibilityEvent(EventTypes.WindowStateChanged);
        }

        private void Frame_ChildViewAdded(object sender, ChildViewAddedEventArgs e)
        {
            var child = (SfCarouselItem)e.Child;
            child.ImportantForAccessibility = ImportantForAccessibility.Yes;

            // With voice-over off, items get no delegate and accessibilityKeys stays empty, so the
            // loops in the selection handler do nothing.
            if (!doVoiceOver)
            {
                child.ImportantForAccessibility = ImportantForAccessibility.No;
                return;
            }

            // The frame and its first child are hidden so that the item reads as a single node
            // described by the label's text. Items whose first child is not a CustomLabelRenderer
            // get no description and are not recorded.
            var carouselFrameView = (FrameLayout)child.ContentView;
            carouselFrameView.ImportantForAccessibility = ImportantForAccessibility.No;

            if (carouselFrameView.ChildCount > 0)
            {
                var carouselLabel = carouselFrameView.GetChildAt(0);
                carouselLabel.ImportantForAccessibility = ImportantForAccessibility.No;

                if (carouselLabel is CustomLabelRenderer)
                {
                    var labelRenderer = (CustomLabelRenderer)carouselLabel;
                    child.ContentDescription = labelRenderer.Control.Text;

                    if (!accessibilityKeys.ContainsKey(labelRenderer.Control.Text))
                    {
                        accessibilityKeys.Add(labelRenderer.Control.Text, new List<AView>() { child });
                    }
                    else
                    {
                        accessibilityKeys[labelRenderer.Control.Text].Add(child);
                    }
                }
            }

            var selectedIndex = this.Control.SelectedIndex;

            // While fewer distinct texts have been recorded than selectedIndex + 1, the item gets
            // the unselected delegate. Otherwise it is marked selected when its description equals
            // the key at position selectedIndex. For example, with selectedIndex 1 and keys "A"
            // and "B", an item described "B" is selected and one described "A" is not.
            if (accessibilityKeys.Count < selectedIndex + 1)
            {
                if (accessibilityKeys.Count == selectedIndex + 1)
                {
                    child.SetAccessibilityDelegate(new SelectAccessibilityDelegate(selectedInstruction, true));
                }
                else
                {
                    child.SetAccessibilityDelegate(new SelectAccessibilityDelegate(selectInstruction, false));
                }
            }
            else
            {
                if (child.ContentDescription == accessibilityKeys.ElementAtOrDefault(selectedIndex).Key)
                {
                    child.SetAccessibilityDelegate(new SelectAccessibilityDelegate(selectedInstruction, true));
                }
                else
                {
                    child.SetAccessibilityDelegate(new SelectAccessibilityDelegate(selectInstruction, false));
                }
            }            
        }

        /// <summary>
        /// Its fields are public and mutable; the selection handler changes them in place, and they
        /// are read each time Android builds the node info.
        /// </summary>
        public class SelectAccessibilityDelegate : AView.AccessibilityDelegate
        {
            public SelectAccessibilityDelegate(string instruction, bool isSelected = false)
            {
                Instruction = instruction;
                IsSelected = isSelected;
            }

            public bool IsSelected;
            public string Instruction;

            public override void OnInitializeAccessibilityNodeInfo(AView host, AccessibilityNodeInfo info)
            {
                base.OnInitializeAccessibilityNodeInfo(host, info);

                // An unselected item keeps the standard click id but with Instruction as its
                // label, so the screen reader speaks that hint while activation still works as a
                // normal click. A selected item loses its click action entirely.
                if (!IsSelected)
                {
                    var action = new AccessibilityNodeInfo.AccessibilityAction(AccessibilityNodeInfo.AccessibilityAction.ActionClick.Id, Instruction);
                    info.AddAction(action);
                }
                else
                {
                    info.RemoveAction(AccessibilityNodeInfo.AccessibilityAction.ActionClick);
                    info.Clickable = false;
                }
            }
        }
        
        /// <summary>
        /// Strips the click action and marks the node not clickable whatever the state; the stored
        /// instruction is not read when building node info.
        /// </summary>
        public class SelectedAccessibilityDelegate : AView.AccessibilityDelegate
        {
            public SelectedAccessibilityDelegate(string instruction)
            {
                this.instruction = instruction;
            }
            private string instruction;
            
            public override void OnInitializeAccessibilityNodeInfo(AView host, AccessibilityNodeInfo info)
            {
                base.OnInitializeAccessibilityNodeInfo(host, info);

                info.RemoveAction(AccessibilityNodeInfo.AccessibilityAction.ActionClick);                                                                                                                                                
                info.Clickable = false;
            }
        }

    }
}
