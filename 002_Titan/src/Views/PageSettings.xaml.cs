/*
 * Code-behind for the settings page. Picker and switch handlers write the user's choices into the
 * shared Storage.Settings.Instance object. Most handlers return early until bIsInited is set, so
 * selection changes raised before then never reach the settings. Buttons open modal pages for
 * printer guidance, a company finder and app info. Two reload buttons run background jobs, each
 * guarded by its own flag so a second click is ignored while a run is in progress.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Titan.Models;
using Titan.Services;
using Titan.Storage;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Titan.Views
{
	public partial class PageSettings : ContentPage
	{
		#region Functions

		#region vCheckboxLabelChange_Toggled
		void CheckboxLabelChange_Toggled(object sender, ToggledEventArgs e)
		{
			try
			{
				if (sender is Switch && ((Switch)sender).Parent is StackLayout)
				{
					// First throws when the switch's StackLayout has no Label child; that
					// exception is caught below and logged, and no text changes.
					object child = ((StackLayout)((Switch)sender).Parent).Children.First(c => c is Label);
					if (child != null)
					{
						((Label)child).Text = ((Switch)sender).IsToggled ? "Áno" : "Nie";
					}
				}
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_SettingsInstance_PropertyChanged
		void SettingsInstance_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// A null argument takes the same path as a change to
				// IncomeNegativeDefaultCompanyID, so passing null refreshes the cancel button
				// without naming a property.
				if (e == null || (e != null && e?.PropertyName == "IncomeNegativeDefaultCompanyID"))
				{
					// An ID of 0 means no default company, which is the value the cancel handler
					// writes, so the button shows only while a company is chosen.
					BtnIncomeNegativeCompanyCancel.IsVisible = Storage.Settings.Instance.IncomeNegativeDefaultCompanyID > 0;
				}
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion
		#endregion

		#region Events

		#region v_Picker_Change
		void PckGenerallyHomePage_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				// The menu item is found by its title, not by index. If no title matches the
				// picker text, the home page falls back to Home. A null SelectedItem throws on
				// ToString and is logged instead.
				if (lPageMainMenuItems.Find(m => m.Title == PckGenerallyHomePage.SelectedItem.ToString()) != null)
				{
					Storage.Settings.Instance.GenerallyHomePage = lPageMainMenuItems.Find(m => m.Title == PckGenerallyHomePage.SelectedItem.ToString()).Id;
				}
				else
				{
					Storage.Settings.Instance.GenerallyHomePage = MainPageMenuItem.ItemType.Home;
				}
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}

		void PckInputDeviceItemAction_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				// SelectedIndex is cast straight to the enum, so the picker's item order must
				// match the enum's numeric values. For example, index 2 becomes the enum member
				// whose value is 2.
				Storage.Settings.Instance.InputDeviceItemAction = (Storage.Settings.InputDeviceItemActionType)PckInputDeviceItemAction.SelectedIndex;
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}

		void PckInputDeviceHomeAction_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				Storage.Settings.Instance.InputDeviceHomeAction = (Storage.Settings.InputDeviceHomeActionType)PckInputDeviceHomeAction.SelectedIndex;
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_BtnZebraGuide_Clicked
		void BtnZebraGuide_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The returned task is not awaited, so this catch only sees errors raised before
				// PushModalAsync first yields.
				Navigation.PushModalAsync(new NavigationPage(new PageSettingsZebra()));
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_PckSettingsImages
		void PckGenerallySaveTakenPhotoToDevice_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				// The picker index is mapped through lGenerallySaveTakenPhotoToDeviceIndex, so the
				// stored value is the table entry, not the index. An index outside the table
				// throws and is logged.
				Storage.Settings.Instance.GenerallyResizePhotoBeforeSendToSize = lGenerallySaveTakenPhotoToDeviceIndex[PckGenerallySaveTakenPhotoToDevice.SelectedIndex];
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_PckIncomeNegativeItemSalePrice
		void PckIncomeNegativeItemSalePrice_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				Storage.Settings.Instance.IncomeNegativeItemSalePrice = (Storage.Settings.IncomeNegativeItemSalePriceType)PckIncomeNegativeItemSalePrice.SelectedIndex;
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_PckGeneryllyLogoutInactive
		void PckGenerallyLogoutInactive_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				Storage.Settings.Instance.GenerallyLogoutInactive = lGeneryllyLogoutInactiveIndex[PckGenerallyLogoutInactive.SelectedIndex];
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_BtnIncomeNegativeCompanyFind_Clicked
		void BtnIncomeNegativeCompanyFind_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Open new form
				Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Company, (PageFinder.Result result) =>
				{
					// The finder calls this only when a result is picked. The ID and name are
					// written together so the pair stays consistent.
					Storage.Settings.Instance.IncomeNegativeDefaultCompanyID = result.id;
					Storage.Settings.Instance.IncomeNegativeDefaultCompanyName = result.name;
				})));
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_BtnIncomeNegativeCompanyCancel_Clicked
		async void BtnIncomeNegativeCompanyCancel_Clicked(object sender, EventArgs e)
		{
			try
			{
				// A null sender skips the confirmation dialog, so code calling this handler with
				// null clears the default company at once.
				if (sender != null && !await DisplayAlert("Zrusiť", "Naozaj chcete zrušiť predvoleného odberateľa?", "Áno, zrušiť", "Nie")) return;
				Storage.Settings.Instance.IncomeNegativeDefaultCompanyID = 0;
				Storage.Settings.Instance.IncomeNegativeDefaultCompanyName = string.Empty;
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_CkAttendanceSystemActive_Toggled
		void SwAttendanceSystemActive_Toggled(object sender, ToggledEventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				// The handler only shows a notice and changes no setting. The alert is not
				// awaited.
				DisplayAlert("Dochádzkový systém", "Aby sa zmeny prejavili je potrebné aplikáciu reštartovať.", "Ok, rozumiem");
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_BtnAppInformation_Clicked
		void BtnAppInformation_Clicked(object sender, EventArgs e)
		{
			try
			{
				Navigation.PushModalAsync(new NavigationPage(new PageInfo()));
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_PckAttendanceSystemZoom_SelectedIndexChanged
		void PckAttendanceSystemZoom_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				// Only a change flag is raised here; the zoom value itself is not written by this
				// handler.
				Services.LocalData.Changes.AttendanceSystem = true;
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_PckPageHomeButton_SelectedIndexChanged
		void PckPageHomeButton_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				if (sender != null && sender is Picker)
				{
					// Empty is kept when the disabled entry is chosen or no menu title matches.
					// That clears the button slot.
					MainPageMenuItem.ItemType eItem = MainPageMenuItem.ItemType.Empty;
					// A picker with no selection is treated like the disabled entry.
					string sSelectedTitle = (sender as Picker).SelectedItem?.ToString() ?? sDisabledText;
					if (sSelectedTitle != sDisabledText && lPageMainMenuItems.Find(m => m.Title == sSelectedTitle) != null)
					{
						eItem = lPageMainMenuItems.Find(m => m.Title == sSelectedTitle).Id;
					}
					// One handler serves all eight pickers. The sender is compared with each
					// picker to choose which PageHomeButton slot gets eItem, and a sender that is
					// none of them writes nothing.
					if ((sender as Picker) == PckPageHomeButton1) Storage.Settings.Instance.PageHomeButton1 = eItem;
					if ((sender as Picker) == PckPageHomeButton2) Storage.Settings.Instance.PageHomeButton2 = eItem;
					if ((sender as Picker) == PckPageHomeButton3) Storage.Settings.Instance.PageHomeButton3 = eItem;
					if ((sender as Picker) == PckPageHomeButton4) Storage.Settings.Instance.PageHomeButton4 = eItem;
					if ((sender as Picker) == PckPageHomeButton5) Storage.Settings.Instance.PageHomeButton5 = eItem;
					if ((sender as Picker) == PckPageHomeButton6) Storage.Settings.Instance.PageHomeButton6 = eItem;
					if ((sender as Picker) == PckPageHomeButton7) Storage.Settings.Instance.PageHomeButton7 = eItem;
					if ((sender as Picker) == PckPageHomeButton8) Storage.Settings.Instance.PageHomeButton8 = eItem;
				}
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_PckAttendanceSystemItemAction_SelectedIndexChanged
		void PckAttendanceSystemItemAction_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				// As with the other enum pickers, the item order must line up with the numeric
				// values of AttendanceSystemItemActionType.
				Storage.Settings.Instance.AttendanceSystemItemAction = (Storage.Settings.AttendanceSystemItemActionType)PckAttendanceSystemItemAction.SelectedIndex;
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_BtnAppReloadLocalData_Clicked
		void BtnAppReloadLocalData_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The lock flag is set before the task starts and cleared only at the end of the
				// task body, after the load and the alert. Clicks in between return here.
				if (!bIsInited || BtnAppReloadLocalData_ClickedLock) return;
				BtnAppReloadLocalData_ClickedLock = true;
				// Work
				Task.Factory.StartNew(() =>
				{
					// The reload runs on a thread-pool task, not the UI thread. Exceptions thrown
					// inside the task are not seen by this handler's catch.
					Services.LocalData.Load(new Services.LocalData.LoadType { All = true });
					Utility.DisplayAlert("Lokálne dáta", "Aktualizácia lokálnych číselníkov prebehla úspešne!", "Ok");
					BtnAppReloadLocalData_ClickedLock = false;
				});
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion

		#region v_BtnAppReloadDatabase_Clicked
		void BtnAppReloadDatabase_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited || BtnAppReloadDatabase_ClickedLock) return;
				BtnAppReloadDatabase_ClickedLock = true;
				// Work
				Task.Factory.StartNew(() =>
				{
					// Same lock-and-background pattern as the local-data reload, but with a
					// separate flag, so a database reset and a data reload can run at the same
					// time.
					Database.Synchronize.ResetAll();
					Utility.DisplayAlert("Lokálná databáza", "Aktualizácia lokálnej databázy prebehla úspešne!", "Ok");
					BtnAppReloadDatabase_ClickedLock = false;
				});
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion
		#endregion

		#region v_PckWorkPerformanceMethodOfUse_SelectedIndexChanged
		void PckWorkPerformanceMethodOfUse_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!bIsInited) return;
				Storage.Settings.Instance.WorkPerformanceMethodOfUse = (Storage.Settings.WorkPerformanceMethodOfUseType)PckWorkPerformanceMethodOfUse.SelectedIndex;
				// The MainPage instance for WorkPerformance is removed only after the new method
				// is stored, so any later lookup of that page sees the updated setting.
				MainPage.Instance.RemovePageInstance(MainPageMenuItem.ItemType.WorkPerformance);
			}
			catch (Exception e1)
			{
				Utility.WriteError(e1.ToString());
			}
		}
		#endregion
	}
}
