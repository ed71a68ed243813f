// Stand-in for Xamarin.Forms: layouts that hold their children (StackLayout, Grid, FlexLayout, AbsoluteLayout, ScrollView, ContentView, Frame, BindableLayout).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Layouts in this stub only hold their children and property values; they never measure or
    /// arrange anything, whereas Xamarin.Forms positions children in a layout pass.
    /// </summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public bool IsClippedToBounds { get { return (bool)GetValue(IsClippedToBoundsProperty); } set { SetValue(IsClippedToBoundsProperty, value); } }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> _children;

        protected Layout()
        {
            _children = new ElementCollection<T>(this);
        }

        public IList<T> Children => _children;

        public override IEnumerable<Element> LogicalChildren => _children.Cast<Element>().Concat(base.LogicalChildren);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);

        public StackOrientation Orientation { get { return (StackOrientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double Spacing { get { return (double)GetValue(SpacingProperty); } set { SetValue(SpacingProperty, value); } }
    }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(FlexDirection), typeof(FlexLayout), FlexDirection.Row);
        public static readonly BindableProperty WrapProperty = BindableProperty.Create(nameof(Wrap), typeof(FlexWrap), typeof(FlexLayout), FlexWrap.NoWrap);
        public static readonly BindableProperty JustifyContentProperty = BindableProperty.Create(nameof(JustifyContent), typeof(FlexJustify), typeof(FlexLayout), FlexJustify.Start);
        public static readonly BindableProperty AlignContentProperty = BindableProperty.Create(nameof(AlignContent), typeof(FlexAlignContent), typeof(FlexLayout), FlexAlignContent.Stretch);
        public static readonly BindableProperty AlignItemsProperty = BindableProperty.Create(nameof(AlignItems), typeof(FlexAlignItems), typeof(FlexLayout), FlexAlignItems.Stretch);

        public FlexDirection Direction { get { return (FlexDirection)GetValue(DirectionProperty); } set { SetValue(DirectionProperty, value); } }
        public FlexWrap Wrap { get { return (FlexWrap)GetValue(WrapProperty); } set { SetValue(WrapProperty, value); } }
        public FlexJustify JustifyContent { get { return (FlexJustify)GetValue(JustifyContentProperty); } set { SetValue(JustifyContentProperty, value); } }
        public FlexAlignContent AlignContent { get { return (FlexAlignContent)GetValue(AlignContentProperty); } set { SetValue(AlignContentProperty, value); } }
        public FlexAlignItems AlignItems { get { return (FlexAlignItems)GetValue(AlignItemsProperty); } set { SetValue(AlignItemsProperty, value); } }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;

        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static Rectangle GetLayoutBounds(BindableObject bindable) { return (Rectangle)bindable.GetValue(LayoutBoundsProperty); }
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) { bindable.SetValue(LayoutBoundsProperty, bounds); }
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) { return (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty); }
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) { bindable.SetValue(LayoutFlagsProperty, flags); }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : BindableObject
    {
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        sealed class GridList : IGridList<View>
        {
            readonly IList<View> _inner;

            public GridList(IList<View> inner)
            {
                _inner = inner;
            }

            /// <summary>
            /// Negative indices pass through here, and any RowSpan or ColumnSpan already on the
            /// view is kept. Xamarin.Forms throws ArgumentOutOfRangeException for a negative left
            /// or top and adds the view with both spans set to one.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                _inner.Add(view);
            }

            /// <summary>
            /// Bad bounds are clamped instead of rejected: with left 2 and right 2 the column span
            /// becomes Math.Max(1, 0) = 1, and negative indices are accepted. Xamarin.Forms throws
            /// ArgumentOutOfRangeException when left or top is negative, when right is not above
            /// left, or when bottom is not above top.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetColumnSpan(view, Math.Max(1, right - left));
                SetRow(view, top);
                SetRowSpan(view, Math.Max(1, bottom - top));
                _inner.Add(view);
            }

            public View this[int index] { get { return _inner[index]; } set { _inner[index] = value; } }
            public int Count => _inner.Count;
            public bool IsReadOnly => false;
            public void Add(View item) { _inner.Add(item); }
            public void Clear() { _inner.Clear(); }
            public bool Contains(View item) { return _inner.Contains(item); }
            public void CopyTo(View[] array, int arrayIndex) { _inner.CopyTo(array, arrayIndex); }
            public IEnumerator<View> GetEnumerator() { return _inner.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return _inner.GetEnumerator(); }
            public int IndexOf(View item) { return _inner.IndexOf(item); }
            public void Insert(int index, View item) { _inner.Insert(index, item); }
            public bool Remove(View item) { return _inner.Remove(item); }
            public void RemoveAt(int index) { _inner.RemoveAt(index); }
        }

        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        readonly GridList _gridChildren;

        public Grid()
        {
            _gridChildren = new GridList(base.Children);
        }

        public new IGridList<View> Children => _gridChildren;

        public RowDefinitionCollection RowDefinitions { get { return (RowDefinitionCollection)GetValue(RowDefinitionsProperty); } set { SetValue(RowDefinitionsProperty, value); } }
        public ColumnDefinitionCollection ColumnDefinitions { get { return (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); } set { SetValue(ColumnDefinitionsProperty, value); } }
        public double RowSpacing { get { return (double)GetValue(RowSpacingProperty); } set { SetValue(RowSpacingProperty, value); } }
        public double ColumnSpacing { get { return (double)GetValue(ColumnSpacingProperty); } set { SetValue(ColumnSpacingProperty, value); } }

        public static int GetRow(BindableObject bindable) { return (int)bindable.GetValue(RowProperty); }
        public static void SetRow(BindableObject bindable, int value) { bindable.SetValue(RowProperty, value); }
        public static int GetColumn(BindableObject bindable) { return (int)bindable.GetValue(ColumnProperty); }
        public static void SetColumn(BindableObject bindable, int value) { bindable.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(BindableObject bindable) { return (int)bindable.GetValue(RowSpanProperty); }
        public static void SetRowSpan(BindableObject bindable, int value) { bindable.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(BindableObject bindable) { return (int)bindable.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(BindableObject bindable, int value) { bindable.SetValue(ColumnSpanProperty, value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => ContentView.SwapChild((Element)b, o as Element, n as Element));
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public ScrollOrientation Orientation { get { return (ScrollOrientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        public override IEnumerable<Element> LogicalChildren => (Content == null ? Enumerable.Empty<Element>() : new Element[] { Content }).Concat(base.LogicalChildren);
    }

    public class TemplatedView : Layout
    {
    }

    [ContentProperty("Content")]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => SwapChild((Element)b, o as Element, n as Element));

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        public override IEnumerable<Element> LogicalChildren => (Content == null ? Enumerable.Empty<Element>() : new Element[] { Content }).Concat(base.LogicalChildren);

        internal static void SwapChild(Element owner, Element oldChild, Element newChild)
        {
            owner.Release(oldChild);
            owner.Adopt(newChild);
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

        public float CornerRadius { get { return (float)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Color BorderColor { get { return (Color)GetValue(BorderColorProperty); } set { SetValue(BorderColorProperty, value); } }
        public bool HasShadow { get { return (bool)GetValue(HasShadowProperty); } set { SetValue(HasShadowProperty, value); } }
    }

    /// <summary>Attached ItemsSource/ItemTemplate: the layout's Children are made from the template, one per item.</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => OnItemsSourceChanged(b, o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b));
        static readonly BindableProperty ObserverProperty = BindableProperty.CreateAttached("Observer", typeof(NotifyCollectionChangedEventHandler), typeof(BindableLayout), null);

        public static IEnumerable GetItemsSource(BindableObject b) { return (IEnumerable)b.GetValue(ItemsSourceProperty); }
        public static void SetItemsSource(BindableObject b, IEnumerable value) { b.SetValue(ItemsSourceProperty, value); }
        public static DataTemplate GetItemTemplate(BindableObject b) { return (DataTemplate)b.GetValue(ItemTemplateProperty); }
        public static void SetItemTemplate(BindableObject b, DataTemplate value) { b.SetValue(ItemTemplateProperty, value); }

        static void OnItemsSourceChanged(BindableObject b, IEnumerable oldSource, IEnumerable newSource)
        {
            NotifyCollectionChangedEventHandler handler = (NotifyCollectionChangedEventHandler)b.GetValue(ObserverProperty);
            if (handler == null)
            {
                handler = (s, e) => Rebuild(b);
                b.SetValue(ObserverProperty, handler);
            }
            if (oldSource is INotifyCollectionChanged oldNcc)
                oldNcc.CollectionChanged -= handler;
            if (newSource is INotifyCollectionChanged newNcc)
                newNcc.CollectionChanged += handler;
            Rebuild(b);
        }

        /// <summary>
        /// Any change to the source, including a single add or remove, clears and recreates every
        /// child view here. Views made earlier are therefore replaced, while Xamarin.Forms applies
        /// adds, removes and moves item by item.
        /// </summary>
        static void Rebuild(BindableObject b)
        {
            Layout<View> layout = b as Layout<View>;
            if (layout == null)
                return;
            IEnumerable items = GetItemsSource(b);
            layout.Children.Clear();
            if (items == null)
                return;
            DataTemplate template = GetItemTemplate(b);
            foreach (object item in items)
            {
                View view = (template?.CreateContent() as View) ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                layout.Children.Add(view);
            }
        }
    }
}
