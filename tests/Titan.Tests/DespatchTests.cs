/*
 * Runs the phone through the despatch page and the package-receiving page against a test server,
 * then checks the screens and the issue slips and receipts the server stores. Open logs in and
 * opens a menu section; it adds 12 screens before the section's own steps, so r[13] is the screen
 * after the first given step. In these runs, 777_ scans select a package by id and 444_ scans
 * select a job by id. Packages marked on despatch become issue slips, one per job, when
 * BtnAddToIncome is tapped. Packages placed under a scanned job become receipts for a picked
 * supplier. Failures injected through Store.Fail show that a failed product lookup saves nothing
 * at all.
 */
extern alias server;
using System.Collections.Generic;
using System.Linq;
using server::Titan.Server;
using Xunit;
using Income = server::Api.Class.Income;

namespace Titan.Tests
{
    // Issue 8: despatch (packages marked by scanning become issue slips) and receiving packages onto the expedition.
    public class DespatchTests
    {
        // Logged in as the administrator with a menu section open (its screen is the 13th, r[12]).
        static string[] Open(TitanServer s, string section, params string[] then)
        {
            // The steps passed in follow the section row, so the first of them yields r[13].
            return PhoneRun.Login(s.BaseUrl, new[] { "menu", "row ListViewMenu " + section }.Concat(then).ToArray());
        }

        static List<int> Places(Income income)
        {
            // Returns the delivery place ids in line order; these are the package ids the lines
            // were made from.
            return income.items.Select(i => i.id_delivery_place).ToList();
        }

