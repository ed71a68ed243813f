/*
 * Code-behind for a page that edits an income, issue or delivery document and its items. A new
 * document starts with a negative local id, and the first OnAppearing creates its header on the
 * server. The server id then replaces the local one, and items that are not yet uploaded are sent
 * one by one. Edit loads an existing document, stores it and a backup copy locally, and refills
 * the form, item list, totals and attachments. A signature attachment locks the form through
 * bIsEditable. Form values reach iIncome through FormToClass, and all UI changes from background
 * work go through ThreadHelper.RunOnMainThread.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Titan.Services;
using Titan.Storage;
using System.Linq;
using System.Collections.Generic;
using Plugin.NFC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageIncome : ContentPage
	{
		/// <summary>
		/// Document type this page was opened with. It also sets the negative placeholder id of a
		/// new document.
		/// </summary>
		public int iIncomeType;

		/// <summary>
		/// Document being edited. Its id stays zero or negative until the server assigns one, and a
		/// positive id is what enables signing and loading attachments.
		/// </summary>
		public Database.Class.Income iIncome = new Database.Class.Income();
		/// <summary>
		/// Maps a kind id to the text shown in PckKind. FillForm uses it to select the picker entry
		/// that matches iIncome.kind.
		/// </summary>
		private Dictionary<int, String> PckKindDataSource = new Dictionary<int, String>();

        /// <summary>
        /// Backing field for bIsEditable. A page starts editable until FillFiles finds a signature
        /// attachment.
        /// </summary>
        private bool bIsEditableField = true;
        /// <summary>
        /// Lock state of the form. Setting it only acts when the value actually changes, and then
        /// updates the pickers and buttons on the main thread.
        /// </summary>
        private bool bIsEditable
        {
            get
            {
                return bIsEditableField;
            }
            set
            {
                if (value != bIsEditableField)
                {
                    bIsEditableField = value;
                    try {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            PckStock.IsEnabled = bIsEditable;
                            // The kind picker needs both an unlocked form and a document that has
                            // no server id yet, which matches the rule in FillForm.
                            PckKind.IsEnabled = bIsEditable && iIncome.id <= 0;
                            BtnItemAdd.IsEnabled = bIsEditable;
                            // Locking disables the company field, but unlocking does not re-enable
                            // it. FormDefaultCompany alone decides when that field is enabled.
                            if (!bIsEditable)
                            {
                                TxCompanyName.IsEnabled = false;
                            }
                        });
                    } catch (Exception e) { Utility.WriteError(e.ToString()); }
                }

            }
        }

        /// <summary>
        /// Builds the page for a new document of the given type. The stock picker is filled before
        /// anything reads PckStock.SelectedIndex.
        /// </summary>
        public PageIncome(int type)
        {
            try
            {
                InitializeComponent();
                InitializeLayout();

                FillStockList();

                iIncomeType = type;
                // A new document gets id = -type, so a type of 2 gives id -2. OnAppearing treats
                // any id of zero or below as not yet created on the server.
                iIncome = new Database.Class.Income()
                {
                    id = (iIncomeType * -1),
                    type = iIncomeType
                };

                FillKindList();

                FormDefaultCompany();

                // Tapping an item opens the item editor modally, passing this page so the editor
                // can work with it.
                LvItems.ItemSelected += (sender, e) =>
                {
                    if (e.SelectedItem == null) return;

                    var iItem = e.SelectedItem as Database.Class.IncomeItem;
                    // Clearing the selection lets the same row be tapped again later. The null
                    // check above ignores the event this clearing raises.
                    LvItems.SelectedItem = null;
                    if (!FormIsEditable()) return;

                    // Barcode scanning in the item editor is offered only when the selected kind
                    // is Inventory.
                    bool barcodeScanEnabled = GetKindID() == (int)PageIncomeItem.KindType.Inventory;
                    Navigation.PushModalAsync(new NavigationPage(new PageIncomeItem(iItem, this, barcodeScanEnabled)));
                };
                LoadFromLocal();

                Barcode.Changed += Barcode_OnChanged;

                

                // Tapping LblOpenItem flips the first Switch that sits in the same StackLayout, so
                // the label acts as part of the switch.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    if (s is Label && ((Label)s).Parent is StackLayout)
                    {
                        var swItem = ((StackLayout)((Label)s).Parent).Children.First(c => c is Switch);
                        if (swItem != null)
                        {
                            ((Switch)swItem).IsToggled = !((Switch)swItem).IsToggled;
                        }
                    }
                };
                LblOpenItem.GestureRecognizers.Add(tapGestureRecognizer);
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
            
        }

		/// <summary>
		/// On each appearance, creates the server header for an unsaved document, then reapplies
		/// the type-specific layout and reloads items from local storage.
		/// </summary>
		protected override void OnAppearing()
		{
            try {
                base.OnAppearing();

                if (!iIncome.saved && iIncome.id <= 0)
                {
                    // The form values are copied into iIncome before the header is sent. The
                    // number "-" is a placeholder that ChangeFormByType leaves out of the title.
                    FormToClass();
                    iIncome.number = "-";
                    PopupStateShow("Inicializácia záznamu");

                    // Server calls run on a background task. Any failure hides the busy popup and
                    // shows an alert instead of throwing.
                    Task.Factory.StartNew(() => {
                        try {
                            var apiState = new Api.ServiceClient.Income().CreateHead(iIncome.ConvertToApi(false));
                            // An unsuccessful response is turned into a plain exception, so it
                            // ends up in the generic unknown-error alert below.
                            if (!apiState.success) throw new Exception();

                            ThreadHelper.RunOnMainThread(() => {
                            // The server id is applied only if it is positive and the document was
                            // not marked saved in the meantime.
                            if (Extension.ToInt(apiState.result) > 0 && !iIncome.saved)
                            {
                                iIncome.id = Extension.ToInt(apiState.result);
                                Titan.Database.Income.Save(iIncome);

                                if (iIncome.items != null && iIncome.items.Count > 0)
                                {
                                    foreach (var iItem in iIncome.items)
                                    {
                                        // Only items without a server item id are uploaded. Each
                                        // is sent in its own copy of the header that holds just
                                        // that one item.
                                        if (iItem.id_item <= 0)
                                        {
                                            try {
                                                iItem.id_income = iIncome.id;

                                                var iIncomeBackup = iIncome.ConvertToApi(false);
                                                iIncomeBackup.items = new List<Api.Class.Income.IncomeItem>();
                                                iIncomeBackup.items.Add(iItem.ConvertToApi(iIncome.type));

                                                apiState = new Api.ServiceClient.Income().CreateItem(iIncomeBackup);
                                                if (!apiState.success) throw new Exception();

                                                if (Extension.ToInt(apiState.result) > 0)
                                                {
                                                    iItem.id_item = Extension.ToInt(apiState.result);
                                                }

                                                // The stock state is updated and the item is saved
                                                // locally even if the server returned no positive
                                                // item id.
                                                AddItemStockState(iItem);
                                                Titan.Database.IncomeItem.Save(iItem);
                                            }
                                            catch (Api.Class.ServiceException se)
                                            {
                                                Utility.ApiExceptionAlert(se);
                                            }
                                            catch (Exception e)
                                            {
                                                DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                                            }
                                        }

                                    }
                                }
                            }
                            });
                            PopupStateHide();
                        }
                        catch (Api.Class.ServiceException se)
                        {
                            PopupStateHide();
                            Utility.ApiExceptionAlert(se);
                        }
                        catch (Exception e)
                        {
                            PopupStateHide();
                            ThreadHelper.RunOnMainThread(() => DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok"));
                        }
                    });
                }

                ChangeFormByType();

                FillItems(true);
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
		}

        /// <summary>
        /// Calls SaveToLocal whenever the page leaves view. Errors are only logged.
        /// </summary>
        protected override void OnDisappearing()
		{
            try {
				base.OnDisappearing();

				SaveToLocal();
			}
			catch (Exception e)
			{
				Utility.WriteError(e.ToString());
			}
        }

        /// <summary>
        /// Shows the busy overlay. The description label is hidden when the text is null or empty,
        /// so the overlay can appear without a message.
        /// </summary>
        private void PopupStateShow(String sDesc) {
            try {
                ThreadHelper.RunOnMainThread(() =>
                {
                    LblStateDesc.IsVisible = !String.IsNullOrEmpty(sDesc);
                    LblStateDesc.Text = sDesc;
                
                    AlState.IsVisible = true;
                });
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
		}

		/// <summary>
		/// Hides the busy overlay on the main thread, so it is safe to call from the background
		/// task in OnAppearing.
		/// </summary>
		private void PopupStateHide()
		{
            try {
                ThreadHelper.RunOnMainThread(() =>
                {
                    Task.Delay(150);
                    AlState.IsVisible = false;
                });
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Sets the title and the customer label from the document type, and shows the job fields
        /// only for the types that use them.
        /// </summary>
        private void ChangeFormByType()
        {
            try {
				if (iIncome.type == (int)Database.Class.Income.IncomeType.Income)
				{
					Title = "Príjemka";
					LblCustomer.Text = "Dodávateľ";

					LblJob.IsVisible = false;
					SlJob.IsVisible = false;
				}
				if (iIncome.type == (int)Database.Class.Income.IncomeType.IncomeNegative)
				{
					Title = "Výdajka";
					LblCustomer.Text = "Odberateľ";
				}
				if (iIncome.type == (int)Database.Class.Income.IncomeType.IncomeDelivery)
				{
					Title = "Dodací list";
					LblCustomer.Text = "Odberateľ";
				}
				// The document number is added to the title only for a server document with a real
				// number. For example, id 15 with number "A7" gives "Title (A7)", while the "-"
				// placeholder is skipped.
				if (iIncome.id > 0 && !String.IsNullOrEmpty(iIncome.number) && iIncome.number != "-")
				{
					Title += " (" + iIncome.number + ")";
				}

                // Signing is only possible once the document has a server id.
                BtnCreateSign.IsEnabled = iIncome.id > 0;

                // A configured default company for issues hides the job fields whatever the type.
                if (Settings.Instance.IncomeNegativeDefaultCompanyID > 0) {
                    LblJob.IsVisible = false;
                    SlJob.IsVisible = false;
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Loads a document from the server by id. Nothing happens if the id is zero or negative,
        /// or if it equals the document already shown.
        /// </summary>
        public void Edit(int id, bool createsign) {
            try {
				if (id > 0 && id != iIncome.id)
				{
                    try {
                        var apiIncome = new Api.ServiceClient.Income().Get(id);
                        if (apiIncome != null && apiIncome.id > 0)
                        {
                            Edit(new Database.Class.Income().ConvertFromApi(apiIncome), createsign);
                        }
                        else {
                            // When the server returns nothing usable, the page is reset instead of
                            // keeping the previous document.
                            ResetLocalAndFillForm();
                        }
                    } catch (Api.Class.ServiceException se) {
                        Utility.ApiExceptionAlert(se);
                    }
                    catch (Exception e) {
                        DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                    }
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Replaces the page's document with the given one and rewrites its local copy. Existing
        /// local items for that id are deleted first, so none are left over.
        /// </summary>
        public void Edit(Database.Class.Income iIncomeToEdit, bool createsign)
        {
            try {
                
                ResetLocalAndFillForm();
                
                iIncome = iIncomeToEdit;
                Titan.Database.Income.Save(iIncome);

                Titan.Database.IncomeItem.DeleteByParent(iIncome.id);
                iIncome.items.ForEach((item) => Titan.Database.IncomeItem.Save(item));

                // For a server document, a backup copy is made by converting to the API form and
                // back. It is stored at id -(id)-2, so id 15 is kept at -17, and its items are
                // reparented to that id.
                if (iIncome.saved && iIncome.id > 0)
                {
                    var iIncomeBackup = new Database.Class.Income().ConvertFromApi(iIncome.ConvertToApi(false));
                    iIncomeBackup.id = (iIncome.id * -1) - 2;
                    Titan.Database.Income.Save(iIncomeBackup);

                    Titan.Database.IncomeItem.DeleteByParent(iIncomeBackup.id);
                    iIncomeBackup.items.ForEach((item) =>
                    {
                        item.id_income = iIncomeBackup.id;
                        Titan.Database.IncomeItem.Save(item);
                    });
                }

                // The refresh order matters: FillFiles sets the lock state, so ChangeFormByType
                // and FormDefaultCompany see the final bIsEditable.
                FillForm();
                FillItems(true);
                FillFiles();
                ChangeFormByType();
                FormDefaultCompany();

                if (createsign)
                {
                    // Starts the signing flow at once, as if the sign button had been pressed,
                    // passing null for the sender and arguments.
                    BtnCreateSign_Clicked(null, null);
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Copies iIncome into the form controls. The kind list is rebuilt first so the saved kind
        /// can be looked up.
        /// </summary>
        private void FillForm() {
            try {
                TxCompanyName.Text = iIncome.company;
                TxJobName.Text = iIncome.job;

                FillKindList();
                if (PckKindDataSource != null && PckKindDataSource.Count > 0 && iIncome != null)
                {
                    // A kind that is not in the list falls back to the first entry, so the picker
                    // never stays empty while it has entries.
                    if (PckKindDataSource.ContainsKey(iIncome.kind))
                    {
                        PckKind.SelectedItem = PckKindDataSource[iIncome.kind];
                    }
                    else
                    {
                        PckKind.SelectedItem = PckKindDataSource.First().Value;
                    }
                }
                // The kind can no longer be changed once the document exists on the server.
                PckKind.IsEnabled = iIncome.id <= 0;

                try
                {
                    // The stock is selected by its position in LocalData.StockList, which matches
                    // the picker order set by FillStockList. This happens only when there is more
                    // than one stock to choose from.
                    if (PckStock.IsVisible && LocalData.StockList.Count > 1 && iIncome.id_stock > 0)
                    {
                        int iIndex = LocalData.StockList.FindIndex(i => i.id == iIncome.id_stock);
                        if (iIndex < LocalData.StockList.Count)
                        {
                            PckStock.SelectedIndex = iIndex;
                        }
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Fills the stock picker with stock names in LocalData.StockList order and selects the
        /// first one. With an empty list the picker is left as it was.
        /// </summary>
        private void FillStockList() {
            try {
                if (LocalData.StockList.Count > 0)
                {
                    PckStock.Items.Clear();
                    LocalData.StockList.ForEach(i => {
                        PckStock.Items.Add(i.name);
                    });
                    PckStock.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the item list and the summary totals. With reload set, the items are read again
        /// from the local database by document id.
        /// </summary>
        private void FillItems(bool reload)
        {
            try {
                if (reload)
                {
                    Task.Delay(150);
                    iIncome.items = Database.IncomeItem.GetList(iIncome.id);
                }
                
                LvItems.ItemsSource = null;
                LvItems.HeightRequest = 0;

                // The totals are reset to "0" first, so a document with no items shows zeros
                // instead of the previous values.
                TxSummaryQuantity.Text = "0";
                TxSummaryCount.Text = "0";
                TxSummaryPrice.Text = "0";
                TxSummaryPriceWithVAT.Text = "0";
                TxSummaryPriceSale.Text = "0";
                TxSummaryPriceSaleWithVAT.Text = "0";

                if (Device.RuntimePlatform == Device.Android)
                {
                    Task.Delay(150);
                }

                if (iIncome.items != null && iIncome.items.Count > 0)
                {
                    // Items are listed newest-updated first. Each row is given 80 units of height
                    // plus 5 overall, so 3 items give 245.
                    LvItems.ItemsSource = iIncome.items.OrderByDescending(i => i.updated).ToList();
                    LvItems.HeightRequest = (Convert.ToDouble(iIncome.items.Count * 80d) + 5);

                    TxSummaryQuantity.Text = Math.Round(iIncome.items.Sum(item => item.quantity), 2).ToString();
                    TxSummaryCount.Text = iIncome.items.Count.ToString();
                    // The purchase total is the sum of unit price times quantity. For example, a
                    // price of 2.5 and a quantity of 4 gives 10, rounded to 4 places and shown in
                    // currency format.
                    TxSummaryPrice.Text = Math.Round(iIncome.items.Sum(item => item.price_unit * item.quantity), 4).ToString("C");
                    TxSummaryPriceWithVAT.Text = Math.Round(iIncome.items.Sum(item => {
                        try {
                            // The VAT factor is (100 + vat) / 100. For example, a unit price of
                            // 10, a quantity of 3 and 20 VAT give 30 * 1.2 = 36. An item that
                            // fails here adds zero instead of breaking the whole sum.
                            return (item.price_unit * item.quantity * ((new decimal(100) + (decimal)item.vat) / new decimal(100)));
                        } catch (Exception e)
                        {
                            Utility.WriteError(e.ToString());
                        }
                        return decimal.Zero;
                    }), 2).ToString("C");

                    // The sale totals use item.price instead of price_unit, with the same VAT
                    // factor.
                    TxSummaryPriceSale.Text = Math.Round(iIncome.items.Sum(item => item.price * item.quantity), 2).ToString("C");
                    TxSummaryPriceSaleWithVAT.Text = Math.Round(iIncome.items.Sum(item => {
                        try {
                            return (item.price * item.quantity * ((new decimal(100) + (decimal)item.vat) / new decimal(100)));
                        } catch (Exception e)
                        {
                            Utility.WriteError(e.ToString());
                        }
                        return decimal.Zero;
                    }), 2).ToString("C");

                }

                // Summary grid rows 4 and 5 collapse to zero height for the Income type and size
                // to their content for the other types.
                GrSummary.RowDefinitions[4].Height = iIncome.type == (int)Database.Class.Income.IncomeType.Income ? new GridLength(0) : new GridLength(1, GridUnitType.Auto);
                GrSummary.RowDefinitions[5].Height = iIncome.type == (int)Database.Class.Income.IncomeType.Income ? new GridLength(0) : new GridLength(1, GridUnitType.Auto);
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Loads the document's attachments from the server and shows them as tappable tiles. It
        /// also works out whether the document is signed, which sets the lock state.
        /// </summary>
        private void FillFiles() {
            try
            {
                bool bIsSigned = false;
                FlFiles.Children.Clear();
                FlFiles.IsVisible = false;
                LblFiles.IsVisible = false;

                var lstAttachments = new List<Api.Class.Attachment>();
                try {
                    // A document without a server id has no attachments, so no request is made. A
                    // failed request leaves the list empty.
                    if (iIncome.id > 0) {
                        lstAttachments = new Api.ServiceClient.Attachment().GetList(iIncome.id, (int)Api.Class.Attachment.TypeParent.Income);
                    }
                }
                catch (Api.Class.ServiceException se)
                {
                    Utility.ApiExceptionAlert(se);
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                    DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
                }

                if (lstAttachments.Count > 0)
                {
                    FlFiles.IsVisible = true;
                    LblFiles.IsVisible = true;

                    var lstPicExtensions = new List<String>() { ".jpg", ".jpeg", ".png" };
                    
                    foreach (var attachment in lstAttachments)
                    {
                        var uFileDownload = new Uri(Titan.Services.TitanFiles.GetFileURL(attachment.filename));
                        var uFileRessized = new Uri(Titan.Services.TitanFiles.GetFileURL(attachment.filename) + "?resize=" + Titan.Services.Config.ImagePreviewSize);

                        // Any attachment name containing "titan-sign-" counts as a signature and
                        // locks the form. This check runs before the tile is built, so it counts
                        // even when its preview is skipped.
                        if (attachment.filename.Contains("titan-sign-"))
                        {
                            bIsSigned = true;
                        }

                        StackLayout slImage = new StackLayout()
                        {
                            WidthRequest = 130,
                            Margin = new Thickness(0, 0, 0, 10)
                        };
                        slImage.Children.Add(new Label() { Text = attachment.name, FontSize = 11, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Start });

                        // Only the listed extensions get a resized preview image. The extension
                        // match is case-sensitive, and every other file gets a download icon.
                        if (lstPicExtensions.Contains(Path.GetExtension(attachment.filename)))
                        {
                            var imgSource = Utility.ImageSourceFromUri(uFileRessized);
                            // An image whose preview source cannot be created is left out of the
                            // tiles altogether.
                            if (imgSource == null) continue;

                            slImage.Children.Add(new Image() { 
                                VerticalOptions = LayoutOptions.StartAndExpand, 
                                HorizontalOptions = LayoutOptions.Center,
                                HeightRequest = 100,
                                WidthRequest = 100,
                                Source = imgSource
                            });
                        }
                        else {
                            slImage.Children.Add(new Image()
                            {
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                HorizontalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 30, 0, 0),
                                Source = ImageSource.FromFile("img_download.png")
                            });                            
                        }

                        var tgrFile = new TapGestureRecognizer();
                        // Tapping a tile opens the full-size file URL, not the resized preview.
                        tgrFile.Tapped += (object sender, EventArgs e) =>
                        {
                            Device.OpenUri(uFileDownload);
                        };
                        slImage.GestureRecognizers.Add(tgrFile);

                        FlFiles.Children.Add(slImage);
                    }
                }

                // Runs on every load, so a document with no signature attachment becomes editable
                // again.
                bIsEditable = !bIsSigned;
            }
            catch (Exception e) {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Copies the company text, selected kind and selected stock from the form into iIncome.
        /// The stock is taken only when there is more than one to choose from and the index is in
        /// range.
        /// </summary>
        private void FormToClass()
        {
            try {
				iIncome.company = TxCompanyName.Text;
				
                iIncome.kind = GetKindID();

                try
                {
                    if (PckStock.IsVisible && LocalData.StockList.Count > 1 && PckStock.SelectedIndex >= 0 && PckStock.SelectedIndex < LocalData.StockList.Count)
                    {
                        iIncome.id_stock = LocalData.StockList[PckStock.SelectedIndex].id;
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Sets up the company field for issue documents. The field starts disabled and is enabled
        /// only when the document uses the configured default company.
        /// </summary>
        private void FormDefaultCompany()
        {
            try {
                TxCompanyName.IsEnabled = false;

                if (this.bIsEditable && iIncome.type == (int)Database.Class.Income.IncomeType.IncomeNegative && Settings.Instance.IncomeNegativeDefaultCompanyID > 0)
                {
                    // A document with no company gets the configured default name and id, and the
                    // text box is updated to match.
                    if (iIncome.id_company == 0)
                    {
                        iIncome.company = Settings.Instance.IncomeNegativeDefaultCompanyName;
                        iIncome.id_company = Settings.Instance.IncomeNegativeDefaultCompanyID;
                        TxCompanyName.Text = iIncome.company;

                    }
                    if (iIncome.id_company == Settings.Instance.IncomeNegativeDefaultCompanyID)
                    {
                        TxCompanyName.IsEnabled = true;
                    }
                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
        }

        /// <summary>
        /// Returns the lock state. When the form is locked, it also shows a not-allowed alert on
        /// the main thread without waiting for it to close.
        /// </summary>
        private bool FormIsEditable()
        {
            try {
                if (!this.bIsEditable)
                {
                    ThreadHelper.RunOnMainThread(async () => {
                        await DisplayAlert("Nepovolené", "Podpísaný doklad nie je povolené ďalej upravovať.", "Ok");
                    });

                }
            }
            catch (Exception e)
            {
                Utility.WriteError(e.ToString());
            }
            return this.bIsEditable;
        }
    }
}
