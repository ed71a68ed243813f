/*
 * Adds a loading overlay to content pages. PreloaderInit must run once the page has content: it
 * wraps that content in an AbsoluteLayout with a hidden overlay on top, stored under the page's
 * Id. PreloaderShow and PreloaderHide find the overlay by that Id and do nothing for pages never
 * initialized. Show and Hide do their UI work on the main thread, and Show can start a one-second
 * countdown that hides the overlay at zero.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

public static class ContentPreloader
{
    private static Dictionary<Guid, PreloaderControl> PreloaderControlsList = new Dictionary<Guid, PreloaderControl>();

    public static void PreloaderInit(this ContentPage iPage)
    {
        if (iPage != null && iPage.Content != null)
        {
            // A second call for the same page is ignored, so content assigned later is not wrapped
            // again.
            if (!PreloaderControlsList.ContainsKey(iPage.Id))
                PreloaderControlsList.Add(iPage.Id, new PreloaderControl(iPage));
        }
    }

    public static void PreloaderShow(this ContentPage iPage, string sTitle)
    {
        PreloaderShow(iPage, sTitle, string.Empty, true, 0);
    }

    public static void PreloaderShow(this ContentPage iPage, string sTitle, string sDescription)
    {
        PreloaderShow(iPage, sTitle, sDescription, true, 0);
    }

    public static void PreloaderShow(this ContentPage iPage, string sTitle, string sDescription, bool bShowIndicator, int iAutoHideTime)
    {
        if (PreloaderControlsList.ContainsKey(iPage.Id))
            PreloaderControlsList[iPage.Id].Show(sTitle, sDescription, bShowIndicator, iAutoHideTime);
    }

    public static void PreloaderHide(this ContentPage iPage)
    {
        if (PreloaderControlsList.ContainsKey(iPage.Id))
            PreloaderControlsList[iPage.Id].Hide();
    }

    private class PreloaderControl
    {
        public AbsoluteLayout PreloaderWrapper { get; set; }
        public Label Title { get; set; }
        public Label Description { get; set; }
        public Label AutoHideInfo { get; set; }
        public ActivityIndicator Indicator { get; set; }
        int AutoHideTime = 0;
        DateTime AutoHideTimeSession = DateTime.Now;

        /// <summary>
        /// Both the old content and the overlay get proportional bounds covering the whole wrapper.
        /// The overlay is added second, so it draws above the content and takes its touches while
        /// visible. The PreloaderTitle and PreloaderIndicator entries must exist in the application
        /// resources.
        /// </summary>
        public PreloaderControl(ContentPage iPage)
        {
            PreloaderWrapper = new AbsoluteLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromRgba(255f, 255f, 255f, 0.8),
            };

            AbsoluteLayout.SetLayoutFlags(PreloaderWrapper, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(PreloaderWrapper, new Rectangle(0f, 0f, 1f, 1f));

            var ToBorder = new StackLayout
            {
                Margin = new Thickness(5)
            };
            AbsoluteLayout.SetLayoutFlags(ToBorder, AbsoluteLayoutFlags.PositionProportional);
            // Centers the text and indicator box and sizes it to its contents.
            AbsoluteLayout.SetLayoutBounds(ToBorder, new Rectangle(0.5f, 0.5f, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            Title = new Label
            {
                TextColor = (Color)Application.Current.Resources["PreloaderTitle"],
                FontSize = 20,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            Description = new Label
            {
                TextColor = Color.Gray,
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            AutoHideInfo = new Label
            {
                TextColor = Color.Black,
                IsVisible = false,
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            Indicator = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                Color = (Color)Application.Current.Resources["PreloaderIndicator"],
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center
            };

            ToBorder.Children.Add(Title);
            ToBorder.Children.Add(Description);
            ToBorder.Children.Add(AutoHideInfo);
            ToBorder.Children.Add(Indicator);

            PreloaderWrapper.Children.Add(ToBorder);


            AbsoluteLayout.SetLayoutFlags(iPage.Content, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(iPage.Content, new Rectangle(0f, 0f, 1f, 1f));

            var MainWrapper = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            MainWrapper.Children.Add(iPage.Content);
            MainWrapper.Children.Add(PreloaderWrapper);

            iPage.Content = MainWrapper;
        }

        public void Hide()
        {
            ThreadHelper.RunOnMainThread(() => {
                if (PreloaderWrapper.IsVisible)
                    PreloaderWrapper.IsVisible = false;
            });
        }

        public void Show(string sTitle, string sDescription, bool bShowIndicator, int iAutoHideTime)
        {
            ThreadHelper.RunOnMainThread(() => {
                Title.Text = sTitle;
                Title.IsVisible = !string.IsNullOrEmpty(Title.Text);

                Description.Text = sDescription;
                Description.IsVisible = !string.IsNullOrEmpty(Description.Text);

                Indicator.IsVisible = bShowIndicator;

                // Removing old tap handlers keeps a previous countdown's tap-to-hide off a call
                // without auto-hide; such an overlay stays up until PreloaderHide.
                PreloaderWrapper.GestureRecognizers.Clear();

                DateTime dHideCurrentSession = DateTime.Now;
                // Each call stamps a new session; an older timer sees the changed stamp on its
                // next tick and stops, so only the latest countdown runs.
                AutoHideTimeSession = dHideCurrentSession;
                AutoHideInfo.Text = string.Empty;
                AutoHideInfo.IsVisible = false;

                if (iAutoHideTime > 0)
                {
                    AutoHideTime = iAutoHideTime;
                    AutoHideInfo.IsVisible = true;

                    void _title() {
                        AutoHideInfo.Text = $"Pokračovať ({AutoHideTime.ToString()})";
                    }

                    void _hide() {
                        Hide();
                    }

                    _title();

                    // Example with 3: the label shows 3, then 2, 1 and 0 a second apart, the
                    // overlay hides at 0 and returning false stops the timer. A tap hides early
                    // without changing the session, so the countdown continues and its final Hide
                    // finds the overlay already hidden.
                    Device.StartTimer(TimeSpan.FromSeconds(1d), () => {
                        if (AutoHideTimeSession != dHideCurrentSession)
                            return false;

                        AutoHideTime--;
                        _title();

                        if (AutoHideTime <= 0)
                            ThreadHelper.RunOnMainThread(_hide);

                        return (AutoHideTime > 0);
                    });

                    // Only a countdown overlay can be dismissed by tapping.
                    var ev = new TapGestureRecognizer();
                    ev.Tapped += (sender, e) => _hide();
                    PreloaderWrapper.GestureRecognizers.Add(ev);
                }

                PreloaderWrapper.IsVisible = true;
            });
        }
    }
}
