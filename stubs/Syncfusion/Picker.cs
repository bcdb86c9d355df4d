// Stand-in for Syncfusion.SfPicker.XForms: SfPicker, a list to pick one item from, with its own
// SelectionChangedEventArgs (old and new item).
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Default,
        Dialog
    }

    /// <summary>
    /// The item picked before and the item picked now.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    /// <summary>
    /// Shows the items of ItemsSource (each by its DisplayMemberPath) for one to be picked; SelectedItem and
    /// SelectedIndex (both two-way) follow each other, and each change raises SelectionChanged.
    /// </summary>
    public class SfPicker : View
    {
        #region Bindable properties

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfPicker),
            propertyChanged: (b, o, n) => ((SfPicker)b).OnItemsSourceChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfPicker)b).OnSelectedItemChanged(o, n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfPicker), -1,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfPicker)b).OnSelectedIndexChanged((int)n));
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfPicker));
        /// <summary>
        /// In this stub, ShowHeader and the other display settings down to UnSelectedItemFontSize
        /// are only stored and read back. Nothing uses them and no picker is drawn. Syncfusion's
        /// SfPicker uses them to lay out its header, footer, column headers, size and item fonts on
        /// screen.
        /// </summary>
        public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPicker), true);
        public static readonly BindableProperty ShowFooterProperty = BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(SfPicker), false);
        public static readonly BindableProperty ShowColumnHeaderProperty = BindableProperty.Create(nameof(ShowColumnHeader), typeof(bool), typeof(SfPicker), false);
        public static readonly BindableProperty PickerHeightProperty = BindableProperty.Create(nameof(PickerHeight), typeof(double), typeof(SfPicker), 400d);
        public static readonly BindableProperty PickerWidthProperty = BindableProperty.Create(nameof(PickerWidth), typeof(double), typeof(SfPicker), 300d);
        /// <summary>
        /// PickerMode is only stored here, so Dialog opens nothing. In Syncfusion's SfPicker,
        /// Dialog shows the picker as a pop-up dialog instead of in place.
        /// </summary>
        public static readonly BindableProperty PickerModeProperty = BindableProperty.Create(nameof(PickerMode), typeof(PickerMode), typeof(SfPicker), PickerMode.Default);
        public static readonly BindableProperty SelectedItemTextColorProperty = BindableProperty.Create(nameof(SelectedItemTextColor), typeof(Color), typeof(SfPicker), Color.Default);
        public static readonly BindableProperty SelectedItemFontSizeProperty = BindableProperty.Create(nameof(SelectedItemFontSize), typeof(double), typeof(SfPicker), 16d);
        public static readonly BindableProperty UnSelectedItemFontSizeProperty = BindableProperty.Create(nameof(UnSelectedItemFontSize), typeof(double), typeof(SfPicker), 14d);

        #endregion

        private bool _syncing;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        #region Properties

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public bool ShowHeader
        {
            get => (bool)GetValue(ShowHeaderProperty);
            set => SetValue(ShowHeaderProperty, value);
        }

        public bool ShowFooter
        {
            get => (bool)GetValue(ShowFooterProperty);
            set => SetValue(ShowFooterProperty, value);
        }

        public bool ShowColumnHeader
        {
            get => (bool)GetValue(ShowColumnHeaderProperty);
            set => SetValue(ShowColumnHeaderProperty, value);
        }

        public double PickerHeight
        {
            get => (double)GetValue(PickerHeightProperty);
            set => SetValue(PickerHeightProperty, value);
        }

        public double PickerWidth
        {
            get => (double)GetValue(PickerWidthProperty);
            set => SetValue(PickerWidthProperty, value);
        }

        public PickerMode PickerMode
        {
            get => (PickerMode)GetValue(PickerModeProperty);
            set => SetValue(PickerModeProperty, value);
        }

        public Color SelectedItemTextColor
        {
            get => (Color)GetValue(SelectedItemTextColorProperty);
            set => SetValue(SelectedItemTextColorProperty, value);
        }

        public double SelectedItemFontSize
        {
            get => (double)GetValue(SelectedItemFontSizeProperty);
            set => SetValue(SelectedItemFontSizeProperty, value);
        }

        public double UnSelectedItemFontSize
        {
            get => (double)GetValue(UnSelectedItemFontSizeProperty);
            set => SetValue(UnSelectedItemFontSizeProperty, value);
        }

        #endregion

        #region Selection

        private object[] Items => ItemsSource?.Cast<object>().ToArray() ?? new object[0];

        /// <summary>
        /// New items: the selected item keeps its place if it is among them, else the selected index picks one.
        /// </summary>
        private void OnItemsSourceChanged()
        {
            if (SelectedItem != null)
            {
                SetIndexQuietly(Array.IndexOf(Items, SelectedItem));
            }
            else if (SelectedIndex >= 0)
            {
                OnSelectedIndexChanged(SelectedIndex);
            }
        }

        private void OnSelectedIndexChanged(int index)
        {
            if (!_syncing)
            {
                var items = Items;
                SelectedItem = index >= 0 && index < items.Length ? items[index] : null;
            }
        }

        private void OnSelectedItemChanged(object oldItem, object newItem)
        {
            SetIndexQuietly(Array.IndexOf(Items, newItem));
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldItem, newItem));
        }

        private void SetIndexQuietly(int index)
        {
            _syncing = true;
            SelectedIndex = index;
            _syncing = false;
        }

        #endregion
    }
}
