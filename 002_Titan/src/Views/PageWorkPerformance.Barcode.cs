/*
 * Handles the work-performance page's scanned codes and the task, job and device choices, and
 * writes each choice both into the shared iWorkPerformance record and into the matching text box.
 * Barcode_OnChanged claims each scan and dispatches it by prefix to one handler. The job, device
 * and delivery-place handlers only fill fields. Barcode_TLGP instead starts a work performance via
 * BtnSave_Clicked, or stops the running one through the service and then resets the page via
 * BtnCancel_Clicked. ProcessGpsLocation attaches a position to a saved performance in the
 * background.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace Titan.Views
{
	public partial class PageWorkPerformance : ContentPage
	{
		private void BtnTaskFind_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Opens the finder modally; the callback runs only when the user picks a task, and
				// passes the chosen id and name into FillTask.
				Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Task, (result) => {
					FillTask(result.id, result.name);
				})));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		/// <summary>
		/// Stores the job on the record and then refreshes both dependent lists, so the lists
		/// always reflect the newly selected job.
		/// </summary>
		private void FillJob(int id, string name)
		{
			try
			{
				iWorkPerformance.id_job = id;
				iWorkPerformance.job = name;
				TxJobName.Text = iWorkPerformance.job;

				// The list refresh is async and is handed to ThreadHelper without being awaited,
				// so FillTLGPList runs without waiting for it to finish.
				ThreadHelper.RunOnMainThread(async () => await FillWorkPerformanceList());
				FillTLGPList();
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void FillTask(int id, string name)
		{
			try
			{
				iWorkPerformance.id_task = id;
				iWorkPerformance.task = name;
				TxTaskName.Text = iWorkPerformance.task;

				// A positive id means a real task, so its owning job is fetched from the service
				// and selected too; this call goes to the service even if the app is offline.
				if (id > 0)
				{
					Api.Class.Task task = new Api.ServiceClient.Task().GetByID(id);
					FillJob(task.id_job, task.name_job);
				}
			}
			catch (Api.Class.ServiceException ex)
			{
				Utility.ApiExceptionAlert(ex);
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void FillDevice(int id, string name)
		{
			try
			{
				iWorkPerformance.id_device = id;
				iWorkPerformance.device = name;
				TxDeviceName.Text = iWorkPerformance.device;
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}


		public void Barcode_OnChanged(object sender, Barcode.BarcodeEventArgs e)
		{
			try
			{
				// The processed flag lets several subscribers share one scan event; a result
				// already claimed elsewhere is skipped here.
				if (e.result.processed)
				{
					return;
				}

				if (e.result.type == "RFID" || e.result.type == "NFC")
				{
					return;
				}

				// A scan is claimed only while this page is visible, so hidden instances leave it
				// for other pages. A visible page claims it even when no prefix below matches.
				if (MainPage.Instance.IsPageVisible(this))
				{
					e.result.processed = true;

					if (e.result.code.StartsWith("444_"))
					{
						Barcode_Job(e);
						return;
					}
					else if (e.result.code.StartsWith("999_"))
					{
						Barcode_Device(e);
						return;
					}
					else if (e.result.code.StartsWith("777_"))
					{
						Barcode_PlaceOfDelivery(e);
						return;
					}
					else if (e.result.code.StartsWith("111_") || e.result.code.StartsWith("222_") || e.result.code.StartsWith("666_"))
					{
						Barcode_TLGP(e);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void Barcode_Job(Barcode.BarcodeEventArgs e)
		{
			try
			{
				Api.Class.Job iJob = new Api.Class.Job();
				try
				{
					// Online lookups use the service; offline lookups use the local database only
					// when offline work is enabled. Otherwise iJob stays the newly constructed
					// object, and the id check below decides whether anything is filled.
					if (e.result.code.StartsWith("444_"))
					{
						if (App.Instance.IsOnline)
						{
							iJob = new Api.ServiceClient.Job().GetByID(e.result.code.Replace("444_", "").ToInt());
						}
						else if (Titan.Storage.Settings.Instance.GenerallyEnableOffline)
						{
							Database.Class.Job job = Database.Job.Get(e.result.code.Replace("444_", "").ToInt());
							if (job != null && job.id > 0)
							{
								iJob = job.ConvertToApi(false);
							}
						}
					}
				}
				catch (Api.Class.ServiceException ex)
				{
					// A missing job ends the scan after the alert. Other service errors only show
					// an alert, and execution falls through to the id check with whatever iJob
					// holds.
					if (ex.Status == HttpStatusCode.NotFound)
					{
						DisplayAlert("Chyba", "Zákazka s kódom: " + e.result.code + " nebola nájdená.", "Ok");
						return;
					}
					else
					{
						Utility.ApiExceptionAlert(ex);
					}
				}
				catch (Exception)
				{
					DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
				}

				try
				{
					if (iJob.id > 0)
					{
						FillJob(iJob.id, iJob.name);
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

		private void Barcode_Device(Barcode.BarcodeEventArgs e)
		{
			try
			{
				// Follows the same online, offline and not-found rules as Barcode_Job. The device
				// fields are written here directly rather than through FillDevice.
				Api.Class.Product iProduct = new Api.Class.Product();
				try
				{
					if (e.result.code.StartsWith("999_"))
					{
						if (App.Instance.IsOnline)
						{
							iProduct = new Api.ServiceClient.Product().GetByID(e.result.code.Replace("999_", "").ToInt());
						}
						else if (Titan.Storage.Settings.Instance.GenerallyEnableOffline)
						{
							Database.Class.Device device = Database.Device.Get(e.result.code.Replace("999_", "").ToInt());
							if (device != null && device.id > 0)
							{
								iProduct = device.ConvertToApiAlter(false);
							}
						}
					}
				}
				catch (Api.Class.ServiceException ex)
				{
					if (ex.Status == HttpStatusCode.NotFound)
					{
						DisplayAlert("Chyba", "Zariadenie s kódom: " + e.result.code + " nebol nájdený.", "Ok");
						return;
					}
					else
					{
						Utility.ApiExceptionAlert(ex);
					}
				}
				catch (Exception)
				{
					DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
				}

				try
				{
					if (iProduct.id > 0)
					{
						iWorkPerformance.id_device = iProduct.id;
						iWorkPerformance.device = iProduct.name;
						TxDeviceName.Text = iWorkPerformance.device;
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

		private void Barcode_TLGP(Barcode.BarcodeEventArgs e)
		{
			try
			{
				// Scans that arrive while an operation is still in progress are dropped.
				if (InProgress)
				{
					return;
				}

				// The 111_000 code is a plain save shortcut and carries no operation id.
				if (e.result.code.StartsWith("111_000"))
				{
					BtnSave_Clicked(null, null);
					return;
				}

				// Strips every known prefix, so for example "222_15" leaves "15" for ToInt,
				// whatever the prefix was.
				int id_operation = e.result.code.Replace("111_", "").Replace("222_", "").Replace("666_", "").ToInt();

				if (e.result.code.StartsWith("111_") && id_operation > 0)
				{
					// A start is allowed only when no performance is running, which is signalled
					// by a record id of 0.
					if (iWorkPerformance.id != 0)
					{
						DisplayAlert("Pracovný výkon", "Už existuje spustený pracovný výkon!", "Ok");
						return;
					}

					if (new Api.ServiceClient.Tlgp().OperationRealized(id_operation))
					{
						DisplayAlert("Chyba", "Vybraná operácia už bola vykonaná!", "Ok");
						return;
					}

					iWorkPerformance.id_operation = id_operation;

					try
					{
						// Fills the job and device from the operation where possible. A NotFound
						// response from either lookup is silently ignored, so a start can go ahead
						// without them. The job text here combines number_job and the name, unlike
						// FillJob.
						Api.Class.Job job = new Api.ServiceClient.Job().GetByTlgpOperation(id_operation);
						if (job.id > 0)
						{
							iWorkPerformance.id_job = job.id;
							iWorkPerformance.job = job.number_job + " - " + job.name;
							TxJobName.Text = iWorkPerformance.job;
						}
					}
					catch (Api.Class.ServiceException ex)
					{
						if (ex.Status != HttpStatusCode.NotFound)
						{
							Utility.ApiExceptionAlert(ex);
						}
					}
					catch (Exception)
					{
						DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
					}

					try
					{
						Api.Class.Product product = new Api.ServiceClient.Product().GetByTlgpOperation(id_operation);
						if (product.id > 0)
						{
							iWorkPerformance.id_device = product.id;
							iWorkPerformance.device = product.name;
							TxDeviceName.Text = iWorkPerformance.device;
						}
					}
					catch (Api.Class.ServiceException ex)
					{
						if (ex.Status != HttpStatusCode.NotFound)
						{
							Utility.ApiExceptionAlert(ex);
						}
					}
					catch (Exception)
					{
						DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
					}

					// Calls the save handler to start the performance with the fields gathered
					// above.
					BtnSave_Clicked(null, null);
				}
				else if (e.result.code.StartsWith("222_") || e.result.code.StartsWith("666_"))
				{
					if (iWorkPerformance.id == 0)
					{
						DisplayAlert("Pracovný výkon", "Nie je spustený žiadny pracovný výkon pre ukončenie!", "Ok");
						return;
					}

					// A stop code with id 0 ends any running performance; a non-zero id must match
					// the operation that started it.
					if (id_operation > 0 && iWorkPerformance.id_operation != id_operation)
					{
						DisplayAlert("Chyba", "K ukončeniu ste použili nesprávnu operáciu!", "Ok");
						return;
					}

					// Only 666_ codes also mark the operation as realized, so they are first
					// checked against an already realized operation. 222_ codes just stop the
					// performance.
					if (iWorkPerformance.id != 0 && id_operation > 0 && e.result.code.StartsWith("666_"))
					{
						if (new Api.ServiceClient.Tlgp().OperationRealized(id_operation))
						{
							DisplayAlert("Chyba", "Vybraná operácia už bola vykonaná!", "Ok");
							return;
						}
					}

					try
					{
						var response = new Api.ServiceClient.WorkPerformance().Stop(App.Instance.Logged.user.id, iWorkPerformance.id);
						// The operation is marked realized only after the stop succeeds. If the
						// stop fails, the operation stays open and the page is not reset.
						if (response.success)
						{
							if (id_operation > 0 && e.result.code.StartsWith("666_"))
							{
								new Api.ServiceClient.Tlgp().OperationRealize(id_operation);
							}

							DisplayAlert("Pracovný výkon", "Pracovný výkon bol ukončený!", "Ok");
							// Resets the page after a successful stop, before the optional logout.
							BtnCancel_Clicked(null, null);

							if (Titan.Storage.Settings.Instance.GenerallyLogoutAfterEndWorkPerformance)
							{
								MainPageLogin.Instance.Logout();
							}
						}
					}
					catch (Api.Class.ServiceException ex)
					{
						Utility.ApiExceptionAlert(ex);
					}
					catch (Exception)
					{
						DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
					}
				}
			}
			catch (Api.Class.ServiceException ex)
			{
				Utility.ApiExceptionAlert(ex);
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
				DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
			}
		}

		private void Barcode_PlaceOfDelivery(Barcode.BarcodeEventArgs e)
		{
			try
			{
				if (e.result.code.StartsWith("777_"))
				{
					int id_place_of_delivery = e.result.code.Replace("777_", "").ToInt();
					if (id_place_of_delivery > 0)
					{
						// Once bPlaceOfDeliveryEditable is false, a scanned place is refused.
						// Otherwise its id is stored and the hidden place controls are shown with
						// that number.
						if (bPlaceOfDeliveryEditable == false)
						{
							DisplayAlert("Chyba", "Uložené miesto dodania už nie je zmožné meniť.", "Ok");
						}
						else
						{
							iWorkPerformance.id_place_of_delivery = id_place_of_delivery;

							LblPlaceOfDelivery.IsVisible = true;
							SlPlaceOfDelivery.IsVisible = true;
							TxPlaceOfDelivery.Text = iWorkPerformance.id_place_of_delivery.ToString();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		protected void ProcessGpsLocation(int id)
		{
			try
			{
				// Exits without doing anything when GPS tracking is switched off in settings.
				if (Titan.Storage.Settings.Instance.WorkPerformanceGpsLocate == false)
					return;

				// Fire-and-forget: the method returns before the location is read. Errors inside
				// the lambda are not seen by the outer catch, so the inner try handles them
				// itself.
				Task.Factory.StartNew(async () => {
					try 
					{
						var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High));

						if (location != null)
						{
							// Format is latitude;longitude rounded to 10 decimals, with a trailing
							// "!" when the position comes from a mock provider. The numbers are
							// formatted with the current culture.
							string gps = Math.Round(location.Latitude, 10).ToString() + ";" + Math.Round(location.Longitude, 10).ToString() + (location.IsFromMockProvider ? "!" : "");

							if (App.Instance.IsOnline)
							{
								try
								{
									new Api.ServiceClient.WorkPerformance().UpdateGps(id, gps);
								}
								catch (Api.Class.ServiceException ex)
								{
									Utility.ApiExceptionAlert(ex);
								}
								catch (Exception ex)
								{
									Utility.WriteError(ex.ToString());
								}
							}
							else
							{
								// Offline, the position is written onto the locally stored
								// performance, but only if a record with a non-zero id exists for
								// that id.
								var item = Database.WorkPerformance.Get(id);
								if (item != null && item.id != 0)
								{
									item.gps = gps;
									Database.WorkPerformance.Save(item);
								}
							}
						}
					} 
					catch (FeatureNotSupportedException) {
						Utility.DisplayAlert("Pracovný výkon - GPS", "Nepodarilo sa získať GPS polohu. Zariadenie pravdepodobne neobsahuje GPS lokalizáciu.", "Ok");
					}
					catch (FeatureNotEnabledException) 
					{
						Utility.DisplayAlert("Pracovný výkon - GPS", "Nepodarilo sa získať GPS polohu. Zariadenie má pravdepodobne vypnutú GPS lokalizáciu.", "Ok");
					}
					catch (PermissionException) 
					{
						Utility.DisplayAlert("Pracovný výkon - GPS", "Nepodarilo sa získať GPS polohu. Aplikácia nemá dostatočné oprávnenia.", "Ok");
					}
					catch (Exception ex)
					{
						Utility.WriteError(ex.ToString());
					}
				});
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}
	}
}
