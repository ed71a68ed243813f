// Stand-in for Xamarin.Forms: Application, pages (ContentPage, NavigationPage, MasterDetailPage), navigation stacks, alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
    }

    // Navigation of any element: the nearest NavigationPage above it for the stack, the application for modals.
    internal sealed class NavigationProxy : INavigation
    {
        readonly Element _owner;

        public NavigationProxy(Element owner)
        {
            _owner = owner;
        }

        NavigationPage Nav
        {
            get
            {
                for (Element e = _owner; e != null; e = e.Parent)
                    if (e is NavigationPage np)
                        return np;
                return null;
            }
        }

        NavigationPage RequireNav
        {
            get
            {
                NavigationPage np = Nav;
                if (np == null)
                    throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
                return np;
            }
        }

        static Application App
        {
            get
            {
                Application app = Application.Current;
                if (app == null)
                    throw new InvalidOperationException("There is no Application.Current");
                return app;
            }
        }

        public IReadOnlyList<Page> NavigationStack => Nav?.Stack.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => Application.Current?.Modals.ToList() ?? new List<Page>();
        public Task PushAsync(Page page) { return PushAsync(page, true); }
        public Task PushAsync(Page page, bool animated) { return RequireNav.PushAsync(page, animated); }
        public Task<Page> PopAsync() { return PopAsync(true); }
        public Task<Page> PopAsync(bool animated) { return RequireNav.PopAsync(animated); }
        public Task PopToRootAsync() { return PopToRootAsync(true); }
        public Task PopToRootAsync(bool animated) { return RequireNav.PopToRootAsync(animated); }
        public Task PushModalAsync(Page page) { return PushModalAsync(page, true); }
        /// <summary>
        /// The animated flag has no effect: the page is pushed and gets Appearing before the
        /// returned task, which is already complete, whereas Xamarin.Forms completes the task after
        /// the platform has shown the modal page.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { App.PushModal(page); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() { return PopModalAsync(true); }
        public Task<Page> PopModalAsync(bool animated)
        {
            try
            {
                return Task.FromResult(App.PopModal());
            }
            catch (Exception ex)
            {
                return Task.FromException<Page>(ex);
            }
        }
        public void InsertPageBefore(Page page, Page before) { RequireNav.InsertPageBefore(page, before); }
        public void RemovePage(Page page) { RequireNav.RemovePage(page); }
    }

    public class Application : Element
    {
        static Application s_current;

        Page _mainPage;
        ResourceDictionary _resources;
        internal readonly List<Page> Modals = new List<Page>();

        public Application()
        {
            Current = this;
        }

        public static Application Current
        {
            get { return s_current; }
            set { s_current = value; }
        }

        /// <summary>The root page; setting it closes any modal pages and raises Disappearing/Appearing.</summary>
        public Page MainPage
        {
            get { return _mainPage; }
            set
            {
                if (ReferenceEquals(_mainPage, value))
                    return;
                TopPage?.SendDisappearing();
                foreach (Page modal in Modals.ToList())
                    Release(modal);
                Modals.Clear();
                Page old = _mainPage;
                OnPropertyChanging(nameof(MainPage));
                _mainPage = value;
                Release(old);
                Adopt(value);
                OnPropertyChanged(nameof(MainPage));
                value?.SendAppearing();
            }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set
            {
                _resources = value;
                OnResourceChanged(value, null);
                RefreshResourcesInSubtree();
            }
        }

        internal override ResourceDictionary OwnResources => _resources;

        public override IEnumerable<Element> LogicalChildren => (_mainPage == null ? Enumerable.Empty<Element>() : new Element[] { _mainPage }).Concat(Modals);

        Page TopPage => Modals.Count > 0 ? Modals[Modals.Count - 1] : _mainPage;

        internal void PushModal(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            TopPage?.SendDisappearing();
            Modals.Add(page);
            Adopt(page);
            page.SendAppearing();
        }

        internal Page PopModal()
        {
            if (Modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            Page page = Modals[Modals.Count - 1];
            page.SendDisappearing();
            Modals.RemoveAt(Modals.Count - 1);
            Release(page);
            TopPage?.SendAppearing();
            return page;
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart() { OnStart(); }
        public void SendSleep() { OnSleep(); }
        public void SendResume() { OnResume(); }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        readonly ElementCollection<ToolbarItem> _toolbarItems;
        bool _hasAppeared;

        public Page()
        {
            _toolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public ImageSource IconImageSource { get { return (ImageSource)GetValue(IconImageSourceProperty); } set { SetValue(IconImageSourceProperty, value); } }
        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        /// <summary>True while the page is (part of) what the screen shows.</summary>
        internal bool IsShown => _hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public override IEnumerable<Element> LogicalChildren => _toolbarItems.Cast<Element>().Concat(base.LogicalChildren);

        // Pages shown together with this one (NavigationPage: the current page; MasterDetailPage: the detail).
        internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() { return false; }

        public void SendAppearing()
        {
            if (_hasAppeared)
                return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (Page child in ShownChildren.ToList())
                child?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!_hasAppeared)
                return;
            _hasAppeared = false;
            foreach (Page child in ShownChildren.ToList())
                child?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        /// <summary>
        /// Xamarin.Forms has the platform show a native dialog; here the alert is only added to
        /// Dialog.Open, and its task completes when code calls Answer or Cancel on that entry (or
        /// Screen.Back cancels it).
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Dialog.Show("alert", title, message, null, cancel, null, new string[0]);
        }

        /// <summary>true when the user pressed accept.</summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Dialog.Show("alert", title, message, accept, cancel, null, new string[0]).ContinueWith(t => t.Result == accept && accept != null,
                TaskContinuationOptions.ExecuteSynchronously);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return Dialog.Show("sheet", title, null, null, cancel, destruction, buttons ?? new string[0]);
        }
    }

    public class TemplatedPage : Page
    {
    }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ContentView.SwapChild((Element)b, o as Element, n as Element));

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        public override IEnumerable<Element> LogicalChildren => (Content == null ? Enumerable.Empty<Element>() : new Element[] { Content }).Concat(base.LogicalChildren);
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            PushPage(root);
        }

        public Color BarBackgroundColor { get { return (Color)GetValue(BarBackgroundColorProperty); } set { SetValue(BarBackgroundColorProperty, value); } }
        public Color BarTextColor { get { return (Color)GetValue(BarTextColorProperty); } set { SetValue(BarTextColorProperty, value); } }

        public static bool GetHasNavigationBar(BindableObject page) { return (bool)page.GetValue(HasNavigationBarProperty); }
        public static void SetHasNavigationBar(BindableObject page, bool value) { page.SetValue(HasNavigationBarProperty, value); }

        public Page CurrentPage => _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        public Page RootPage => _stack.Count > 0 ? _stack[0] : null;
        internal IReadOnlyList<Page> Stack => _stack;

        public override IEnumerable<Element> LogicalChildren => _stack.Cast<Element>().Concat(base.LogicalChildren);
        internal override IEnumerable<Page> ShownChildren => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };

        void PushPage(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("Page must not already be in the navigation stack");
            _stack.Add(page);
            Adopt(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        /// <summary>
        /// The animated flag is ignored and the stack change, Disappearing and Appearing all happen
        /// before a completed task is returned, where Xamarin.Forms completes the task only after
        /// the platform transition.
        /// </summary>
        public Task PushAsync(Page page, bool animated = true)
        {
            Page old = CurrentPage;
            bool shown = IsShown;
            if (shown)
                old?.SendDisappearing();
            PushPage(page);
            if (shown)
                page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync(bool animated = true)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            Page page = CurrentPage;
            bool shown = IsShown;
            if (shown)
                page.SendDisappearing();
            _stack.RemoveAt(_stack.Count - 1);
            Release(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (shown)
                CurrentPage.SendAppearing();
            return Task.FromResult(page);
        }

        public async Task PopToRootAsync(bool animated = true)
        {
            while (_stack.Count > 1)
                await PopAsync(animated);
        }

        /// <summary>
        /// Unlike Xamarin.Forms, which throws an ArgumentException for a page that is already in
        /// the navigation stack, this stub inserts it again without a check.
        /// </summary>
        public void InsertPageBefore(Page page, Page before)
        {
            int index = _stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be in the navigation stack");
            _stack.Insert(index, page);
            Adopt(page);
        }

        public void RemovePage(Page page)
        {
            if (ReferenceEquals(page, CurrentPage))
            {
                PopAsync(false);
                return;
            }
            if (_stack.Remove(page))
                Release(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    [ContentProperty("Detail")]
    public class FlyoutPage : Page
    {
        /// <summary>
        /// Xamarin.Forms throws an InvalidOperationException when the Master page has no Title;
        /// this stub accepts any page, including one without a title.
        /// </summary>
        public static readonly BindableProperty MasterProperty = BindableProperty.Create(nameof(Master), typeof(Page), typeof(FlyoutPage), null,
            propertyChanged: (b, o, n) => ((FlyoutPage)b).OnMasterChanged(o as Page, n as Page));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(Page), typeof(FlyoutPage), null,
            propertyChanged: (b, o, n) => ((FlyoutPage)b).OnDetailChanged(o as Page, n as Page));
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((FlyoutPage)b).OnIsPresentedChanged((bool)n));
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(FlyoutPage), MasterBehavior.Default);

        public Page Master { get { return (Page)GetValue(MasterProperty); } set { SetValue(MasterProperty, value); } }
        public Page Flyout { get { return Master; } set { Master = value; } }
        public Page Detail { get { return (Page)GetValue(DetailProperty); } set { SetValue(DetailProperty, value); } }
        public bool IsPresented { get { return (bool)GetValue(IsPresentedProperty); } set { SetValue(IsPresentedProperty, value); } }
        public MasterBehavior MasterBehavior { get { return (MasterBehavior)GetValue(MasterBehaviorProperty); } set { SetValue(MasterBehaviorProperty, value); } }

        public override IEnumerable<Element> LogicalChildren => new Element[] { Master, Detail }.Where(p => p != null).Concat(base.LogicalChildren);

        internal override IEnumerable<Page> ShownChildren => new[] { IsPresented ? Master : null, Detail }.Where(p => p != null);

        void OnMasterChanged(Page oldPage, Page newPage)
        {
            oldPage?.SendDisappearing();
            Release(oldPage);
            Adopt(newPage);
            if (IsShown && IsPresented)
                newPage?.SendAppearing();
        }

        void OnDetailChanged(Page oldPage, Page newPage)
        {
            oldPage?.SendDisappearing();
            Release(oldPage);
            Adopt(newPage);
            // As Android's renderer: the new detail appears once it is laid out, if this page is still on screen then.
            if (IsShown)
                MainLoop.Post(() => { if (IsShown && ReferenceEquals(Detail, newPage)) newPage?.SendAppearing(); });
        }

        void OnIsPresentedChanged(bool presented)
        {
            if (!IsShown)
                return;
            if (presented)
                Master?.SendAppearing();
            else
                Master?.SendDisappearing();
        }

        /// <summary>Android back: closes the open menu, else asks the detail page.</summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                IsPresented = false;
                return true;
            }
            if (Detail != null && Detail.SendBackButtonPressed())
                return true;
            return base.OnBackButtonPressed();
        }
    }

    public class MasterDetailPage : FlyoutPage
    {
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>An open alert or action sheet, waiting for the user's answer.</summary>
    public sealed class Dialog
    {
        public static readonly List<Dialog> Open = new List<Dialog>();

        readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        string _cancel;

        public string Kind { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public List<string> Buttons { get; } = new List<string>();
        public string Text { get; set; }

        internal static Task<string> Show(string kind, string title, string message, string accept, string cancel, string destruction, string[] buttons)
        {
            Dialog d = new Dialog { Kind = kind, Title = title, Message = message, _cancel = cancel };
            d.Buttons.AddRange(buttons.Where(b => b != null));
            if (destruction != null)
                d.Buttons.Add(destruction);
            if (cancel != null)
                d.Buttons.Add(cancel);
            if (accept != null)
                d.Buttons.Add(accept);
            lock (Open)
                Open.Add(d);
            return d._answer.Task;
        }

        /// <summary>Presses one of the buttons: closes the dialog and completes its task.</summary>
        public void Answer(string button)
        {
            if (button != null && !Buttons.Contains(button))
                throw new ArgumentException("The dialog has no button \"" + button + "\"");
            lock (Open)
                Open.Remove(this);
            _answer.TrySetResult(button);
        }

        /// <summary>Closes the dialog as Android's back button does (= its cancel button).</summary>
        public void Cancel()
        {
            lock (Open)
                Open.Remove(this);
            _answer.TrySetResult(_cancel);
        }
    }

    /// <summary>What the phone's screen shows and its back button.</summary>
    public static class Screen
    {
        public static Page Root => Application.Current?.MainPage;

        /// <summary>The top modal page, else MainPage, drilled through NavigationPage.CurrentPage and MasterDetailPage.Detail.</summary>
        public static Page VisiblePage()
        {
            Application app = Application.Current;
            if (app == null)
                return null;
            Page page = app.Modals.Count > 0 ? app.Modals[app.Modals.Count - 1] : app.MainPage;
            while (true)
            {
                if (page is NavigationPage np && np.CurrentPage != null)
                    page = np.CurrentPage;
                else if (page is FlyoutPage fp && fp.Detail != null)
                    page = fp.Detail;
                else
                    return page;
            }
        }

        /// <summary>Android back: closes an open dialog, else asks the top modal page (popping it when unhandled), else MainPage; false when nothing handled it.</summary>
        public static bool Back()
        {
            Dialog dialog;
            lock (Dialog.Open)
                dialog = Dialog.Open.LastOrDefault();
            if (dialog != null)
            {
                dialog.Cancel();
                return true;
            }
            Application app = Application.Current;
            if (app == null)
                return false;
            if (app.Modals.Count > 0)
            {
                Page top = app.Modals[app.Modals.Count - 1];
                if (!top.SendBackButtonPressed())
                    app.PopModal();
                return true;
            }
            return app.MainPage != null && app.MainPage.SendBackButtonPressed();
        }
    }
}
