// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the controls (Label with formatted text, Entry, BoxView,
// ActivityIndicator, Switch) and ListView with its cells and templates, as plain bindable objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [ContentProperty(nameof(Text))]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label),
            propertyChanged: Layout.SwapChild);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), -1d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label), default(Thickness));

        #region Properties

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public FormattedString FormattedText
        {
            get => (FormattedString)GetValue(FormattedTextProperty);
            set => SetValue(FormattedTextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        public TextAlignment VerticalTextAlignment
        {
            get => (TextAlignment)GetValue(VerticalTextAlignmentProperty);
            set => SetValue(VerticalTextAlignmentProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        #endregion
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        private IList<Span> _spans;

        public IList<Span> Spans => _spans ?? (_spans = new OwnedList<Span>(this));

        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    [ContentProperty(nameof(Text))]
    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span), "");
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Span), Color.Default);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Span), FontAttributes.None);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(Span));

        private IList<IGestureRecognizer> _gestureRecognizers;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers ?? (_gestureRecognizers = new OwnedList<IGestureRecognizer>(this));
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView));
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Entry), -1d);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry), false);

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }
    }

    /// <summary>
    /// This stub's BoxView has no properties at all, unlike the Xamarin.Forms BoxView, which has a
    /// bindable Color (among others) for the fill it draws.
    /// </summary>
    public class BoxView : View
    {
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator), Color.Default);

        public bool IsRunning
        {
            get => (bool)GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
    }

    #region Lists

    /// <summary>
    /// Makes content: a page's deferred XAML, a lambda or a type.
    /// </summary>
    public class DataTemplate
    {
        private readonly Func<object> _loadTemplate;

        public DataTemplate(Func<object> loadTemplate)
        {
            _loadTemplate = loadTemplate;
        }

        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type))
        {
        }

        public object CreateContent() => _loadTemplate();
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(Cell), -1d);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        public event EventHandler Tapped;

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        protected internal virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        public static readonly BindableProperty ViewProperty = BindableProperty.Create(nameof(View), typeof(View), typeof(ViewCell),
            propertyChanged: Layout.SwapChild);

        public View View
        {
            get => (View)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>),
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsChanged());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>),
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsChanged());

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

        internal abstract void OnItemsChanged();
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    /// <summary>
    /// A list of cells made from ItemTemplate for each item of ItemsSource (or, grouped, a header cell per group and
    /// then its items); the cells and the footer are the list's logical children, rebuilt when the items change.
    /// </summary>
    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null,
            BindingMode.OneWayToSource, propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsChanged());
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView),
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsChanged());
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView),
            propertyChanged: (b, o, n) => ((ListView)b).OnItemsChanged());
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(System.Windows.Input.ICommand), typeof(ListView));

        private readonly List<(Cell Cell, object Group, object Item)> _rows = new List<(Cell, object, object)>();
        private readonly List<INotifyCollectionChanged> _observed = new List<INotifyCollectionChanged>();
        private Element _footer;

        public ListView()
        {
        }

        /// <summary>
        /// The caching strategy argument is ignored, so this constructor behaves exactly like the
        /// parameterless one and every rebuild makes new cells; in Xamarin.Forms the strategy
        /// decides whether cells are retained or recycled.
        /// </summary>
        public ListView(ListViewCachingStrategy cachingStrategy)
        {
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        #region Properties

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsGroupingEnabled
        {
            get => (bool)GetValue(IsGroupingEnabledProperty);
            set => SetValue(IsGroupingEnabledProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public object Footer
        {
            get => GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        public int RowHeight
        {
            get => (int)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        #endregion

        /// <summary>
        /// What the platform does when the user taps a row: index counts the item rows (headers not counted); a
        /// given cell wins over the index.
        /// </summary>
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            var items = _rows.Where(r => r.Item != null).ToList();
            var row = cell != null ? items.FirstOrDefault(r => r.Cell == cell) : index >= 0 && index < items.Count ? items[index] : default;
            if (row.Cell == null)
            {
                return;
            }
            SetValue(SelectedItemProperty, row.Item);
            row.Cell.OnTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(row.Group, row.Item, items.IndexOf(row)));
        }

        private void OnSelectedItemChanged(object item) =>
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, _rows.Where(r => r.Item != null).Select(r => r.Item).ToList().IndexOf(item)));

        internal override void OnItemsChanged()
        {
            _observed.ForEach(o => o.CollectionChanged -= OnCollectionChanged);
            _observed.Clear();
            _rows.ForEach(r => RemoveLogicalChild(r.Cell));
            _rows.Clear();
            RemoveLogicalChild(_footer);
            Observe(ItemsSource);
            foreach (var entry in ItemsSource ?? new object[0])
            {
                if (!IsGroupingEnabled)
                {
                    AddRow(ItemTemplate, null, entry, entry);
                    continue;
                }
                AddRow(GroupHeaderTemplate, entry, null, entry);
                Observe(entry as IEnumerable);
                foreach (var item in entry as IEnumerable ?? new object[0])
                {
                    AddRow(ItemTemplate, entry, item, item);
                }
            }
            _footer = Footer as Element;
            AddLogicalChild(_footer);
        }

        private void Observe(IEnumerable items)
        {
            if (items is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged += OnCollectionChanged;
                _observed.Add(observable);
            }
        }

        /// <summary>
        /// Any change to the observed source or to an observed group discards every cell and
        /// rebuilds the whole list through OnItemsChanged, unlike Xamarin.Forms, which applies the
        /// change to only the affected rows.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => MainThreadQueue.RunOrPost(OnItemsChanged);

        private void AddRow(DataTemplate template, object group, object item, object context)
        {
            // With no template this stub adds no row for the item, unlike Xamarin.Forms, where a
            // ListView without an ItemTemplate shows each item as a TextCell holding the item's
            // ToString().
            var content = template?.CreateContent();
            // Template content that is a View is wrapped in a new ViewCell, and content that is
            // neither a Cell nor a View is dropped. Xamarin.Forms does neither: it casts the
            // content to Cell, so a template that returns a bare View fails there with an invalid
            // cast.
            var cell = content as Cell ?? (content is View view ? new ViewCell { View = view } : null);
            if (cell == null)
            {
                return;
            }
            cell.BindingContext = context;
            _rows.Add((cell, group, item));
            AddLogicalChild(cell);
        }
    }

    #endregion
}
