/*
 * Runs the login screen, which picks a licence CID from a dictionary kept serialized in
 * Storage.Settings.Instance.ApiCID and authenticates with username and password, with a scanned
 * code, or silently with a saved auto token. Every successful path stores the server result in
 * App.Instance.Logged and then calls Logged, which loads local data, opens the database, starts
 * background sync and upload, switches to MainPage and, on Android, compares app versions.
 * FillCIDList must run before CIDSelected can return anything, so it runs on each appearance.
 * Auto-login is tried only on the first appearance. Logout clears everything but the CID and shows
 * this page again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Titan.Dependency;
using Titan.Services;
using Titan.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace Titan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPageLogin : ContentPage
	{
		#region Static Variables

		/// <summary>
		/// Set by the constructor; Barcode_OnChanged compares App.Instance.MainPage with it to act
		/// only while this page is shown, and Logout puts it back as MainPage.
		/// </summary>
		public static MainPageLogin Instance;
		/// <summary>
		/// Static so it outlives page instances; after the first OnAppearing it stays true, so
		/// returning here after Logout does not start auto-login again.
		/// </summary>
		private static bool AutologinExecuted;

		#endregion

		#region Local Variables

		/// <summary>
		/// Maps the text shown in PckCID to the CID sent to the API; FillCIDList replaces the whole
		/// dictionary from settings.
		/// </summary>
		private Dictionary<string, string> CIDList = new Dictionary<string, string>();

		#endregion

		#region Constructor

		public MainPageLogin()
		{
			try
			{
				Instance = this;
				InitializeComponent();

				//Migrate from older version
				if (string.IsNullOrEmpty(Storage.Settings.Instance.ApiCID) && !string.IsNullOrEmpty(App.Instance.Logged.auth_cid))
				{
					// This local shadows the field. The migration saves the one CID from the
					// stored session as both key and value, so the picker can offer it.
					Dictionary<string, string> CIDList = new Dictionary<string, string>();
					CIDList.Add(App.Instance.Logged.auth_cid, App.Instance.Logged.auth_cid);
					Storage.Settings.Instance.ApiCID = Extension.Serialize(CIDList);
				}

				// Every scan raises this event; the handler filters by the processed flag and by
				// which page is current.
				Barcode.Changed += Barcode_OnChanged;

				var TapToggleAutologin = new TapGestureRecognizer();
				// Tapping the label flips the Switch that shares its StackLayout, so the label
				// toggles auto-login just as the switch does.
				TapToggleAutologin.Tapped += (sender, e) =>
				{
					if (sender is Label && ((Label)sender).Parent is StackLayout)
					{
						View View = ((StackLayout)((Label)sender).Parent).Children.First(c => c is Switch);
						if (View != null)
						{
							((Switch)View).IsToggled = !((Switch)View).IsToggled;
						}
					}
				};
				LblAutologin.GestureRecognizers.Add(TapToggleAutologin);

				// Camera code login is offered only on Android.
				BtnLoginByCode.IsVisible = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android;
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Asks the app to shut down. Returning true consumes the press, so the login page is never
		/// popped off.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			try
			{
				base.OnBackButtonPressed();
				App.Instance.ShutDownWithCancel();
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}

			//Disable back button
			return true;
		}

		protected override void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// Reloaded on every appearance, so changes made to the stored CID list while
				// another page was shown get picked up.
				FillCIDList();
				if (!AutologinExecuted)
				{
					AutologinExecuted = true;
					LoginAuto();
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		#endregion

		#region Private Event Methods

		#region Barcode_OnChanged

		/// <summary>
		/// The result is marked processed before it is validated, so an empty code still uses up
		/// the event and no later handler acts on it.
		/// </summary>
		public void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
		{
			try
			{
				if (e.result.processed)
				{
					return;
				}

				if (App.Instance.MainPage == Instance)
				{
					e.result.processed = true;

					if (string.IsNullOrEmpty(e.result.code))
					{
						Utility.DisplayAlert("Chyba", "Neplatný čiarový kód!", "Ok");
						return;
					}

					if (string.IsNullOrEmpty(CIDSelected))
					{
						Utility.DisplayAlert("Chyba", "Najskôr musíte vyplniť licenčný kľúč!", "Ok");
						return;
					}

					// A code login sends empty username and password and passes the scanned text
					// as the rfid argument.
					Login(CIDSelected, string.Empty, string.Empty, e.result.code, SwAutologin.IsToggled);
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Order matters: local data and the database are ready before the sync and upload tasks
		/// start, and both tasks run without being awaited while the screen changes at once.
		/// </summary>
		public void Logged()
		{
			string sAppVersionLast;

			try
			{
				//Local data load
				LocalData.Load(new LocalData.LoadType { All = true });

				//Open local database
				Database.Open();

				//Update all content of industry
				System.Threading.Tasks.Task.Factory.StartNew(() => { return Database.Synchronize.UpdateAll(); });

				//Send all changes to API
				System.Threading.Tasks.Task.Factory.StartNew(() => { Offline.SendChanges(); });

				//Change screen
				App.Instance.MainPage = MainPage.Instance;

				if (Device.RuntimePlatform == Device.Android)
				{
					System.Threading.Tasks.Task.Delay(100);
				}

				//Check current version
				try
				{
					if (Device.RuntimePlatform == Device.Android)
					{
						//Get Version Name from API
						sAppVersionLast = new Api.ServiceClient.Public().AppVersionAndroid();
						//Get my version name
						string versionName = Utility.GetVersion();

						//Check identity
						if (!string.IsNullOrEmpty(versionName) && !string.IsNullOrEmpty(sAppVersionLast) && versionName != sAppVersionLast)
						{
							// Turns each version into one number, e.g. "1.10.0" gives 1*1000000 +
							// 10*1000 + 0 = 1010000 and "1.2.3" gives 1002003, so 1.10.0 counts as
							// newer where a string compare would not; minor and patch parts must
							// stay below 1000 for this ordering to hold.
							string[] versionNewStringSplit = sAppVersionLast.Split(new char[] { '.' });
							string[] versionMyStringSplit = versionName.Split(new char[] { '.' });
							// Versions that do not have exactly three dot-separated parts are not
							// compared, and no prompt appears.
							if (versionNewStringSplit.Length == 3 && versionMyStringSplit.Length == 3)
							{
								int versionNew = Extension.ToInt(versionNewStringSplit[0]) * 1000000
											   + Extension.ToInt(versionNewStringSplit[1]) * 1000
											   + Extension.ToInt(versionNewStringSplit[2]);

								int versionMy = Extension.ToInt(versionMyStringSplit[0]) * 1000000
											  + Extension.ToInt(versionMyStringSplit[1]) * 1000
											  + Extension.ToInt(versionMyStringSplit[2]);

								if (versionNew > versionMy)
								{
									//New version available, show information for user, and open Install Dialog
									ThreadHelper.RunOnMainThread(async () =>
									{
										// The store opens only after the user dismisses the alert.
										await this.DisplayAlert("Aktualizácia " + sAppVersionLast, "K dispozícii je nová aktualizácia, prosím vykonajte aktualizáciu.", "Ok");
										DependencyService.Get<IDependencyCrossPlatform>().OpenMarket();
									});
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Utility.WriteError(ex.ToString());
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		/// <summary>
		/// A result with an empty auth_token is treated as bad credentials. Only ServiceException
		/// is caught here; any other exception goes back to the caller's own catch.
		/// </summary>
		public void Login(string cid, string username, string password, string rfid, bool auto)
		{
			try
			{
				Api.Class.Login login = new Api.ServiceClient.Login().Authorize(cid, username, password, rfid, auto);

				if (!string.IsNullOrEmpty(login.auth_token))
				{
					//Save logged data
					App.Instance.Logged = login;
					//Change screen
					Logged();
				}
				else
				{
					Utility.DisplayAlert("Nesprávne údaje", "Nesprávne údaje!", "Ok");
				}
			}
			catch (Api.Class.ServiceException exService)
			{
				// A 405 status means too many attempts, and a second call asks the server how many
				// seconds the block lasts.
				if (exService.Status == HttpStatusCode.MethodNotAllowed)
				{
					//Wait time error
					int seconds = new Api.ServiceClient.Login().AuthorizeBanTime();

					Utility.DisplayAlert("Nesprávne údaje", "Prihlasovanie je zablokované na " + seconds + " sekúnd!", "Ok");
				}
				else if (exService.Status == HttpStatusCode.Forbidden || exService.Status == HttpStatusCode.Unauthorized)
				{
					//Wrong username or password error
					Utility.DisplayAlert("Nesprávne údaje", "Nesprávne údaje!", "Ok");
				}
				else if (exService.Status == HttpStatusCode.RequestTimeout)
				{
					//Server down error
					Utility.DisplayAlert("Neznáma chyba", "Server neodpovedá! Skúste pokus zopakovať neskôr prosím.", "Ok");
				}
				else
				{
					//Other error
					Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
					Utility.WriteError(exService.ToString());
				}
			}
		}

		/// <summary>
		/// Runs only when the stored session has both a CID and an auto token, which Logout and
		/// BtnLogin_Clicked leave empty.
		/// </summary>
		public void LoginAuto()
		{
			try
			{
				if (!string.IsNullOrEmpty(App.Instance.Logged.auth_cid) && !string.IsNullOrEmpty(App.Instance.Logged.auth_token_auto))
				{
					try
					{
						//Check internet connection
						if (!App.Instance.IsOnline)
						{
							// When offline, a yes goes straight to Logged on the main thread with
							// the stored session and no server check; a no leaves the login form
							// shown.
							Utility.DisplayAlert("Offline", "K dispozícii nie je žiadne internetové pripojenie. Chcete pokračovať v režime offline?", "Áno", "Nie", bYes =>
							{
								if (!bYes)
								{
									return;
								}

								ThreadHelper.RunOnMainThread(() =>
								{
									//Change screen
									Logged();
								});
							});
							// Returns at once; the dialog callback decides later whether to go on.
							return;
						}

						// A successful auto-login replaces the whole stored session with the new
						// server result.
						Api.Class.Login login = new Api.ServiceClient.Login().AuthorizeAuto(App.Instance.Logged.auth_cid, App.Instance.Logged.auth_token_auto);

						if (!string.IsNullOrEmpty(login.auth_token))
						{
							//Save logged data
							App.Instance.Logged = login;
							//Change screen
							Logged();
						}
					}
					catch (Api.Class.ServiceException http) when (http.Status == HttpStatusCode.Unauthorized || http.Status == HttpStatusCode.Forbidden)
					{
						//Logout force, because this device was removed by admin
						Logout();
					}
					catch (Exception)
					{
						//Api connection failed
						Utility.DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
					}
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		public void LogoutWithCancel()
		{
			try
			{
				// The confirmation has to be awaited on the main thread; Logout runs only if the
				// user picks the first button.
				ThreadHelper.RunOnMainThread(async () =>
				{
					if (await App.Instance.MainPage.DisplayAlert("Odhlásenie", "Naozaj sa chcete odhlásiť?", "Áno, odhlásiť", "Nie"))
					{
						Logout();
					}
				});
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		/// <summary>
		/// The server logout is tried only when a token exists, and its failure is ignored, so the
		/// local logout always goes on.
		/// </summary>
		public void Logout()
		{
			try
			{
				//API autologin remove
				try
				{
					if (!string.IsNullOrEmpty(App.Instance.Logged.auth_token))
					{
						new Api.ServiceClient.Login().Logout(App.Instance.Logged.auth_token, App.Instance.Logged.auth_token_auto);
					}
				}
				catch (Exception)
				{
					//We don't want log this error, because Server can be disconnected and App is not responding
				}

				//Clear logged data
				App.Instance.Logged = new Api.Class.Login { auth_cid = App.Instance.Logged.auth_cid };

				//Change screen
				App.Instance.MainPage = Instance;

				MainPage.Instance = null;
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		#endregion

		#region XAML Event Methods

		/// <summary>
		/// Checks run in this order: CID, then a session reset for a changed CID, then username,
		/// password and connection.
		/// </summary>
		private void BtnLogin_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(CIDSelected))
				{
					Utility.DisplayAlert("Chyba", "Musíte vybrať licenčný kľúč!", "Ok");
					return;
				}

				// Choosing a different CID throws away the saved session, so tokens from one
				// licence are never reused with another.
				if (App.Instance.Logged.auth_cid != CIDSelected)
				{
					App.Instance.Logged = new Api.Class.Login { auth_cid = CIDSelected };
				}

				if (string.IsNullOrEmpty(TxUsername.Text))
				{
					Utility.DisplayAlert("Chyba", "Musíte vyplniť prihlasovacie meno!", "Ok");
					TxUsername.Focus();
					return;
				}

				if (string.IsNullOrEmpty(TxPassword.Text))
				{
					Utility.DisplayAlert("Chyba", "Musíte vyplniť prihlasovacie heslo!", "Ok");
					TxPassword.Focus();
					return;
				}

				//Check internet connection
				if (!Api.Dependency.IsOnline)
				{
					Utility.DisplayAlert("Offline", "Prihlásenie nie je možné. Nie je k dispozícii žiadne internetové pripojenie.", "Ok");
					return;
				}

				Login(CIDSelected, TxUsername.Text, TxPassword.Text, string.Empty, SwAutologin.IsToggled);
				// Cleared after every attempt that returns normally, whether or not it succeeded.
				TxPassword.Text = string.Empty;
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void BtnLoginByCode_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(CIDSelected))
				{
					DisplayAlert("Chyba", "Najskôr musíte vyplniť licenčný kľúč!", "Ok");
					return;
				}

				if (App.Instance.Logged.auth_cid != CIDSelected)
				{
					App.Instance.Logged = new Api.Class.Login { auth_cid = CIDSelected };
				}

				//Open ZXing reader
				Navigation.PushModalAsync(new BarcodeZXing.ZXingBarcodePage((result) => { Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode"); }));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void BtnSettings_Clicked(object sender, EventArgs e)
		{
			try
			{
				Navigation.PushModalAsync(new NavigationPage(new MainPageLoginSettings()));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		#endregion

		#region CID Selector Events

		/// <summary>
		/// Get Selected CID
		/// </summary>
		private string CIDSelected
		{
			get
			{
				// Returns empty when the list is empty, nothing is picked, or the picked text is
				// no longer a key, e.g. right after the items are cleared.
				if (CIDList != null && CIDList.Count > 0 && PckCID.SelectedItem != null && CIDList.ContainsKey(PckCID.SelectedItem.ToString()))
				{
					return CIDList[PckCID.SelectedItem.ToString()];
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Fill CID Selector with data
		/// </summary>
		private void FillCIDList()
		{
			try
			{
				// The empty dictionary given here is what Deserialize receives as its default.
				CIDList = Extension.Deserialize(new Dictionary<string, string>(), Storage.Settings.Instance.ApiCID);

				PckCID.Items.Clear();
				CIDList.Keys.ToList().ForEach(item => PckCID.Items.Add(item));

				//Select actual CID
				if (!string.IsNullOrEmpty(App.Instance.Logged.auth_cid) && CIDList.ContainsValue(App.Instance.Logged.auth_cid))
				{
					// Looks up the display key whose value is the current CID; if several keys
					// share that value, the first match wins.
					PckCID.SelectedItem = CIDList.ToList().Find(item => item.Value == App.Instance.Logged.auth_cid).Key;
				}

				//Select first line, when nothing is selected
				if (string.IsNullOrEmpty(CIDSelected) && CIDList.Count > 0)
				{
					// Falls back to the first entry, so a non-empty list always leaves something
					// selected.
					PckCID.SelectedItem = CIDList.First().Key;
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		/// <summary>
		/// Remove Selected CID
		/// </summary>
		private async void BtnCIDRemove_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Does nothing when no valid CID is selected, so the Find below always has a
				// match.
				if (string.IsNullOrEmpty(CIDSelected) || CIDList == null || CIDList.Count == 0 || !CIDList.ContainsValue(CIDSelected))
				{
					return;
				}

				if (!await this.DisplayAlert("Zrusiť", "Naozaj chcete vymazať položku zo zoznamu?", "Áno, vymazať", "Nie"))
				{
					return;
				}

				// Removes the first key that maps to the selected CID, saves the list, then
				// refills the picker, which selects a remaining entry.
				CIDList.Remove(CIDList.ToList().Find(item => item.Value == CIDSelected).Key);

				Storage.Settings.Instance.ApiCID = Extension.Serialize(CIDList);
				FillCIDList();
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		/// <summary>
		/// Add new CID
		/// </summary>
		private void BtnCIDAdd_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Opens the page for adding a CID as a modal inside its own navigation bar.
				Navigation.PushModalAsync(new NavigationPage(new MainPageLoginCID()));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		#endregion

	}
}
