namespace Titan.Views
{
    using Modules;
    using SignaturePad.Forms;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ZXing.Mobile;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageIncome : ContentPage
    {
        #region VARS

        private int Id_StockKind;
        private int Id_Customer;
        private int Id_CustomerExternalJob;
        private int Id_PersonReception;
        private string PersonReception;
        private bool AutoAdd;
        private bool IsSigned;
        private Template Template;
        #endregion VARS

        #region CONTROLS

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

        #region PAGE

        /// <summary>
        /// Page
        /// /// </summary>
        /// 
        public PageIncome(int Id_Customer)
        {
            InitializeComponent();

            this.Id_Customer = Id_Customer;

            Components();
        }

        #endregion PAGE

        #region LAYOUT

        /// <summary>
        /// /// Page layout
        /// /// </summary>
        private void InitializeComponent()
        {
            this.Title = "Nová príjemka";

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

            TxCompanyName = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, IsEnabled = false };
            TxCompanyName.Focused += TxCompanyName_Focused;
            TxCompanyName.Unfocused += TxCompanyName_Unfocused;

            BtnCompanyFind = CreateSearchButton();
            BtnCompanyFind.Clicked += BtnCompanyFind_Clicked;

            LblJob = new Label { Text = "Zákazka" };

            TxJobName = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, IsEnabled = false };

            BtnJobFind = CreateSearchButton();
            BtnJobFind.Clicked += BtnJobFind_Clicked;