        [Fact]
        public void ListsPackagesByJobAndRefreshes()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The phone waits on the filtered list while a package arrives on the server, then the list is pulled.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), 13, () =>
                {
                    // Package 106 belongs to job 3, the job already filtered on, so the pull at
                    // r[14] lists it next to the single row from r[13].
                    lock (s.Store) s.Store.Packages.Add(new server::Api.Class.Despatch { id = 106, id_job = 3, job = "Montáž regálov", job_number = "Z-2026-003",
                        id_company = 10, company = "Odberateľ s.r.o.", id_product = 2, product = "Matica M8", date = new System.DateTime(2026, 12, 9) });
                }, Open(s, "Expedícia výdaj", "pick PckFilterJob Z-2026-003 - Montáž regálov", "pull LvDespatch"));
                // The unfiltered list counts 3 packages; picking job 3 at r[13] narrows it to one.
                Assert.Contains("== Výdaj bal: 3 (PageDespatch) ==", r[12]);
                Assert.Contains("#0 Odberateľ s.r.o. | Servis | 07.12.2026 | 101 | Z-2026-001\n", r[12]);
                Assert.DoesNotContain("104", r[12]); // not received onto the expedition yet
                Assert.Contains("== Výdaj bal: 1 (PageDespatch) ==", r[13]);
                Assert.Contains("ListView[LvDespatch] 1 rows\n  #0 Bez pošty s.r.o. | Montáž regálov | 08.12.2026 | 103 | Z-2026-003\n", r[13]);
                Assert.Contains("== Výdaj bal: 2 (PageDespatch) ==", r[14]);
                Assert.Contains("#1 Odberateľ s.r.o. | Montáž regálov | 09.12.2026 | 106 | Z-2026-003", r[14]);
            }
        }

        [Fact]
        public void ScanningMarksAPackageOnce()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // First scan of 101 at r[13], its repeat at r[14], package 999 at r[16], package
                // 104 (known but not yet on the expedition) at r[18], the job 1 filter at r[20]
                // and package 103 of job 3 at r[21].
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Open(s, "Expedícia výdaj", "scan 777_101", "scan 777_101", "answer Ok",
                    "scan 777_999", "answer Ok", "scan 777_104", "answer Ok", "pick PckFilterJob Z-2026-001 - Servis", "scan 777_103", "answer Nie"));
                Assert.Contains("== Výdaj bal: 2 (PageDespatch) ==", r[13]); // two left unmarked
                Assert.Contains("!! Chyba: Uvedené balenie už bolo v tomto doklade nasnímané.", r[14]);
                Assert.Contains("!! Chyba: Uvedené balenie bolo vymazané.", r[16]);
                Assert.Contains("!! Chyba: Uvedené balenie sa v zozname nenachádza.", r[18]);
                Assert.Contains("!! Filter: Nasnímané balenie nezodpovedá vyfiltrovanej zákazke. Chcete aj tak označiť balenie?", r[21]);
                // Declining leaves 103 unmarked, and in the job 1 view 101 is marked, so only 102
                // is counted.
                Assert.Contains("== Výdaj bal: 1 (PageDespatch) ==", r[22]);
            }
        }

        [Fact]
        public void MarkedPackagesBecomeOneIssueSlipPerJob()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // r[13] refuses because nothing is marked; 103 is marked despite the job 1 filter,
                // 101 is marked too, and the wait ends at r[20] with two slips for two jobs; 102
                // alone then makes one more slip at r[24].
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Open(s, "Expedícia výdaj", "tap BtnAddToIncome", "answer Ok",
                    "pick PckFilterJob Z-2026-001 - Servis", "scan 777_103", "answer Áno, označiť", "scan 777_101", "tap BtnAddToIncome", "wait 2", "answer Ok",
                    "scan 777_102", "tap BtnAddToIncome", "wait 2"));
                Assert.Contains("!! Chyba: Najskôr musíte označiť miesto dodania nasnímaním čiarového kódu.", r[13]);
                Assert.Contains("Počet vytvorených výdajok: 2.", r[20]);
                Assert.Contains("ListView[LvDespatch] 1 rows\n  #0 Odberateľ s.r.o. | Servis | 07.12.2026 | 102 |", r[20]);
                Assert.Contains("Počet vytvorených výdajok: 1.", r[24]); // one job: confirmed and refreshed too
                Assert.DoesNotContain("| 102 |", r[24]);

                // Only lines pointing at places above 100 come from packages, and the documents
                // the server starts with have none, as the receiving test's empty result shows.
                List<Income> slips = s.Store.Incomes.Where(i => i.items.Any(t => t.id_delivery_place > 100)).ToList();
                Assert.Equal(3, slips.Count);
                Assert.All(slips, i => Assert.Equal(1, i.type));
                // Store order puts the job 1 slip for 101 ahead of the job 3 slip for 103, even
                // though 103 was marked first.
                Assert.Equal(new[] { 101 }, Places(slips[0]));
                Assert.Equal(new[] { 103 }, Places(slips[1]));
                // Package 103's slip takes that package's job 3, company 14 and quantity 2.
                Assert.Equal(new object[] { 3, 14, 2m }, new object[] { slips[1].id_job, slips[1].id_company, slips[1].items[0].quantity });
                Assert.Equal(new[] { 102 }, Places(slips[2]));
                Assert.Equal(1m, slips[2].items[0].quantity); // no quantity on the package: one
            }
        }

        [Fact]
        public void AFailedProductLookupSavesNoIssueSlip()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Counting first lets the final check catch any slip saved, even in part.
                int before = s.Store.Incomes.Count;
                s.Store.Fail["Product/GetByID"] = 500; // a server error, then a dropped connection on the second try
                // The callback switches the failure to 0 between the two tries: after the first
                // error is dismissed at r[17] and before the second tap at r[18].
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), 17, () => s.Store.Fail["Product/GetByID"] = 0, Open(s, "Expedícia výdaj",
                    "scan 777_101", "scan 777_102", "tap BtnAddToIncome", "wait 2", "answer Ok", "tap BtnAddToIncome", "wait 2", "answer Ok"));
                Assert.Contains("!! Neznáma chyba: Pri komunikácii so serverom nastala neznáma chyba", r[16]);
                Assert.Contains("== Výdaj bal: 1 (PageDespatch) ==", r[17]); // both packages stay marked for another try
                Assert.DoesNotContain("!! ", r[17]);
                Assert.Contains("!! Neznáma chyba: Pri komunikácii so serverom nastala neznáma chyba", r[19]);
                Assert.DoesNotContain("!! ", r[20]);
                // Neither failed try left a slip behind.
                Assert.Equal(before, s.Store.Incomes.Count);
            }
        }

        [Fact]
        public void ReceivingPutsPackagesUnderTheScannedJob()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // r[13] lists 104 and 105 unplaced; 104 with no job loaded is refused at r[14];
                // job 99 is unknown at r[16]; job 3 loads at r[18]; 104 goes under it at r[19] and
                // is refused again at r[20]; with job 1 loaded, 104 asks to move at r[23] and
                // moves at r[24].
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Open(s, "Expedícia výdaj", "tap BtnGoToDespatchIncome", "scan 777_104", "answer Ok",
                    "scan 444_99", "answer Ok", "scan 444_3", "scan 777_104", "scan 777_104", "answer Ok", "scan 444_1", "scan 777_104", "answer Áno, zmeniť",
                    "tap BtnGoToDespatch"));
                Assert.Contains("== Príjem bal: 2 (PageDespatchIncome) ==", r[13]);
                Assert.Contains("ListView[LvDespatch] 2 rows\n  #0 Skrutka M8 | 104\n  #1 Tesniaca hmota | 105\n", r[13]);
                Assert.Contains("!! Chyba: Najskôr musíte načítať zákazku, pod ktorú sa načítaný balík zaradí.", r[14]);
                Assert.Contains("!! Chyba: Zákazka s kódom: 444_99 nebola nájdená.", r[16]);
                Assert.Contains("Label[LblJobName] \"Z-2026-003 - Montáž regálov\"", r[18]);
                Assert.Contains("== Príjem bal: 1 (PageDespatchIncome) ==", r[19]);
                Assert.Contains("#0 Skrutka M8 | 104 | Montáž regálov | Z-2026-003", r[19]);
                Assert.Contains("!! Chyba: Uvedené balenie už bolo zaradené k zákazke.", r[20]);
                Assert.Contains("Nasnímané balenie bolo zaradené pod zákazku: Montáž regálov. Chcete zmeniť zaradenie nasnímaného balíka?", r[23]);
                Assert.Contains("#0 Skrutka M8 | 104 | Servis | Z-2026-001", r[24]);
                Assert.Contains("== Výdaj bal: 3 (PageDespatch) ==", r[25]); // nothing saved: 104 is not on the expedition
                // Placing packages under jobs creates neither a slip nor a receipt.
                Assert.Empty(s.Store.Incomes.Where(i => i.items.Any(t => t.id_delivery_place > 100)));
            }
        }

        [Fact]
        public void ReceivedPackagesBecomeReceiptsForThePickedSupplier()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // This section opens straight on the receiving page; r[13] refuses with nothing
                // placed; job 3, 104 and 105 are then placed, and the supplier found by the
                // keyword "dod" is confirmed at r[22].
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Open(s, "Expedícia príjem", "tap BtnAddToIncome", "answer Ok", "scan 444_3", "scan 777_104", "scan 777_105",
                    "tap BtnAddToIncome", "answer Ok", "type TxKeyword dod", "enter TxKeyword", "row LvItems Dodávateľ a.s.", "answer Áno, pokračovať", "wait 2",
                    "answer Ok", "tap BtnGoToDespatch"));
                Assert.Contains("!! Chyba: Najskôr musíte označiť miesto dodania nasnímaním čiarového kódu.", r[13]);
                Assert.Contains("!! Generovať príjemky: Naozaj chcete vygenerovať príjemky pre dodávateľa: Dodávateľ a.s.?", r[22]);
                Assert.Contains("!! Hotovo: Zaradené miesta dodania boli úspešne spracované. Počet vytvorených príjemiek: 1.", r[24]);
                // After the done message no package is left waiting to be placed.
                Assert.Contains("== Príjem bal: 0 (PageDespatchIncome) ==", r[24]);
                // Back on despatch, both packages are listed under job 3, after the three packages
                // already there.
                Assert.Contains("#3 Odberateľ s.r.o. | Montáž regálov | 09.12.2026 | 104 | Z-2026-003", r[26]);
                Assert.Contains("#4 Bez pošty s.r.o. | Montáž regálov | 09.12.2026 | 105 | Z-2026-003", r[26]);

                Income receipt = s.Store.Incomes.Single(i => i.items.Any(t => t.id_delivery_place > 100));
                // Type 0 is a receipt, where the slips above are type 1; it is made out to the
                // picked supplier 12 for the scanned job 3.
                Assert.Equal(new object[] { 0, 12, 3 }, new object[] { receipt.type, receipt.id_company, receipt.id_job });
                Assert.Equal(new[] { 104, 105 }, Places(receipt));
                // Package 104 carries quantity 5; 105 has none and gets 1, as with the issue
                // slips.
                Assert.Equal(new[] { 5m, 1m }, receipt.items.Select(t => t.quantity));
            }
        }

        [Fact]
        public void AFailedProductLookupSavesNoReceipt()
        {
            using (TitanServer s = TitanServer.Start())
            {
                int before = s.Store.Incomes.Count;
                s.Store.Fail["Product/GetByID"] = 500; // a server error, then a dropped connection on the second try (list pulled, package scanned again)
                // The callback at 23 comes after the first error is dismissed; the pull and the
                // rescan of 104 start a second try, which fails with the message naming product id
                // 1.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), 23, () => s.Store.Fail["Product/GetByID"] = 0, Open(s, "Expedícia príjem",
                    "scan 444_3", "scan 777_104", "scan 777_105", "tap BtnAddToIncome", "answer Ok", "type TxKeyword dod", "enter TxKeyword", "row LvItems Dodávateľ a.s.",
                    "answer Áno, pokračovať", "wait 2", "answer Ok",
                    "pull LvDespatch", "scan 777_104", "tap BtnAddToIncome", "answer Ok", "type TxKeyword dod", "enter TxKeyword", "row LvItems Dodávateľ a.s.",
                    "answer Áno, pokračovať", "wait 2", "answer Ok"));
                Assert.Contains("!! Neznáma chyba: Pri komunikácii so serverom nastala neznáma chyba", r[22]);
                Assert.DoesNotContain("!! ", r[23]);
                Assert.Contains("!! Neznáma chyba: Nepodarilo sa získať produkt ID: 1. Kontaktujte správcu systému.", r[32]);
                Assert.DoesNotContain("!! ", r[33]);
                // Neither failed try saved a receipt.
                Assert.Equal(before, s.Store.Incomes.Count);
            }
        }
    }
}
