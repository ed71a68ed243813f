/*
 * Holds the app's user settings as one shared object. Each property mirrors a key in the device's
 * key-value Preferences store, except SafeLogged, which lives in SecureStorage. LoadAsync reads
 * every key into the backing fields and falls back to a built-in default when a key is absent.
 * After that, each property setter updates its field, raises PropertyChanged so bound views
 * refresh, and writes the new value back under a key equal to the property's name. Enum-typed
 * settings are stored as ints. Call LoadAsync once before reading any value, because until then
 * the fields hold only language defaults.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Titan.Models;

namespace Titan.Storage
{
	/// <summary>
	/// Implements INotifyPropertyChanged so UI bindings can watch any setting. Every public setting
	/// follows the same field, event, persist pattern. Adding a setting therefore takes a backing
	/// field, a property, and a matching Preferences.Get line in LoadAsync; without that line the
	/// value is written but never read back on the next start.
	/// </summary>
	public class Settings : INotifyPropertyChanged
	{
		/// <summary>
		/// Stored as its int value: Disabled is 0, StartCamera 1, EntryPIN 2. Inserting or
		/// reordering members changes what already-stored numbers mean, so new members belong at
		/// the end. Disabled is the default when the key is missing.
		/// </summary>
		public enum AttendanceSystemItemActionType
		{
			Disabled,
			StartCamera,
			EntryPIN
		}

		/// <summary>
		/// Stored as an int like the other enums here. When the key is absent, LoadAsync uses
		/// EndUserPriceWithRabat, which is 1.
		/// </summary>
		public enum IncomeNegativeItemSalePriceType
		{
			EndUserPrice,
			EndUserPriceWithRabat,
			AverageWithRabat
		}

		/// <summary>
		/// Stored as an int. The load default is AddToListGrouped, 2, so a fresh install groups
		/// entries unless the user picks otherwise.
		/// </summary>
		public enum InputDeviceItemActionType
		{
			ItemForm,
			AddToListSeparately,
			AddToListGrouped
		}

		/// <summary>
		/// Stored as an int. The load default is Income (1), not Disabled (0), so this action is
		/// active out of the box.
		/// </summary>
		public enum InputDeviceHomeActionType
		{
			Disabled,
			Income,
			IncomeNegative,
			IncomeDelivery,
			WorkPerformance,
			Products,
			Attachments
		}

		/// <summary>
		/// Stored as an int. The load default is Standard, 0.
		/// </summary>
		public enum WorkPerformanceMethodOfUseType
		{
			Standard,
			DeliveryPlace
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills propName with the calling property's name when a setter calls
		/// this with no argument. For example, the AttendanceSystemZoom setter raises an event
		/// carrying "AttendanceSystemZoom", which is also that setting's preference key. With no
		/// subscribers, the null-conditional call does nothing.
		/// </summary>
		void OnPropertyChanged([CallerMemberName] string propName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

		/// <summary>
		/// Backing field for the shared instance; it stays null until Instance is first read.
		/// </summary>
		private static Settings InstanceField = null;
		public static Settings Instance
		{
			get
			{
				// The first read creates a Settings whose fields hold only language defaults: null
				// strings, false, 0, the first enum member and DateTime.MinValue. Instance never
				// calls LoadAsync itself, so startup code must await Instance.LoadAsync() before
				// other code relies on stored values.
				if (InstanceField == null) { InstanceField = new Settings(); }
				return InstanceField;
			}
		}

		/// <summary>
		/// Most lines below assign backing fields directly, bypassing the setters, so loading
		/// raises no PropertyChanged and writes nothing back. Calling this again re-reads storage
		/// and overwrites any in-memory values that were never persisted.
		/// </summary>
		public async Task LoadAsync()
		{ 
			// Unlike the rest, these two go through their property setters. Each one therefore
			// raises PropertyChanged and writes the value just read back into Preferences, so a
			// missing key ends up stored as an empty string.
			ApiEndPoint = Preferences.Get(nameof(ApiEndPoint), string.Empty);
			ApiCID = Preferences.Get(nameof(ApiCID), string.Empty);

			// Enum settings are read as int and cast. A C# cast does not check range, so a stored
			// int matching no member (for example, one left by a removed member) produces an
			// unnamed enum value instead of an error. The home page defaults to Home.
			GenerallyHomePageField = (MainPageMenuItem.ItemType)Preferences.Get(nameof(GenerallyHomePage), (int)MainPageMenuItem.ItemType.Home);
			GenerallySaveTakenPhotoToDeviceField = Preferences.Get(nameof(GenerallySaveTakenPhotoToDevice), true);
			GenerallyAllMediaWithMultiSelectField = Preferences.Get(nameof(GenerallyAllMediaWithMultiSelect), false);
			// 2560 applies only when this key has never been written; any saved value, including
			// 0, is kept.
			GenerallyResizePhotoBeforeSendToSizeField = Preferences.Get(nameof(GenerallyResizePhotoBeforeSendToSize), 2560);
			// Defaults to 0 when unset; the setter stores any int without a range check.
			GenerallyLogoutInactiveField = Preferences.Get(nameof(GenerallyLogoutInactive), 0);
			GenerallyLogoutAfterCreateIncomeField = Preferences.Get(nameof(GenerallyLogoutAfterCreateIncome), false);
			GenerallyLogoutAfterCreateIncomeNegativeField = Preferences.Get(nameof(GenerallyLogoutAfterCreateIncomeNegative), false);
			GenerallyLogoutAfterCreateIncomeDeliveryField = Preferences.Get(nameof(GenerallyLogoutAfterCreateIncomeDelivery), false);
			GenerallyLogoutAfterStartWorkPerformanceField = Preferences.Get(nameof(GenerallyLogoutAfterStartWorkPerformance), false);
			GenerallyLogoutAfterEndWorkPerformanceField = Preferences.Get(nameof(GenerallyLogoutAfterEndWorkPerformance), false);
			GenerallyLogoutAfterSaveAttachmentsField = Preferences.Get(nameof(GenerallyLogoutAfterSaveAttachments), false);
			GenerallySaveFilterValuesField = Preferences.Get(nameof(GenerallySaveFilterValues), false);
			GenerallyEnableOfflineField = Preferences.Get(nameof(GenerallyEnableOffline), false);

			InputDeviceItemActionField = (InputDeviceItemActionType)Preferences.Get(nameof(InputDeviceItemAction), (int)InputDeviceItemActionType.AddToListGrouped);
			InputDeviceHomeActionField = (InputDeviceHomeActionType)Preferences.Get(nameof(InputDeviceHomeAction), (int)InputDeviceHomeActionType.Income);
			InputDeviceUseFrontCameraIfAvailableField = Preferences.Get(nameof(InputDeviceUseFrontCameraIfAvailable), false);
			InputDeviceUseUsbDeviceAsBarcodeReaderField = Preferences.Get(nameof(InputDeviceUseUsbDeviceAsBarcodeReader), false);
			// Get falls back to the literal default only when the key is missing, so a saved empty
			// string stays empty and is not replaced by the default.
			ZebraIntentActionField = Preferences.Get(nameof(ZebraIntentAction), "sk.eldalin.TITAN");
			IncomeNegativeItemSalePriceField = (IncomeNegativeItemSalePriceType)Preferences.Get(nameof(IncomeNegativeItemSalePrice), (int)IncomeNegativeItemSalePriceType.EndUserPriceWithRabat);
			IncomeNegativeItemSaleIsWithVATField = Preferences.Get(nameof(IncomeNegativeItemSaleIsWithVAT), true);
			// The company ID and company name are loaded and stored under separate keys. Their
			// unset pair is 0 and the empty string. Nothing in this class keeps the two in step,
			// so code that changes one should set the other.
			IncomeNegativeDefaultCompanyIDField = Preferences.Get(nameof(IncomeNegativeDefaultCompanyID), 0);
			IncomeNegativeItemsDisplayPriceWithVATField = Preferences.Get(nameof(IncomeNegativeItemsDisplayPriceWithVAT), true);
			IncomeNegativeDefaultCompanyNameField = Preferences.Get(nameof(IncomeNegativeDefaultCompanyName), string.Empty);

			// This is the only awaited call, and GetAsync yields null for a missing key, which the
			// ?? turns into an empty string, so SafeLogged is never null after loading. Fields
			// assigned after this line are filled only when the secure read completes. Callers
			// must await LoadAsync before reading the date filters, work-performance, attendance
			// or home-button settings.
			SafeLoggedField = await SecureStorage.GetAsync(nameof(SafeLogged)) ?? string.Empty;

			// Date defaults are computed from the clock at load time: the From values default to
			// the first day of the current year and the To values to the last day, both at
			// midnight. An unsaved filter therefore moves to the new year on the first load after
			// the year changes, while a saved filter keeps its stored date.
			PageFilterIncomeListDateFromField = Preferences.Get(nameof(PageFilterIncomeListDateFrom), new DateTime(DateTime.Now.Year, 1, 1));
			PageFilterIncomeListDateToField = Preferences.Get(nameof(PageFilterIncomeListDateTo), new DateTime(DateTime.Now.Year, 12, 31));
			PageFilterIncomeNegativeListDateFromField = Preferences.Get(nameof(PageFilterIncomeNegativeListDateFrom), new DateTime(DateTime.Now.Year, 1, 1));
			PageFilterIncomeNegativeListDateToField = Preferences.Get(nameof(PageFilterIncomeNegativeListDateTo), new DateTime(DateTime.Now.Year, 12, 31));
			PageFilterIncomeDeliveryListDateFromField = Preferences.Get(nameof(PageFilterIncomeDeliveryListDateFrom), new DateTime(DateTime.Now.Year, 1, 1));
			PageFilterIncomeDeliveryListDateToField = Preferences.Get(nameof(PageFilterIncomeDeliveryListDateTo), new DateTime(DateTime.Now.Year, 12, 31));
			PageFilterOrderListDateFromField = Preferences.Get(nameof(PageFilterOrderListDateFrom), new DateTime(DateTime.Now.Year, 1, 1));
			PageFilterOrderListDateToField = Preferences.Get(nameof(PageFilterOrderListDateTo), new DateTime(DateTime.Now.Year, 12, 31));
			PageFilterJobListDateFromField = Preferences.Get(nameof(PageFilterJobListDateFrom), new DateTime(DateTime.Now.Year, 1, 1));
			PageFilterJobListDateToField = Preferences.Get(nameof(PageFilterJobListDateTo), new DateTime(DateTime.Now.Year, 12, 31));
			PageFilterWorkPerformanceListDateFromField = Preferences.Get(nameof(PageFilterWorkPerformanceListDateFrom), new DateTime(DateTime.Now.Year, 1, 1));
			PageFilterWorkPerformanceListDateToField = Preferences.Get(nameof(PageFilterWorkPerformanceListDateTo), new DateTime(DateTime.Now.Year, 12, 31));

			// Work-performance settings default to Standard use with GPS location off.
			WorkPerformanceMethodOfUseField = (WorkPerformanceMethodOfUseType)Preferences.Get(nameof(WorkPerformanceMethodOfUse), (int)WorkPerformanceMethodOfUseType.Standard);
			WorkPerformanceGpsLocateField = Preferences.Get(nameof(WorkPerformanceGpsLocate), false);

			// Attendance settings default to inactive with zoom 1, no item action, both buttons
			// shown, activity hidden and no automatic default.
			AttendanceSystemActiveField = Preferences.Get(nameof(AttendanceSystemActive), false);
			AttendanceSystemZoomField = Preferences.Get(nameof(AttendanceSystemZoom), 1);
			AttendanceSystemItemActionField = (AttendanceSystemItemActionType)Preferences.Get(nameof(AttendanceSystemItemAction), (int)AttendanceSystemItemActionType.Disabled);
			AttendanceSystemHideButtonCameraField = Preferences.Get(nameof(AttendanceSystemHideButtonCamera), false);
			AttendanceSystemHideButtonEntryPINField = Preferences.Get(nameof(AttendanceSystemHideButtonEntryPIN), false);
			AttendanceSystemShowActivityField = Preferences.Get(nameof(AttendanceSystemShowActivity), false);
			AttendanceSystemAutoUseDefaultField = Preferences.Get(nameof(AttendanceSystemAutoUseDefault), false);

			// Default layout of the eight home buttons: button 4 starts Empty and the rest point
			// at fixed menu items. Each button has its own key, PageHomeButton1 to
			// PageHomeButton8.
			PageHomeButton1Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton1), (int)MainPageMenuItem.ItemType.Income);
			PageHomeButton2Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton2), (int)MainPageMenuItem.ItemType.IncomeNegative);
			PageHomeButton3Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton3), (int)MainPageMenuItem.ItemType.IncomeDelivery);
			PageHomeButton4Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton4), (int)MainPageMenuItem.ItemType.Empty);
			PageHomeButton5Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton5), (int)MainPageMenuItem.ItemType.WorkPerformance);
			PageHomeButton6Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton6), (int)MainPageMenuItem.ItemType.JobList);
			PageHomeButton7Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton7), (int)MainPageMenuItem.ItemType.OrderList);
			PageHomeButton8Field = (MainPageMenuItem.ItemType)Preferences.Get(nameof(PageHomeButton8), (int)MainPageMenuItem.ItemType.AttendanceSystem);
		}

		private string ApiEndPointField;
		public string ApiEndPoint
		{
			get
			{
				return ApiEndPointField;
			}
			// Every setter follows this order: field, event, store. Assigning the field first
			// means PropertyChanged handlers read the new value. The write to Preferences runs
			// only after all handlers return, so an exception thrown by a handler leaves the
			// stored value unchanged. No equality check is made, so assigning the current value
			// still raises the event and rewrites the key.
			set
			{
				ApiEndPointField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(ApiEndPoint), value);
			}
		}
		/// <summary>
		/// Stored under the key "ApiCID"; renaming the property renames the key and orphans the
		/// value already saved on devices.
		/// </summary>
		private string ApiCIDField;
		public string ApiCID
		{
			get
			{
				return ApiCIDField;
			}
			set
			{
				ApiCIDField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(ApiCID), value);
			}
		}

		/// <summary>
		/// The property name doubles as the storage key here and for every setting below, so
		/// renames need the same care as ApiCID.
		/// </summary>
		private bool AttendanceSystemActiveField;
		public bool AttendanceSystemActive
		{
			get
			{
				return AttendanceSystemActiveField;
			}
			set
			{
				AttendanceSystemActiveField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(AttendanceSystemActive), value);
			}
		}
		/// <summary>
		/// No range check; whatever int is assigned is raised and stored, and LoadAsync returns it
		/// unchanged.
		/// </summary>
		private int AttendanceSystemZoomField;
		public int AttendanceSystemZoom
		{
			get
			{
				return AttendanceSystemZoomField;
			}
			set
			{
				AttendanceSystemZoomField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(AttendanceSystemZoom), value);
			}
		}
		private AttendanceSystemItemActionType AttendanceSystemItemActionField;
		public AttendanceSystemItemActionType AttendanceSystemItemAction
		{
			get
			{
				return AttendanceSystemItemActionField;
			}
			set
			{
				AttendanceSystemItemActionField = value;
				this.OnPropertyChanged();
				// Cast to int so the int-typed Get in LoadAsync reads it back; the same holds for
				// every enum-valued setter.
				Preferences.Set(nameof(AttendanceSystemItemAction), (int)value);
			}
		}
		private bool AttendanceSystemHideButtonCameraField;
		public bool AttendanceSystemHideButtonCamera
		{
			get
			{
				return AttendanceSystemHideButtonCameraField;
			}
			set
			{
				AttendanceSystemHideButtonCameraField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(AttendanceSystemHideButtonCamera), value);
			}
		}
		private bool AttendanceSystemHideButtonEntryPINField;
		public bool AttendanceSystemHideButtonEntryPIN
		{
			get
			{
				return AttendanceSystemHideButtonEntryPINField;
			}
			set
			{
				AttendanceSystemHideButtonEntryPINField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(AttendanceSystemHideButtonEntryPIN), value);
			}
		}
		private bool AttendanceSystemShowActivityField;
		public bool AttendanceSystemShowActivity
		{
			get
			{
				return AttendanceSystemShowActivityField;
			}
			set
			{
				AttendanceSystemShowActivityField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(AttendanceSystemShowActivity), value);
			}
		}
		private bool AttendanceSystemAutoUseDefaultField;
		public bool AttendanceSystemAutoUseDefault
		{
			get
			{
				return AttendanceSystemAutoUseDefaultField;
			}
			set
			{
				AttendanceSystemAutoUseDefaultField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(AttendanceSystemAutoUseDefault), value);
			}
		}

		/// <summary>
		/// Which page opens first; stored as the int of a MainPageMenuItem.ItemType.
		/// </summary>
		private MainPageMenuItem.ItemType GenerallyHomePageField;
		public MainPageMenuItem.ItemType GenerallyHomePage
		{
			get
			{
				return GenerallyHomePageField;
			}
			set
			{
				GenerallyHomePageField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyHomePage), (int)value);
			}
		}
		private bool GenerallySaveTakenPhotoToDeviceField;
		public bool GenerallySaveTakenPhotoToDevice
		{
			get
			{
				return GenerallySaveTakenPhotoToDeviceField;
			}
			set
			{
				GenerallySaveTakenPhotoToDeviceField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallySaveTakenPhotoToDevice), value);
			}
		}
		/// <summary>
		/// Accepts any int, zero or negative included, and stores it as given; the 2560 default
		/// matters only before the first assignment.
		/// </summary>
		private int GenerallyResizePhotoBeforeSendToSizeField;
		public int GenerallyResizePhotoBeforeSendToSize
		{
			get
			{
				return GenerallyResizePhotoBeforeSendToSizeField;
			}
			set
			{
				GenerallyResizePhotoBeforeSendToSizeField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyResizePhotoBeforeSendToSize), value);
			}
		}
		/// <summary>
		/// Stored as a plain bool; the default is false.
		/// </summary>
		private bool GenerallyAllMediaWithMultiSelectField;
		public bool GenerallyAllMediaWithMultiSelect
		{
			get
			{
				return GenerallyAllMediaWithMultiSelectField;
			}
			set
			{
				GenerallyAllMediaWithMultiSelectField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyAllMediaWithMultiSelect), value);
			}
		}
		/// <summary>
		/// Stored as given; LoadAsync falls back to 0 only when the key is missing.
		/// </summary>
		private int GenerallyLogoutInactiveField;
		public int GenerallyLogoutInactive
		{
			get
			{
				return GenerallyLogoutInactiveField;
			}
			set
			{
				GenerallyLogoutInactiveField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyLogoutInactive), value);
			}
		}
		/// <summary>
		/// Each logout-after flag is an independent bool with its own key, all defaulting to false,
		/// and none of them affects the others in this class.
		/// </summary>
		private bool GenerallyLogoutAfterCreateIncomeField;
		public bool GenerallyLogoutAfterCreateIncome
		{
			get
			{
				return GenerallyLogoutAfterCreateIncomeField;
			}
			set
			{
				GenerallyLogoutAfterCreateIncomeField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyLogoutAfterCreateIncome), value);
			}
		}
		private bool GenerallyLogoutAfterCreateIncomeNegativeField;
		public bool GenerallyLogoutAfterCreateIncomeNegative
		{
			get
			{
				return GenerallyLogoutAfterCreateIncomeNegativeField;
			}
			set
			{
				GenerallyLogoutAfterCreateIncomeNegativeField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyLogoutAfterCreateIncomeNegative), value);
			}
		}
		private bool GenerallyLogoutAfterCreateIncomeDeliveryField;
		public bool GenerallyLogoutAfterCreateIncomeDelivery
		{
			get
			{
				return GenerallyLogoutAfterCreateIncomeDeliveryField;
			}
			set
			{
				GenerallyLogoutAfterCreateIncomeDeliveryField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyLogoutAfterCreateIncomeDelivery), value);
			}
		}
		private bool GenerallyLogoutAfterStartWorkPerformanceField;
		public bool GenerallyLogoutAfterStartWorkPerformance
		{
			get
			{
				return GenerallyLogoutAfterStartWorkPerformanceField;
			}
			set
			{
				GenerallyLogoutAfterStartWorkPerformanceField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyLogoutAfterStartWorkPerformance), value);
			}
		}
		private bool GenerallyLogoutAfterEndWorkPerformanceField;
		public bool GenerallyLogoutAfterEndWorkPerformance
		{
			get
			{
				return GenerallyLogoutAfterEndWorkPerformanceField;
			}
			set
			{
				GenerallyLogoutAfterEndWorkPerformanceField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyLogoutAfterEndWorkPerformance), value);
			}
		}
		private bool GenerallyLogoutAfterSaveAttachmentsField;
		public bool GenerallyLogoutAfterSaveAttachments
		{
			get
			{
				return GenerallyLogoutAfterSaveAttachmentsField;
			}
			set
			{
				GenerallyLogoutAfterSaveAttachmentsField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyLogoutAfterSaveAttachments), value);
			}
		}
		/// <summary>
		/// Nothing in this class reads this flag: the PageFilter setters below write to Preferences
		/// on every assignment whatever its value.
		/// </summary>
		private bool GenerallySaveFilterValuesField;
		public bool GenerallySaveFilterValues
		{
			get
			{
				return GenerallySaveFilterValuesField;
			}
			set
			{
				GenerallySaveFilterValuesField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallySaveFilterValues), value);
			}
		}
		/// <summary>
		/// Defaults to false; stored as a plain bool.
		/// </summary>
		private bool GenerallyEnableOfflineField;
		public bool GenerallyEnableOffline
		{
			get
			{
				return GenerallyEnableOfflineField;
			}
			set
			{
				GenerallyEnableOfflineField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(GenerallyEnableOffline), value);
			}
		}

		/// <summary>
		/// Stored as an int through the cast in the setter; it is read back with an
		/// EndUserPriceWithRabat default.
		/// </summary>
		private IncomeNegativeItemSalePriceType IncomeNegativeItemSalePriceField;
		public IncomeNegativeItemSalePriceType IncomeNegativeItemSalePrice
		{
			get
			{
				return IncomeNegativeItemSalePriceField;
			}
			set
			{
				IncomeNegativeItemSalePriceField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(IncomeNegativeItemSalePrice), (int)value);
			}
		}
		/// <summary>
		/// Both VAT flags default to true but use separate keys, one for the sale price and one for
		/// list display, so they can differ.
		/// </summary>
		private bool IncomeNegativeItemSaleIsWithVATField;
		public bool IncomeNegativeItemSaleIsWithVAT
		{
			get
			{
				return IncomeNegativeItemSaleIsWithVATField;
			}
			set
			{
				IncomeNegativeItemSaleIsWithVATField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(IncomeNegativeItemSaleIsWithVAT), value);
			}
		}
		private bool IncomeNegativeItemsDisplayPriceWithVATField;
		public bool IncomeNegativeItemsDisplayPriceWithVAT
		{
			get
			{
				return IncomeNegativeItemsDisplayPriceWithVATField;
			}
			set
			{
				IncomeNegativeItemsDisplayPriceWithVATField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(IncomeNegativeItemsDisplayPriceWithVAT), value);
			}
		}
		/// <summary>
		/// 0 is the value LoadAsync supplies when unset, so stored data cannot tell an explicit 0
		/// apart from "never chosen".
		/// </summary>
		private int IncomeNegativeDefaultCompanyIDField;
		public int IncomeNegativeDefaultCompanyID
		{
			get
			{
				return IncomeNegativeDefaultCompanyIDField;
			}
			set
			{
				IncomeNegativeDefaultCompanyIDField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(IncomeNegativeDefaultCompanyID), value);
			}
		}
		/// <summary>
		/// Paired with IncomeNegativeDefaultCompanyID; the empty string is the unset value after
		/// loading.
		/// </summary>
		private string IncomeNegativeDefaultCompanyNameField;
		public string IncomeNegativeDefaultCompanyName
		{
			get
			{
				return IncomeNegativeDefaultCompanyNameField;
			}
			set
			{
				IncomeNegativeDefaultCompanyNameField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(IncomeNegativeDefaultCompanyName), value);
			}
		}

		/// <summary>
		/// Stored as an int; the load default is AddToListGrouped.
		/// </summary>
		private InputDeviceItemActionType InputDeviceItemActionField;
		public InputDeviceItemActionType InputDeviceItemAction
		{
			get
			{
				return InputDeviceItemActionField;
			}
			set
			{
				InputDeviceItemActionField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(InputDeviceItemAction), (int)value);
			}
		}

		/// <summary>
		/// Stored as an int; the load default is Income.
		/// </summary>
		private InputDeviceHomeActionType InputDeviceHomeActionField;
		public InputDeviceHomeActionType InputDeviceHomeAction
		{
			get
			{
				return InputDeviceHomeActionField;
			}
			set
			{
				InputDeviceHomeActionField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(InputDeviceHomeAction), (int)value);
			}
		}

		/// <summary>
		/// Both input-device flags default to false.
		/// </summary>
		private bool InputDeviceUseFrontCameraIfAvailableField;
		public bool InputDeviceUseFrontCameraIfAvailable
		{
			get
			{
				return InputDeviceUseFrontCameraIfAvailableField;
			}
			set
			{
				InputDeviceUseFrontCameraIfAvailableField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(InputDeviceUseFrontCameraIfAvailable), value);
			}
		}
		private bool InputDeviceUseUsbDeviceAsBarcodeReaderField;
		public bool InputDeviceUseUsbDeviceAsBarcodeReader
		{
			get
			{
				return InputDeviceUseUsbDeviceAsBarcodeReaderField;
			}
			set
			{
				InputDeviceUseUsbDeviceAsBarcodeReaderField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(InputDeviceUseUsbDeviceAsBarcodeReader), value);
			}
		}
		/// <summary>
		/// From and To are separate keys with separate setters, and no setter checks that From is
		/// not later than To, so a reversed range can be stored.
		/// </summary>
		private DateTime PageFilterIncomeListDateFromField;
		public DateTime PageFilterIncomeListDateFrom
		{
			get
			{
				return PageFilterIncomeListDateFromField;
			}
			set
			{
				PageFilterIncomeListDateFromField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterIncomeListDateFrom), value);
			}
		}
		/// <summary>
		/// Written on every assignment; the last-day-of-year default applies only until the first
		/// write.
		/// </summary>
		private DateTime PageFilterIncomeListDateToField;
		public DateTime PageFilterIncomeListDateTo
		{
			get
			{
				return PageFilterIncomeListDateToField;
			}
			set
			{
				PageFilterIncomeListDateToField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterIncomeListDateTo), value);
			}
		}
		/// <summary>
		/// Same pattern for the IncomeNegative list filter, with its own pair of keys.
		/// </summary>
		private DateTime PageFilterIncomeNegativeListDateFromField;
		public DateTime PageFilterIncomeNegativeListDateFrom
		{
			get
			{
				return PageFilterIncomeNegativeListDateFromField;
			}
			set
			{
				PageFilterIncomeNegativeListDateFromField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterIncomeNegativeListDateFrom), value);
			}
		}
		private DateTime PageFilterIncomeNegativeListDateToField;
		public DateTime PageFilterIncomeNegativeListDateTo
		{
			get
			{
				return PageFilterIncomeNegativeListDateToField;
			}
			set
			{
				PageFilterIncomeNegativeListDateToField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterIncomeNegativeListDateTo), value);
			}
		}
		/// <summary>
		/// Same pattern for the IncomeDelivery list filter.
		/// </summary>
		private DateTime PageFilterIncomeDeliveryListDateFromField;
		public DateTime PageFilterIncomeDeliveryListDateFrom
		{
			get
			{
				return PageFilterIncomeDeliveryListDateFromField;
			}
			set
			{
				PageFilterIncomeDeliveryListDateFromField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterIncomeDeliveryListDateFrom), value);
			}
		}
		private DateTime PageFilterIncomeDeliveryListDateToField;
		public DateTime PageFilterIncomeDeliveryListDateTo
		{
			get
			{
				return PageFilterIncomeDeliveryListDateToField;
			}
			set
			{
				PageFilterIncomeDeliveryListDateToField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterIncomeDeliveryListDateTo), value);
			}
		}
		/// <summary>
		/// Same pattern for the order list filter.
		/// </summary>
		private DateTime PageFilterOrderListDateFromField;
		public DateTime PageFilterOrderListDateFrom
		{
			get
			{
				return PageFilterOrderListDateFromField;
			}
			set
			{
				PageFilterOrderListDateFromField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterOrderListDateFrom), value);
			}
		}
		private DateTime PageFilterOrderListDateToField;
		public DateTime PageFilterOrderListDateTo
		{
			get
			{
				return PageFilterOrderListDateToField;
			}
			set
			{
				PageFilterOrderListDateToField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterOrderListDateTo), value);
			}
		}
		/// <summary>
		/// Same pattern for the job list filter.
		/// </summary>
		private DateTime PageFilterJobListDateFromField;
		public DateTime PageFilterJobListDateFrom
		{
			get
			{
				return PageFilterJobListDateFromField;
			}
			set
			{
				PageFilterJobListDateFromField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterJobListDateFrom), value);
			}
		}
		private DateTime PageFilterJobListDateToField;
		public DateTime PageFilterJobListDateTo
		{
			get
			{
				return PageFilterJobListDateToField;
			}
			set
			{
				PageFilterJobListDateToField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterJobListDateTo), value);
			}
		}
		/// <summary>
		/// Same pattern for the work-performance list filter.
		/// </summary>
		private DateTime PageFilterWorkPerformanceListDateFromField;
		public DateTime PageFilterWorkPerformanceListDateFrom
		{
			get
			{
				return PageFilterWorkPerformanceListDateFromField;
			}
			set
			{
				PageFilterWorkPerformanceListDateFromField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterWorkPerformanceListDateFrom), value);
			}
		}
		private DateTime PageFilterWorkPerformanceListDateToField;
		public DateTime PageFilterWorkPerformanceListDateTo
		{
			get
			{
				return PageFilterWorkPerformanceListDateToField;
			}
			set
			{
				PageFilterWorkPerformanceListDateToField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageFilterWorkPerformanceListDateTo), value);
			}
		}

		/// <summary>
		/// Button slots are independent, and no check prevents the same ItemType from appearing on
		/// several buttons; Empty is an ordinary stored value.
		/// </summary>
		private MainPageMenuItem.ItemType PageHomeButton1Field;
		public MainPageMenuItem.ItemType PageHomeButton1
		{
			get
			{
				return PageHomeButton1Field;
			}
			set
			{
				PageHomeButton1Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton1), (int)value);
			}
		}
		private MainPageMenuItem.ItemType PageHomeButton2Field;
		public MainPageMenuItem.ItemType PageHomeButton2
		{
			get
			{
				return PageHomeButton2Field;
			}
			set
			{
				PageHomeButton2Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton2), (int)value);
			}
		}
		private MainPageMenuItem.ItemType PageHomeButton3Field;
		public MainPageMenuItem.ItemType PageHomeButton3
		{
			get
			{
				return PageHomeButton3Field;
			}
			set
			{
				PageHomeButton3Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton3), (int)value);
			}
		}
		/// <summary>
		/// The only button whose load default is Empty.
		/// </summary>
		private MainPageMenuItem.ItemType PageHomeButton4Field;
		public MainPageMenuItem.ItemType PageHomeButton4
		{
			get
			{
				return PageHomeButton4Field;
			}
			set
			{
				PageHomeButton4Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton4), (int)value);
			}
		}
		private MainPageMenuItem.ItemType PageHomeButton5Field;
		public MainPageMenuItem.ItemType PageHomeButton5
		{
			get
			{
				return PageHomeButton5Field;
			}
			set
			{
				PageHomeButton5Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton5), (int)value);
			}
		}
		private MainPageMenuItem.ItemType PageHomeButton6Field;
		public MainPageMenuItem.ItemType PageHomeButton6
		{
			get
			{
				return PageHomeButton6Field;
			}
			set
			{
				PageHomeButton6Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton6), (int)value);
			}
		}
		private MainPageMenuItem.ItemType PageHomeButton7Field;
		public MainPageMenuItem.ItemType PageHomeButton7
		{
			get
			{
				return PageHomeButton7Field;
			}
			set
			{
				PageHomeButton7Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton7), (int)value);
			}
		}
		private MainPageMenuItem.ItemType PageHomeButton8Field;
		public MainPageMenuItem.ItemType PageHomeButton8
		{
			get
			{
				return PageHomeButton8Field;
			}
			set
			{
				PageHomeButton8Field = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(PageHomeButton8), (int)value);
			}
		}

		/// <summary>
		/// Kept in SecureStorage rather than Preferences, and read only by the awaited call in
		/// LoadAsync.
		/// </summary>
		private string SafeLoggedField;
		public string SafeLogged
		{
			get
			{
				return SafeLoggedField;
			}
			set
			{
				SafeLoggedField = value;
				this.OnPropertyChanged();
				// The task returned by SetAsync is not awaited. The field and the event update at
				// once, and the setter returns before the secure write finishes.
				SecureStorage.SetAsync(nameof(SafeLogged), value);
			}
		}

		/// <summary>
		/// Stored as an int; the load default is Standard (0).
		/// </summary>
		private WorkPerformanceMethodOfUseType WorkPerformanceMethodOfUseField;
		public WorkPerformanceMethodOfUseType WorkPerformanceMethodOfUse
		{
			get
			{
				return WorkPerformanceMethodOfUseField;
			}
			set
			{
				WorkPerformanceMethodOfUseField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(WorkPerformanceMethodOfUse), (int)value);
			}
		}

		/// <summary>
		/// Defaults to false.
		/// </summary>
		private bool WorkPerformanceGpsLocateField;
		public bool WorkPerformanceGpsLocate
		{
			get
			{
				return WorkPerformanceGpsLocateField;
			}
			set
			{
				WorkPerformanceGpsLocateField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(WorkPerformanceGpsLocate), value);
			}
		}

		/// <summary>
		/// Stored as a plain string; the fixed literal in LoadAsync is used only while the key is
		/// absent.
		/// </summary>
		private string ZebraIntentActionField;
		public string ZebraIntentAction
		{
			get
			{
				return ZebraIntentActionField;
			}
			set
			{
				ZebraIntentActionField = value;
				this.OnPropertyChanged();
				Preferences.Set(nameof(ZebraIntentAction), value);
			}
		}
	}
}