            SlJob = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { TxJobName, BtnJobFind }
            };

            LblStock = new Label { Text = "Sklad" };
            PckStock = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };

            LblKind = new Label { Text = "Druh pohybu" };
            PckKind = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand };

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

            var ItemsHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { CreateSectionLabel("Položky"), BtnItemRefresh, BtnItemAdd }
            };

            LblOpenItem = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.Black,
                Text = "Otvoriť okno položky"
            };

            SwOpenItem = new Switch { HorizontalOptions = LayoutOptions.End };
            SwOpenItem.SetBinding(Switch.IsToggledProperty, "InputDeviceUseUsbDeviceAsBarcodeReader");

            var OpenItem = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { LblOpenItem, SwOpenItem }
            };

            LvItems = new ListView
            {
                HeightRequest = 0,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0)
            };
            //
            // ITEMS //

            // SUMMARY \\
            //
            LblSummaryQuantity = new Label { Text = "Celkový počet MJ / položiek" };
            TxSummaryQuantity = CreateSummaryEntry();
            TxSummaryCount = CreateSummaryEntry();

            LblSummaryPrice = new Label { Text = "Celkom v skladových cenách (bez / s DPH)" };
            TxSummaryPrice = CreateSummaryEntry();
            TxSummaryPriceWithVAT = CreateSummaryEntry();

            LblSummaryPriceSale = new Label { Text = "Celkom v predajných cenách (bez / s DPH)" };
            TxSummaryPriceSale = CreateSummaryEntry();
            TxSummaryPriceSaleWithVAT = CreateSummaryEntry();
            TxSummaryPriceSaleWithVAT.FontAttributes = FontAttributes.Bold;
            TxSummaryPriceSaleWithVAT.TextColor = Color.Red;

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

            GrSummary.Children.Add(CreateCell(LblSummaryQuantity), 0, 2, 0, 1);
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
            LblFiles.IsVisible = false;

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
            AbsoluteLayout.SetLayoutFlags(StateContent, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(StateContent, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            AlState = new AbsoluteLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#DD000000"),
                Children = { StateContent }
            };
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

        private static StackLayout CreateCell(View Content)
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { Content }
            };
        }

        #endregion LAYOUT

        #region COMPONENTS

        /// <summary>
        /// /// Components
        /// /// </summary>
        public void Components()
        {
            if (this.Id_Customer > 0)
                this.Customer_Fill(this.Id_Customer);

            if (global::Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android)
                BtnCreateSign.IconImageSource = "img_edit_white.png";
            else
            {
                BtnCreateSign.Text = "";
                BtnCreateSign.IconImageSource = "img_edit.png";
            }

            this.PckStock_Fill();
            this.PckKind_Fill();

            this.ToolbarItems.Clear();
            this.ToolbarItems_Fill();
        }

        #endregion COMPONENTS

        #region HARDWARE EVENTS

        /// <summary>
        /// /// Hardware device events
        /// /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.BtnCancel_Clicked(null,null);

            return true;
        }

        #endregion HARDWARE EVENTS

        #region POPULATE

        /// <summary>
        /// Populate / Fill
        /// </summary>
        /// 
        void Customer_Fill(int? Id_Customer)
        {
            var model = CRUDModel.Find<Customer>((int)Id_Customer);

            this.TxCompanyName.Text = model.CompanyName;

            TxJobName.Text = null;
            Id_CustomerExternalJob = 0;

            SlJob.IsVisible = (model.Id > 0 ? true : false);

            return;
        }

        private void CustomerExternalJob_Fill(int Id_CustomerExternalJob)
        {
            var model = CRUDModel.Find<CustomerExternalJob>((int)Id_CustomerExternalJob);

            TxJobName.Text = model.Name;

            return;
        }

        /// </summary>
        /// Stock pickers filling
        void PckStock_Fill()
        {
            if (!App.OptionItemScanningUseLastLoadedStock)
                this.PckStock.ItemsSource = App.AppStocks;
            else
            {
                if (App.PageStockList == null)
                {
                    MessageBox.Alert(global::Titan.Resources.Strings.Common.UnableToIdentifyDataSource);

                    this.ChPageToBack();
                    return;
                }

                this.PckStock.ItemsSource = App.PageStockList.AppStocksFilteredBySettings;
            }

            this.PckStock.SelectedIndex = App.DEFAULT_STOCK_STOCK - 1;

            return;
        }

        /// </summary>
        /// Nomenclature kind pickers filling
        void PckKind_Fill()
        {
            if (!App.OptionItemScanningUseLastLoadedItem)
                this.PckKind.ItemsSource = App.AppKinds;
            else
            {
                if (App.PageStockList != null)
                    this.PckKind.ItemsSource = App.PageStockList.AppKindsFilteredBySettings;

                if (App.PageNomenclature != null)
                    this.PckKind.ItemsSource = App.PageNomenclature.AppKindsFilteredBySettings;

                if (App.PageNomenclature == null && App.PageStockList == null)
                {
                    MessageBox.Alert(global::Titan.Resources.Strings.Common.UnableToIdentifyDataSource);

                    this.ChPageToBack();
                    return;
                }
            }

            this.PckKind.SelectedIndex = App.DEFAULT_STOCK_ITEM_KIND - 1;
        }

        #endregion POPULATE

        #region BUTTON EVENTS

        /// <summary>
        /// /// Bind button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnCreateSign_Clicked(object sender, EventArgs e)
        {
            this.AlState.IsVisible = true;

            try
            {
                // CREATE SIGN DIALOG \\
                //
                var Dialog = new SignPage();

                Dialog.Caption = "Podpíšte sa prosím do ohraničeného priestoru. Podpis je vyžadovaný.";
                Dialog.CaptionTextColor = Color.Black;
                Dialog.BackgroundColor = Color.White;
                Dialog.SignatureLineColor = Color.Black;
                Dialog.StrokeColor = Color.Black;
                Dialog.StrokeWidth = 2;
                //
                // CREATE SIGN DIALOG //
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        /// Bind button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnReadBarcode_Clicked(object sender, EventArgs e)
        {
            this.AlState.IsVisible = true;

            try
            {
                var Barcode = App.ZXing.Scan();
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        /// <summary>
        /// /// Find **Company** button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void BtnCompanyFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.AlState.IsVisible = true;

                var Page = new PageCustomerFind();

                Page.Finded += (args, ev) =>
                {
                    if (ev.Id == 0)
                        return;

                    this.Id_Customer = ev.Id;

                    this.Customer_Fill(this.Id_Customer);
                };

                await Application.Current.MainPage.Navigation.PushAsync(Page, true);
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        /// <summary>
        /// /// Find **Job** button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void BtnJobFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.AlState.IsVisible = true;

                var Page = new PageCustomerExternalJobFind(this.Id_Customer ,this.TxJobName.Text);

                Page.Finded += async (args, ev) =>
                {
                    if (ev.Id == 0)
                        return;

                    this.Id_CustomerExternalJob = ev.Id;

                    this.AlState.IsVisible = true;

                    this.CustomerExternalJob_Fill(ev.Id);

                    this.AlState.IsVisible = false;
                };

                await Application.Current.MainPage.Navigation.PushAsync(Page, true);
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        /// <summary>
        /// /// Refresh item nomenclatures button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnItemRefresh_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.AlState.IsVisible = true;

                if (!this.ItemGetValidated())
                    return;
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        /// <summary>
        /// /// Add item button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnItemAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.AlState.IsVisible = true;

                if (!this.ItemGetValidated())
                    return;

                this.ItemAdd();
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        /// <summary>
        /// /// Save button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.AlState.IsVisible = true;

                CRUDModel.SQLiteConnection = App.CRUDModel.DbConnection_Create();

                var DuplicityTestModel = CRUDModel.Find<StockItemMove_Header>(x => x.ExternalDocumentNumber == this.TxNumber.Text);

                foreach (Template Item in App.DownloadedDataSets)
                    if (Item.Code == "SKLPRIJEMKA")
                        this.Template = Item;

                if (this.Template == null)
                {
                    MessageBox.Alert(String.Format(Resources.Strings.Common.TransferNotSupported, "SKLPRIJEMKA"));

                    this.ChPageToBack();
                    return;
                }

                if (string.IsNullOrEmpty(this.TxCompanyName.Text))
                {
                    Debug.Write("*** [ StockItemMove ]  Odberateľ nie je zadaný!");

                    MessageBox.Alert(Resources.Strings.Section100.WarnCustomerNotFinded);

                    return;
                }

                if (global::Services.StockItemMove.Exists<StockItemMove_Header>(this.TxNumber.Text))
                {
                    Debug.Write("DUPLICITA");
                    return;
                }

                int ResultId = global::Services.StockItemMove.Save<StockItemMove_Header>(
                    // ExternalDocumentNumber
                    this.TxNumber.Text,

                    // Header
                    new StockItemMove_Header
                    {
                        DateMovement = this.DtDateCreatedForTest.Date,

                        Id_Customer = this.Id_Customer,
                        Id_CustomerExternalJob = (this.Id_CustomerExternalJob > 0 ? this.Id_CustomerExternalJob : (int?)null),
                        Id_StockKind = GlobalModel.Id_StockKindIncome,
                        Id_Stock = (int)(this.PckStock?.SelectedIndex + 1),
                        Id_Template = this.Template.Id,
                        Id_Kind = (int)(this.PckKind?.SelectedIndex + 1),

                        ExternalDocumentNumber = this.TxNumber.Text,

                        Note = ((this.TxNote.Text != "") ? this.TxNote.Text : ""),
                        Note1 = ((this.TxNote1.Text != "") ? this.TxNote1.Text : ""),
                        Note2 = ((this.TxNote2.Text != "") ? this.TxNote2.Text : ""),

                        IsInterim = true,
                        IsUploaded = false,
                        IsHandMade = (App.TemplatesSection100PaperwUnlimited.Where(x => ((int)x.Id == Template.Id)).Count() > 0 ? false : true),
                    }
                );

                // Status
                //
                var StatusActual = new PageStockLoadingStatus(ResultId);

                StatusActual.Caption = "Nová prijemka";
                StatusActual.CaptionImage = "img_add_motion.png";

                await Application.Current.MainPage.Navigation.PushAsync(StatusActual, true); 
                //
                // Status
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        /// <summary>
        /// /// Cancel button event
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.AlState.IsVisible = true;

                await App.GetRangedBackNavigationStack();

                await Application.Current.MainPage.Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);

                this.ChPageToBack();
            }
            finally
            {
                this.AlState.IsVisible = false;
            }

            return;
        }

        #endregion BUTTON EVENTS

        #region OPEN ITEM

        /// <summary>
        /// /// Item Kind (Parameter) entry focused handling
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TxCompanyName_Focused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
                TxCompanyName.Text = "";

            return;
        }

        /// <summary>
        /// /// Item Kind (Parameter) entry unfocused handling
        /// /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TxCompanyName_Unfocused(object sender, FocusEventArgs e)
        {
            if (Id_Customer > 0)
            {
                if (this.TxCompanyName.Text != "" && this.TxCompanyName.Text.Trim() != ((CRUDModel.Find<Customer>(Id_Customer)).CompanyName.Trim()))
                    this.Id_Customer = 0;
            }

            if (e.IsFocused)
                this.Customer_Fill(this.Id_Customer);

            return;
        }

        #endregion OPEN ITEM
    }
}
