/*
 * Builds the settings page in code and fills its controls from the shared
 * Storage.Settings.Instance object. InitializeComponent creates every control, hooks up its change
 * and click handlers, and binds switches, entries and some pickers by property path; the
 * constructor then sets the binding context and loads the pickers that need lists or index
 * mapping. The picker item order written in InitializeComponent is what maps a stored value to an
 * index, so the two must change together. The constructor also subscribes to settings changes and
 * syncs switch labels once before the page counts as initialized.
 */
namespace Titan.Views
{
	using System;
	using System.Collections.Generic;
	using Titan.Models;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageSettings : ContentPage
	{
		#region Controls
		private Picker PckGenerallyHomePage;
		private Picker PckGenerallySaveTakenPhotoToDevice;
		private Picker PckGenerallyLogoutInactive;
		private Picker PckPageHomeButton1;
		private Picker PckPageHomeButton2;
		private Picker PckPageHomeButton3;
		private Picker PckPageHomeButton4;
		private Picker PckPageHomeButton5;
		private Picker PckPageHomeButton6;
		private Picker PckPageHomeButton7;
		private Picker PckPageHomeButton8;
		private Picker PckIncomeNegativeItemSalePrice;
		private Picker PckInputDeviceItemAction;
		private Picker PckInputDeviceHomeAction;
		private Picker PckWorkPerformanceMethodOfUse;
		private Picker PckAttendanceSystemItemAction;
		private Picker PckAttendanceSystemZoom;
		private Label LblGenerallySaveTakenPhotoToDevice;
		private Label LblGenerallyAllMediaWithMultiSelect;
		private Label LblGenerallyLogoutAfterCreateIncome;
		private Label LblGenerallyLogoutAfterCreateIncomeNegative;
		private Label LblGenerallyLogoutAfterCreateIncomeDelivery;
		private Label LblGenerallyLogoutAfterStartWorkPerformance;
		private Label LblGenerallyLogoutAfterEndWorkPerformance;
		private Label LblGenerallyLogoutAfterAttechments;
		private Label LblGenerallySaveFilterValues;
		private Label LblGenerallyEnableOffline;
		private Label LblIncomeNegativeItemSaleIsWithVAT;
		private Label LblIncomeNegativeItemsDisplayPriceWithVAT;
		private Label LblInputDeviceUseFrontCameraIfAvailable;
		private Label LblInputDeviceUseUsbDeviceAsBarcodeReader;
		private Label LblWorkPerformanceGpsLocate;
		private Label LblAttendanceSystemActive;
		private Label LblAttendanceSystemHideButtonCamera;
		private Label LblAttendanceSystemHideButtonEntryPIN;
		private Label LblAttendanceSystemShowActivity;
		private Label LblAttendanceSystemAutoUseDefault;
		private Label LblZebra;
		private Switch SwGenerallySaveTakenPhotoToDevice;
		private Switch SwGenerallyAllMediaWithMultiSelect;
		private Switch SwGenerallySaveFilterValues;
		private Switch SwGenerallyEnableOffline;
		private Switch SwIncomeNegativeItemSaleIsWithVAT;
		private Switch SwIncomeNegativeItemsDisplayPriceWithVAT;
		private Switch SwInputDeviceUseFrontCameraIfAvailable;
		private Switch SwInputDeviceUseUsbDeviceAsBarcodeReader;
		private Switch SwWorkPerformanceGpsLocate;
		private Switch SwAttendanceSystemActive;
		private Switch SwAttendanceSystemHideButtonCamera;
		private Switch SwAttendanceSystemHideButtonEntryPIN;
		private Switch SwAttendanceSystemShowActivity;
		private Switch SwAttendanceSystemAutoUseDefault;
		private Entry TxIncomeNegativeCompanyName;
		private Button BtnIncomeNegativeCompanyFind;
		private Button BtnIncomeNegativeCompanyCancel;
		private Button BtnZebraGuide;
		private Button BtnAppReloadLocalData;
		private Button BtnAppReloadDatabase;
		private Button BtnAppInformation;
		private Frame FrmZebra;
		#endregion

		/// <summary>
		/// Set to true only as the last step of a constructor run with no exception, after every
		/// initial selection has been made.
		/// </summary>
		private bool bIsInited = false;
		private List<MainPageMenuItem> lPageMainMenuItems = MainPageMenuItem.GenerateMainMenu();
		/// <summary>
		/// Picker index i maps to the pixel size at position i, for example index 2 shows "1280 px"
		/// and stands for 1280.
		/// </summary>
		private List<int> lGenerallySaveTakenPhotoToDeviceIndex = new List<int>() { 800, 1024, 1280, 1600, 1920, 2560 };
		/// <summary>
		/// Matches the inactivity picker items in order, so the values are seconds: index 1 "Po 1
		/// minúte" is 60 and index 0 (no logout) is 0.
		/// </summary>
		private List<int> lGeneryllyLogoutInactiveIndex = new List<int>() { 0, 60, 120, 300, 600, 1800 };
		/// <summary>
		/// Inserted as item 0 of every home-button picker, so menu titles sit one index later in
		/// those pickers than in the home-page picker.
		/// </summary>
		private string sDisabledText = "Vypnuté";
		private bool BtnAppReloadLocalData_ClickedLock = false;
		private bool BtnAppReloadDatabase_ClickedLock = false;

		public PageSettings()
		{
			// Must run first; every control field is null until it has built the page.
			this.InitializeComponent();
			try
			{
				// The path bindings made in InitializeComponent only resolve once this context is
				// set.
				BindingContext = Storage.Settings.Instance;

				lPageMainMenuItems.ForEach(m => PckGenerallyHomePage.Items.Add(m.Title));
				// Selection is by title; if no menu item has the stored id, Find returns null and
				// the picker is left without a selection.
				PckGenerallyHomePage.SelectedItem = lPageMainMenuItems.Find(m => m.Id == Storage.Settings.Instance.GenerallyHomePage)?.Title;

				lGenerallySaveTakenPhotoToDeviceIndex.ForEach(i => PckGenerallySaveTakenPhotoToDevice.Items.Add(i + " px"));
				// IndexOf gives -1 for a stored size not in the list, which leaves the picker
				// empty; a stored 1600 selects index 3.
				PckGenerallySaveTakenPhotoToDevice.SelectedIndex = lGenerallySaveTakenPhotoToDeviceIndex.IndexOf(Storage.Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
				PckGenerallyLogoutInactive.SelectedIndex = lGeneryllyLogoutInactiveIndex.IndexOf(Storage.Settings.Instance.GenerallyLogoutInactive);

				Picker[] lPckPageHomeButtons = { PckPageHomeButton1, PckPageHomeButton2, PckPageHomeButton3, PckPageHomeButton4, PckPageHomeButton5, PckPageHomeButton6, PckPageHomeButton7, PckPageHomeButton8 };
				MainPageMenuItem.ItemType[] lPageHomeButtons = { Storage.Settings.Instance.PageHomeButton1, Storage.Settings.Instance.PageHomeButton2, Storage.Settings.Instance.PageHomeButton3, Storage.Settings.Instance.PageHomeButton4,
					Storage.Settings.Instance.PageHomeButton5, Storage.Settings.Instance.PageHomeButton6, Storage.Settings.Instance.PageHomeButton7, Storage.Settings.Instance.PageHomeButton8 };
				// The eight pickers and eight stored buttons are paired by position in the two
				// arrays.
				for (int i = 0; i < lPckPageHomeButtons.Length; i++)
				{
					lPckPageHomeButtons[i].Items.Add(sDisabledText);
					lPageMainMenuItems.ForEach(m => lPckPageHomeButtons[i].Items.Add(m.Title));
					// An id that matches no menu item falls back to the "Vypnuté" entry rather
					// than an empty picker.
					lPckPageHomeButtons[i].SelectedItem = lPageMainMenuItems.Find(m => m.Id == lPageHomeButtons[i])?.Title ?? sDisabledText;
				}

				// The enum value is used directly as the index, so enum order must match the item
				// order added in InitializeComponent; a value of 2 selects the third item.
				PckIncomeNegativeItemSalePrice.SelectedIndex = (int)Storage.Settings.Instance.IncomeNegativeItemSalePrice;
				PckInputDeviceItemAction.SelectedIndex = (int)Storage.Settings.Instance.InputDeviceItemAction;
				PckInputDeviceHomeAction.SelectedIndex = (int)Storage.Settings.Instance.InputDeviceHomeAction;
				PckWorkPerformanceMethodOfUse.SelectedIndex = (int)Storage.Settings.Instance.WorkPerformanceMethodOfUse;
				PckAttendanceSystemItemAction.SelectedIndex = (int)Storage.Settings.Instance.AttendanceSystemItemAction;

				foreach (Switch swItem in new[] { SwGenerallySaveTakenPhotoToDevice, SwGenerallyAllMediaWithMultiSelect, SwGenerallySaveFilterValues, SwGenerallyEnableOffline, SwIncomeNegativeItemSaleIsWithVAT, SwIncomeNegativeItemsDisplayPriceWithVAT, SwInputDeviceUseFrontCameraIfAvailable,
					SwInputDeviceUseUsbDeviceAsBarcodeReader, SwWorkPerformanceGpsLocate, SwAttendanceSystemActive, SwAttendanceSystemHideButtonCamera, SwAttendanceSystemHideButtonEntryPIN, SwAttendanceSystemShowActivity, SwAttendanceSystemAutoUseDefault })
				{
					// Subscribing and then calling once with null args makes each label reflect
					// the bound state before any user toggle.
					swItem.Toggled += CheckboxLabelChange_Toggled;
					CheckboxLabelChange_Toggled(swItem, null);
				}

				Storage.Settings.Instance.PropertyChanged += SettingsInstance_PropertyChanged;
				// Called once with null sender and args to apply the current settings, so the
				// handler has to accept nulls.
				SettingsInstance_PropertyChanged(null, null);
				bIsInited = true;
			}
			catch (Exception e)
			{
				// Any failure during setup is only logged; the page stays partly loaded and
				// bIsInited remains false.
				Utility.WriteError(e.ToString());
			}
		}

		/// <summary>
		/// Each section is a bold header followed by a StackLayout of rows wrapped in a group-box
		/// Frame, all stacked inside a padded layout in a ScrollView. The logout-after switches are
		/// created inline and reachable only through their bindings.
		/// </summary>
		private void InitializeComponent()
		{
			this.Title = "Nastavenia";

			var content = new StackLayout { Padding = new Thickness(10) };

			// Application
			content.Children.Add(CreateSectionHeader("Aplikácia", new Thickness(5, 0, 0, 5)));
			var general = new StackLayout();
			general.Children.Add(new Label { Text = "Úvodná obrazovka po spustení" });
			this.PckGenerallyHomePage = new Picker();
			this.PckGenerallyHomePage.SelectedIndexChanged += this.PckGenerallyHomePage_SelectedIndexChanged;
			general.Children.Add(this.PckGenerallyHomePage);

			general.Children.Add(new Label { Text = "Ukladať nasnímané fotky do zariadenia" });
			this.LblGenerallySaveTakenPhotoToDevice = new Label();
			this.SwGenerallySaveTakenPhotoToDevice = new Switch();
			general.Children.Add(CreateSwitchRow(this.LblGenerallySaveTakenPhotoToDevice, this.SwGenerallySaveTakenPhotoToDevice, "GenerallySaveTakenPhotoToDevice"));

			general.Children.Add(new Label { Text = "Povoliť hromadný výber príloh" });
			this.LblGenerallyAllMediaWithMultiSelect = new Label();
			this.SwGenerallyAllMediaWithMultiSelect = new Switch();
			general.Children.Add(CreateSwitchRow(this.LblGenerallyAllMediaWithMultiSelect, this.SwGenerallyAllMediaWithMultiSelect, "GenerallyAllMediaWithMultiSelect"));

			general.Children.Add(new Label { Text = "Zmenšiť fotky pred odoslaním" });
			this.PckGenerallySaveTakenPhotoToDevice = new Picker();
			this.PckGenerallySaveTakenPhotoToDevice.SelectedIndexChanged += this.PckGenerallySaveTakenPhotoToDevice_SelectedIndexChanged;
			general.Children.Add(this.PckGenerallySaveTakenPhotoToDevice);

			general.Children.Add(new Label { Text = "Automatické odhlásenie" });
			this.LblGenerallyLogoutAfterCreateIncome = new Label { Text = "Po uložení príjemky" };
			general.Children.Add(CreateSwitchRow(this.LblGenerallyLogoutAfterCreateIncome, new Switch(), "GenerallyLogoutAfterCreateIncome"));
			this.LblGenerallyLogoutAfterCreateIncomeNegative = new Label { Text = "Po uložení výdajky" };
			general.Children.Add(CreateSwitchRow(this.LblGenerallyLogoutAfterCreateIncomeNegative, new Switch(), "GenerallyLogoutAfterCreateIncomeNegative"));
			this.LblGenerallyLogoutAfterCreateIncomeDelivery = new Label { Text = "Po uložení dodacieho listu" };
			general.Children.Add(CreateSwitchRow(this.LblGenerallyLogoutAfterCreateIncomeDelivery, new Switch(), "GenerallyLogoutAfterCreateIncomeDelivery"));
			this.LblGenerallyLogoutAfterStartWorkPerformance = new Label { Text = "Po spustení pracovného výkonu" };
			general.Children.Add(CreateSwitchRow(this.LblGenerallyLogoutAfterStartWorkPerformance, new Switch(), "GenerallyLogoutAfterStartWorkPerformance"));
			this.LblGenerallyLogoutAfterEndWorkPerformance = new Label { Text = "Po ukončení pracovného výkonu" };
			general.Children.Add(CreateSwitchRow(this.LblGenerallyLogoutAfterEndWorkPerformance, new Switch(), "GenerallyLogoutAfterEndWorkPerformance"));
			this.LblGenerallyLogoutAfterAttechments = new Label { Text = "Po uložení príloh" };
			general.Children.Add(CreateSwitchRow(this.LblGenerallyLogoutAfterAttechments, new Switch(), "GenerallyLogoutAfterSaveAttachments"));

			general.Children.Add(new Label { Text = "Automatické odhlásenie pri nečinnosti" });
			this.PckGenerallyLogoutInactive = new Picker();
			this.PckGenerallyLogoutInactive.SelectedIndexChanged += this.PckGenerallyLogoutInactive_SelectedIndexChanged;
			this.PckGenerallyLogoutInactive.Items.Add("Neodhlasovať");
			this.PckGenerallyLogoutInactive.Items.Add("Po 1 minúte");
			this.PckGenerallyLogoutInactive.Items.Add("Po 2 minútach");
			this.PckGenerallyLogoutInactive.Items.Add("Po 5 minútach");
			this.PckGenerallyLogoutInactive.Items.Add("Po 10 minútach");
			this.PckGenerallyLogoutInactive.Items.Add("Po 30 minútach");
			general.Children.Add(this.PckGenerallyLogoutInactive);

			general.Children.Add(new Label { Text = "Zapamätať si naposledy použitý filter zoznamu" });
			this.LblGenerallySaveFilterValues = new Label();
			this.SwGenerallySaveFilterValues = new Switch();
			general.Children.Add(CreateSwitchRow(this.LblGenerallySaveFilterValues, this.SwGenerallySaveFilterValues, "GenerallySaveFilterValues"));

			general.Children.Add(new Label { Text = "Povoliť režim offline" });
			this.LblGenerallyEnableOffline = new Label();
			this.SwGenerallyEnableOffline = new Switch();
			general.Children.Add(CreateSwitchRow(this.LblGenerallyEnableOffline, this.SwGenerallyEnableOffline, "GenerallyEnableOffline"));
			content.Children.Add(CreateGroupBox(general));

			// Home screen
			content.Children.Add(CreateSectionHeader("Úvodná obrazovka", new Thickness(5, 15, 0, 5)));
			var home = new StackLayout();
			this.PckPageHomeButton1 = CreateHomeButtonPicker(home, "Tlačidlo č. 1");
			this.PckPageHomeButton2 = CreateHomeButtonPicker(home, "Tlačidlo č. 2");
			this.PckPageHomeButton3 = CreateHomeButtonPicker(home, "Tlačidlo č. 3");
			this.PckPageHomeButton4 = CreateHomeButtonPicker(home, "Tlačidlo č. 4");
			this.PckPageHomeButton5 = CreateHomeButtonPicker(home, "Tlačidlo č. 5");
			this.PckPageHomeButton6 = CreateHomeButtonPicker(home, "Tlačidlo č. 6");
			this.PckPageHomeButton7 = CreateHomeButtonPicker(home, "Tlačidlo č. 7");
			this.PckPageHomeButton8 = CreateHomeButtonPicker(home, "Tlačidlo č. 8");
			content.Children.Add(CreateGroupBox(home));

			// Issue slip
			content.Children.Add(CreateSectionHeader("Výdajka", new Thickness(5, 15, 0, 5)));
			var incomeNegative = new StackLayout();
			incomeNegative.Children.Add(new Label { Text = "Cena novej položky" });
			this.PckIncomeNegativeItemSalePrice = new Picker();
			this.PckIncomeNegativeItemSalePrice.SelectedIndexChanged += this.PckIncomeNegativeItemSalePrice_SelectedIndexChanged;
			this.PckIncomeNegativeItemSalePrice.Items.Add("Predajná cena (EU)");
			this.PckIncomeNegativeItemSalePrice.Items.Add("Predajná cena (EU) s odpočítaným rabatom odberateľa (zľava)");
			this.PckIncomeNegativeItemSalePrice.Items.Add("Priemerná nákupná cena s pripočítaným rabatom odberateľa (marža)");
			incomeNegative.Children.Add(this.PckIncomeNegativeItemSalePrice);

			incomeNegative.Children.Add(new Label { Text = "Predajná cena (EU) je vrátane DPH" });
			this.LblIncomeNegativeItemSaleIsWithVAT = new Label { Text = "" };
			this.SwIncomeNegativeItemSaleIsWithVAT = new Switch();
			incomeNegative.Children.Add(CreateSwitchRow(this.LblIncomeNegativeItemSaleIsWithVAT, this.SwIncomeNegativeItemSaleIsWithVAT, "IncomeNegativeItemSaleIsWithVAT"));

			incomeNegative.Children.Add(new Label { Text = "V zozname položiek zobrazovať cenu s DPH" });
			this.LblIncomeNegativeItemsDisplayPriceWithVAT = new Label { Text = "" };
			this.SwIncomeNegativeItemsDisplayPriceWithVAT = new Switch();
			incomeNegative.Children.Add(CreateSwitchRow(this.LblIncomeNegativeItemsDisplayPriceWithVAT, this.SwIncomeNegativeItemsDisplayPriceWithVAT, "IncomeNegativeItemsDisplayPriceWithVAT"));

			incomeNegative.Children.Add(new Label { Text = "Predvolený odberateľ pri novej výdajke" });
			var companyRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			this.TxIncomeNegativeCompanyName = new Entry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsEnabled = false,
			};
			this.TxIncomeNegativeCompanyName.SetBinding(Entry.TextProperty, "IncomeNegativeDefaultCompanyName");
			companyRow.Children.Add(this.TxIncomeNegativeCompanyName);
			this.BtnIncomeNegativeCompanyFind = CreateImageButton("img_search.png");
			this.BtnIncomeNegativeCompanyFind.Clicked += this.BtnIncomeNegativeCompanyFind_Clicked;
			companyRow.Children.Add(this.BtnIncomeNegativeCompanyFind);
			this.BtnIncomeNegativeCompanyCancel = CreateImageButton("img_cross.png");
			this.BtnIncomeNegativeCompanyCancel.Clicked += this.BtnIncomeNegativeCompanyCancel_Clicked;
			companyRow.Children.Add(this.BtnIncomeNegativeCompanyCancel);
			incomeNegative.Children.Add(companyRow);
			content.Children.Add(CreateGroupBox(incomeNegative));

			// Barcode
			content.Children.Add(CreateSectionHeader("Čiarový kód", new Thickness(5, 15, 0, 5)));
			var inputDevice = new StackLayout();
			inputDevice.Children.Add(new Label { Text = "Akcia po nasnímaní položky" });
			this.PckInputDeviceItemAction = new Picker();
			this.PckInputDeviceItemAction.SelectedIndexChanged += this.PckInputDeviceItemAction_SelectedIndexChanged;
			this.PckInputDeviceItemAction.Items.Add("Otvoriť okno položky (formulár)");
			this.PckInputDeviceItemAction.Items.Add("Vložiť do zoznamu (oddelene)");
			this.PckInputDeviceItemAction.Items.Add("Vložiť do zoznamu (zoskupiť)");
			inputDevice.Children.Add(this.PckInputDeviceItemAction);

			inputDevice.Children.Add(new Label { Text = "Akcia po nasnímaní položky v časti domov" });
			this.PckInputDeviceHomeAction = new Picker();
			this.PckInputDeviceHomeAction.SelectedIndexChanged += this.PckInputDeviceHomeAction_SelectedIndexChanged;
			this.PckInputDeviceHomeAction.Items.Add("Vypnuté");
			this.PckInputDeviceHomeAction.Items.Add("Nová príjemka");
			this.PckInputDeviceHomeAction.Items.Add("Nová výdajka");
			this.PckInputDeviceHomeAction.Items.Add("Nový dodací list");
			this.PckInputDeviceHomeAction.Items.Add("Nový pracovný výkon");
			this.PckInputDeviceHomeAction.Items.Add("Detail produktu");
			this.PckInputDeviceHomeAction.Items.Add("Pridať prílohy");
			inputDevice.Children.Add(this.PckInputDeviceHomeAction);

			inputDevice.Children.Add(new Label { Text = "Použiť prednú kameru (pokiaľ je dostupná)" });
			this.LblInputDeviceUseFrontCameraIfAvailable = new Label { Text = "" };
			this.SwInputDeviceUseFrontCameraIfAvailable = new Switch();
			inputDevice.Children.Add(CreateSwitchRow(this.LblInputDeviceUseFrontCameraIfAvailable, this.SwInputDeviceUseFrontCameraIfAvailable, "InputDeviceUseFrontCameraIfAvailable"));

			inputDevice.Children.Add(new Label { Text = "Použiť pripojené USB/BT zariadenie ako čítačku čiarových kódov" });
			this.LblInputDeviceUseUsbDeviceAsBarcodeReader = new Label { Text = "" };
			this.SwInputDeviceUseUsbDeviceAsBarcodeReader = new Switch();
			inputDevice.Children.Add(CreateSwitchRow(this.LblInputDeviceUseUsbDeviceAsBarcodeReader, this.SwInputDeviceUseUsbDeviceAsBarcodeReader, "InputDeviceUseUsbDeviceAsBarcodeReader"));
			content.Children.Add(CreateGroupBox(inputDevice));

			// Work performance
			content.Children.Add(CreateSectionHeader("Pracovný výkon", new Thickness(5, 15, 0, 5)));
			var workPerformance = new StackLayout();
			workPerformance.Children.Add(new Label { Text = "Spôsob spracovania" });
			this.PckWorkPerformanceMethodOfUse = new Picker();
			this.PckWorkPerformanceMethodOfUse.SelectedIndexChanged += this.PckWorkPerformanceMethodOfUse_SelectedIndexChanged;
			this.PckWorkPerformanceMethodOfUse.Items.Add("Štandardný výkon");
			this.PckWorkPerformanceMethodOfUse.Items.Add("Produkty na operáciach");
			workPerformance.Children.Add(this.PckWorkPerformanceMethodOfUse);

			workPerformance.Children.Add(new Label { Text = "Zapisovať GPS polohu pri spustení pracovného výkonu" });
			this.LblWorkPerformanceGpsLocate = new Label { Text = "" };
			this.SwWorkPerformanceGpsLocate = new Switch();
			workPerformance.Children.Add(CreateSwitchRow(this.LblWorkPerformanceGpsLocate, this.SwWorkPerformanceGpsLocate, "WorkPerformanceGpsLocate"));
			content.Children.Add(CreateGroupBox(workPerformance));

			// Attendance system
			content.Children.Add(CreateSectionHeader("Dochádzkový systém", new Thickness(5, 15, 0, 5)));
			var attendance = new StackLayout();
			attendance.Children.Add(new Label { Text = "Aktivovať dochádzkový systém" });
			this.LblAttendanceSystemActive = new Label { Text = "" };
			this.SwAttendanceSystemActive = new Switch();
			this.SwAttendanceSystemActive.Toggled += this.SwAttendanceSystemActive_Toggled;
			attendance.Children.Add(CreateSwitchRow(this.LblAttendanceSystemActive, this.SwAttendanceSystemActive, "AttendanceSystemActive"));

			attendance.Children.Add(new Label { Text = "Akcia po výbere typu záznamu" });
			this.PckAttendanceSystemItemAction = new Picker();
			this.PckAttendanceSystemItemAction.SelectedIndexChanged += this.PckAttendanceSystemItemAction_SelectedIndexChanged;
			this.PckAttendanceSystemItemAction.Items.Add("Vypnuté");
			this.PckAttendanceSystemItemAction.Items.Add("Spustiť kameru");
			this.PckAttendanceSystemItemAction.Items.Add("Vyžiadať PIN kód");
			attendance.Children.Add(this.PckAttendanceSystemItemAction);

			attendance.Children.Add(new Label { Text = "Veľkosť tlačidiel" });
			this.PckAttendanceSystemZoom = new Picker();
			this.PckAttendanceSystemZoom.SetBinding(Picker.SelectedIndexProperty, "AttendanceSystemZoom");
			this.PckAttendanceSystemZoom.SelectedIndexChanged += this.PckAttendanceSystemZoom_SelectedIndexChanged;
			this.PckAttendanceSystemZoom.Items.Add("65%");
			this.PckAttendanceSystemZoom.Items.Add("100%");
			this.PckAttendanceSystemZoom.Items.Add("150%");
			this.PckAttendanceSystemZoom.Items.Add("200%");
			this.PckAttendanceSystemZoom.Items.Add("375%");
			attendance.Children.Add(this.PckAttendanceSystemZoom);

			attendance.Children.Add(new Label { Text = "Skryť tlačidlo pre spustenie kamery" });
			this.LblAttendanceSystemHideButtonCamera = new Label { Text = "" };
			this.SwAttendanceSystemHideButtonCamera = new Switch();
			attendance.Children.Add(CreateSwitchRow(this.LblAttendanceSystemHideButtonCamera, this.SwAttendanceSystemHideButtonCamera, "AttendanceSystemHideButtonCamera"));

			attendance.Children.Add(new Label { Text = "Skryť tlačidlo pre vyžiadanie PIN kódu" });
			this.LblAttendanceSystemHideButtonEntryPIN = new Label { Text = "" };
			this.SwAttendanceSystemHideButtonEntryPIN = new Switch();
			attendance.Children.Add(CreateSwitchRow(this.LblAttendanceSystemHideButtonEntryPIN, this.SwAttendanceSystemHideButtonEntryPIN, "AttendanceSystemHideButtonEntryPIN"));

			attendance.Children.Add(new Label { Text = "Zobraziť aktívnu dochádzku" });
			this.LblAttendanceSystemShowActivity = new Label { Text = "" };
			this.SwAttendanceSystemShowActivity = new Switch();
			attendance.Children.Add(CreateSwitchRow(this.LblAttendanceSystemShowActivity, this.SwAttendanceSystemShowActivity, "AttendanceSystemShowActivity"));

			attendance.Children.Add(new Label { Text = "Automaticky označiť prvý druh výkonu" });
			this.LblAttendanceSystemAutoUseDefault = new Label { Text = "" };
			this.SwAttendanceSystemAutoUseDefault = new Switch();
			attendance.Children.Add(CreateSwitchRow(this.LblAttendanceSystemAutoUseDefault, this.SwAttendanceSystemAutoUseDefault, "AttendanceSystemAutoUseDefault"));
			content.Children.Add(CreateGroupBox(attendance));

			// Zebra DataWedge
			this.LblZebra = CreateSectionHeader("ZEBRA", new Thickness(5, 15, 0, 5));
			content.Children.Add(this.LblZebra);
			var zebra = new StackLayout();
			zebra.Children.Add(new Label { Text = "Nastavenie 'intent action' pre DataWedge" });
			var zebraIntentAction = new Entry { IsEnabled = false };
			zebraIntentAction.SetBinding(Entry.TextProperty, "ZebraIntentAction");
			zebra.Children.Add(zebraIntentAction);
			this.BtnZebraGuide = new Button { Text = "Sprievodca nastavením ZEBRA" };
			this.BtnZebraGuide.Clicked += this.BtnZebraGuide_Clicked;
			zebra.Children.Add(this.BtnZebraGuide);
			this.FrmZebra = CreateGroupBox(zebra);
			content.Children.Add(this.FrmZebra);

			// Application actions
			this.BtnAppReloadLocalData = new Button
			{
				Text = "Aktualizovať číselníky",
				BackgroundColor = Color.Gray,
			};
			this.BtnAppReloadLocalData.Clicked += this.BtnAppReloadLocalData_Clicked;
			content.Children.Add(this.BtnAppReloadLocalData);

			this.BtnAppReloadDatabase = new Button { Text = "Resetovať offline databázu" };
			this.BtnAppReloadDatabase.SetBinding(VisualElement.IsVisibleProperty, "GenerallyEnableOffline");
			this.BtnAppReloadDatabase.BackgroundColor = Color.Gray;
			this.BtnAppReloadDatabase.Clicked += this.BtnAppReloadDatabase_Clicked;
			content.Children.Add(this.BtnAppReloadDatabase);

			this.BtnAppInformation = new Button { Text = "O aplikácii" };
			this.BtnAppInformation.Clicked += this.BtnAppInformation_Clicked;
			this.BtnAppInformation.BackgroundColor = Color.Gray;
			content.Children.Add(this.BtnAppInformation);

			this.Content = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = content,
			};
		}

