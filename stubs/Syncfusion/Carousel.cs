// Stand-in for Syncfusion.SfCarousel.XForms: SfCarousel, which shows one item of its ItemsSource at a time (the
// selected one) and moves between them, and SfCarouselItem.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    /// <summary>
    /// The index and the item the carousel has moved to.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int selectedIndex, object selectedItem)
        {
            SelectedIndex = selectedIndex;
            SelectedItem = selectedItem;
        }

        public int SelectedIndex { get; }

        public object SelectedItem { get; }
    }

    /// <summary>
    /// A carousel item whose view is given directly.
    /// </summary>
    public class SfCarouselItem : BindableObject
    {
        public static readonly BindableProperty ItemContentProperty = BindableProperty.Create(nameof(ItemContent), typeof(View), typeof(SfCarouselItem));

        public View ItemContent
        {
            get => (View)GetValue(ItemContentProperty);
            set => SetValue(ItemContentProperty, value);
        }
    }

    /// <summary>
    /// Shows the selected item of ItemsSource: an SfCarouselItem's ItemContent, or else the ItemTemplate's view with
    /// the item as its binding context. SelectedIndex (two-way) moves it; each move raises SelectionChanged.
    /// </summary>
    public class SfCarousel : Layout<View>
    {
        #region Bindable properties

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel),
            propertyChanged: (b, o, n) => ((SfCarousel)b).ShowSelected());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfCarousel),
            propertyChanged: (b, o, n) => ((SfCarousel)b).ShowSelected());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfCarousel), 0,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfCarousel)b).OnSelectedIndexChanged());
        public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(double), typeof(SfCarousel), 150d);
        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(SfCarousel), 150d);
        public static readonly BindableProperty RotationAngleProperty = BindableProperty.Create(nameof(RotationAngle), typeof(double), typeof(SfCarousel), 45d);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(double), typeof(SfCarousel), 18d);
        public static readonly BindableProperty SelectedItemOffsetProperty = BindableProperty.Create(nameof(SelectedItemOffset), typeof(double), typeof(SfCarousel), 18d);
        public static readonly BindableProperty ScaleOffsetProperty = BindableProperty.Create(nameof(ScaleOffset), typeof(double), typeof(SfCarousel), 0.8);

        #endregion

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        #region Properties

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public double ItemWidth
        {
            get => (double)GetValue(ItemWidthProperty);
            set => SetValue(ItemWidthProperty, value);
        }

        public double ItemHeight
        {
            get => (double)GetValue(ItemHeightProperty);
            set => SetValue(ItemHeightProperty, value);
        }

        public double RotationAngle
        {
            get => (double)GetValue(RotationAngleProperty);
            set => SetValue(RotationAngleProperty, value);
        }

        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public double SelectedItemOffset
        {
            get => (double)GetValue(SelectedItemOffsetProperty);
            set => SetValue(SelectedItemOffsetProperty, value);
        }

        public double ScaleOffset
        {
            get => (double)GetValue(ScaleOffsetProperty);
            set => SetValue(ScaleOffsetProperty, value);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Moves to the next item, if there is one.
        /// </summary>
        public void MoveNext()
        {
            if (SelectedIndex < Items.Length - 1)
            {
                SelectedIndex++;
            }
        }

        /// <summary>
        /// Moves to the previous item, if there is one.
        /// </summary>
        public void MovePrevious()
        {
            if (SelectedIndex > 0)
            {
                SelectedIndex--;
            }
        }

        #endregion

        #region Showing

        private object[] Items => ItemsSource?.Cast<object>().ToArray() ?? new object[0];

        private object SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Length ? Items[SelectedIndex] : null;

        private void OnSelectedIndexChanged()
        {
            ShowSelected();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(SelectedIndex, SelectedItem));
        }

        /// <summary>
        /// Only the selected item ever gets a view. ItemWidth, ItemHeight, RotationAngle, Offset,
        /// SelectedItemOffset and ScaleOffset are stored but never read here, whereas Syncfusion's
        /// carousel uses them to lay out the neighbouring items around the selected one.
        /// </summary>
        private void ShowSelected()
        {
            var item = SelectedItem;
            if (item is SfCarouselItem carouselItem)
            {
                ViewTree.Show(this, carouselItem.ItemContent);
                return;
            }
            var content = item == null ? null : ItemTemplate?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
            {
                view.BindingContext = item;
            }
            ViewTree.Show(this, view);
        }

        #endregion
    }
}
