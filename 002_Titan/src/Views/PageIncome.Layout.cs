/*
 * Builds the whole income page in code: two toolbar items, a header frame with customer and job
 * entries, search buttons and two pickers, an item list with refresh and add buttons, a read-only
 * summary grid, an attachments area, and save and cancel buttons. All of these are stacked in one
 * ScrollView. A hidden dark overlay with a spinner is placed above the ScrollView in a root
 * AbsoluteLayout, so showing AlState covers the form. InitializeLayout must run before any code
 * reads the control fields, because it is the only place that assigns them. The hardware back
 * button is routed to the same handler as the cancel button.
 */
namespace Titan.Views
{
    using SignaturePad.Forms;
    using System;
    using System.Linq;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ZXing.Mobile;

    public partial class PageIncome : ContentPage
    {
        #region CONTROLS

        /// <summary>
        /// All of these fields are assigned only in InitializeLayout, so they stay null until it
        /// has run.
        /// </summary>
        private ToolbarItem BtnCreateSign;
        private ToolbarItem BtnReadBarcode;
        private Label LblCustomer;
        private Entry TxCompanyName;
        private Button BtnCompanyFind;
        private Label LblJob;
        private StackLayout SlJob;
        private Entry TxJobName;
        private Button BtnJobFind;
        private Label LblStock;
        private Picker PckStock;
        private Label LblKind;
        private Picker PckKind;
        private Button BtnItemRefresh;
        private Button BtnItemAdd;
        private Label LblOpenItem;
        private Switch SwOpenItem;
        private ListView LvItems;
        private Grid GrSummary;
        private Label LblSummaryQuantity;
        private Entry TxSummaryQuantity;
        private Entry TxSummaryCount;
        private Label LblSummaryPrice;
        private Entry TxSummaryPrice;
        private Entry TxSummaryPriceWithVAT;
        private Label LblSummaryPriceSale;
        private Entry TxSummaryPriceSale;
        private Entry TxSummaryPriceSaleWithVAT;
        private Label LblFiles;
        private FlexLayout FlFiles;
        private Button BtnSave;
        private Button BtnCancel;
        private AbsoluteLayout AlState;
        private Label LblStateTitle;
        private Label LblStateDesc;

        #endregion CONTROLS

        #region LAYOUT

        /// <summary>
        /// Page layout
        /// </summary>
        private void InitializeLayout()
        {
            this.Title = "Nová príjemka";
            // The two toolbar items added below show in the navigation bar only when the page sits
            // in a NavigationPage, so the bar is switched on here.
            NavigationPage.SetHasNavigationBar(this, true);

            // TOOLBAR \\
            //
            BtnCreateSign = new ToolbarItem { Text = "Podpísať", IconImageSource = "img_edit_white.png", Order = ToolbarItemOrder.Primary, Priority = 1 };
            BtnCreateSign.Clicked += BtnCreateSign_Clicked;
            this.ToolbarItems.Add(BtnCreateSign);

            BtnReadBarcode = new ToolbarItem { Text = "Načítať čiarový kód", IconImageSource = "img_camera_white.png", Order = ToolbarItemOrder.Primary, Priority = 1 };
            BtnReadBarcode.Clicked += BtnReadBarcode_Clicked;
            this.ToolbarItems.Add(BtnReadBarcode);
            //
            // TOOLBAR //

            // HEADER \\
            //
            LblCustomer = new Label { Text = "Odberateľ" };

            // The entry starts with IsEnabled false, so the user can't type into it until code
            // sets IsEnabled true. The Focused and Unfocused handlers only matter once that
            // happens.
            TxCompanyName = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, IsEnabled = false };
            TxCompanyName.Focused += TxCompanyName_Focused;
            TxCompanyName.Unfocused += TxCompanyName_Unfocused;

            // Each call to CreateSearchButton returns a new Button, so the company and job rows
            // get separate buttons with separate Clicked handlers.
            BtnCompanyFind = CreateSearchButton();
            BtnCompanyFind.Clicked += BtnCompanyFind_Clicked;