		/// <summary>
		/// The label and picker are appended to the parent in that order; items are added later by
		/// the constructor, and all eight pickers share one handler.
		/// </summary>
		private Picker CreateHomeButtonPicker(StackLayout parent, string caption)
		{
			parent.Children.Add(new Label { Text = caption });
			var picker = new Picker();
			picker.SelectedIndexChanged += this.PckPageHomeButton_SelectedIndexChanged;
			parent.Children.Add(picker);
			return picker;
		}

		/// <summary>
		/// Reads the "NavigationPrimary" color from application resources, so that key must exist
		/// when the page is built.
		/// </summary>
		private static Label CreateSectionHeader(string text, Thickness margin)
		{
			return new Label
			{
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color)Application.Current.Resources["NavigationPrimary"],
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Margin = margin,
				Text = text,
			};
		}

		/// <summary>
		/// Depends on a "GroupBox" style in application resources.
		/// </summary>
		private static Frame CreateGroupBox(View content)
		{
			return new Frame
			{
				Style = (Style)Application.Current.Resources["GroupBox"],
				Content = content,
			};
		}

		/// <summary>
		/// The label gets its text elsewhere; the switch binds to bindingPath against whatever
		/// binding context the page later gets.
		/// </summary>
		private static StackLayout CreateSwitchRow(Label label, Switch toggle, string bindingPath)
		{
			var row = new StackLayout { Orientation = StackOrientation.Horizontal };
			label.HorizontalOptions = LayoutOptions.StartAndExpand;
			label.Margin = new Thickness(3, 0, 0, 0);
			label.TextColor = Color.Black;
			row.Children.Add(label);
			toggle.SetBinding(Switch.IsToggledProperty, bindingPath);
			toggle.HorizontalOptions = LayoutOptions.End;
			row.Children.Add(toggle);
			return row;
		}

		/// <summary>
		/// A fixed 30 by 30 transparent button with no padding, so only the image is visible.
		/// </summary>
		private static Button CreateImageButton(string image)
		{
			return new Button
			{
				ImageSource = ImageSource.FromFile(image),
				BackgroundColor = Color.Transparent,
				WidthRequest = 30,
				Padding = new Thickness(0),
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.End,
			};
		}
	}
}
