// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the element tree (Element, NavigableElement, VisualElement,
// View), binding-context inheritance, name scopes, effects, gesture recognizers, accessibility properties and the
// animation extensions (which finish at once: nothing is drawn).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Gives a host the element tree: the children an element owns.
    /// </summary>
    public interface IElementController
    {
        IReadOnlyList<Element> LogicalChildren { get; }
    }

    public abstract class Element : BindableObject, IElementController
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element));
        public static readonly BindableProperty StyleIdProperty = BindableProperty.Create(nameof(StyleId), typeof(string), typeof(Element));

        private readonly List<Element> _logicalChildren = new List<Element>();
        private Element _parent;
        private IList<Effect> _effects;

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set => SetValue(AutomationIdProperty, value);
        }

        public string StyleId
        {
            get => (string)GetValue(StyleIdProperty);
            set => SetValue(StyleIdProperty, value);
        }

        /// <summary>
        /// Adding an effect here only sets its Element and removing one only clears it; OnAttached
        /// and OnDetached are never called, whereas Xamarin.Forms calls them when a platform
        /// renderer attaches or detaches the effect.
        /// </summary>
        public IList<Effect> Effects => _effects ?? (_effects = new OwnedList<Effect>(e => e.Element = this, e => e.Element = null));

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                {
                    return;
                }
                _parent = value;
                if (value != null)
                {
                    SetInheritedBindingContext(this, value.BindingContext);
                }
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        IReadOnlyList<Element> IElementController.LogicalChildren => _logicalChildren;

        #region Tree

        /// <summary>
        /// Makes child a logical child of this element (parent set, binding context inherited).
        /// </summary>
        internal void AddLogicalChild(Element child)
        {
            if (child == null)
            {
                return;
            }
            _logicalChildren.Add(child);
            child.Parent = this;
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child != null && _logicalChildren.Remove(child) && child.Parent == this)
            {
                child.Parent = null;
            }
        }

        protected virtual void OnParentSet()
        {
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in _logicalChildren.ToArray())
            {
                SetInheritedBindingContext(child, BindingContext);
            }
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// When no element up the Parent chain has a name scope, this returns null, where
        /// Xamarin.Forms throws InvalidOperationException because the element is not in a name
        /// scope.
        /// </summary>
        public object FindByName(string name)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                var scope = NameScope.GetNameScope(element);
                if (scope != null)
                {
                    return scope.FindByName(name);
                }
            }
            return null;
        }

        #endregion
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    /// <summary>
    /// A list whose items get attached to (and detached from) an owner as they come and go.
    /// </summary>
    internal sealed class OwnedList<T> : Collection<T>
    {
        private readonly Action<T> _added;
        private readonly Action<T> _removed;

        public OwnedList(Action<T> added, Action<T> removed)
        {
            _added = added;
            _removed = removed;
        }

        public OwnedList(Element owner) : this(i => owner.AddLogicalChild(i as Element), i => owner.RemoveLogicalChild(i as Element))
        {
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _added(item);
        }

        protected override void SetItem(int index, T item)
        {
            _removed(this[index]);
            base.SetItem(index, item);
            _added(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _removed(item);
        }

        protected override void ClearItems()
        {
            var items = new List<T>(this);
            base.ClearItems();
            items.ForEach(_removed);
        }
    }

    public class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement));

        private INavigation _navigation;

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        public INavigation Navigation => _navigation ?? (_navigation = new NavigationImpl(this));
    }

    public interface IAnimatable
    {
        void BatchBegin();
        void BatchCommit();
    }

    public class VisualElement : NavigableElement, IAnimatable
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement));
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleXProperty = BindableProperty.Create(nameof(ScaleX), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleYProperty = BindableProperty.Create(nameof(ScaleY), typeof(double), typeof(VisualElement), 1d);

        private ResourceDictionary _resources;

        #region Properties

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public bool InputTransparent
        {
            get => (bool)GetValue(InputTransparentProperty);
            set => SetValue(InputTransparentProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double MinimumHeightRequest
        {
            get => (double)GetValue(MinimumHeightRequestProperty);
            set => SetValue(MinimumHeightRequestProperty, value);
        }

        public double Rotation
        {
            get => (double)GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        public double ScaleX
        {
            get => (double)GetValue(ScaleXProperty);
            set => SetValue(ScaleXProperty, value);
        }

        public double ScaleY
        {
            get => (double)GetValue(ScaleYProperty);
            set => SetValue(ScaleYProperty, value);
        }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        #endregion

        /// <summary>
        /// Asks for input focus; an element takes it when it is visible and enabled.
        /// </summary>
        public bool Focus() => IsVisible && IsEnabled;

        /// <summary>
        /// BatchBegin and BatchCommit do nothing here, while Xamarin.Forms counts nested batches
        /// and raises BatchCommitted when BatchCommit brings the count back to zero.
        /// </summary>
        public void BatchBegin()
        {
        }

        public void BatchCommit()
        {
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        private IList<IGestureRecognizer> _gestureRecognizers;

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers ?? (_gestureRecognizers = new OwnedList<IGestureRecognizer>(this));
    }

    #region Gestures

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));

        public event EventHandler Tapped;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// What the platform does on a tap of the view this recognizer sits on.
        /// </summary>
        public void SendTapped(View sender)
        {
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }

    #endregion

    #region Effects

    public abstract class Effect
    {
        public Element Element { get; internal set; }

        protected abstract void OnAttached();

        protected abstract void OnDetached();
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect(string effectId)
        {
            EffectId = effectId;
        }

        public string EffectId { get; }

        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }

    public abstract class PlatformEffect<TContainer, TControl> : Effect where TContainer : class where TControl : class
    {
        public TContainer Container { get; protected set; }
        public TControl Control { get; protected set; }
    }

    #endregion

    public static class AutomationProperties
    {
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.CreateAttached("IsInAccessibleTree", typeof(bool?), typeof(AutomationProperties));
        public static readonly BindableProperty NameProperty = BindableProperty.CreateAttached("Name", typeof(string), typeof(AutomationProperties));
        public static readonly BindableProperty HelpTextProperty = BindableProperty.CreateAttached("HelpText", typeof(string), typeof(AutomationProperties));

        public static bool? GetIsInAccessibleTree(BindableObject bindable) => (bool?)bindable.GetValue(IsInAccessibleTreeProperty);

        public static void SetIsInAccessibleTree(BindableObject bindable, bool? value) => bindable.SetValue(IsInAccessibleTreeProperty, value);

        public static string GetName(BindableObject bindable) => (string)bindable.GetValue(NameProperty);

        public static void SetName(BindableObject bindable, string value) => bindable.SetValue(NameProperty, value);

        public static string GetHelpText(BindableObject bindable) => (string)bindable.GetValue(HelpTextProperty);

        public static void SetHelpText(BindableObject bindable, string value) => bindable.SetValue(HelpTextProperty, value);
    }

    #region Animation

    public static class ViewExtensions
    {
        /// <summary>
        /// Fades at once to the final opacity: nothing is drawn, so there is nothing to animate.
        /// </summary>
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(false);
        }
    }

    public static class AnimationExtensions
    {
        /// <summary>
        /// Runs the animation's last step at once.
        /// </summary>
        public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end, uint rate = 16,
            uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            // Only the end value ever reaches callback, and rate, length, easing and repeat are
            // ignored; in Xamarin.Forms callback gets eased values across length milliseconds, and
            // a repeat that returns true starts the animation over.
            callback(end);
            finished?.Invoke(end, false);
        }
    }

    #endregion
}
