/*
 * Uploads work performance records kept in the local database to the server while the device is
 * online, then starts a full data synchronization. SendChanges checks the connection, the offline
 * setting and the login token, runs WorkPerformance and stores its overall outcome in SendFinish.
 * WorkPerformance first pushes local edits of records already on the server (positive id), then
 * creates records made offline (negative id), uploading each record's attachments through a local
 * helper and deleting local rows once they are sent. Failures are logged rather than thrown, and
 * anything not sent stays in the database for the next call.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.IO;
using Titan.Dependency;
using Titan.Storage;
using static Titan.Utility;

namespace Titan
{
    public static class Offline
    {
        #region Variables

        /// <summary>
        /// Odosielanie uspesne alebo neuspesne
        /// </summary>
        public static bool SendFinish = true;

        #endregion

        #region Public

        /// <summary>
        /// Odosle data ktore su pripravene do databazy
        /// </summary>
        public static void SendChanges()
        {
            // Every exception inside, including one from the precondition checks, is only logged,
            // and SendFinish then keeps its previous value.
            try
            {
                // Nothing is sent unless the app is online, offline mode is enabled and a login
                // token exists; an early return also leaves SendFinish unchanged.
                if (!App.Instance.IsOnline)
                {
                    return;
                }
                if (!Settings.Instance.GenerallyEnableOffline)
                {
                    return;
                }
                if (string.IsNullOrEmpty(App.Instance.Logged.auth_token))
                {
                    return;
                }
                #region Performance
                // True only when every pending record and attachment in this run was sent.
                bool bSent = WorkPerformance();
                #endregion
                #region Finish
                SendFinish = bSent;
                // The synchronization runs on a background task that is not awaited, so
                // SendChanges returns before it finishes and its exceptions do not reach the catch
                // below.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    return Database.Synchronize.UpdateAll();
                });
                #endregion
            }
            catch (Exception error)
            {
                WriteError(error.ToString());
            }
        }

        #endregion
        #region Private
        #region Workperformance
        /// <summary>
        /// Odosalnie zaznamu o vykone prace
        /// </summary>
        /// <returns></returns>
        static bool WorkPerformance()
        {
            // Starts true and is AND-ed with each record's outcome, so a single failure makes the
            // whole run report false.
            bool result = true;
            // Uploads one local attachment for the server record iWorkPerformanceId and returns
            // whether the caller may count it as sent. The attachment is first re-linked to that
            // id and saved, so if the upload fails it is found under the server id on the next
            // run. A missing file returns true and leaves the row; empty file bytes skip the
            // upload but still delete the row; a failed upload or any exception returns false and
            // keeps the row.
            bool fnSaveAttachment(Database.Class.Attachment iAttachment, int iWorkPerformanceId)
            {
                try
                {
                    if (iAttachment.id_parent != iWorkPerformanceId)
                    {
                        iAttachment.id_parent = iWorkPerformanceId;
                        Database.Attachment.Save(iAttachment);
                    }
                    if (File.Exists(iAttachment.filename))
                    {
                        byte[] filebytes = null;
                        try
                        {
                            // The photo is resized to the configured size before sending; if
                            // resizing throws, the original file bytes are sent instead.
                            filebytes = DependencyService.Get<IDependencyCrossPlatform>().ResizeImage(iAttachment.filename, Settings.Instance.GenerallyResizePhotoBeforeSendToSize);
                        }
                        catch (Exception error)
                        {
                            WriteError(error.ToString());
                            filebytes = File.ReadAllBytes(iAttachment.filename);
                        }
                        if ((filebytes != null) && (filebytes.Length > 0))
                        {
                            Api.ServiceClient.Attachment service = new Api.ServiceClient.Attachment();
                            Api.Class.State iState = service.Create(new Api.Class.Attachment()
                            {
                                id = 0,
                                id_parent = iWorkPerformanceId,
                                type_parent = (int)Api.Class.Attachment.TypeParent.WorkPerformance,
                                type_attachment = (int)Api.Class.Attachment.TypeAttachment.None,
                                name = iAttachment.name,
                                desc = iAttachment.desc,
                                order = 0,
                                filename = string.Empty,
                                filename_original = Path.GetFileName(iAttachment.filename),
                                filebytes = filebytes
                            });
                            if (!iState.success)
                            {
                                return false;
                            }
                        }
                        // The local row is removed only after a successful upload or when there
                        // were no bytes to upload.
                        Database.Attachment.Delete(iAttachment);
                    }
                    return true;
                }
                catch (Exception error)
                {
                    WriteError(error.ToString());
                }
                return false;
            }
            try
            {
                // All pending local records of the logged-in user; a null or empty list ends the
                // run with true.
                List<Database.Class.WorkPerformance> iWorkPerformance = Database.WorkPerformance.GetList(App.Instance.Logged.user.id);
                if ((iWorkPerformance != null) && (iWorkPerformance.Count > 0))
                {
                    List<Api.Class.WorkPerformance> iWorkPerformanceActiveList = new List<Api.Class.WorkPerformance>();
                    // When the server's active list cannot be read, edited records still upload
                    // their attachments but are never deleted locally in this run, because each
                    // record's bSent starts from this flag.
                    bool bActiveList = true;
                    try
                    {
                        Api.ServiceClient.WorkPerformance service = new Api.ServiceClient.WorkPerformance();
                        iWorkPerformanceActiveList = service.GetActiveList(App.Instance.Logged.user.id);
                    }
                    catch (Api.Class.ServiceException error)
                    {
                        Utility.ApiExceptionAlert(error);
                        bActiveList = false;
                    }
                    catch (Exception)
                    {
                        bActiveList = false;
                    }
                    #region Edit other
                    //Úprava predtým nahratého záznamu aktuálny ukončený
                    List<Database.Class.WorkPerformance> iWorkPerformanceEdit = iWorkPerformance.FindAll(item => item.id > 0);
                    // A positive id marks a record that already exists on the server and was
                    // changed locally; records with id 0 are processed by neither pass.
                    if ((iWorkPerformanceEdit != null) && (iWorkPerformanceEdit.Count > 0))
                    {
                        foreach (Database.Class.WorkPerformance iWorkPerformanceLocalEdited in iWorkPerformanceEdit)
                        {
                            try
                            {
                                bool bSent = bActiveList;
                                // Attachments are looked up by the record's own id, which for
                                // these records is already the server id.
                                List<Database.Class.Attachment> attachments = Database.Attachment.GetList(iWorkPerformanceLocalEdited.id, (int)Api.Class.Attachment.TypeParent.WorkPerformance);
                                if ((iWorkPerformanceLocalEdited != null) && (attachments.Count > 0))
                                {
                                    foreach (Database.Class.Attachment attachment in attachments)
                                    {
                                        bSent &= fnSaveAttachment(attachment, iWorkPerformanceLocalEdited.id);
                                    }
                                }
                                // An edit is sent only for a record still in the server's active
                                // list; a record not found there sends no edit, and its deletion
                                // then depends only on the list fetch and the attachment results.
                                Api.Class.WorkPerformance iWorkPerformanceServer = iWorkPerformanceActiveList.Find(item => item.id == iWorkPerformanceLocalEdited.id);
                                if (iWorkPerformanceServer != null && iWorkPerformanceServer.id > 0)
                                {
                                    try
                                    {
                                        Api.ServiceClient.WorkPerformance service = new Api.ServiceClient.WorkPerformance();
                                        // The current server version is fetched in full, and only
                                        // the locally changed fields are written onto it before it
                                        // is sent back.
                                        iWorkPerformanceServer = service.Get(iWorkPerformanceServer.id);
                                        if (iWorkPerformanceServer != null && iWorkPerformanceServer.id > 0)
                                        {
                                            bool bChanged = false;

                                            // A stop time is copied whenever it is set locally;
                                            // the note is copied on any difference, including an
                                            // empty note; each id field is copied only when the
                                            // local value is positive and different, so a local 0
                                            // never clears a server value.
                                            if (iWorkPerformanceLocalEdited.stop > DateTime.MinValue)
                                            {
                                                iWorkPerformanceServer.stop = iWorkPerformanceLocalEdited.stop;
                                                bChanged = true;
                                            }
                                            if (iWorkPerformanceLocalEdited.note != iWorkPerformanceServer.note)
                                            {
                                                iWorkPerformanceServer.note = iWorkPerformanceLocalEdited.note;
                                                bChanged = true;
                                            }

                                            if (iWorkPerformanceLocalEdited.id_job != iWorkPerformanceServer.id_job && iWorkPerformanceLocalEdited.id_job > 0)
                                            {
                                                iWorkPerformanceServer.id_job = iWorkPerformanceLocalEdited.id_job;
                                                bChanged = true;
                                            }
                                            if (iWorkPerformanceLocalEdited.id_device != iWorkPerformanceServer.id_device && iWorkPerformanceLocalEdited.id_device > 0)
                                            {
                                                iWorkPerformanceServer.id_device = iWorkPerformanceLocalEdited.id_device;
                                                bChanged = true;
                                            }
                                            if (iWorkPerformanceLocalEdited.id_place_of_delivery != iWorkPerformanceServer.id_place_of_delivery && iWorkPerformanceLocalEdited.id_place_of_delivery > 0)
                                            {
                                                iWorkPerformanceServer.id_place_of_delivery = iWorkPerformanceLocalEdited.id_place_of_delivery;
                                                bChanged = true;
                                            }
                                            if (iWorkPerformanceLocalEdited.id_operation != iWorkPerformanceServer.id_operation && iWorkPerformanceLocalEdited.id_operation > 0)
                                            {
                                                iWorkPerformanceServer.id_operation = iWorkPerformanceLocalEdited.id_operation;
                                                bChanged = true;
                                            }
                                            if (iWorkPerformanceLocalEdited.id_task != iWorkPerformanceServer.id_task && iWorkPerformanceLocalEdited.id_task > 0)
                                            {
                                                iWorkPerformanceServer.id_task = iWorkPerformanceLocalEdited.id_task;
                                                bChanged = true;
                                            }

                                            if (bChanged)
                                            {
                                                // The edited server record, keeping its existing id,
                                                // is sent through Create; its success feeds bSent
                                                // and a positive result id enables the GPS update.
                                                Api.Class.State iStateEdit = service.Create(iWorkPerformanceServer);
                                                bSent &= iStateEdit.success;
                                                if (iStateEdit.success && (Extension.ToInt(iStateEdit.result) > 0) && (!string.IsNullOrEmpty(iWorkPerformanceLocalEdited.gps)))
                                                {
                                                    // A failed GPS update is reported but does not
                                                    // change bSent, so it never keeps the record from
                                                    // being deleted.
                                                    try
                                                    {
                                                        service.UpdateGps(Extension.ToInt(iStateEdit.result), iWorkPerformanceLocalEdited.gps);
                                                    }
                                                    catch (Api.Class.ServiceException error)
                                                    {
                                                        Utility.ApiExceptionAlert(error);
                                                    }
                                                    catch (Exception error)
                                                    {
                                                        WriteError(error.ToString());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Api.Class.ServiceException error)
                                    {
                                        Utility.ApiExceptionAlert(error);
                                        bSent = false;
                                    }
                                    catch (Exception error)
                                    {
                                        WriteError(error.ToString());
                                        bSent = false;
                                    }
                                }
                                // The local record is deleted only when the active list, all
                                // attachments and any edit succeeded; otherwise it stays and is
                                // tried again on the next run.
                                if (bSent)
                                {
                                    Database.WorkPerformance.Delete(iWorkPerformanceLocalEdited);
                                }
                                result &= bSent;
                            }
                            catch (Exception error)
                            {
                                WriteError(error.ToString());
                                result = false;
                            }
                        }
                    }
                    #endregion
                    #region New
                    //vytvorenie najfissiho zaznamu
                    foreach (Database.Class.WorkPerformance iWorkPerformanceLocal in iWorkPerformance)
                    {
                        try
                        {
                            // A negative id marks a record created offline that the server has not
                            // seen yet; records handled in the edit pass are skipped here.
                            if (iWorkPerformanceLocal.id < 0)
                            {
                                Api.ServiceClient.WorkPerformance service = new Api.ServiceClient.WorkPerformance();
                                // Creation counts only when the call succeeds and returns a
                                // positive server id; otherwise the record is left untouched for
                                // the next run.
                                Api.Class.State iState = service.Create(iWorkPerformanceLocal.ConvertToApi(false));
                                if (iState.success && (Extension.ToInt(iState.result) > 0))
                                {
                                    if (!string.IsNullOrEmpty(iWorkPerformanceLocal.gps))
                                    {
                                        try
                                        {
                                            service.UpdateGps(Extension.ToInt(iState.result), iWorkPerformanceLocal.gps);
                                        }
                                        catch (Api.Class.ServiceException error)
                                        {
                                            Utility.ApiExceptionAlert(error);
                                        }
                                        catch (Exception error)
                                        {
                                            WriteError(error.ToString());
                                        }
                                    }
                                    bool bSent = true;
                                    // Attachments are still stored under the negative local id and
                                    // are re-linked to the new server id while uploading. Example:
                                    // local record -3 created on the server as 57 moves its
                                    // attachments to parent 57.
                                    List<Database.Class.Attachment> attachments = Database.Attachment.GetList(iWorkPerformanceLocal.id, (int)Api.Class.Attachment.TypeParent.WorkPerformance);
                                    if ((iWorkPerformanceLocal != null) && (attachments.Count > 0))
                                    {
                                        foreach (Database.Class.Attachment attachment in attachments)
                                        {
                                            bSent &= fnSaveAttachment(attachment, Extension.ToInt(iState.result));
                                        }
                                    }
                                    // The negative-id row is removed as soon as the server has the
                                    // record. If any attachment failed, the record is saved again
                                    // under the server id, 57 in the example, so the next run
                                    // takes it through the edit pass (id above 0) rather than the
                                    // creation pass.
                                    Database.WorkPerformance.Delete(iWorkPerformanceLocal);
                                    if (!bSent)
                                    {
                                        //záznam je už na serveri, neodoslané prílohy sa odošlú s ním nabudúce
                                        iWorkPerformanceLocal.id = Extension.ToInt(iState.result);
                                        Database.WorkPerformance.Save(iWorkPerformanceLocal);
                                        result = false;
                                    }
                                }
                            }
                        }
                        catch (Exception error)
                        {
                            // An exception here is only logged and the loop continues with the
                            // next record.
                            WriteError(error.ToString());
                        }
                    }
                    #endregion
                }
            }
            catch (Exception error)
            {
                WriteError(error.ToString());
            }
            return result;
        }

        #endregion
        #endregion
    }
}