            LblJob = new Label { Text = "Zákazka" };

            TxJobName = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, IsEnabled = false };

            BtnJobFind = CreateSearchButton();
            BtnJobFind.Clicked += BtnJobFind_Clicked;

            // The job row is kept in a field, while the matching company row is an anonymous
            // StackLayout. Only the job row can therefore be reached as a whole after layout.
            SlJob = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { TxJobName, BtnJobFind }
            };

            LblStock = new Label { Text = "Sklad" };
            PckStock = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };
            // Only the stock picker has a Focused handler. PckKind gets no event wiring here.
            PckStock.Focused += PckStock_Focused;

            LblKind = new Label { Text = "Druh pohybu" };
            PckKind = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };

            // A default ColumnDefinition has star width, so the two columns split the width in
            // half: stock on the left (column 0), kind on the right (column 1), both in the single
            // row 0.
            var PickerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                RowDefinitions = { new RowDefinition() }
            };

            PickerGrid.Children.Add(new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { LblStock, PckStock } }, 0, 0);
            PickerGrid.Children.Add(new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Children = { LblKind, PckKind } }, 1, 0);

            // The Application.Current.Resources indexer throws KeyNotFoundException for a missing
            // key. The application resources must define GroupBox, Cancel and NavigationPrimary
            // before this method runs.
            var HeaderFrame = new Frame
            {
                Margin = new Thickness(5),
                Style = (Style)Application.Current.Resources["GroupBox"],
                Content = new StackLayout
                {
                    Children =
                    {
                        LblCustomer,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children = { TxCompanyName, BtnCompanyFind }
                        },
                        LblJob,
                        SlJob,
                        PickerGrid
                    }
                }
            };
            //
            // HEADER //

            // ITEMS \\
            //
            BtnItemRefresh = CreateItemButton("img_reload.png");
            BtnItemRefresh.Clicked += BtnItemRefresh_Clicked;

            BtnItemAdd = CreateItemButton("img_add.png");
            BtnItemAdd.Clicked += BtnItemAdd_Clicked;

            // The section label has FillAndExpand, so it takes the spare width and pushes the
            // refresh and add buttons to the right end of the row.
            var ItemsHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { CreateSectionLabel("Položky"), BtnItemRefresh, BtnItemAdd }
            };

            // StartAndExpand lets the label take the free space, which keeps the switch at the
            // right edge.
            LblOpenItem = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.Black,
                Text = "Otvoriť okno položky"
            };

            SwOpenItem = new Switch { HorizontalOptions = LayoutOptions.End };
            // The path is resolved against the switch's BindingContext, which it inherits from the
            // page. IsToggled binds two-way by default, so toggling also writes back to a settable
            // source property. Without a matching property the switch just keeps its own state.
            SwOpenItem.SetBinding(Switch.IsToggledProperty, "InputDeviceUseUsbDeviceAsBarcodeReader");

            var OpenItem = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { LblOpenItem, SwOpenItem }
            };

            // HeightRequest 0 keeps the list collapsed inside the ScrollView, and it takes no
            // space until HeightRequest is changed.
            LvItems = new ListView
            {
                HeightRequest = 0,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0)
            };
            // Reuses the row template of LvCashlog so both lists render items the same way.
            // LvCashlog must already be set when this line runs, or the access throws
            // NullReferenceException.
            LvItems.ItemTemplate = LvCashlog.ItemTemplate;
            //
            // ITEMS //

            // SUMMARY \\
            //
            LblSummaryQuantity = new Label { Text = "Celkový počet MJ / položiek" };
            // Each pair of entries created here shares one grid row: the left column holds the
            // first value, the right column the second.
            TxSummaryQuantity = CreateSummaryEntry();
            TxSummaryCount = CreateSummaryEntry();

            LblSummaryPrice = new Label { Text = "Celkom v skladových cenách (bez / s DPH)" };
            TxSummaryPrice = CreateSummaryEntry();
            TxSummaryPriceWithVAT = CreateSummaryEntry();

            LblSummaryPriceSale = new Label { Text = "Celkom v predajných cenách (bez / s DPH)" };
            TxSummaryPriceSale = CreateSummaryEntry();
            TxSummaryPriceSaleWithVAT = CreateSummaryEntry();
            // These two settings override the DarkRed normal weight from CreateSummaryEntry, so
            // only this last value stands out.
            TxSummaryPriceSaleWithVAT.FontAttributes = FontAttributes.Bold;
            TxSummaryPriceSaleWithVAT.TextColor = Color.Red;

            // Rows 0, 2 and 4 are fixed 20-unit label rows. Rows 1, 3 and 5 use the default star
            // height and hold the value entries.
            GrSummary = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                RowDefinitions =
                {
                    new RowDefinition { Height = 20 },
                    new RowDefinition(),
                    new RowDefinition { Height = 20 },
                    new RowDefinition(),
                    new RowDefinition { Height = 20 },
                    new RowDefinition()
                }
            };

            // The overload is (view, left, right, top, bottom) with exclusive end bounds. So 0, 2,
            // 0, 1 spans columns 0 and 1 of row 0, and the caption runs across both value columns.
            GrSummary.Children.Add(CreateCell(LblSummaryQuantity), 0, 2, 0, 1);
            // The three-argument overload is (view, column, row): column 0, row 1 is directly
            // under the first caption.
            GrSummary.Children.Add(CreateCell(TxSummaryQuantity), 0, 1);
            GrSummary.Children.Add(CreateCell(TxSummaryCount), 1, 1);
            GrSummary.Children.Add(CreateCell(LblSummaryPrice), 0, 2, 2, 3);
            GrSummary.Children.Add(CreateCell(TxSummaryPrice), 0, 3);
            GrSummary.Children.Add(CreateCell(TxSummaryPriceWithVAT), 1, 3);
            GrSummary.Children.Add(CreateCell(LblSummaryPriceSale), 0, 2, 4, 5);
            GrSummary.Children.Add(CreateCell(TxSummaryPriceSale), 0, 5);
            GrSummary.Children.Add(CreateCell(TxSummaryPriceSaleWithVAT), 1, 5);

            var SummaryFrame = new Frame
            {
                Margin = new Thickness(5),
                Style = (Style)Application.Current.Resources["GroupBox"],
                Content = new StackLayout { Children = { GrSummary } }
            };
            //
            // SUMMARY //

            // FILES \\
            //
            LblFiles = CreateSectionLabel("Prílohy");
            // Attachment caption starts hidden, and FlFiles starts with no children, so the
            // section takes no visible space at first.
            LblFiles.IsVisible = false;

            // Wrap moves children that don't fit to a new line. SpaceAround spreads each line's
            // children with equal space around them.
            FlFiles = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.SpaceAround };
            //
            // FILES //

            // BUTTONS \\
            //
            BtnSave = new Button { Text = "Uložiť", Margin = new Thickness(5, 10, 5, 0) };
            BtnSave.Clicked += BtnSave_Clicked;

            BtnCancel = new Button
            {
                Text = "Zrušiť",
                Margin = new Thickness(5, 0, 5, 5),
                Style = (Style)Application.Current.Resources["Cancel"]
            };
            // The hardware back button also ends up in this handler, through OnBackButtonPressed.
            BtnCancel.Clicked += BtnCancel_Clicked;
            //
            // BUTTONS //

            var Scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Children =
                    {
                        HeaderFrame,
                        ItemsHeader,
                        OpenItem,
                        LvItems,
                        CreateSectionLabel("Sumár"),
                        SummaryFrame,
                        LblFiles,
                        FlFiles,
                        BtnSave,
                        BtnCancel
                    }
                }
            };
            // With the All flag, the rectangle (0, 0, 1, 1) is read as fractions of the parent:
            // the ScrollView starts at the top-left and takes 100% of the width and height.
            AbsoluteLayout.SetLayoutFlags(Scroll, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(Scroll, new Rectangle(0, 0, 1, 1));

            // STATE \\
            //
            LblStateTitle = new Label
            {
                TextColor = Color.White,
                FontSize = 25,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Čakajte prosím..."
            };

            // The description has no initial text, so only the title and spinner show until
            // LblStateDesc.Text is set.
            LblStateDesc = new Label
            {
                TextColor = Color.FromHex("#2ECC71"),
                FontSize = 12,
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var StateContent = new StackLayout
            {
                Margin = new Thickness(5),
                Children =
                {
                    LblStateTitle,
                    LblStateDesc,
                    new ActivityIndicator
                    {
                        IsEnabled = true,
                        IsRunning = true,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }
                }
            };
            // With PositionProportional, x and y of 0.5 place the auto-sized block so its centre
            // matches the overlay's centre. For example, a 200-wide block in a 400-wide overlay
            // lands at x = (400 - 200) * 0.5 = 100.
            AbsoluteLayout.SetLayoutFlags(StateContent, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(StateContent, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // Eight hex digits are read as ARGB: alpha DD (221 of 255, about 87% opaque) over
            // black. The form stays faintly visible while the overlay is shown.
            AlState = new AbsoluteLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#DD000000"),
                Children = { StateContent }
            };
            // Same full-size proportional bounds as the ScrollView, so the overlay covers exactly
            // the same area.
            AbsoluteLayout.SetLayoutFlags(AlState, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(AlState, new Rectangle(0, 0, 1, 1));
            //
            // STATE //

            this.Content = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children = { Scroll, AlState }
            };
        }

        /// <summary>
        /// Returns a 30 by 30 transparent icon button with zero padding, aligned to the end of its
        /// horizontal row.
        /// </summary>
        private static Button CreateSearchButton()
        {
            return new Button
            {
                ImageSource = "img_search.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 30,
                Padding = new Thickness(0),
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End
            };
        }

        /// <summary>
        /// Same 30 by 30 transparent icon button as the search button, but with the image passed in
        /// and a 15-unit right margin that keeps adjacent item buttons apart.
        /// </summary>
        private static Button CreateItemButton(string Image)
        {
            return new Button
            {
                ImageSource = Image,
                BackgroundColor = Color.Transparent,
                WidthRequest = 30,
                HeightRequest = 30,
                Margin = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.End
            };
        }

        /// <summary>
        /// Returns a new bold label in the NavigationPrimary colour at the platform's Large named
        /// size. The cast fails if that resource isn't a Color.
        /// </summary>
        private static Label CreateSectionLabel(string Text)
        {
            return new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["NavigationPrimary"],
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(10, 5, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Text
            };
        }

        /// <summary>
        /// Summary values are read-only, so users can't change totals the page displays. Each call
        /// returns a new entry with right-aligned dark-red text.
        /// </summary>
        private static Entry CreateSummaryEntry()
        {
            return new Entry
            {
                Keyboard = Keyboard.Numeric,
                IsReadOnly = true,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.DarkRed,
                FontSize = 15
            };
        }

        /// <summary>
        /// Wraps a view in a FillAndExpand StackLayout so every summary cell fills its grid cell
        /// horizontally.
        /// </summary>
        private static StackLayout CreateCell(View Content)
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { Content }
            };
        }

        #endregion LAYOUT

        #region HARDWARE EVENTS

        /// <summary>
        /// Hardware device events
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The cancel handler is called with null sender and null args, so it must not depend
            // on either. Returning true marks the press as handled, which stops the default page
            // pop. Any navigation is left to the handler.
            this.BtnCancel_Clicked(null,null);

            return true;
        }

        #endregion HARDWARE EVENTS
    }
}
