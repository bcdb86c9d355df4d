using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfCarousel.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace QuaraRia.Example
{
    /// <summary>
    /// The phone's screen as text, and the user's touches on it. The visible page is the top of the popup stack, else
    /// of the modal stack, else the main page; navigation pages show their top page and tabbed pages their current
    /// tab. Elements are named by their AutomationId (else x:Name), or found by the text they show.
    /// </summary>
    internal static class Screen
    {
        #region Showing

        /// <summary>
        /// The page on top, before looking into navigation and tabbed pages.
        /// </summary>
        public static Page Visible(Application app)
        {
            return (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
        }

        /// <summary>
        /// The page's lines: "page: Type" (or "popup: Type"), its tabs and title, then one line per visible element
        /// that shows text or takes a touch, in the order of the element tree.
        /// </summary>
        public static string Show(Page top)
        {
            var lines = new List<string>();
            var page = Inner(top, lines);
            lines.Insert(0, (top is Rg.Plugins.Popup.Pages.PopupPage ? "popup: " : "page: ") + (page == null ? "(none)" : page.GetType().Name));
            if (!string.IsNullOrEmpty(page?.Title))
            {
                lines.Add("title: " + page.Title);
            }
            if (page?.IsVisible == true)
            {
                Describe(page, lines);
            }
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        /// <summary>
        /// Adds the lines of the visible elements below the given one; a button, check box, picker or list row is one
        /// line with the texts it holds.
        /// </summary>
        private static void Describe(Element parent, List<string> lines)
        {
            foreach (var child in ((IElementController)parent).LogicalChildren.ToList())
            {
                if (child is VisualElement visual && !visual.IsVisible)
                {
                    continue;
                }
                var line = Describe(child);
                if (line != null)
                {
                    lines.Add(line);
                }
                if (!(child is SfButton || child is SfPicker || child is Cell))
                {
                    Describe(child, lines);
                }
            }
        }

        /// <summary>
        /// The page shown inside navigation and tabbed pages; each tabbed page adds a "tabs:" line, the current tab
        /// in brackets, a tab with the unread-notifications badge followed by "(badge)".
        /// </summary>
        private static Page Inner(Page page, List<string> lines)
        {
            while (true)
            {
                if (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is MultiPage<Page> tabs)
                {
                    lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select((t, i) => (t == tabs.CurrentPage ? "[" + TabTitle(t) + "]" : TabTitle(t)) + Badge(tabs, i))));
                    page = tabs.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>
        /// The dot the bottom bar's renderer puts on the tab that carries the unread-notifications badge.
        /// </summary>
        private static string Badge(MultiPage<Page> tabs, int index)
        {
            return tabs is QuaraRia.Controls.BottomTabbedPage bar && bar.HasUnreadNotifications && index == bar.TabIndexForNotificationIcon ? " (badge)" : string.Empty;
        }

        private static string TabTitle(Page tab)
        {
            return tab.Title ?? (tab as NavigationPage)?.RootPage?.Title ?? tab.GetType().Name;
        }

        /// <summary>
        /// The element's line, or null when it shows nothing.
        /// </summary>
        private static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return Line("label", label, Text(label));
                case InputView input:
                    var shown = input is Entry entry && entry.IsPassword ? new string('*', (input.Text ?? string.Empty).Length) : input.Text;
                    return Line("entry", input, (string.IsNullOrEmpty(shown) ? string.Empty : "\"" + shown + "\" ") + "(" + input.Placeholder + ")");
                case Switch toggle:
                    return Line("switch", toggle, toggle.IsToggled ? "on" : "off");
                case SfCheckBox box:
                    return Line("checkbox", box, (box.IsChecked ? "[x] " : "[ ] ") + string.Join(" ", Texts(box)));
                case SfButton button:
                    return Line("button", button, string.Join(" ", Texts(button)));
                case SfPicker picker:
                    return Line("picker", picker, string.Join(" | ", Items(picker).Select(i => Equals(i.Item, picker.SelectedItem) ? "[" + i.Text + "]" : i.Text)));
                case Cell cell:
                    return Line("row", cell, string.Join(" | ", Texts(cell)));
                case SfCarousel carousel:
                    return Line("carousel", carousel, string.Empty);
                case SfPullToRefresh puller:
                    return Line("pull-to-refresh", puller, puller.IsRefreshing ? "refreshing" : string.Empty);
                case ListView list when list.IsPullToRefreshEnabled:
                    return Line("list", list, list.IsRefreshing ? "pull to refresh, refreshing" : "pull to refresh");
                case ActivityIndicator spinner when spinner.IsRunning:
                case Syncfusion.SfBusyIndicator.XForms.SfBusyIndicator busy when busy.IsBusy:
                    return Line("busy", (View)element, string.Empty);
                case View view when Tappable(view) && (Key(view) != null || AutomationProperties.GetName(view) != null):
                    return Line("tap-area", view, AutomationProperties.GetName(view));
                default:
                    return null;
            }
        }

        private static string Line(string kind, Element element, string text)
        {
            var key = Key(element);
            var line = kind + (key == null ? string.Empty : " #" + key);
            return string.IsNullOrEmpty(text) ? (kind == "label" ? null : line) : line + ": " + text.Replace("\r", string.Empty).Replace("\n", " ");
        }

        private static string Key(Element element)
        {
            return element.AutomationId ?? element.StyleId;
        }

        private static string Text(Label label)
        {
            return label.Text ?? label.FormattedText?.ToString();
        }

        /// <summary>
        /// The texts shown inside an element (labels and entries), for buttons and list rows.
        /// </summary>
        private static IEnumerable<string> Texts(Element element)
        {
            return Elements(element).Select(e => e is Label l ? Text(l) : (e as InputView)?.Text).Where(t => !string.IsNullOrEmpty(t));
        }

        private static IEnumerable<(object Item, string Text)> Items(SfPicker picker)
        {
            var path = picker.DisplayMemberPath;
            return (picker.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Select(i =>
                (i, string.IsNullOrEmpty(path) ? i?.ToString() : i?.GetType().GetProperty(path)?.GetValue(i)?.ToString()));
        }

        /// <summary>
        /// The visible elements below the given one, depth first (an invisible element hides what it holds).
        /// </summary>
        private static IEnumerable<Element> Elements(Element root)
        {
            if (root == null)
            {
                yield break;
            }
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
            {
                if (child is VisualElement visual && !visual.IsVisible)
                {
                    continue;
                }
                yield return child;
                foreach (var inner in Elements(child))
                {
                    yield return inner;
                }
            }
        }

        #endregion

        #region Touching

        /// <summary>
        /// Taps what the key names: a tab, a picker's item, or an element (by AutomationId or x:Name, by its text,
        /// or by its accessibility name). The touch goes to what lies on top of the element (in the same grid cell),
        /// to the element or, when they do not take touches, to what lies beneath it or holds it: gesture recognizers,
        /// a button's click, a switch, a list row; a pull-to-refresh named itself is pulled; "&lt;name&gt; in row &lt;text&gt;" reaches a row's own
        /// button. Returns what went wrong, or null.
        /// </summary>
        public static string Tap(Application app, string key)
        {
            var top = Visible(app);
            var page = Inner(top, new List<string>());
            var elements = Elements(page).ToList();
            var inRow = key.LastIndexOf(" in row ", StringComparison.Ordinal);
            if (inRow > 0)
            {
                // "<name> in row <text>": what takes touches itself inside the first list row showing the text (a row's
                // own button, named like the row).
                var name = key.Substring(0, inRow);
                var row = elements.OfType<Cell>().FirstOrDefault(c => Texts(c).Contains(key.Substring(inRow + 8)));
                var own = Elements(row).FirstOrDefault(e => Takes(e) && (Key(e) == name || AutomationProperties.GetName(e) == name || OwnText(e) == name));
                if (own == null)
                {
                    return "nothing in that row is " + name;
                }
                Touch(own);
                return null;
            }
            var named = elements.FirstOrDefault(e => Key(e) == key);
            if (named == null)
            {
                var tab = Tabs(top).FirstOrDefault(t => TabTitle(t.Tab) == key);
                if (tab.Owner != null)
                {
                    tab.Owner.CurrentPage = tab.Tab;
                    return null;
                }
                var item = elements.OfType<SfPicker>().SelectMany(p => Items(p).Select(i => (Picker: p, i.Item, i.Text))).FirstOrDefault(i => i.Text == key);
                if (item.Picker != null)
                {
                    item.Picker.SelectedItem = item.Item;
                    return null;
                }
            }
            var found = new[] { named }.Where(e => e != null)
                .Concat(elements.Where(e => OwnText(e) == key))
                .Concat(elements.Where(e => AutomationProperties.GetName(e) == key))
                .Concat(elements.Where(e => string.Equals(OwnText(e), key, StringComparison.OrdinalIgnoreCase)))
                .Distinct().ToList();
            switch (found.FirstOrDefault())
            {
                case null:
                    return "nothing on the screen is " + key;
                case SfPullToRefresh puller:
                    puller.Pull();
                    return null;
                case ListView list when list.IsPullToRefreshEnabled:
                    list.IsRefreshing = true;
                    list.RefreshCommand?.Execute(null);
                    return null;
                case Span span when span.GestureRecognizers.Count > 0:
                    span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped((View)span.Parent.Parent));
                    return null;
            }
            // A text that takes no tap (a title, a caption under an icon) passes the tap on to the next element the key names.
            var touched = found.Select(Touchable).FirstOrDefault(e => e != null);
            if (touched == null)
            {
                return key + " takes no tap";
            }
            if (touched is VisualElement { IsEnabled: false })
            {
                return key + " is disabled";
            }
            Touch(touched);
            return null;
        }

        /// <summary>
        /// The element that takes a touch on the given one: what lies on top of it (later in the same grid cell),
        /// itself, what lies beneath it or what holds it; or null.
        /// </summary>
        private static Element Touchable(Element target)
        {
            for (var element = target; element != null && !(element is Page); element = element.Parent)
            {
                var cell = element.Parent is Grid grid ? grid.Children.Where(c => c == element || (c.IsVisible && Overlap(c, element))).Reverse().ToList() : new List<View>();
                foreach (var candidate in cell.Count == 0 ? new[] { element } : cell.Cast<Element>())
                {
                    if (Takes(candidate) && !(candidate is VisualElement visual && visual.InputTransparent))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Swipes the carousel the argument names (AutomationId or x:Name, then left or right): a swipe to the left
        /// brings the next item, to the right the previous one.
        /// </summary>
        public static string Swipe(Application app, string argument)
        {
            var parts = argument.Split(' ');
            var carousel = Elements(Inner(Visible(app), new List<string>())).OfType<SfCarousel>().FirstOrDefault(c => Key(c) == parts[0]);
            if (carousel == null || parts.Length != 2 || (parts[1] != "left" && parts[1] != "right"))
            {
                return "swipe takes a carousel on the screen and left or right";
            }
            if (parts[1] == "left")
            {
                carousel.MoveNext();
            }
            else
            {
                carousel.MovePrevious();
            }
            return null;
        }

        /// <summary>
        /// Sets the text of the entry the argument starts with (by AutomationId, x:Name or placeholder; the longest
        /// match wins), as typing does; its two-way binding passes the text on.
        /// </summary>
        public static string Type(Application app, string argument)
        {
            var match = Elements(Inner(Visible(app), new List<string>())).OfType<InputView>()
                .SelectMany(i => new[] { i.AutomationId, i.StyleId, i.Placeholder }.Where(k => !string.IsNullOrEmpty(k) && (argument == k || argument.StartsWith(k + " "))).Select(k => (Input: i, Key: k)))
                .OrderByDescending(m => m.Key.Length).FirstOrDefault();
            if (match.Input == null)
            {
                return "no entry on the screen for " + argument;
            }
            match.Input.Text = argument.Length > match.Key.Length ? argument.Substring(match.Key.Length + 1) : string.Empty;
            return null;
        }

        private static IEnumerable<(MultiPage<Page> Owner, Page Tab)> Tabs(Page page)
        {
            for (; page != null; page = page is NavigationPage navigation ? navigation.CurrentPage : (page as MultiPage<Page>)?.CurrentPage)
            {
                if (page is MultiPage<Page> tabs)
                {
                    foreach (var tab in tabs.Children)
                    {
                        yield return (tabs, tab);
                    }
                }
            }
        }

        private static string OwnText(Element element)
        {
            switch (element)
            {
                case Label label:
                    return Text(label);
                case Span span:
                    return span.Text;
                case SfButton button:
                    return string.Join(" ", Texts(button));
                default:
                    return null;
            }
        }

        private static bool Tappable(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        private static bool Takes(Element element)
        {
            return element is Switch || element is SfButton || (element is View view && Tappable(view)) || (element is Cell && element.Parent is ListView);
        }

        private static void Touch(Element element)
        {
            switch (element)
            {
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case SfButton button:
                    button.SendClicked();
                    break;
                case Cell cell:
                    ((ListView)cell.Parent).NotifyRowTapped(-1, cell);
                    break;
                default:
                    var view = (View)element;
                    view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped(view));
                    break;
            }
        }

        /// <summary>
        /// Whether two children of a grid share a cell (so the earlier one lies beneath the later one).
        /// </summary>
        private static bool Overlap(BindableObject a, BindableObject b)
        {
            bool Spans(int start, int span, int otherStart, int otherSpan) => start < otherStart + otherSpan && otherStart < start + span;

            return Spans(Grid.GetRow(a), Grid.GetRowSpan(a), Grid.GetRow(b), Grid.GetRowSpan(b))
                && Spans(Grid.GetColumn(a), Grid.GetColumnSpan(a), Grid.GetColumn(b), Grid.GetColumnSpan(b));
        }

        #endregion
    }
}
