/*
 * Runs scripted phone sessions against a TitanServer to check work performances. It covers
 * starting one by hand with every field, starting and stopping by scanned operations, and editing
 * the running one with attachments. It also covers the delivery-place mode, where an employee is
 * scanned first, the filtered list with its total hours, offline recording that is synced later,
 * and server failures that must not read as success. Each test adds its steps after Login, reads
 * the screen dumps r, and then checks the Store the server kept.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using server::Titan.Server;
using Xunit;
using Wp = server::Api.Class.WorkPerformance;

namespace Titan.Tests
{
    // Issue 9: work performance in the standard and delivery-place modes, the list, offline recording and sync.
    public class WorkPerformanceTests
    {
        /// <summary>
        /// No menu step is added here, so r[11] is the screen after the caller's first step.
        /// </summary>
        static string[] Login(TitanServer s, params string[] then)
        {
            return PhoneRun.Login(s.BaseUrl, then);
        }

        // The server with no work performance running (data.json has one running for spravca).
        static TitanServer Idle()
        {
            TitanServer s = TitanServer.Start();
            // Clearing the work performances means the page opens empty and the later single-row
            // checks count only what the run creates.
            s.Store.WorkPerformances.Clear();
            return s;
        }

        static string Picture()
        {
            // Each call makes a new home directory, so two calls within one test give two distinct
            // files with the same fixed bytes.
            string path = Path.Combine(PhoneRun.NewHome(), "foto.png");
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            return path;
        }

        [Fact]
        public void StartsByHandWithEveryField()
        {
            using (TitanServer s = Idle())
            {
                // GPS locate is toggled in settings before the gps step, whose value is later
                // found in wp.gps. The first save without a job fails (r[16]). The job is then
                // scanned, and the task and device are picked through search pages before the
                // fields are filled.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Nastavenia", "toggle SwWorkPerformanceGpsLocate", "back",
                    "tap Pracovný výkon", "tap BtnSave", "answer Ok", "scan 444_1", "tap BtnTaskFind", "type TxKeyword filtra", "enter TxKeyword", "row LvItems 0",
                    "tap BtnDeviceFind", "type TxKeyword Lis", "enter TxKeyword", "row LvItems 0", "scan 777_5", "pick PckTlgp TP-001 - Servis stroja", "pick PckTlgpOperation 20 - Výmena ložísk", "pick PckTypeOfActivity Montáž",
                    "type TxNote Výmena", "type TxValue1 12", "type TxValue2 Ložisko", "time TxTimeFrom 07:30", "gps 48.1 17.2", "tap BtnSave", "wait 1"));
                Assert.Contains("Label[LblValue1] \"Počet km\"", r[15]);
                Assert.Contains("Label[LblValue2] \"Materiál\"", r[15]);
                Assert.Contains("!! Chyba: Najskôr musíte vybrať zákazku!", r[16]);
                Assert.Contains("Entry[TxJobName] \"Servis\"", r[18]);
                Assert.Contains("Entry[TxDeviceName] \"Lis hydraulický\"", r[26]);
                Assert.Contains("Entry[TxTaskName] \"Výmena filtra\"", r[26]);
                Assert.Contains("Entry[TxPlaceOfDelivery] \"5\"", r[27]);
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený.", r[37]);
                Wp wp = Assert.Single(s.Store.WorkPerformances);
                // The time step 07:30 becomes today plus 7.5 hours. The typed values arrive as
                // strings, and stop stays DateTime.MinValue because the work is still running.
                Assert.Equal(new object[] { 1, 1, 1, 102, 5, 12, 1, "Výmena", "12", "Ložisko", DateTime.Today.AddHours(7.5), DateTime.MinValue, "48.1;17.2" },
                    new object[] { wp.id_user, wp.id_job, wp.id_task, wp.id_device, wp.id_place_of_delivery, wp.id_operation, wp.id_kind2, wp.note, wp.value1, wp.value2, wp.start, wp.stop, wp.gps });
            }
        }

        [Fact]
        public void StartsAndStopsByScanningOperations()
        {
            using (TitanServer s = Idle())
            {
                // Only scans drive start and stop here: a stop with nothing running, an operation
                // already done, a start of operation 11, a stop with the wrong operation, and then
                // scans on the home page.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "tap Pracovný výkon", "scan 222_11", "answer Ok", "scan 111_13", "answer Ok",
                    "scan 111_11", "wait 1", "answer Ok", "tap Pracovný výkon", "scan 222_12", "answer Ok",
                    "menu", "row ListViewMenu Domov", "scan 666_11", "wait 1", "answer Ok", "scan 111_12", "wait 1"));
                Assert.Contains("!! Pracovný výkon: Nie je spustený žiadny pracovný výkon pre ukončenie!", r[12]);
                Assert.Contains("!! Chyba: Vybraná operácia už bola vykonaná!", r[14]);
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený.", r[17]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-001 - Servis\"", r[19]);
                Assert.Contains("Entry[TxDeviceName] \"Vŕtačka Bosch\"", r[19]);
                Assert.Contains("!! Chyba: K ukončeniu ste použili nesprávnu operáciu!", r[20]);
                Assert.Contains("!! Pracovný výkon: Pracovný výkon bol ukončený!", r[24]); // stopped, then the next started, by scans on the home page
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený.", r[27]);
                Assert.DoesNotContain("unhandled exception", String.Join("", r.Skip(24)));
                // Operation 12 is left running, while operation 11 was stopped and is marked
                // realized in the first Tlgp's operations.
                Assert.Equal(DateTime.MinValue, s.Store.WorkPerformances.Single(w => w.id_operation == 12).stop);
                Wp wp = s.Store.WorkPerformances.Single(w => w.id_operation == 11);
                Assert.Equal(new object[] { 1, 11, 101 }, new object[] { wp.id_job, wp.id_operation, wp.id_device });
                Assert.NotEqual(DateTime.MinValue, wp.stop);
                Assert.True(s.Store.Tlgps[0].Tlgp.operations.Find(o => o.id == 11).realized);
            }
        }

        [Fact]
        public void EditsTheRunningOneWithAttachmentsThenStopsIt()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string picture = Picture();
                // The seed data is kept, so the page opens on the running work performance with
                // BtnSaveAndStop. One attachment is added with a name, and a second is added and
                // then deleted, so only the first may reach the server.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "tap Pracovný výkon", "photo " + picture, "tap BtnFileAddCamera", "type TxName Ložisko",
                    "tap BtnSave", "tap BtnFileAdd", "photo " + Picture(), "tap BtnDelete", "answer Áno, vymazať", "type TxNote Vymenené", "tap BtnSave", "wait 1", "answer Ok",
                    "tap Pracovný výkon", "tap BtnSaveAndStop", "wait 1"));
                Assert.Contains("Button[BtnSaveAndStop] \"Uložiť a ukončiť\"", r[11]);
                Assert.Contains("(PageAttachment)", r[13]);
                Assert.Contains("(PageAttachment)", r[17]);
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený.", r[22]);
                Assert.Contains("Editor[TxNote] \"Vymenené\"", r[24]);
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený a ukončený.", r[26]);
                // The attachment hangs on work performance 1 with type_parent 7, the same type the
                // task tests check for a work performance's files.
                server::Api.Class.Attachment a = Assert.Single(s.Store.Attachments);
                Assert.Equal(new object[] { 1, 7, "Ložisko" }, new object[] { a.id_parent, a.type_parent, a.name });
                Wp wp = Assert.Single(s.Store.WorkPerformances);
                Assert.Equal("Vymenené", wp.note);
                Assert.NotEqual(DateTime.MinValue, wp.stop);
            }
        }

        [Fact]
        public void DeliveryPlaceModeStartsAndStopsAnEmployeesWork()
        {
            using (TitanServer s = Idle())
            {
                // This method of use switches the page to the delivery-place mode, where an
                // operation scan before any employee fails (r[17]). Each round then scans the
                // employee code, delivery place 7 and an operation. The first round starts the
                // work, the second ends it, and the third finds the operation already stopped.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Nastavenia", "pick PckWorkPerformanceMethodOfUse Produkty na operáciach",
                    "back", "tap Pracovný výkon", "scan 111_11", "wait 1", "answer Ok", "scan B2C3D4E5", "scan 777_7", "scan 111_11", "wait 1", "answer Ok",
                    "scan B2C3D4E5", "scan 777_7", "scan 666_11", "wait 1", "answer Ok", "scan B2C3D4E5", "scan 777_7", "scan 222_11", "wait 1"));
                Assert.Contains("!! Chyba: Najskôr musíte zvoliť zamestnanca!", r[17]);
                Assert.Contains("Entry[TxEmployee] \"Peter Skladník\"", r[19]);
                Assert.Contains("Entry[TxOperation] \"Vŕtačka Bosch\"", r[22]);
                Assert.Contains("!! Pracovný výkon: Pracovný výkon bol úspešne spustený!", r[22]);
                Assert.Contains("!! Pracovný výkon: Pracovný výkon bol úspešne ukončený!", r[27]);
                Assert.Contains("!! Pracovný výkon: Operácia je už zastavená", r[32]);
                Wp wp = Assert.Single(s.Store.WorkPerformances);
                // The work belongs to the scanned employee (user 2), not to the logged-in user.
                Assert.Equal(new object[] { 2, 1, 11, 7, 101 }, new object[] { wp.id_user, wp.id_job, wp.id_operation, wp.id_place_of_delivery, wp.id_device });
                Assert.NotEqual(DateTime.MinValue, wp.stop);
                Assert.True(s.Store.Tlgps[0].Tlgp.operations.Find(o => o.id == 11).realized);
            }
        }

        [Fact]
        public void ListsOwnWorkByDatesAndJobWithTotalHours()
        {
            using (TitanServer s = Idle())
            {
                DateTime today = DateTime.Today;
                // Rows 1 and 2 are this user's work today, row 3 is a year old and row 4 belongs
                // to another user, so only the first two match the default filter.
                s.Store.WorkPerformances.AddRange(new[] {
                    new Wp { id = 1, id_user = 1, id_kind = 1, id_job = 1, job = "Z-2026-001 - Servis", note = "Demontáž", start = today.AddHours(8), stop = today.AddHours(10) },
                    new Wp { id = 2, id_user = 1, id_kind = 1, id_job = 3, job = "Z-2026-003 - Montáž regálov", start = today.AddHours(10), stop = today.AddHours(11.5) },
                    new Wp { id = 3, id_user = 1, id_kind = 1, id_job = 1, job = "Z-2026-001 - Servis", start = today.AddYears(-1), stop = today.AddYears(-1).AddHours(1) },
                    new Wp { id = 4, id_user = 2, id_kind = 1, id_job = 1, job = "Z-2026-001 - Servis", start = today.AddHours(8), stop = today.AddHours(9) } });
                // The filter's start defaults to the first of January of the current year, printed
                // as dd.MM.yyyy.
                string from = new DateTime(today.Year, 1, 1).ToString("dd.MM.yyyy");
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Pracovné výkony", "tap Filtrovať", "tap BtnJobFind",
                    "type TxKeyword regálov", "enter TxKeyword", "row LvItems 0", "tap BtnSave", "tap Filtrovať", "tap BtnReset"));
                Assert.Contains("DatePicker[TxFilterFrom] " + from, r[12]);
                Assert.Contains("ListView[LvWorkPerformance] 2 rows", r[12]);
                // The Servis row is #1, so the row starting at 10:00 is listed before it.
                Assert.Contains("  #1 Z-2026-001 - Servis | Demontáž | " + today.ToString("dd.MM.yyyy") + " 08:00 | " + today.ToString("dd.MM.yyyy") + " 10:00", r[12]);
                // The total is 08:00 to 10:00 (2 hours) plus 10:00 to 11:30 (1.5 hours), which
                // gives 3.50. With the job filter only the second row remains, giving 1.50.
                Assert.Contains("celkový čas: 3.50 hodín", r[12]);
                Assert.Contains("ListView[LvWorkPerformance] 1 rows", r[18]);
                Assert.Contains("celkový čas: 1.50 hodín", r[18]);
                Assert.Contains("DatePicker[TxFilterFrom] " + from, r[20]);
                Assert.Contains("ListView[LvWorkPerformance] 2 rows", r[20]);

                // A second session scans the job on the work performance page, and r[12] then
                // lists a row of that job at 08:00 today.
                r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "tap Pracovný výkon", "scan 444_1"));
                Assert.Contains("  #0 " + today.ToString("dd.MM.yyyy") + " 08:00 | Z-2026-001 - Servis |  /  |  / \n", r[12]); // no note nor hours there
            }
        }

        [Fact]
        public void OfflineWorkIsKeptAndSentWhenTheConnectionReturns()
        {
            using (TitanServer s = Idle())
            {
                // Nothing reaches the server while the phone has no connection, though its address is set.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), 35, () => Assert.Empty(s.Store.WorkPerformances), Login(s, "menu", "row ListViewMenu Nastavenia", "toggle SwGenerallyEnableOffline", "toggle SwWorkPerformanceGpsLocate",
                    "tap Resetovať offline databázu", "wait 1", "answer Ok", "back", "network off", "tap Pracovný výkon", "scan 444_1", "scan 999_101",
                    "photo " + Picture(), "tap BtnFileAddCamera", "type TxName Stroj", "tap BtnSave", "type TxNote Offline", "type TxValue1 7",
                    "time TxTimeFrom 06:15", "gps 48.5 17.5", "tap BtnSave", "answer Ok", "tap Pracovný výkon", "tap BtnSaveAndStop", "wait 1", "network on", "wait 1"));
                // While offline, the home title carries the OFFLINE mark; once the network returns
                // (r[36]), the mark is gone.
                Assert.Contains("== Ján Správca - OFFLINE (PageHome) ==", r[19]);
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený.", r[31]);
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený a ukončený.", r[35]);
                Assert.Contains("== Ján Správca (PageHome) ==", r[36]);
                Wp wp = Assert.Single(s.Store.WorkPerformances);
                // 06:15 becomes today plus 6.25 hours, and the attachment must hang on the id the
                // server gave the synced work.
                Assert.Equal(new object[] { 1, 1, 101, "Offline", "7", DateTime.Today.AddHours(6.25), "48.5;17.5" },
                    new object[] { wp.id_user, wp.id_job, wp.id_device, wp.note, wp.value1, wp.start, wp.gps });
                Assert.NotEqual(DateTime.MinValue, wp.stop);
                server::Api.Class.Attachment a = Assert.Single(s.Store.Attachments);
                Assert.Equal(new object[] { wp.id, 7, "Stroj" }, new object[] { a.id_parent, a.type_parent, a.name });

                // The running one edited and ended offline, while the server fails its update: kept and sent the next time.
                s.Store.WorkPerformances.Add(new Wp { id = 5, id_user = 1, id_kind = 1, id_job = 1, job = "Z-2026-001 - Servis", start = DateTime.Today.AddHours(7) });
                // With this endpoint failing with 500, the send after reconnecting shows the
                // unknown-error alert at r[25]. The hook given 25 then clears the failure, and the
                // next network off and on sends the edit again.
                s.Store.Fail["WorkPerformance/Create"] = 500;
                r = PhoneRun.Run(PhoneRun.NewHome(), 25, () => s.Store.Fail.Remove("WorkPerformance/Create"), Login(s, "menu", "row ListViewMenu Nastavenia", "toggle SwGenerallyEnableOffline",
                    "tap Resetovať offline databázu", "wait 1", "answer Ok", "back", "network off", "tap Pracovný výkon", "type TxNote Upravené", "tap BtnSaveAndStop", "wait 1", "answer Ok",
                    "network on", "wait 1", "answer Ok", "network off", "network on", "wait 1"));
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený a ukončený.", r[22]);
                Assert.Contains("!! Neznáma chyba", r[25]);
                Wp edited = s.Store.WorkPerformances.Single(w => w.id == 5);
                Assert.Equal("Upravené", edited.note);
                Assert.NotEqual(DateTime.MinValue, edited.stop);

                // A new one whose attachment the server refuses (too large): created once, the attachment sent the next time.
                s.Store.AttachmentMaxBytes = 1;
                // The first sync has its attachment refused under the 1-byte limit. The hook given
                // 28 then restores a 20 MiB limit for the later reconnect.
                r = PhoneRun.Run(PhoneRun.NewHome(), 28, () => s.Store.AttachmentMaxBytes = 20 * 1024 * 1024, Login(s, "menu", "row ListViewMenu Nastavenia", "toggle SwGenerallyEnableOffline",
                    "tap Resetovať offline databázu", "wait 1", "answer Ok", "back", "network off", "tap Pracovný výkon", "scan 444_1", "photo " + Picture(), "tap BtnFileAddCamera",
                    "type TxName Doklad", "tap BtnSave", "tap BtnSave", "answer Ok", "network on", "wait 1", "network off", "network on", "wait 1"));
                Assert.Contains("!! Hotovo: Pracovný výkon bol uložený.", r[25]);
                // Exactly one work other than the first one and id 5 exists, so the retry did not
                // create the work a second time.
                Wp added = Assert.Single(s.Store.WorkPerformances, w => w.id != wp.id && w.id != 5);
                a = Assert.Single(s.Store.Attachments, x => x.name == "Doklad");
                Assert.Equal(new object[] { added.id, 7 }, new object[] { a.id_parent, a.type_parent });
            }
        }

        [Fact]
        public void DeletingTheAttachmentsOfAParentKeepsThoseOfAnotherKindWithTheSameId()
        {
            // Points the platform's data directory at a fresh home, so whatever the app writes
            // there starts empty for this test.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", PhoneRun.NewHome());
            // ??= keeps an instance already set earlier; GetUninitializedObject creates one
            // without running any constructor.
            App.Instance ??= (App)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(App)); // the app's data, without its pages
            Database.Attachment.Save(new Database.Class.Attachment { id_parent = 9001, type_parent = 7, filename = "vykon.jpg" });
            Database.Attachment.Save(new Database.Class.Attachment { id_parent = 9001, type_parent = 2, filename = "zakazka.jpg" });
            // Both rows share id_parent 9001 and differ only in type_parent, so the delete has to
            // match on both fields.
            Database.Attachment.DeleteAllByParent(9001, 7);
            Assert.Empty(Database.Attachment.GetList(9001, 7));
            Assert.Equal("zakazka.jpg", Assert.Single(Database.Attachment.GetList(9001, 2)).filename);
        }

        [Fact]
        public void FailedUploadOrStopIsNotTakenForSuccess()
        {
            using (TitanServer s = Idle())
            {
                // Both failures last for the whole first run.
                s.Store.Fail["Attachment/Create"] = 500;
                s.Store.Fail["WorkPerformance/StopAll"] = 500;
                // The work starts with device 101 while the photo cannot be sent, and each save
                // reports the failed file and that the work was started (r[18], r[21]).
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "tap Pracovný výkon", "scan 444_1", "scan 999_101", "photo " + Picture(), "tap BtnFileAddCamera",
                    "tap BtnSave", "tap BtnSave", "wait 1", "answer Ok", "tap BtnSave", "wait 1"));
                Assert.Contains("Entry[TxDeviceName] \"Vŕtačka Bosch\"", r[13]);
                Assert.Contains("nebolo možné odoslať! Pracovný výkon bol spustený.", r[18]);
                Assert.Contains("nebolo možné odoslať! Pracovný výkon bol spustený.", r[21]);
                Assert.Equal(101, Assert.Single(s.Store.WorkPerformances).id_device); // the second Uložiť saved the same one again

                // In the delivery-place mode the employee's start succeeds, but the stop scan,
                // made while the failures are still set, must show an alert and leave the work
                // running.
                r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Nastavenia", "pick PckWorkPerformanceMethodOfUse Produkty na operáciach",
                    "back", "tap Pracovný výkon", "scan B2C3D4E5", "scan 777_7", "scan 111_11", "wait 1", "answer Ok", "scan B2C3D4E5", "scan 777_7", "scan 222_11", "wait 1"));
                Assert.Contains("úspešne spustený!", r[19]);
                Assert.Contains("!! ", r[24]);
                Assert.DoesNotContain("úspešne ukončený", r[24]);
                Assert.Equal(DateTime.MinValue, s.Store.WorkPerformances.Single(w => w.id_user == 2).stop);

                // An operation's end scanned while the server fails the stop: the operation stays open, so the scan can be repeated.
                s.Store.WorkPerformances.Clear();
                s.Store.Fail["WorkPerformance/Stop"] = 500;
                // The hook given 17 clears the stop failure after the first attempt fails at
                // r[16]. The repeated scan then ends the work and marks operation 12 realized.
                r = PhoneRun.Run(PhoneRun.NewHome(), 17, () => s.Store.Fail.Remove("WorkPerformance/Stop"), Login(s, "tap Pracovný výkon", "scan 111_12", "wait 1", "answer Ok",
                    "tap Pracovný výkon", "scan 666_12", "answer Ok", "scan 666_12", "wait 1"));
                Assert.Contains("!! Neznáma chyba", r[16]);
                Assert.Contains("!! Pracovný výkon: Pracovný výkon bol ukončený!", r[18]);
                Assert.NotEqual(DateTime.MinValue, s.Store.WorkPerformances.Single(w => w.id_operation == 12).stop);
                Assert.True(s.Store.Tlgps[0].Tlgp.operations.Find(o => o.id == 12).realized);
            }
        }
    }
}
