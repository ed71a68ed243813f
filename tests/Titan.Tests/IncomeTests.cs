/*
 * Checks receipts, issue slips and delivery notes end to end. The phone app is driven against a
 * test server, its screens are read back, and the documents it leaves in the server's store are
 * compared. Start dates the seeded documents today so the lists' default range shows them, and
 * Phone hides the login screens so [0] follows the first given step. In these runs, scans with
 * 333_ pick a company, 444_ a job and 999_ a product id; other scans are product codes, EANs or
 * weight barcodes. Some tests swap entries in the shared Handlers.All table to change the server's
 * answers, and restore them in finally; the last test calls the app's price rule directly.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using server::Titan.Server;
using Titan.Services;
using Titan.Storage;
using Xunit;
using Product = Api.Class.Product;
using ServerClass = server::Api.Class;

namespace Titan.Tests
{
    // Issue 5: receipts, issue slips and delivery notes (príjemky, výdajky, dodacie listy).
    public class IncomeTests
    {
        // The phone's screens after logging in as the administrator: [0] is the screen after the first of the steps.
        static string[] Phone(TitanServer s, string home, params string[] steps)
        {
            // The start screen plus Login's ten steps make 11 screens; skipping them puts the
            // screen after the first given step at [0].
            return PhoneRun.Run(home, PhoneRun.Login(s.BaseUrl, steps)).Skip(11).ToArray();
        }

        // The server with its documents dated today, so that they are in the lists' default range.
        static TitanServer Start()
        {
            TitanServer s = TitanServer.Start();
            // Every seeded document gets today's date, whatever date it was stored with.
            s.Store.Incomes.ForEach(i => i.date = DateTime.Today);
            return s;
        }

        static string[] Find(string button, string keyword)
        {
            // Four steps: open the search from the given button, type the keyword, submit, and
            // pick a result row; each step yields one screen.
            return new[] { "tap " + button, "type TxKeyword " + keyword, "enter TxKeyword", "row LvItems 0" };
        }

        static string[] Steps(params object[] parts)
        {
            // Flattens single steps and the arrays from Find into one ordered step list.
            return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        }

        static ServerClass.Income Last(TitanServer s)
        {
            // Documents the phone creates end up last in the list, which the checks on the new
            // -002 and -003 numbers rely on.
            return s.Store.Incomes[s.Store.Incomes.Count - 1];
        }

        [Fact]
        public void ListsDocumentsOfEachTypeInTheDateRange()
        {
            using (TitanServer s = Start())
            {
                // Dates are typed in dd.MM.yyyy, the same text the list rows show.
                string today = DateTime.Today.ToString("dd.MM.yyyy"), tomorrow = DateTime.Today.AddDays(1).ToString("dd.MM.yyyy");
                string home = PhoneRun.NewHome();
                // r[1], r[3] and r[5] are the three lists; the date steps at r[6] and r[7] narrow
                // the range to tomorrow only, which leaves no rows.
                string[] r = Phone(s, home, "menu", "row ListViewMenu Príjemky", "menu", "row ListViewMenu Výdajky", "menu", "row ListViewMenu Dodacie listy",
                    "date TxFilterFrom " + tomorrow, "date TxFilterTo " + tomorrow);
                Assert.Contains("ListView[LvIncome] 1 rows\n  #0 Dodávateľ a.s. | PR-2026-001 | " + today + " | Tuzemsko\n", r[1]);
                Assert.Contains("== Výdajky (PageIncomeList) ==", r[3]);
                Assert.Contains("#0 Odberateľ s.r.o. | VY-2026-001 | " + today + " | Tuzemsko\n", r[3]);
                Assert.Contains("#0 Bez pošty s.r.o. | DL-2026-001 | " + today + " | Dodací list\n", r[5]);
                Assert.Contains("ListView[LvIncome] 0 rows", r[7]);

                for (int i = 0; i < 50; i++)
                {
                    // Fifty extra receipts dated yesterday; together with the seeded receipt dated
                    // today, a range from yesterday matches 51, one more than the 50 rows the list
                    // shows.
                    s.Store.Incomes.Add(new ServerClass.Income { id = 100 + i, type = 0, kind = 1, kind_name = "Tuzemsko", number = "PR-X-" + i, date = DateTime.Today.AddDays(-1), company = "Dodávateľ a.s.", id_company = 12 });
                }
                home = PhoneRun.NewHome();
                // The filter-saving toggle keeps the dates past this run; r[5] is the range from
                // yesterday, and r[7] the range from today after the pull.
                r = Phone(s, home, "menu", "row ListViewMenu Nastavenia", "toggle SwGenerallySaveFilterValues", "menu", "row ListViewMenu Príjemky",
                    "date TxFilterFrom " + DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy"), "date TxFilterFrom " + today, "pull LvIncome");
                Assert.Contains("ListView[LvIncome] 50 rows", r[5]);
                Assert.Contains("Label[LblListMaxCount] \"zoznam prvých 50 záznamov\"", r[5]);
                Assert.Contains("ListView[LvIncome] 1 rows", r[7]);
                Assert.DoesNotContain("LblListMaxCount", r[7]);
                r = PhoneRun.Run(home, "menu", "row ListViewMenu Príjemky"); // saved dates after a restart (autologin)
                Assert.Contains("DatePicker[TxFilterFrom] " + today, r[2]);
                Assert.Contains("ListView[LvIncome] 1 rows", r[2]);
            }
        }

        [Fact]
        public void NewReceiptIsSavedOnTheServer()
        {
            using (TitanServer s = Start())
            {
                // r[3] refuses to save without a supplier; SKR-M8 and 999_1 are both product 1, so
                // they make one line of 2, while the EAN adds a line for MAT-M8 at r[11].
                string[] r = Phone(s, PhoneRun.NewHome(), Steps("menu", "row ListViewMenu Príjemky", "tap Pridať", "tap BtnSave", "answer Ok",
                    Find("BtnCompanyFind", "dodávateľ"), "scan SKR-M8", "scan 8588000000025", "scan 999_1",
                    "tap BtnItemAdd", Find("BtnEanFind", "hmota"), "type TxQuantity 2.5", "tap BtnSave", "tap BtnSave", "answer Ok"));
                Assert.Contains("== Príjemka (PageIncome) ==", r[2]);
                Assert.Contains("!! Chyba: Najskôr musíte vybrať dodávateľa! [Ok]", r[3]);
                Assert.Contains("Entry[TxCompanyName] \"Dodávateľ a.s.\" (disabled)", r[8]);
                Assert.Contains("ListView[LvItems] 2 rows\n  #0 Skrutka M8 | SKR-M8 | 2 | ks | 0.36 EUR | 0.72 EUR\n  #1 Matica M8 | MAT-M8 | 1 | ks | 0.12 EUR | 0.12 EUR\n", r[11]);
                Assert.Contains("Entry[TxPrice] \"10\"", r[16]);
                Assert.Contains("#0 Tesniaca hmota | 12345 | 2.5 | kg | 12.00 EUR | 30.00 EUR", r[18]);
                // 2 + 1 + 2.5 = 5.5 over three lines.
                Assert.Contains("Entry[TxSummaryQuantity] \"5.5\"\nEntry[TxSummaryCount] \"3\"", r[18]);
                // Net 0.60 + 0.10 + 25.00 = 25.70, and with 20 % VAT that is 30.84.
                Assert.Contains("Entry[TxSummaryPrice] \"25.70 EUR\"\nEntry[TxSummaryPriceWithVAT] \"30.84 EUR\"", r[18]);
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený! [Ok]", r[19]);
                Assert.Contains("#0 Dodávateľ a.s. | PR-" + DateTime.Today.Year + "-002 | " + DateTime.Today.ToString("dd.MM.yyyy") + " | Tuzemsko", r[20]);

                ServerClass.Income saved = Last(s);
                Assert.Equal(new object[] { 0, 1, 12, 1, "PR-" + DateTime.Today.Year + "-002" }, new object[] { saved.type, saved.kind, saved.id_company, saved.id_stock, saved.number });
                // The server keeps net prices: 0.3 for the SKR-M8 line that shows 0.36 with VAT.
                Assert.Equal("SKR-M8 2 0.3, MAT-M8 1 0.1, 12345 2.5 10", String.Join(", ", saved.items.Select(i => i.code + " " + i.quantity + " " + i.price)));
            }
        }

        [Fact]
        public void InventoryReceiptAllowsAZeroQuantity()
        {
            using (TitanServer s = Start())
            {
                // Quantity 0 is refused on an ordinary receipt at r[10]; after the line is
                // cancelled and the inventory kind is picked, the same 0 is accepted at r[20].
                string[] r = Phone(s, PhoneRun.NewHome(), Steps("menu", "row ListViewMenu Príjemky", "tap Pridať", "scan 333_12",
                    "tap BtnItemAdd", Find("BtnEanFind", "matica"), "type TxQuantity 0", "tap BtnSave", "answer Ok", "tap BtnCancel",
                    "pick PckKind Inventúra", "tap BtnItemAdd", Find("BtnEanFind", "matica"), "type TxQuantity 0", "tap BtnSave", "tap BtnSave", "answer Ok"));
                Assert.Contains("!! Chyba: Musíte vyplniť množstvo! [Ok]", r[10]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Matica M8 | MAT-M8 | 0 | ks | 0.12 EUR | 0.00 EUR", r[20]);
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený! [Ok]", r[21]);
                ServerClass.Income saved = Last(s);
                Assert.Equal("Inventúra MAT-M8 0", saved.kind_name + " " + String.Join(", ", saved.items.Select(i => i.code + " " + i.quantity)));
            }
        }

        [Fact]
        public void NewIssueSlipPricesItemsAndWarnsOfNegativeStock()
        {
            using (TitanServer s = Start())
            {
                // SKR-M8 scanned before any customer shows the price-rule notice at r[3]; 444_1
                // loads job 1 and its customer at r[5]; the MAT-M8 search ends at r[10] with its
                // discount and stock; 15 against 10 in stock warns at r[12].
                string[] r = Phone(s, PhoneRun.NewHome(), Steps("menu", "row ListViewMenu Výdajky", "tap Pridať", "scan SKR-M8", "answer Ok", "scan 444_1",
                    "tap BtnItemAdd", Find("BtnEanFind", "matica"), "type TxQuantity 15", "tap BtnSave", "answer Ok", "tap BtnSave", "answer Ok"));
                Assert.Contains("== Výdajka (PageIncome) ==", r[2]);
                Assert.Contains("!! Cena položky: Ak chcete, aby bola predajná cena položky s odpočítaným rabatom (%) vybraného odberateľa", r[3]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 1 | ks | 0.60 EUR | 0.60 EUR", r[3]); // 0.50 without VAT, no rabat
                Assert.Contains("Entry[TxCompanyName] \"Odberateľ s.r.o.\" (disabled)\nButton[BtnCompanyFind] (img_search.png)\nLabel[LblJob] \"Zákazka\"\nEntry[TxJobName] \"Z-2026-001 - Servis\"", r[5]);
                Assert.Contains("Entry[TxPrice] \"0.15\"", r[10]); // the discount, below the price less rabat
                Assert.Contains("ListView[LvStockState] 2 rows\n  #0 Hlavný sklad | 10\n  #1 Sklad Košice | 0\n", r[10]);
                Assert.Contains("!! Matica M8: Pozor, výdaj do mínusu!", r[12]);
                // 10 in stock less 15 issued.
                Assert.Contains("je: -5 ks.", r[12]);
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený! [Ok]", r[14]);
                ServerClass.Income saved = Last(s);
                Assert.Equal(new object[] { 1, 3, 10, 1, "VY-" + DateTime.Today.Year + "-002" }, new object[] { saved.type, saved.kind, saved.id_company, saved.id_job, saved.number });
                // Each line keeps its purchase price next to its sale price: 0.5 for SKR-M8, and
                // the discount 0.15 for MAT-M8.
                Assert.Equal("SKR-M8 1 0.3 0.5, MAT-M8 15 0.1 0.15", String.Join(", ", saved.items.Select(i => i.code + " " + i.quantity + " " + i.price + " " + i.price_sale)));

                // This run sets a default customer in settings; the name typed over it at r[9] is
                // the name the saved document carries.
                r = Phone(s, PhoneRun.NewHome(), Steps("menu", "row ListViewMenu Nastavenia", Find("BtnIncomeNegativeCompanyFind", "odberateľ"),
                    "menu", "row ListViewMenu Výdajky", "tap Pridať", "type TxCompanyName Ján Novák", "scan SKR-M8", "tap BtnSave", "answer Ok"));
                Assert.Contains("Entry[TxCompanyName] \"Odberateľ s.r.o.\"\n", r[8]);
                Assert.DoesNotContain("TxJobName", r[8]);
                // 0.60 less a 10 % rabat is 0.54.
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 1 | ks | 0.54 EUR | 0.54 EUR", r[10]); // the default customer's rabat
                Assert.Contains("#0 Ján Novák | VY-" + DateTime.Today.Year + "-003 |", r[11]);
                // The company id stays the default customer's 10, while the name is the typed one.
                Assert.Equal("10 Ján Novák", Last(s).id_company + " " + Last(s).company);
            }
        }

        [Fact]
        public void NewDeliveryNoteFollowsThePriceRuleSetting()
        {
            using (TitanServer s = Start())
            {
                // Rule value 2 is picked in settings; C3D4E5F6 is a customer card, 444_99 an
                // unknown job, and MAT-M8 plus its EAN add up to one line of 2 at r[14].
                string[] r = Phone(s, PhoneRun.NewHome(), Steps("menu", "row ListViewMenu Nastavenia", "pick PckIncomeNegativeItemSalePrice 2",
                    "menu", "row ListViewMenu Dodacie listy", "tap Pridať", "scan C3D4E5F6", "scan 444_99", "answer Ok", Find("BtnJobFind", "servis"),
                    "scan MAT-M8", "scan 8588000000025", "tap BtnSave", "answer Ok"));
                Assert.Contains("== Dodací list (PageIncome) ==", r[5]);
                Assert.Contains("Entry[TxCompanyName] \"Odberateľ s.r.o.\" (disabled)", r[6]); // the customer's card
                Assert.Contains("!! Chyba: Zákazka s kódom: 444_99 nebola nájdená. [Ok]", r[7]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-001 - Servis\" (disabled)", r[12]);
                Assert.Contains("#0 Matica M8 | MAT-M8 | 2 | ks | 0.13 EUR | 0.26 EUR", r[14]); // average 0.10 plus rabat 10 %, with VAT
                Assert.Contains("#0 Odberateľ s.r.o. | DL-" + DateTime.Today.Year + "-002 |", r[15]);
                ServerClass.Income saved = Last(s);
                Assert.Equal(new object[] { 2, 4, "Dodací list", 10, 1 }, new object[] { saved.type, saved.kind, saved.kind_name, saved.id_company, saved.id_job });
                // The saved sale price is net: 0.10 plus 10 % gives 0.11, and 0.11 × 1.2 = 0.132
                // is shown as 0.13.
                Assert.Equal("MAT-M8 2 0.11", String.Join(", ", saved.items.Select(i => i.code + " " + i.quantity + " " + i.price_sale)));
            }
        }

        [Fact]
        public void EditedDocumentIsSavedOrRolledBackAndDraftsAreKept()
        {
            using (TitanServer s = Start())
            {
                // Scanning SKR-M8 on the opened receipt raises 100 to 101 at r[3]; cancelling and
                // reopening shows 100 at r[6]; the EAN then saves a MAT-M8 line at r[8]; a new
                // receipt opened at r[10] and cancelled returns to the list at r[12].
                string[] r = Phone(s, PhoneRun.NewHome(), "menu", "row ListViewMenu Príjemky", "row LvIncome PR-2026-001", "scan SKR-M8", "tap BtnCancel", "answer Áno, zrušiť",
                    "row LvIncome PR-2026-001", "scan 8588000000025", "tap BtnSave", "answer Ok", "tap Pridať", "tap BtnCancel", "answer Áno, zrušiť", "wait 1");
                Assert.Contains("== Príjemka (PR-2026-001) (PageIncome) ==", r[2]);
                Assert.Contains("Picker[PckKind] \"Tuzemsko\" (disabled)", r[2]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 101 | ks", r[3]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 100 | ks", r[6]); // rolled back on the server
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený! [Ok]", r[8]);
                Assert.Contains("== Príjemka (PageIncome) ==", r[10]);
                Assert.Contains("== Príjemky (PageIncomeList) ==", r[12]);
                Assert.Equal(3, s.Store.Incomes.Count); // the discarded draft is deleted
                Assert.Equal("SKR-M8 100, MAT-M8 1", String.Join(", ", s.Store.Incomes[0].items.Select(i => i.code + " " + i.quantity)));

                string home = PhoneRun.NewHome();
                // Creating the draft's head fails, so r[2] shows the error while the company scan
                // and SKR-M8 still fill the draft on the phone.
                s.Store.Fail["Income/CreateHead"] = 500;
                r = Phone(s, home, "menu", "row ListViewMenu Príjemky", "tap Pridať", "answer Ok", "scan 333_12", "scan SKR-M8", "menu", "row ListViewMenu Domov");
                Assert.Contains("!! Neznáma chyba", r[2]);
                Assert.DoesNotContain("Čakajte prosím", r[3]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 1 | ks", r[5]);
                s.Store.Fail.Clear();
                // On the same home, Pridať after the restart reopens the kept draft, and with the
                // failure cleared it reaches the server with company 12 and SKR-M8.
                r = PhoneRun.Run(home, "menu", "row ListViewMenu Príjemky", "tap Pridať", "wait 1");
                Assert.Contains("Entry[TxCompanyName] \"Dodávateľ a.s.\"", r[3]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 1 | ks", r[3]);
                Assert.Equal("12 - SKR-M8 1", Last(s).id_company + " " + Last(s).number + " " + String.Join(", ", Last(s).items.Select(i => i.code + " " + i.quantity)));

                home = PhoneRun.NewHome(); // a draft the server numbered comes back after a restart, as the same draft
                // Only leaves an issue-slip draft in this home; its screens are not checked.
                Phone(s, home, "menu", "row ListViewMenu Výdajky", "tap Pridať", "scan 333_10", "scan SKR-M8", "scan 8588000000025");
                // Counted before the restart, to show that reopening the draft adds no document.
                int drafts = s.Store.Incomes.Count;
                r = PhoneRun.Run(home, "menu", "row ListViewMenu Výdajky", "tap Pridať", "wait 1");
                Assert.Contains("ListView[LvItems] 2 rows\n  #0 Matica M8 | MAT-M8 | 1 | ks", r[3]);
                Assert.Equal(drafts, s.Store.Incomes.Count);
                Assert.Equal("SKR-M8, MAT-M8", String.Join(", ", Last(s).items.Select(i => i.code)));
            }
        }

        [Fact]
        public void LineScannedWhileTheDraftIsCreatedIsKept()
        {
            using (TitanServer s = Start())
            {
                // The draft's id reaches the app while the scanned line is being stored (the phone's database held busy meanwhile).
                string home = PhoneRun.NewHome();
                // The original handlers are kept both to delegate to and to restore in finally.
                Func<Call, object> createHead = Handlers.All["Income/CreateHead"], byEan = Handlers.All["Product/GetByEan"];
                ManualResetEventSlim found = new ManualResetEventSlim();
                SQLite.SQLiteConnection db = null;
                Handlers.All["Product/GetByEan"] = c =>
                {
                    // Opens the phone's own SQLite file and takes its write lock with BEGIN
                    // IMMEDIATE; the lock holds until COMMIT 600 ms later, so the app's write of
                    // the scanned line has to wait.
                    db = new SQLite.SQLiteConnection(System.IO.Path.Combine(home, "AppTitanSQLite1.db3"));
                    db.Execute("BEGIN IMMEDIATE");
                    System.Threading.Tasks.Task.Delay(600).ContinueWith(t => db.Execute("COMMIT"));
                    // Tells the draft creation that the EAN lookup has begun.
                    found.Set();
                    return byEan(c);
                };
                Handlers.All["Income/CreateHead"] = c =>
                {
                    // The handler runs holding the store's monitor; releasing it lets the EAN
                    // lookup proceed meanwhile, and re-entering before delegating gives back the
                    // lock the caller expects to release.
                    Monitor.Exit(c.Store);
                    // Waits for the lookup (at most 3 s), then 200 ms more, so the draft's id
                    // arrives while the database is still locked.
                    found.Wait(3000);
                    Thread.Sleep(200);
                    Monitor.Enter(c.Store);
                    return createHead(c);
                };
                try
                {
                    string[] r = Phone(s, home, "menu", "row ListViewMenu Príjemky", "scan 8588000000025", "wait 1");
                    // A single line, held once in the server's draft: the line scanned while the
                    // id arrived is neither lost nor doubled.
                    Assert.Contains("ListView[LvItems] 1 rows\n  #0 Matica M8", r[3]);
                    Assert.Equal("MAT-M8 1", String.Join(", ", Last(s).items.Select(i => i.code + " " + i.quantity)));
                }
                finally
                {
                    // Handlers.All outlives this test, so the originals go back even when an
                    // assertion fails.
                    Handlers.All["Income/CreateHead"] = createHead;
                    Handlers.All["Product/GetByEan"] = byEan;
                    db?.Dispose();
                }
            }
        }

        [Fact]
        public void LineIsAddedEditedAndDeletedByHand()
        {
            using (TitanServer s = Start())
            {
                // Saving an empty line is refused at r[4]; the search for "-" lists two products
                // at r[8]; picking SKR-M8 fills 0.45 net and 0.54 with VAT at r[9]; 0.6 typed with
                // VAT gives 0.5 net at r[11]; VAT 10 then recomputes 0.55 from that net at r[12].
                string[] r = Phone(s, PhoneRun.NewHome(), Steps("menu", "row ListViewMenu Výdajky", "row LvIncome VY-2026-001", "tap BtnItemAdd", "tap BtnSave", "answer Ok",
                    Find("BtnEanFind", "-"), "type TxQuantity 3", "type TxPriceWithVAT 0.6", "type TxPriceVAT 10", "tap BtnSave",
                    "row LvItems Matica", "tap BtnDelete", "answer Áno, vymazať", "tap BtnSave", "answer Ok"));
                Assert.Contains("!! Chyba: Musíte vybrať produkt (kód / názov)! [Ok]", r[4]);
                Assert.Contains("ListView[LvItems] 2 rows\n  #0 Skrutka M8", r[8]); // "-" is a keyword, not a missing one
                // 0.50 less customer 10's 10 % rabat is 0.45, which is 0.54 with 20 % VAT.
                Assert.Contains("Entry[TxPrice] \"0.45\"\nLabel \"Cena za MJ (s DPH)\"\nEntry[TxPriceWithVAT] \"0.54\"", r[9]);
                Assert.Contains("ListView[LvStockState] 2 rows\n  #0 Hlavný sklad | 145\n  #1 Sklad Košice | 20\n", r[9]);
                Assert.Contains("Entry[TxPrice] \"0.5\"", r[11]);
                Assert.Contains("Entry[TxPriceWithVAT] \"0.55\"", r[12]);
                // 3 × 0.55 = 1.65.
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 3 | ks | 0.55 EUR | 1.65 EUR\n  #1 Matica M8 | MAT-M8 | 10 | ks", r[13]);
                Assert.Contains("Button[BtnDelete] \"Vymazať\"", r[14]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Skrutka M8", r[16]);
                // Incomes[1] is the seeded issue slip: the MAT-M8 line deleted at r[16] is gone on
                // the server too, and SKR-M8 keeps net 0.5 with VAT 10.
                Assert.Equal("SKR-M8 3 0.5 10", String.Join(", ", s.Store.Incomes[1].items.Select(i => i.code + " " + i.quantity + " " + i.price_sale + " " + i.vat)));

                // A fresh draft gets SKR-M8 and MAT-M8, loses MAT-M8 and is saved at r[9].
                r = Phone(s, PhoneRun.NewHome(), "menu", "row ListViewMenu Výdajky", "tap Pridať", "scan 333_10", "scan SKR-M8", "scan 8588000000025",
                    "row LvItems Matica", "tap BtnDelete", "answer Áno, vymazať", "tap BtnSave", "answer Ok");
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený!", r[9]);
                Assert.Equal("SKR-M8", String.Join(", ", Last(s).items.Select(i => i.code))); // a line deleted in a draft is not saved
            }
        }

        [Fact]
        public void WeightBarcodesBookTheConsumedQuantity()
        {
            using (TitanServer s = Start())
            {
                // 7712345012500 opens weighing of code 12345 at 1.25 kg; a barcode with another
                // code is refused at r[4]; 7712345004000 leaves 0.40 kg, so 1.25 − 0.40 = 0.85 is
                // booked at r[6]; 7712345010000 starts a new weighing at 1.00 kg, and the
                // zero-balance button books all of it at r[8].
                string[] r = Phone(s, PhoneRun.NewHome(), "menu", "row ListViewMenu Príjemky", "tap Pridať", "scan 7712345012500", "scan 7799999004000", "answer Ok",
                    "scan 7712345004000", "scan 7712345010000", "tap Nulový zostatok");
                Assert.Contains("== Kód: 12345 (PageIncomeItemByWeight) ==", r[3]);
                Assert.Contains("Label[LblStartWeight] \"Hmotnosť pred použitím: 1.25 Kg\"", r[3]);
                Assert.Contains("!! Chyba: Čiarový kód '99999' sa nezhoduje s čiarovým kódom '12345', ktorý bol použitý pri počiatočnej hmotnosti. [Ok]", r[4]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Tesniaca hmota | 12345 | 0.85 | kg", r[6]);
                Assert.Contains("Hmotnosť pred použitím: 1.00 Kg", r[7]);
                Assert.Contains("ListView[LvItems] 2 rows\n  #0 Tesniaca hmota | 12345 | 1 | kg", r[8]);
                // The server holds both lines in the order they were booked.
                Assert.Equal("0.85, 1", String.Join(", ", Last(s).items.Select(i => i.quantity)));
            }
        }

        [Fact]
        public void UnknownBarcodeCreatesTheProductAndAddsIt()
        {
            using (TitanServer s = Start())
            {
                // 999_77 names a product id the server lacks; an unknown EAN offers to create the
                // product, whose page opens with that code at r[6]; a save without a name is
                // refused at r[7], and the named product lands on the receipt at r[11].
                string[] r = Phone(s, PhoneRun.NewHome(), "menu", "row ListViewMenu Príjemky", "tap Pridať", "scan 999_77", "answer Ok", "scan 8580000999999",
                    "answer Áno, vytvoriť nový", "tap BtnSave", "answer Ok", "type TxName Podložka M8", "type TxPrice 0.05", "tap BtnSave");
                Assert.Contains("!! Chyba: Produkt s ID: 77 nebol nájdený. [Ok]", r[3]);
                Assert.Contains("!! Chyba: Produkt s kódom: 8580000999999 nebol nájdený. Chcete vytvoriť nový produkt? [Nie] [Áno, vytvoriť nový]", r[5]);
                Assert.Contains("Entry[TxCode] \"8580000999999\"", r[6]);
                Assert.Contains("!! Chyba: Musíte vyplniť názov!", r[7]);
                Assert.Contains("#0 Podložka M8 | 8580000999999 | 1 | 0.05 EUR", r[11]);
                // The new product is stored on the server, and its line uses the typed price.
                Assert.Equal("Podložka M8 0.05", s.Store.Products.Last().name + " " + s.Store.Products.Last().price);
                Assert.Equal("8580000999999 1 0.05", String.Join(", ", Last(s).items.Select(i => i.code + " " + i.quantity + " " + i.price)));
            }
        }

        [Fact]
        public void SignatureIsSentAndLocksTheDocument()
        {
            using (TitanServer s = Start())
            {
                // Holding the receipt opens its menu; the sign page at r[3] has the partner's
                // contact; an empty signature is refused at r[4]; after drawing, the accepted
                // signature reopens the receipt locked at r[7], where the SKR-M8 scan is refused
                // at r[8].
                string[] r = Phone(s, PhoneRun.NewHome(), "menu", "row ListViewMenu Príjemky", "hold LvIncome PR-2026-001", "tap Podpísať", "tap BtnAccept", "answer Ok",
                    "sign", "tap BtnAccept", "scan SKR-M8", "answer Ok", "menu", "row ListViewMenu Výdajky", "tap Pridať", "scan 333_10", "scan SKR-M8");
                Assert.Contains("== Podpis (PageSign) ==", r[3]);
                Assert.Contains("Entry[TxName] \"Dodávateľ a.s.\"", r[3]); // the partner's contact person
                Assert.Contains("!! Chyba: Podpis je prázdny! [Ok]", r[4]);
                Assert.Contains("== Príjemka (PR-2026-001) (PageIncome) ==", r[7]);
                Assert.Contains("Picker[PckStock] \"Hlavný sklad\" (disabled)", r[7]);
                Assert.Contains("!! Nepovolené: Podpísaný doklad nie je povolené ďalej upravovať. [Ok]", r[8]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 100 | ks", r[8]);
                Assert.Contains("#0 Skrutka M8 | SKR-M8 | 1 | ks", r[14]); // another document takes scans
                Assert.DoesNotContain("Nepovolené", r[14]);
                // The only attachment is the signature, tied to document 1 with parent type 1 and
                // carrying the contact's name.
                ServerClass.Attachment sign = s.Store.Attachments.Single();
                Assert.Equal("1 1 Dodávateľ a.s.", sign.id_parent + " " + sign.type_parent + " " + sign.name);
                Assert.StartsWith("titan-sign-", sign.filename_original);
                // The refused scan left the quantity at 100.
                Assert.Equal(100m, s.Store.Incomes[0].items.Single().quantity);
            }
        }

        [Fact]
        public void EmailIsSentToThePartnerAndLogoutFollowsSaving()
        {
            using (TitanServer s = Start())
            {
                // The toggle turns on logout after saving an issue slip; the delivery note's
                // customer has no address (r[6]), the issue slip's mail is sent (r[11]), and a new
                // issue slip saved at r[16] is followed by the login page at r[17].
                string[] r = Phone(s, PhoneRun.NewHome(), "menu", "row ListViewMenu Nastavenia", "toggle Po uložení výdajky", "menu", "row ListViewMenu Dodacie listy",
                    "hold LvIncome DL-2026-001", "tap Odoslať emailom", "answer Ok", "menu", "row ListViewMenu Výdajky", "hold LvIncome VY-2026-001", "tap Odoslať emailom", "answer Ok",
                    "tap Pridať", "scan 333_10", "scan SKR-M8", "tap BtnSave", "answer Ok");
                Assert.Contains("!! Chyba: Email sa nepodario odoslať. Odberateľ nemá nastavenú emailovú adresu. [Ok]", r[6]);
                Assert.Contains("!! Odoslané: Email bol úspešne odoslaný. [Ok]", r[11]);
                // Mails holds one entry per mail sent, as the address and the document number.
                Assert.Equal("nakup@odberatel.example: VY-2026-001", s.Store.Mails.Single());
                Assert.Contains("!! Hotovo: Doklad bol úspešne uložený! [Ok]", r[16]);
                Assert.Contains("(MainPageLogin)", r[17]);
                Assert.DoesNotContain("Neoprávnená", r[17]); // the list shown before the logout asks the server nothing after it
                Assert.Equal("VY-" + DateTime.Today.Year + "-002", Last(s).number);

                Func<Call, object> send = Handlers.All["Income/SendViaEmail"];
                Handlers.All["Income/SendViaEmail"] = c => new ServerClass.State { success = false, result = "smtp" }; // the server could not send it
                try
                {
                    // A State with success false must lead to the error dialog, not to the sent
                    // message.
                    r = Phone(s, PhoneRun.NewHome(), "menu", "row ListViewMenu Výdajky", "hold LvIncome VY-2026-001", "tap Odoslať emailom");
                    Assert.Contains("!! Neznáma chyba", r[3]);
                    Assert.DoesNotContain("Odoslané", r[3]);
                }
                finally
                {
                    // Restored even when an assertion fails, since Handlers.All is shared.
                    Handlers.All["Income/SendViaEmail"] = send;
                }
            }
        }

        static decimal Price(int type, int company, Product product, Settings.IncomeNegativeItemSalePriceType rule, bool withVat = true)
        {
            // Both settings live on the shared Settings.Instance, so every call sets them again
            // rather than inheriting the previous case.
            Settings.Instance.IncomeNegativeItemSalePrice = rule;
            Settings.Instance.IncomeNegativeItemSaleIsWithVAT = withVat;
            return Global.GetIncomeItemPrice(type, company, product);
        }

        [Fact]
        public void IncomeItemPriceFollowsTheChosenRule()
        {
            using (TitanServer s = Start())
            {
                // Gives the app's settings a fresh home directory and the test server's address
                // before it authorizes and stores the session.
                Environment.SetEnvironmentVariable("TITAN_HOME", PhoneRun.NewHome());
                Settings.Instance.ApiEndPoint = s.BaseUrl;
                App.Instance = (App)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(App)); // the app's login, without its pages
                App.Instance.Logged = new Api.ServiceClient.Login().Authorize("12345678", "spravca", "Spravca123", string.Empty, false);
                // A sale price of 1.00 with 20 % VAT and an average of 0.3; the second product
                // adds a discount price of 0.6, and the third has no VAT.
                Product gross = new Product { price = 1.00m, price_average = 0.3m, price_discount = 0m, vat = 20 };
                Product discounted = new Product { price = 1.00m, price_average = 0.3m, price_discount = 0.6m, vat = 20 };
                Product noVat = new Product { price = 10m, price_average = 4m, vat = 0 };
                var endUser = Settings.IncomeNegativeItemSalePriceType.EndUserPrice;
                var withRabat = Settings.IncomeNegativeItemSalePriceType.EndUserPriceWithRabat;
                var average = Settings.IncomeNegativeItemSalePriceType.AverageWithRabat;

                Assert.Equal(0.3m, Price(0, 10, gross, withRabat)); // a receipt takes the average price under any rule
                // 1.00 / 1.2 = 0.8333, kept to four places.
                Assert.Equal(0.8333m, Price(1, 0, gross, endUser)); // sale price entered with VAT, taken without
                Assert.Equal(1.00m, Price(2, 0, gross, endUser, false));
                Assert.Equal(0.5m, Price(1, 0, discounted, endUser)); // the discount when lower
                Assert.Equal(0.75m, Price(1, 10, gross, withRabat)); // rabat 10 %, gross rounded to cents: 0.90 with VAT
                // 10 less 10 % is 9.00, with no VAT to take off.
                Assert.Equal(9.00m, Price(2, 10, noVat, withRabat));
                // 0.90 after the rabat against the 0.6 discount: the lower one, 0.6, is 0.5
                // without VAT.
                Assert.Equal(0.5m, Price(1, 10, discounted, withRabat));
                Assert.Equal(0.8333m, Price(1, 12, gross, withRabat)); // no rabat
                Assert.Equal(0.8333m, Price(1, 0, discounted, withRabat)); // no customer: the sale price, the discount not applied
                // 0.3 plus 10 % is 0.33.
                Assert.Equal(0.33m, Price(1, 10, gross, average)); // the rabat is added to the average price
                Assert.Equal(0.3m, Price(1, 12, gross, average));
                // With no customer the average stays at 0.3.
                Assert.Equal(0.3m, Price(2, 0, gross, average));
                // Type 3 lies outside the receipt, issue-slip and delivery-note types 0 to 2 and
                // prices at 0.
                Assert.Equal(0m, Price(3, 10, gross, endUser));
            }
        }
    }
}
