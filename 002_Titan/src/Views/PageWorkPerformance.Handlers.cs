/*
 * Event handlers for the work-performance page. They draw attachment tiles, load the job's TLGP
 * items and their operations into two pickers, check entered amounts against an operation target,
 * and save the record either to the local database when offline or to the server when online.
 * BtnSave_Clicked validates on the UI thread, disables the page and hands off to
 * BtnSave_ClickedAsync on a background task. Every handled outcome of that task ends in
 * BtnSave_ClickedFinish, which restores the page on the main thread. The handlers share state
 * through iWorkPerformance, lFiles (new local files), lFilesSaved (server attachments) and
 * lTlgpList. Picker entries are "number - name" strings, and the code maps a selection back to its
 * object by rebuilding the same string.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using BarcodeZXing;
using ZXing;
using SignaturePad.Forms;

using Titan.Dependency;
using Titan.Storage;
using Titan.Services;
using Synchronize = Titan.Database.Synchronize;
using SynchronizeType = Titan.Database.SynchronizeType;
using Api;
using ServiceException = Api.Class.ServiceException;

namespace Titan.Views
{
	public partial class PageWorkPerformance : ContentPage
	{
		private void FillFiles()
		{
			try
			{
				// Both FillFilesSaved and the loop below only append tiles, so the panel is
				// emptied first to avoid duplicates; server attachments end up before local ones.
				FlFiles.Children.Clear();

				FillFilesSaved();

				if (lFiles.Count > 0)
				{
					foreach (Database.Class.Attachment file in lFiles)
					{
						StackLayout sl = new StackLayout()
						{
							WidthRequest = 130,
							Margin = new Thickness(0, 0, 0, 10)
						};
						

						// When the attachment has no name, the label shows the file part of the
						// path, so "/storage/x/photo.jpg" displays "photo.jpg".
						sl.Children.Add(new Label()
						{
							Text = !string.IsNullOrEmpty(file.name) ? file.name : Path.GetFileName(file.filesource),
							FontSize = 11,
							HorizontalTextAlignment = TextAlignment.Center,
							VerticalOptions = LayoutOptions.Start,
							LineBreakMode = LineBreakMode.MiddleTruncation
						});

						// Path.GetExtension returns the extension with its dot, such as ".jpg".
						// Only extensions in Config.PreviewExtensions get a thumbnail; any other
						// file gets the generic download icon.
						if (Config.PreviewExtensions.Contains(Path.GetExtension(file.filesource)))
						{
							sl.Children.Add(new Image
							{
								VerticalOptions = LayoutOptions.StartAndExpand,
								HorizontalOptions = LayoutOptions.Center,
								HeightRequest = 100,
								WidthRequest = 100,
								Source = ImageSource.FromFile(file.filesource)
							});
						}
						else
						{
							sl.Children.Add(new Image
							{
								VerticalOptions = LayoutOptions.StartAndExpand,
								HorizontalOptions = LayoutOptions.Center,
								Margin = new Thickness(0, 30, 0, 0),
								Source = ImageSource.FromFile("img_download.png")
							});
						}

						TapGestureRecognizer tpgr = new TapGestureRecognizer();
						// Since C# 5 a foreach variable is fresh on each iteration, so each tile's
						// handler opens its own file and not the last one in the list.
						tpgr.Tapped += (sender, e) => { EditNewFile(file); };
						sl.GestureRecognizers.Add(tpgr);

						FlFiles.Children.Add(sl);
					}
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void FillFilesSaved()
		{
			try
			{
				if (lFilesSaved.Count > 0)
				{
					foreach (Api.Class.Attachment file in lFilesSaved)
					{
						Uri uri = new Uri(TitanFiles.GetFileURL(file.filename));
						// The same file URL with a resize query is used for the thumbnail, so the
						// preview downloads a smaller image.
						Uri uriResize = new Uri(TitanFiles.GetFileURL(file.filename) + "?resize=" + Config.ImagePreviewSize.ToString());

						StackLayout sl = new StackLayout()
						{
							WidthRequest = 130,
							Margin = new Thickness(0, 0, 0, 10)
						};

						sl.Children.Add(new Label()
						{
							Text = file.name,
							FontSize = 11,
							HorizontalTextAlignment = TextAlignment.Center,
							VerticalOptions = LayoutOptions.Start,
							LineBreakMode = LineBreakMode.MiddleTruncation
						});

						if (Config.PreviewExtensions.Contains(Path.GetExtension(file.filename)))
						{
							ImageSource isrc = Utility.ImageSourceFromUri(uriResize);
							// When no image source can be built, continue runs before the tile is
							// added, so that attachment gets no tile at all.
							if (isrc == null)
							{
								continue;
							}
							sl.Children.Add(new Image()
							{
								VerticalOptions = LayoutOptions.StartAndExpand,
								HorizontalOptions = LayoutOptions.Center,
								HeightRequest = 100,
								WidthRequest = 100,
								Source = isrc
							});
						}
						else
						{
							sl.Children.Add(new Image()
							{
								VerticalOptions = LayoutOptions.StartAndExpand,
								HorizontalOptions = LayoutOptions.Center,
								Margin = new Thickness(0, 30, 0, 0),
								Source = ImageSource.FromFile("img_download.png")
							});
						}

						TapGestureRecognizer tpgr = new TapGestureRecognizer();
						tpgr.Tapped += (sender, e) => { PreviewSavedFile(file); };
						sl.GestureRecognizers.Add(tpgr);

						FlFiles.Children.Add(sl);
					}
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}


		public void FillTLGPList()
		{
			try
			{
				// While the picker is disabled, the Items.Clear and Items.Add calls below make
				// PckTlgp_SelectedIndexChanged return early instead of rebuilding operations on
				// each change.
				PckTlgp.IsEnabled = false;

				// The server is asked only when a job is set and the app is online. Otherwise the
				// empty list hides the frame.
				if (iWorkPerformance.id_job > 0 && App.Instance.IsOnline)
				{
					lTlgpList = new Api.ServiceClient.Tlgp().GetList(iWorkPerformance.id_job);
				}
				else
				{
					lTlgpList = new List<Api.Class.Tlgp>();
				}

				PckTlgp.Items.Clear();
				FrTlgp.IsVisible = (lTlgpList.Count > 0);

				if (lTlgpList.Count > 0)
				{
					// The blank first entry lets the user pick nothing; the change handler treats
					// an empty selection as no choice.
					PckTlgp.Items.Add(string.Empty);

					foreach (Api.Class.Tlgp rec in lTlgpList)
					{
						PckTlgp.Items.Add(rec.number + " - " + rec.name);
					}
				}

				PckTlgp.IsEnabled = true;

				// Called by hand after re-enabling, so the operation picker matches whatever is
				// now selected.
				PckTlgp_SelectedIndexChanged(null, null);
			}
			catch (ServiceException ex)
			{
				Utility.ApiExceptionAlert(ex); return;
			}
			catch (Exception)
			{
				DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
			}
		}

		/// <summary>
		/// Rebuilds the operation picker from the chosen TLGP and lists only the operations that
		/// are not yet realized.
		/// </summary>
		private void PckTlgp_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (!PckTlgp.IsEnabled) return;

				PckTlgpOperation.Items.Clear();

				if (!string.IsNullOrEmpty(PckTlgp.SelectedItem?.ToString()))
				{
					string sSelectedItem = PckTlgp.SelectedItem?.ToString();
					// The selection is matched by rebuilding each item's label. If two items share
					// number and name, Find returns the first.
					Api.Class.Tlgp selectedTlgp = lTlgpList.Find(delegate (Api.Class.Tlgp item)
					{
						return item.number + " - " + item.name == sSelectedItem;
					});

					if (selectedTlgp != null && selectedTlgp.operations != null && selectedTlgp.operations.Count > 0)
					{
						foreach (Api.Class.Tlgp.Operation oOperation in selectedTlgp.operations)
						{
							if (!oOperation.realized) PckTlgpOperation.Items.Add(oOperation.number.ToString() + " - " + oOperation.name);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void BtnSave_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Both save buttons lead here; the stop flag is true only when the sender is
				// BtnSaveAndStop.
				bool bStopAfterSave = (sender is Button && ((Button)sender).Id == BtnSaveAndStop.Id);

				// A new record (id 0) needs a job before saving. An existing record may be saved
				// without one.
				if (iWorkPerformance.id == 0 && iWorkPerformance.id_job == 0)
				{
					DisplayAlert("Chyba", "Najskôr musíte vybrať zákazku!", "Ok"); BtnJobFind.Focus();
					return;
				}

				try
				{
					if (iWorkPerformance.id_job > 0)
					{
						// The amount check against the target runs only when at least one amount
						// field has text.
						if (!string.IsNullOrEmpty(TxAmountUsed.Text) || !string.IsNullOrEmpty(TxAmountBroken.Text) || !string.IsNullOrEmpty(TxAmountWasted.Text))
						{
							int iTLGP = 0;
							int iTLGPOperation = 0;

							try
							{
								if (PckTlgp.SelectedItem != null && PckTlgpOperation.SelectedItem != null)
								{
									if (!string.IsNullOrEmpty(PckTlgp.SelectedItem?.ToString()) && !string.IsNullOrEmpty(PckTlgpOperation.SelectedItem?.ToString()))
									{
										Api.Class.Tlgp selectedTlgp = lTlgpList.Find(delegate (Api.Class.Tlgp item)
										{
											return item.number + " - " + item.name == PckTlgp.SelectedItem?.ToString();
										});

										if (selectedTlgp != null && selectedTlgp.operations != null && selectedTlgp.operations.Count > 0)
										{
											foreach (Api.Class.Tlgp.Operation oOperation in selectedTlgp.operations)
											{
												if (PckTlgpOperation.SelectedItem.ToString() == oOperation.number.ToString() + " - " + oOperation.name)
												{
													iTLGP = selectedTlgp.id;
													iTLGPOperation = oOperation.id;
													break;
												}
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								Utility.WriteError(ex.ToString());
							}

							// Both ids are set only when the selected operation label matched an
							// operation of the selected TLGP.
							if (iTLGP > 0 && iTLGPOperation > 0)
							{
								Api.Class.Tlgp.OperationTarget operationTarget = new Api.ServiceClient.Tlgp().GetOperationTarget(iWorkPerformance.id_job, iTLGPOperation);

								if (operationTarget != null && operationTarget.target >= 0)
								{
									// For example, used 3 + broken 1 + waste 2 = 6 is rejected
									// against target 5. Against target 6, the sum is equal and the
									// operation is switched to realized.
									if (TxAmountUsed.Text.ToDecimal() + TxAmountBroken.Text.ToDecimal() + TxAmountWasted.Text.ToDecimal() > operationTarget.target)
									{
										DisplayAlert("Chybné množstvo", "Množstvo: použité + pokazené + odpad, nemôže byť väčšie ako cieľové množstvo: " + operationTarget.target, "Ok");
										return;
									}
									else if (TxAmountUsed.Text.ToDecimal() + TxAmountBroken.Text.ToDecimal() + TxAmountWasted.Text.ToDecimal() == operationTarget.target)
									{
										SwOperationRealized.IsToggled = true;
									}
								}
							}
						}
					}
				}
				catch (ServiceException ex)
				{
					// After either catch the method falls through, so the save still goes ahead
					// even though the target check failed.
					Utility.ApiExceptionAlert(ex);
				}
				catch (Exception)
				{
					DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
				}

				InProgress = true;

				// The original button text is kept in CommandParameter so that
				// BtnSave_ClickedFinish can put it back.
				BtnSave.CommandParameter = BtnSave.Text;
				BtnSave.Text = "Čakajte prosím...";
				IsEnabled = false;
				Opacity = 0.5;

				// The handler does not await the task; the page stays disabled until
				// BtnSave_ClickedFinish runs.
				Task.Run(async () => await BtnSave_ClickedAsync(bStopAfterSave));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void BtnSaveAndStop_Clicked(object sender, EventArgs e)
		{
			try
			{
				BtnSave_Clicked(sender, e);
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void BtnSave_ClickedFinish(Action callback)
		{
			// UI changes must run on the main thread. The callback runs before the button text and
			// page state are restored, and a null callback is allowed.
			ThreadHelper.RunOnMainThread(() =>
			{
				InProgress = false;

				callback?.Invoke();

				BtnSave.Text = BtnSave.CommandParameter.ToString();
				IsEnabled = true;
				Opacity = 1;
			});
		}

		private async Task BtnSave_ClickedAsync(bool bStopAfterSave)
		{
			try
			{
				try
				{
					iWorkPerformance.id_user = App.Instance.Logged.user.id;
					// The kind is always 1 here; the chosen activity type goes into id_kind2
					// further down.
					iWorkPerformance.id_kind = 1;
					iWorkPerformance.note = TxNote.Text;
					iWorkPerformance.value1 = TxValue1.Text;
					iWorkPerformance.value2 = TxValue2.Text;
					iWorkPerformance.nobilling = SwNoBilling.IsToggled;
					iWorkPerformance.operationrealized = SwOperationRealized.IsToggled;
					iWorkPerformance.amountused = TxAmountUsed.Text.ToDecimal();
					iWorkPerformance.amountbroken = TxAmountBroken.Text.ToDecimal();
					iWorkPerformance.amountwaste = TxAmountWasted.Text.ToDecimal();
					// Both times start at DateTime.MinValue, so stop stays MinValue unless the
					// record is being stopped.
					iWorkPerformance.start = DateTime.MinValue;
					iWorkPerformance.stop = DateTime.MinValue;

					try
					{
						// Adds the time-of-day to the picked date. Rebuilding the DateTime drops
						// fractions of a second, so 8:30:15.5 becomes 8:30:15.
						DateTime toStart = TxDateFrom.Date.AddSeconds(TxTimeFrom.Time.TotalSeconds);
						iWorkPerformance.start = new DateTime(toStart.Year, toStart.Month, toStart.Day, toStart.Hour, toStart.Minute, toStart.Second);
					}
					catch (Exception ex)
					{
						// If the date can't be built, the current time is used instead.
						iWorkPerformance.start = DateTime.Now;
						Utility.WriteError(ex.ToString());
					}

					if (bStopAfterSave)
					{
						try
						{
							DateTime toStop = TxDateTo.Date.AddSeconds(TxTimeTo.Time.TotalSeconds);
							iWorkPerformance.stop = new DateTime(toStop.Year, toStop.Month, toStop.Day, toStop.Hour, toStop.Minute, toStop.Second);
						}
						catch (Exception ex)
						{
							iWorkPerformance.stop = DateTime.Now;
							Utility.WriteError(ex.ToString());
						}
					}

					try
					{
						if (PckTlgp.SelectedItem != null && PckTlgpOperation.SelectedItem != null)
						{
							if (!string.IsNullOrEmpty(PckTlgp.SelectedItem?.ToString()) && !string.IsNullOrEmpty(PckTlgpOperation.SelectedItem?.ToString()))
							{
								// id_operation is set only on a match. Otherwise it keeps whatever
								// value the record already had.
								Api.Class.Tlgp selectedTlgp = lTlgpList.Find(delegate (Api.Class.Tlgp item)
								{
									return item.number + " - " + item.name == PckTlgp.SelectedItem?.ToString();
								});

								if (selectedTlgp != null && selectedTlgp.operations != null && selectedTlgp.operations.Count > 0)
								{
									foreach (Api.Class.Tlgp.Operation oOperation in selectedTlgp.operations)
									{
										if (PckTlgpOperation.SelectedItem.ToString() == oOperation.number.ToString() + " - " + oOperation.name)
										{
											iWorkPerformance.id_operation = oOperation.id; break;
										}
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						Utility.WriteError(ex.ToString());
					}

					try
					{
						if (lActivityTypeList.Count > 0 && PckTypeOfActivity.SelectedItem != null && !string.IsNullOrEmpty(PckTypeOfActivity.SelectedItem.ToString()))
						{
							// The activity type is resolved by its display name; with no match,
							// id_kind2 is left unchanged.
							if (lActivityTypeList.Find(delegate (Api.Class.WorkPerformance.WorkPerformanceActivityType item) { return item.name == PckTypeOfActivity.SelectedItem.ToString(); }) != null)
							{
								iWorkPerformance.id_kind2 = lActivityTypeList.Find(delegate (Api.Class.WorkPerformance.WorkPerformanceActivityType item) { return item.name == PckTypeOfActivity.SelectedItem.ToString(); }).id;
							}
						}
					}
					catch (Exception ex)
					{
						Utility.WriteError(ex.ToString());
					}

					if (!App.Instance.IsOnline)
					{
						bool bIsNew = false;

						if (iWorkPerformance.id == 0)
						{
							// Offline records get their id from the local database, and bIsNew
							// remembers that this is a new record for the GPS step.
							iWorkPerformance.id = Database.WorkPerformance.NewId(); bIsNew = true;
						}

						// - Offline
						List<Database.Class.Attachment> lFilesSaved = Database.Attachment.GetList(iWorkPerformance.id, (int)Api.Class.Attachment.TypeParent.WorkPerformance);

						foreach (Database.Class.Attachment file in lFiles)
						{
							try
							{
								// A file is stored only when no saved row has its path as
								// filename, so saving again does not duplicate rows.
								if (lFilesSaved.Find(delegate (Database.Class.Attachment item) { return item.filename == file.filesource; }) == null)
								{
									Database.Attachment.Save(new Database.Class.Attachment()
									{
										id_parent = iWorkPerformance.id,
										type_parent = (int)Api.Class.Attachment.TypeParent.WorkPerformance,
										name = file.name,
										desc = file.desc,
										filename = file.filesource
									});
								}
							}
							catch (Exception ex)
							{
								Utility.WriteError(ex.ToString());
							}
						}

						if (lFilesSaved != null)
						{
							if (lFilesSaved.Count > 0)
							{
								lFilesSaved.ForEach(delegate (Database.Class.Attachment item)
								{
									// Saved rows whose filesource matches no entry in lFiles are
									// deleted.
									if (lFiles.Find(delegate (Database.Class.Attachment file) { return file.filesource == item.filesource; }) == null)
									{
										Database.Attachment.Delete(item);
									}
								});
							}
						}

						Database.WorkPerformance.Save(new Database.Class.WorkPerformance().ConvertFromApi(iWorkPerformance));

						if (bIsNew)
						{
							// The GPS location is recorded only for a record created by this save.
							ProcessGpsLocation(iWorkPerformance.id);
						}

						BtnSave_ClickedFinish(() =>
						{
							if (bStopAfterSave)
							{
								DisplayAlert("Hotovo", "Pracovný výkon bol uložený a ukončený.", "Ok");
							}
							else
							{
								DisplayAlert("Hotovo", "Pracovný výkon bol uložený.", "Ok");
							}

							// A null sender makes BtnCancel_Clicked skip its confirmation and just
							// reset the form and go home.
							BtnCancel_Clicked(null, null);
						});

						return;
					}
					else
					{
						// - Online
						Api.Class.State serviceResult = new Api.ServiceClient.WorkPerformance().Create(iWorkPerformance);

						// The call counts as successful only when it reports success and returns a
						// positive record id.
						if (serviceResult.success && serviceResult.result.ToInt() > 0)
						{
							if (iWorkPerformance.id <= 0)
							{
								// A GPS location is recorded only when the record had no id before
								// this save.
								ProcessGpsLocation(serviceResult.result.ToInt());
							}
							iWorkPerformance.id = serviceResult.result.ToInt();

							// iOrder grows for every entry in lFiles, even a missing file, so each
							// upload's order is its position in the list.
							int iOrder = 0;

							foreach (Database.Class.Attachment file in lFiles)
							{
								try
								{
									if (File.Exists(file.filesource))
									{
										byte[] oFile = null;

										try
										{
											// The platform service resizes the image to the
											// configured size. If resizing throws, the raw file
											// bytes are sent instead.
											oFile = DependencyService.Get<IDependencyCrossPlatform>().ResizeImage(file.filesource, Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
										}
										catch (Exception ex)
										{
											Utility.WriteError(ex.ToString());
											oFile = File.ReadAllBytes(file.filesource);
										}

										if (oFile != null && oFile.Length > 0)
										{
											new Api.ServiceClient.Attachment().Create(new Api.Class.Attachment()
											{
												id = 0,
												id_parent = serviceResult.result.ToInt(),
												type_parent = (int)Api.Class.Attachment.TypeParent.WorkPerformance,
												type_attachment = (int)Api.Class.Attachment.TypeAttachment.None,
												name = file.name,
												desc = file.desc,
												order = iOrder,
												filename = string.Empty,
												filename_original = Path.GetFileName(file.filesource),
												filebytes = oFile
											});
										}
									}

									iOrder++;
								}
								catch (Exception ex)
								{
									Utility.WriteError(ex.ToString());

									// The first failing upload stops the loop. Files after it are
									// not sent, although the record was already created on the
									// server.
									BtnSave_ClickedFinish(() =>
									{
										DisplayAlert("Chyba", "Súbor: " + Path.GetFileName(file.filesource) + " nebolo možné odoslať! Pracovný výkon bol spustený.", "Ok");
									});

									return;
								}
							}

							BtnSave_ClickedFinish(() =>
							{
								// Synchronisation is started without waiting for it, so the
								// success alert is not delayed.
								Task.Factory.StartNew(() => { return (Synchronize.Update(SynchronizeType.WorkPerformance)); });

								if (bStopAfterSave)
								{
									DisplayAlert("Hotovo", "Pracovný výkon bol uložený a ukončený.", "Ok");
								}
								else
								{
									DisplayAlert("Hotovo", "Pracovný výkon bol uložený.", "Ok");
								}

								BtnCancel_Clicked(null, null);

								// The user is logged out after saving if the setting asks for it.
								if (Settings.Instance.GenerallyLogoutAfterStartWorkPerformance)
								{
									MainPageLogin.Instance.Logout();
								}
							});

							return;
						}
						// An unsuccessful result turns into the generic unknown-error alert in the
						// catch below.
						throw new Exception();
					}
				}
				catch (ServiceException ex)
				{
					Utility.ApiExceptionAlert(ex);

					BtnSave_ClickedFinish(null);
				}
				catch (Exception)
				{
					BtnSave_ClickedFinish(() =>
					{
						DisplayAlert("Neznáma chyba", "Pri komunikácii so serverom nastala neznáma chyba, skúste pokus zopakovať neskôr prosím.", "Ok");
					});
				}
			}
			catch (Exception ex)
			{
				// This outer catch only logs the error and does not call BtnSave_ClickedFinish.
				Utility.WriteError(ex.ToString());
			}
		}

		private async void BtnCancel_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Only a real tap asks for confirmation. Calls with a null sender, made after a
				// save, reset the form right away.
				if (sender != null)
				{
					bool bResult = await DisplayAlert("Zrusiť", "Naozaj chcete zrušiť pracovný výkon bez uloženia?", "Áno, zrušiť", "Nie");

					if (!bResult)
					{
						return;
					}
				}

				// Reset the record, both attachment lists and the delivery-place flag before
				// FillForm redraws the page from them.
				iWorkPerformance = new Api.Class.WorkPerformance();
				lFilesSaved = new List<Api.Class.Attachment>();
				lFiles = new List<Database.Class.Attachment>();
				bPlaceOfDeliveryEditable = true;

				LvWorkPerformanceList.ItemsSource = null;
				LvWorkPerformanceList.HeightRequest = 0;

				FillForm();

				// Navigation runs on the main thread because this method is also reached from the
				// background save.
				ThreadHelper.RunOnMainThread(async () => await MainPage.Instance.NavigateFromMenu(Models.MainPageMenuItem.ItemType.Home));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void BtnReadBarcode_Clicked(object sender, EventArgs e)
		{
			try
			{
				Navigation.PushModalAsync(new ZXingBarcodePage((result) =>
				{
					// The scanned text is passed on with its format name and fixed source labels.
					Barcode.NewCode(result.Text, result.BarcodeFormat.ToString(), "camera", "ZXingBarcode");
				}));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private async void BtnFileAddCamera_Clicked(object sender, EventArgs e)
		{
			try
			{
				// CrossMedia must be initialised before the camera capability flags are read.
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					await DisplayAlert("Kamera", "Kamera nie je dostupná! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok"); return;
				}

				// The photo name comes from the current time to the second, in the
				// dd-MM-yyyy-HH-mm-ss format.
				string sFileName = "titan-" + DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss") + ".jpg";

				MediaFile iMedia = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
				{
					SaveToAlbum = Settings.Instance.GenerallySaveTakenPhotoToDevice,
					Name = sFileName
				});

				if (iMedia == null)
				{
					return;
				}

				// A photo is added only if no entry already has the same path; the list is redrawn
				// before the editor opens for it.
				if (lFiles.Find(delegate (Database.Class.Attachment file) { return file.filesource == iMedia.Path; }) == null)
				{
					Database.Class.Attachment selectedFile = new Database.Class.Attachment() { filesource = iMedia.Path };
					lFiles.Add(selectedFile);

					FillFiles();
					EditNewFile(selectedFile);
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private async void BtnFileAdd_Clicked(object sender, EventArgs e)
		{
			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsPickPhotoSupported)
				{
					await DisplayAlert("Vybrať súbor", "Výber súboru nie je možný! Skontrolujte prosím povolenia aplikácie v systéme.", "Ok"); return;
				}

				// With multi-select on, the user first picks an attachment type and the platform
				// picker returns a list of paths.
				if (Settings.Instance.GenerallyAllMediaWithMultiSelect)
				{
					await Navigation.PushModalAsync(new NavigationPage(new PageAttachmentType((type) =>
					{
						DependencyService.Get<IDependencyCrossPlatform>().MediaPickFiles(type, (selectedFiles) =>
						{
							if (selectedFiles == null || selectedFiles.Count == 0)
							{
								return;
							}

							foreach (string selectedFile in selectedFiles)
							{
								if (lFiles.Find(delegate (Database.Class.Attachment file) { return file.filesource == selectedFile; }) == null)
								{
									Database.Class.Attachment newFile = new Database.Class.Attachment() { filesource = selectedFile };
									lFiles.Add(newFile);
									
									// The editor opens straight away only when exactly one file
									// was picked, and only if that file was new.
									if (selectedFiles.Count == 1)
									{
										EditNewFile(newFile);
									}
								}
							}

							// The panel is redrawn once after all new files are added.
							FillFiles();
						});
					})));

					return;
				}

				// Without multi-select, a single photo is picked, and a duplicate path is ignored.
				MediaFile iMedia = await CrossMedia.Current.PickPhotoAsync();

				if (iMedia == null)
				{
					return;
				}

				if (lFiles.Find(delegate (Database.Class.Attachment file) { return file.filesource == iMedia.Path; }) == null)
				{
					Database.Class.Attachment selectedFile = new Database.Class.Attachment() { filesource = iMedia.Path };
					lFiles.Add(selectedFile);

					FillFiles();
					EditNewFile(selectedFile);
				}
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}


		private void BtnJobFind_Clicked(object sender, EventArgs e)
		{
			try
			{
				Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Job, (result) =>
				{
					// The chosen job is applied through FillJob once the finder returns.
					FillJob(result.id, result.name);
				})));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}

		private void BtnDeviceFind_Clicked(object sender, EventArgs e)
		{
			try
			{
				Navigation.PushModalAsync(new NavigationPage(new PageFinder(PageFinder.SourceType.Device, (result) =>
				{
					// The chosen device is applied through FillDevice once the finder returns.
					FillDevice(result.id, result.name);
				})));
			}
			catch (Exception ex)
			{
				Utility.WriteError(ex.ToString());
			}
		}
	}
}
