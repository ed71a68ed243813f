/*
 * Logs in as administrator against a TitanServer per test and drives the order and job screens. It
 * covers filtering the order and job lists, making issue slips and receipts from checked order
 * lines, saving new and edited jobs with attachments, adding partners from a job, and the alerts
 * for unknown codes and refused requests. The server's Store is seeded before a run and read
 * afterwards to see what the app sent. Filters open with Filtrovať and end with Použiť, Resetovať
 * or Späť, and list rows appear newest first.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using server::Titan.Server;
using Xunit;

namespace Titan.Tests
{
    // Issue 6: orders, jobs (zákazky) and new partners.
    public class OrderTests
    {
        // Logs in as the administrator, then takes the steps; r[i] is the screen after step i.
        static string[] Run(TitanServer s, params string[] then)
        {
            // Skip(11) drops the start screen and the screens of the login steps, so r[i] is the
            // screen after then[i], counting from zero.
            return PhoneRun.Run(PhoneRun.NewHome(), PhoneRun.Login(s.BaseUrl, then)).Skip(11).ToArray();
        }

        /// <summary>
        /// Each file goes into a fresh home folder, and the returned path is what the photo and
        /// files steps hand to the app.
        /// </summary>
        static string NewFile(string name, string text)
        {
            string path = Path.Combine(PhoneRun.NewHome(), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Opens the filter on November and December 2026; callers add their own steps before
        /// Použiť.
        /// </summary>
        static readonly string[] Filter = { "tap Filtrovať", "date DpFilterFrom 01.11.2026", "date DpFilterTo 31.12.2026" };

        [Fact]
        public void OrderListFollowsTheFilter()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The order seeded with today's date is looked for only after Resetovať, which
                // brings back the default range starting 1 January of the current year.
                s.Store.Orders.Add(new server::Api.Class.Order { id = 9, type = 0, number = "OO-DNES", date = DateTime.Today, id_company = 10, company = "Odberateľ s.r.o." });
                // Counting from zero, r[6] follows the first Použiť with the range cut to 30.11
                // and r[9] the supplier type. r[14] follows number 002 over the whole range, r[21]
                // the job picked by regál, and r[27] leaving the company search with Späť.
                string[] r = Run(s, new[] { "menu", "row ListViewMenu Objednávky" }.Concat(Filter).Concat(new[] { "date DpFilterTo 30.11.2026", "tap Použiť",
                    "tap Filtrovať", "pick PckType Dodávateľské", "tap Použiť",
                    "tap Filtrovať", "pick PckType Odberateľské", "date DpFilterTo 31.12.2026", "type TxNumber 002", "tap Použiť",
                    "tap Filtrovať", "type TxNumber", "tap BtnJobFind", "type TxKeyword regál", "enter TxKeyword", "row LvItems 0", "tap Použiť",
                    "tap Filtrovať", "tap BtnCompanyFind", "type TxKeyword Odberateľ", "enter TxKeyword", "row LvItems 0", "tap Späť",
                    "tap Filtrovať", "tap Resetovať" }).ToArray());
                Assert.Contains("== Odberateľské objednávky (PageOrderList) ==", r[1]);
                Assert.Contains("ListView[LvOrder] 2 rows\n  #0 Bez pošty s.r.o. | OO-2026-003 | 25.11.2026\n  #1 Odberateľ s.r.o. | OO-2026-001 | 05.11.2026 | Z-2026-001\n", r[6]);
                Assert.Contains("== Dodávateľské objednávky (PageOrderList) ==", r[9]);
                Assert.Contains("ListView[LvOrder] 1 rows\n  #0 Dodávateľ a.s. | DO-2026-001 | 20.11.2026 | Z-2026-003\n", r[9]);
                Assert.Contains("ListView[LvOrder] 1 rows\n  #0 Odberateľ s.r.o. | OO-2026-002 | 01.12.2026\n", r[14]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-003 - Montáž regálov\"", r[20]);
                Assert.Contains("Entry[TxCompanyName] \"Dodávateľ a.s.\"", r[20]); // the job brings its customer
                Assert.Contains("ListView[LvOrder] 0 rows", r[21]); // Montáž regálov has no customer order
                Assert.Contains("ListView[LvOrder] 0 rows", r[27]); // Späť takes nothing of what was picked
                // Resetovať applies at once: r[29] shows both the default start date and the order
                // seeded for today.
                Assert.Contains("DatePicker[TxFilterFrom] 01.01." + DateTime.Today.Year, r[29]);
                Assert.Contains("| OO-DNES | " + DateTime.Today.ToString("dd.MM.yyyy"), r[29]);
            }
        }

        [Fact]
        public void CheckedOrderLinesOpenAnIssueSlipOrAReceipt()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // A customer order (OO) offers an issue slip and a supplier order (DO) a receipt.
                // The button refuses until a line is checked; row 0 of OO-2026-001 is its screw
                // line, checked at r[9].
                string[] r = Run(s, new[] { "menu", "row ListViewMenu Objednávky" }.Concat(Filter).Concat(new[] { "tap Použiť", "row LvOrder OO-2026-001",
                    "tap BtnAddToIncome", "answer Ok", "toggle LvItems 0", "tap BtnAddToIncome",
                    "menu", "row ListViewMenu Objednávky", "tap Filtrovať", "pick PckType Dodávateľské", "tap Použiť", "row LvOrder DO-2026-001",
                    "toggle LvItems Skrutka", "tap BtnAddToIncome" }).ToArray());
                Assert.Contains("Button[BtnAddToIncome] \"Generovať výdajku\"", r[6]);
                Assert.Contains("!! Chyba: Najskôr musíte označiť položky objednávky.", r[7]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 10 | ks | 0.50 EUR | on", r[9]);
                Assert.Contains("== Výdajka (PageIncome) ==", r[10]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Skrutka M8 | SKR-M8 | 6 | ks", r[10]); // 10 ordered, 4 in stock
                Assert.Contains("Button[BtnAddToIncome] \"Generovať príjemku\"", r[16]);
                Assert.Contains("== Príjemka (PageIncome) ==", r[18]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Skrutka M8 | SKR-M8 | 20 | ks", r[18]);
                // Both slips are stored with their order's partner and job. The issue slip is type
                // 1 with company 10 and job 1; the receipt is type 0 with company 12 and job 3.
                Assert.Contains(s.Store.Incomes, i => i.type == 1 && i.id_company == 10 && i.id_job == 1);
                Assert.Contains(s.Store.Incomes, i => i.type == 0 && i.id_company == 12 && i.id_job == 3);
            }
        }

        [Fact]
        public void JobListFollowsTheFilter()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Všetko lists all three seeded jobs, newest first. Picking the Odberateľ company
                // keeps its two jobs, and number 001 leaves only Servis.
                string[] r = Run(s, "menu", "row ListViewMenu Požiadavky", "tap Filtrovať", "date DpFilterFrom 01.10.2026", "date DpFilterTo 31.12.2026", "tap Použiť",
                    "tap Filtrovať", "pick PckState Všetko", "tap Použiť",
                    "tap Filtrovať", "pick PckState V realizácii", "tap Použiť",
                    "tap Filtrovať", "pick PckState Všetko", "tap BtnCompanyFind", "type TxKeyword Odberateľ", "enter TxKeyword", "row LvItems 0", "type TxNumber 001", "tap Použiť",
                    "tap Filtrovať", "tap Resetovať");
                Assert.Contains("== Požiadavky (PageJobList) ==", r[1]);
                Assert.Contains("ListView[LvJob] 1 rows\n  #0 Nová linka | Odberateľ s.r.o. | 03.12.2026\n", r[5]); // state 0, Dopyt, by default
                Assert.Contains("ListView[LvJob] 3 rows\n  #0 Nová linka | Odberateľ s.r.o. | 03.12.2026\n  #1 Servis | Odberateľ s.r.o. | 02.11.2026 | Z-2026-001\n"
                    + "  #2 Montáž regálov | Dodávateľ a.s. | 15.10.2026 | Z-2026-003\n", r[8]);
                Assert.Contains("ListView[LvJob] 1 rows\n  #0 Montáž regálov", r[11]);
                Assert.Contains("ListView[LvJob] 1 rows\n  #0 Servis", r[19]);
                Assert.Contains("DatePicker[TxFilterFrom] 01.01." + DateTime.Today.Year, r[21]);
            }
        }

        [Fact]
        public void NewJobIsSavedWithItsAttachments()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The files hold 4, 3 and 100 bytes, so with the 10-byte limit only velky.pdf is
                // refused.
                string photo = NewFile("foto.jpg", "jpeg"), doc = NewFile("ponuka.pdf", "pdf"), big = NewFile("velky.pdf", new string('x', 100));
                s.Store.AttachmentMaxBytes = 10; // the server refuses the third file
                // Counting from zero, r[6] is the empty save, r[10] the parent search, r[12] the
                // employee code, r[30] the partial send and r[35] the final save after deleting
                // velky.pdf. Scanning 333_12 replaces the parent's customer with partner 12, which
                // the saved job keeps.
                string[] r = Run(s, "menu", "row ListViewMenu Nastavenia", "toggle SwGenerallyAllMediaWithMultiSelect", "menu", "row ListViewMenu Požiadavky",
                    "tap Pridať", "tap Uložiť", "answer Ok", "tap BtnParentJobFind", "type TxKeyword Servis", "enter TxKeyword", "row LvItems 0", "scan 333_1", "answer Ok", "scan 333_12",
                    "date TxDateProduction 15.01.2027", "type TxName Oprava brány", "type TxDescription Vymeniť motor",
                    "tap BtnFileAddCamera", "photo " + photo, "type TxName Brána", "tap Potvrdiť",
                    "tap BtnFileAdd", "tap .Pdf (Dokumenty)", "files " + doc, "tap Potvrdiť",
                    "tap BtnFileAdd", "tap .Pdf (Dokumenty)", "files " + big, "tap Potvrdiť", "tap Uložiť", "answer Ok",
                    "tap velky.pdf", "tap BtnDelete", "answer Áno, vymazať", "tap Uložiť");
                Assert.Contains("== Nová zákazka (PageJob) ==", r[5]);
                Assert.Contains("!! Chyba: Musíte vyplniť názov!", r[6]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Z-2026-001 - Servis | Odberateľ s.r.o.", r[10]);
                Assert.Contains("Entry[TxParentJobName] \"Z-2026-001 - Servis\"", r[11]);
                Assert.Contains("Entry[TxCompanyName] \"Odberateľ s.r.o.\"", r[11]); // the parent's customer
                Assert.Contains("!! Chyba: Partner s kódom: 333_1 nebol nájdený.", r[12]); // an employee is no customer
                Assert.Contains("Entry[TxCompanyName] \"Dodávateľ a.s.\"", r[14]);
                Assert.Contains("Label \"Brána\"", r[21]);
                // The camera photo gets a generated titan- name ending in .jpg while keeping its
                // typed label. The PDF keeps its own name and gets a download icon.
                Assert.Matches("Label \"Brána\"\nImage \\(titan-[-0-9]+\\.jpg\\)\nLabel \"ponuka.pdf\"\nImage \\(img_download.png\\)", r[25]);
                Assert.Contains("!! Chyba: Súbor: velky.pdf nebolo možné odoslať!", r[30]);
                Assert.DoesNotContain("Label \"Brána\"", r[31]); // sent: only the refused file is left to send
                Assert.Contains("Label \"velky.pdf\"", r[31]);
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený!", r[35]);
                Assert.Contains("(PageJobList)", r[35]);
                Assert.Equal(4, s.Store.Jobs.Count); // the retry saves the same job

                // Last() is the job created here, after the three seeded jobs.
                JobRow job = s.Store.Jobs.Last();
                Assert.Equal(new object[] { 0, 1, 12, "Dodávateľ a.s.", "Oprava brány", "Vymeniť motor", new DateTime(2027, 1, 15) },
                    new object[] { job.State, job.Job.id_parent, job.Job.partner.id, job.Job.partner.company, job.Job.name, job.Job.description, job.Job.date_production });
                // type_parent 2 marks files that belong to a job. Ordering by order gives the
                // accepted files in the order they were added, with the photo's bytes arriving as
                // written.
                List<server::Api.Class.Attachment> files = s.Store.Attachments.Where(a => a.id_parent == job.Job.id && a.type_parent == 2).OrderBy(a => a.order).ToList();
                Assert.Equal(new[] { "Brána|.jpg|jpeg", "ponuka.pdf|.pdf|pdf" },
                    files.Select(a => a.name + "|" + Path.GetExtension(a.filename_original) + "|" + System.Text.Encoding.UTF8.GetString(a.filebytes)));
            }
        }

        [Fact]
        public void EditedJobShowsItsAttachmentsAndTakesNewOnes()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Seeds one attachment on job 1 so the edit page has a file to list before the
                // photo is added.
                s.Store.Attachments.Add(new server::Api.Class.Attachment { id = 1, id_parent = 1, type_parent = 2, name = "Návod", filename = "1-navod.pdf", filename_original = "navod.pdf", filebytes = new byte[] { 1 } });
                string[] r = Run(s, "menu", "row ListViewMenu Požiadavky", "tap Filtrovať", "pick PckState Všetko", "date DpFilterFrom 01.10.2026", "date DpFilterTo 31.12.2026",
                    "tap Použiť", "row LvJob Servis", "type TxDescription Servis a výmena oleja", "tap BtnFileAddCamera", "photo " + NewFile("olej.jpg", "jpeg"), "tap Potvrdiť", "tap Uložiť");
                Assert.Contains("== Zákazka Z-2026-001 (PageJob) ==", r[7]);
                // An existing job shows no parent job field, unlike the new-job page.
                Assert.DoesNotContain("TxParentJobName", r[7]);
                Assert.Contains("Entry[TxName] \"Servis\"", r[7]);
                Assert.Contains("Label \"Návod\"\nImage (img_download.png)\n", r[7]);
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený!", r[12]);
                // Saving an edit keeps the three seeded jobs, rewrites job 1's description and
                // adds the photo as a second attachment beside the seeded one.
                Assert.Equal(3, s.Store.Jobs.Count);
                Assert.Equal("Servis a výmena oleja", s.Store.FindJob(1).description);
                Assert.Equal(2, s.Store.Attachments.Count(a => a.id_parent == 1 && a.type_parent == 2));
            }
        }

        [Fact]
        public void NewPartnerFromTheJobIsSavedAndSetOnIt()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Counting from zero, r[4] is the empty company, r[6] the person form after Osoba
                // and r[7] the person with no name. r[13] and r[18] show the job after each new
                // partner, and r[20] is the saved job.
                string[] r = Run(s, "menu", "row ListViewMenu Požiadavky", "tap Pridať", "tap BtnCompanyAdd", "tap Uložiť", "answer Ok", "pick PckCompany Osoba",
                    "tap Uložiť", "answer Ok", "type TxFirstName Eva", "type TxLastName Nová", "type TxCity Trnava", "type TxEmail eva@nova.example", "tap Uložiť",
                    "tap BtnCompanyAdd", "type TxName Nová firma s.r.o.", "type TxRegId 99887766", "type TxVatId SK9988776655", "tap Uložiť",
                    "type TxName Údržba", "tap Uložiť");
                Assert.Contains("== Partner (PagePartner) ==", r[3]);
                Assert.Contains("!! Chyba: Musíte vyplniť názov!", r[4]);
                Assert.DoesNotContain("TxRegId", r[6]); // a person has no company fields
                Assert.Contains("!! Chyba: Musíte vyplniť meno alebo priezvisko!", r[7]);
                // A person shows on the job as first and last name joined by a space; the company
                // added next replaces it.
                Assert.Contains("Entry[TxCompanyName] \"Eva Nová\"", r[13]);
                Assert.Contains("Entry[TxCompanyName] \"Nová firma s.r.o.\"", r[18]);
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený!", r[20]);

                // The last two Persons entries are the partners added here, in the order they were
                // saved.
                List<server::Api.Class.Partner> added = s.Store.Persons.Skip(s.Store.Persons.Count - 2).Select(p => p.Partner).ToList();
                Assert.Equal(new[] { "Person|Eva|Nová|Trnava|eva@nova.example", "Company|Nová firma s.r.o.|99887766|SK9988776655" },
                    new[] { added[0].type + "|" + added[0].firstname + "|" + added[0].lastname + "|" + added[0].city + "|" + added[0].email,
                        added[1].type + "|" + added[1].company + "|" + added[1].regid + "|" + added[1].vatid });
                // Only the second partner stays on the saved job.
                Assert.Equal(added[1].id, s.Store.Jobs.Last().Job.partner.id);
            }
        }

        [Fact]
        public void UnknownCodesAndServerRefusalsAreReported()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Fail maps an endpoint path to the status the server answers with: job creation
                // is refused with 403 and the order list fails with 500.
                s.Store.Fail["Job/Create"] = 403;
                s.Store.Fail["Order/GetList"] = 500;
                // The code's prefix picks the lookup: 444_99 is reported as an unknown job and
                // 333_99 as an unknown partner.
                string[] r = Run(s, "menu", "row ListViewMenu Požiadavky", "tap Pridať", "scan 444_99", "answer Ok", "scan 333_99", "answer Ok",
                    "type TxName Skúška", "tap Uložiť", "answer Ok", "menu", "row ListViewMenu Objednávky");
                Assert.Contains("!! Chyba: Zákazka s kódom: 444_99 nebola nájdená.", r[3]);
                Assert.Contains("!! Chyba: Partner s kódom: 333_99 nebol nájdený.", r[5]);
                Assert.Contains("!! Zamietnutá požiadavka: Prístup zamietnutý!", r[8]);
                Assert.Contains("Entry[TxName] \"Skúška\"", r[9]); // the typed job stays for another try
                // The refused create adds nothing to the three seeded jobs.
                Assert.Equal(3, s.Store.Jobs.Count);
                // The 500 on the order list shows as soon as the menu opens that list.
                Assert.Contains("!! Neznáma chyba: Pri komunikácii so serverom nastala neznáma chyba", r[11]);
            }
        }
    }
}
