// Stand-in for Xamarin.Forms: VisualElement and View. They keep the values that the app sets and reads (visibility,
// enabled state, colours, sizes, options, gestures, style); nothing is drawn. Width and Height follow the requests.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement, IResourcesProvider
    {
        // Reads "true"/"false" (any case) for IsVisible, as a setter written in code does.
        public class VisibilityConverter : TypeConverter
        {
            public override object ConvertFromInvariantString(string value) => bool.Parse(value.Trim());
        }

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// No coercion here: any Opacity is stored as given, whereas Xamarin.Forms clamps it to the
        /// range 0 to 1, so 1.5 reads back as 1 there but as 1.5 here.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
        /// <summary>
        /// Changing a size request does not invalidate measurement here as it does in
        /// Xamarin.Forms; see OnPropertyChanged below for what happens instead.
        /// </summary>
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
        /// <summary>
        /// Only the new style is applied when Style changes, since the old value is ignored: the
        /// old style's setters stay in effect and its triggers and behaviors stay attached, whereas
        /// Xamarin.Forms unapplies the old style first.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyle((Style)n));
        /// <summary>
        /// An ordinary settable property here, whereas in Xamarin.Forms IsFocused is a read-only
        /// bindable property that only the framework sets.
        /// </summary>
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        readonly HashSet<BindableProperty> styled = new HashSet<BindableProperty>();
        ResourceDictionary resources;
        IList<string> styleClass;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && CommandCanExecute; set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        // False while the control's Command cannot execute: the control is then disabled.
        internal bool CommandCanExecute
        {
            get => commandCanExecute;
            set
            {
                if (commandCanExecute == value) return;
                commandCanExecute = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        bool commandCanExecute = true;

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width => WidthRequest;
        public double Height => HeightRequest;
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> StyleClass
        {
            get => styleClass ?? (styleClass = new List<string>());
            set
            {
                styleClass = value;
                ApplyClassStyles();
            }
        }

        // XAML's short name for StyleClass.
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> @class { get => StyleClass; set => StyleClass = value; }


        public IList<Behavior> Behaviors { get; } = new AttachedCollection<Behavior>();
        public IList<TriggerBase> Triggers { get; } = new AttachedCollection<TriggerBase>();

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set
            {
                resources = value;
                RefreshDynamicResources();
            }
        }

        bool IResourcesProvider.IsResourcesCreated => resources != null;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;
        public event EventHandler MeasureInvalidated;

        public VisualElement()
        {
            ((AttachedCollection<Behavior>)Behaviors).Owner = this;
            ((AttachedCollection<TriggerBase>)Triggers).Owner = this;
        }

        /// <summary>
        /// Focus succeeds at once in this stub, setting IsFocused and raising Focused directly,
        /// whereas Xamarin.Forms sends a focus request to the platform and returns whether the
        /// element got focus.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// Clears focus directly, without the platform request that Xamarin.Forms makes.
        /// </summary>
        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>
        /// Constraints and flags are ignored: the size is the requests with the -1 defaults raised
        /// to 0, so WidthRequest 120 and HeightRequest -1 give 120 by 0, whereas Xamarin.Forms
        /// measures the content and the platform control.
        /// </summary>
        public virtual SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
            => new SizeRequest(new Size(Math.Max(0, WidthRequest), Math.Max(0, HeightRequest)));

        /// <summary>
        /// Only the position is taken from bounds, and Width and Height keep following the
        /// requests; SizeChanged is raised on every call, whereas Xamarin.Forms stores the full
        /// bounds and raises SizeChanged only when the size changes.
        /// </summary>
        public void Layout(Rectangle bounds)
        {
            X = bounds.X;
            Y = bounds.Y;
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        protected virtual void OnChildrenReordered()
        {
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null) return;
            if (Style == null) ApplyImplicitStyle();
            ApplyClassStyles();
            StyleSheets.StyleSheet.Apply(this);
            RefreshDynamicResources();
        }

        void ApplyImplicitStyle()
        {
            for (var type = GetType(); type != null && type != typeof(Element); type = type.BaseType)
                if (TryGetResource(type.FullName, out var found) && found is Style style && (type == GetType() || style.ApplyToDerivedTypes))
                {
                    ApplyStyle(style);
                    return;
                }
        }

        void ApplyClassStyles()
        {
            if (styleClass == null) return;
            foreach (var name in styleClass)
                if (TryGetResource(Style.StyleClassPrefix + name, out var found) && found is Style style && style.TargetType.IsInstanceOfType(this))
                    ApplyStyle(style);
        }

        // A style's values stand below the element's own: a property that the element set itself keeps its value.
        void ApplyStyle(Style style)
        {
            if (style == null) return;
            foreach (var setter in style.AllSetters(this))
            {
                if (setter.Property == null || (IsSet(setter.Property) && !styled.Contains(setter.Property))) continue;
                var target = setter.TargetName == null ? this : FindByName(setter.TargetName) as BindableObject;
                if (target == null) continue;
                if (setter.Value is BindingBase binding) target.SetBinding(setter.Property, binding);
                else if (setter.Value is Internals.DynamicResource dynamic && target is Element element) element.SetDynamicResource(setter.Property, dynamic.Key);
                else target.SetValue(setter.Property, setter.Value);
                styled.Add(setter.Property);
            }
            foreach (var trigger in style.Triggers) if (!Triggers.Contains(trigger)) Triggers.Add(trigger);
            foreach (var behavior in style.Behaviors) if (!Behaviors.Contains(behavior)) Behaviors.Add(behavior);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(WidthRequest) || propertyName == nameof(HeightRequest))
            {
                // OnSizeAllocated runs here whenever a request changes, with the requests as the
                // size, whereas in Xamarin.Forms it runs when layout allocates a size.
                OnSizeAllocated(Width, Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Behaviors and triggers are attached to the element they are added to.
        sealed class AttachedCollection<T> : ObservableCollection<T> where T : BindableObject, IAttachedObject
        {
            public VisualElement Owner;

            protected override void InsertItem(int index, T item)
            {
                base.InsertItem(index, item);
                item.AttachTo(Owner);
            }

            protected override void RemoveItem(int index)
            {
                var item = this[index];
                base.RemoveItem(index);
                item.DetachFrom(Owner);
            }
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly ObservableCollection<IGestureRecognizer> gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            gestureRecognizers.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (var g in e.NewItems.OfType<Element>()) AddLogicalChild(g);
                if (e.OldItems != null) foreach (var g in e.OldItems.OfType<Element>()) RemoveLogicalChild(g);
            };
        }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers;
    }

    // Animations end at once: the values they aim at are set and the task is done.
    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(true);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(true);
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Task.FromResult(true);
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            return Task.FromResult(true);
        }
    }

    public class Easing
    {
        readonly Func<double, double> function;
        public Easing(Func<double, double> easingFunc) => function = easingFunc;
        public double Ease(double v) => function(v);
        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI / 2));
    }
}

namespace Xamarin.Forms
{
    // Visual states: the app imports the class (using static) and uses none of its members.
    public static class VisualStateManager
    {
    }
}
