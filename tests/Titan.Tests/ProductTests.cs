/*
 * Drives the app through product and place lookups and the shared finder against a test server,
 * and checks the screens it draws. Each test starts a server, feeds one list of commands to a
 * fresh app process and gets back one screen per command, where index 0 is the start screen and
 * index n is the screen after the nth command. The first test changes the server's store from
 * inside the run, at a set point, to check that refreshing the product page picks up new stock.
 * The last test runs the app three times on one data folder: online, then with the server stopped,
 * then with the network switched off.
 */
extern alias server;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using server::Titan.Server;
using Xunit;

namespace Titan.Tests
{
    // Issue 11: products, places and the finder.
    public class ProductTests
    {
        // The administrator's login (screens 1-10), then these steps (screen 11 on).
        static string[] Login(TitanServer s, params string[] then)
        {
            // The ten login steps come before `then`, so the screen after the first step of `then`
            // is at index 11.
            return PhoneRun.Login(s.BaseUrl, then);
        }

        [Fact]
        public void LooksUpAProductBySearchOrScanAndRefreshesItsStock()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // A receipt of 7 kg of Tesniaca hmota comes into Sklad Košice, place K-01, while the product is on the screen.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), 21, () =>
                {
                    // This runs once the first 21 commands are done: after the second "answer Ok"
                    // (screen 21) and before "tap BtnRefresh" (screen 22). So screens 17 and 21
                    // still show the old stock and only screen 22 can show the receipt. Both rows
                    // are added while holding the lock on the store.
                    lock (s.Store)
                    {
                        // Product 3 in stock 2 goes from 0, as screen 17 shows for Sklad Košice,
                        // to 7.
                        s.Store.Balances.Add(new Balance { IdProduct = 3, IdStock = 2, Quantity = 7 });
                        // Place 3 is listed as "K-01 - Košice, regál 1". The row is drawn as
                        // "LOT-H7 | 7.00 | Záruka: 30.06.2027": the quantity with two decimals and
                        // the warranty as day.month.year.
                        s.Store.Divisions.Add(new DivisionRow { Id = 9, IdProduct = 3, IdPlace = 3, Ean = "LOT-H7", QuantityInput = 7, Warranty = new System.DateTime(2027, 6, 30) });
                    }
                }, Login(s, "menu", "row ListViewMenu Produkty", "type TxKeyword m8", "enter TxKeyword",
                    "row LvItems Skrutka M8", "scan 8588000000025", "scan 999_3", "scan 999_77", "answer Ok", "scan NEZNAMY", "answer Ok", "tap BtnRefresh"));
                // Picking Produkty from the menu (screen 12) opens the finder, not the product
                // page; the product page only appears once a row is picked at screen 15.
                Assert.Contains("(PageFinder)", r[12]);
                // The keyword "m8" matches both products, and each row is drawn as name | code.
                Assert.Contains("ListView[LvItems] 2 rows\n  #0 Skrutka M8 | SKR-M8\n  #1 Matica M8 | MAT-M8\n", r[14]);
                Assert.Contains("Entry[TxCode] \"SKR-M8\" (disabled)", r[15]);
                Assert.Contains("Entry[TxName] \"Skrutka M8\" (disabled)", r[15]);
                Assert.Contains("Entry[TxPriceAverage] \"0.3\" (disabled)", r[15]);
                // Totals per stock are 145 and 20, and each division row is drawn as place | lot |
                // quantity | warranty.
                Assert.Contains("ListView[LvStockState] 2 rows\n  #0 Hlavný sklad | 145\n  #1 Sklad Košice | 20\n", r[15]);
                Assert.Contains("ListView[LvStockDivisionState] 3 rows\n  #0 A-01 - Regál A, polica 1 | LOT-2611 | 95.00 | Záruka: 30.11.2028\n"
                    + "  #1 A-02 - Regál A, polica 2 | LOT-2609 | 50.00 | Záruka: 30.09.2028\n  #2 K-01 - Košice, regál 1 | LOT-2610 | 20.00 | Záruka: 31.10.2028\n", r[15]);
                Assert.Contains("Entry[TxName] \"Matica M8\" (disabled)", r[16]); // by EAN
                Assert.Contains("Entry[TxName] \"Tesniaca hmota\" (disabled)", r[17]); // by 999_<id>
                Assert.Contains("ListView[LvStockState] 2 rows\n  #0 Hlavný sklad | 10\n  #1 Sklad Košice | 0\n", r[17]);
                Assert.Contains("ListView[LvStockDivisionState] 0 rows", r[17]);
                // There is no product 77. The "answer Ok" at screen 19 closes this message before
                // the unknown code is scanned at screen 20.
                Assert.Contains("!! Chyba: Produkt s ID: 77 nebol nájdený.", r[18]);
                Assert.Contains("!! Chyba: Produkt s kódom: NEZNAMY nebol nájdený.", r[20]);
                // Screen 21 is drawn before the action runs, so the page still shows the stock
                // from screen 17.
                Assert.Contains("Entry[TxName] \"Tesniaca hmota\" (disabled)", r[21]);
                Assert.Contains("  #1 Sklad Košice | 7\n", r[22]);
                Assert.Contains("ListView[LvStockDivisionState] 1 rows\n  #0 K-01 - Košice, regál 1 | LOT-H7 | 7.00 | Záruka: 30.06.2027\n", r[22]);
            }
        }

        [Fact]
        public void LooksUpAPlaceFromTheProductPage()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // "tap Späť" leaves the finder opened by Produkty. "Umiestnenie produktu" opens a
                // place finder (screen 14), and "a-0" is searched at screen 16. The place is
                // picked at 17, refreshed at 18, searched again with "košice" at 21, its first row
                // is picked by index at 22, and Ok is tapped at 23.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Produkty", "tap Späť", "tap Umiestnenie produktu",
                    "type TxKeyword a-0", "enter TxKeyword", "row LvItems A-01 - Regál A, polica 1", "tap BtnDivisionRefresh", "tap BtnFind", "type TxKeyword košice",
                    "enter TxKeyword", "row LvItems 0", "tap Ok"));
                Assert.Contains("(PageFinder)", r[14]);
                // Place rows are drawn as place name | stock name.
                Assert.Contains("ListView[LvItems] 2 rows\n  #0 A-01 - Regál A, polica 1 | Hlavný sklad\n  #1 A-02 - Regál A, polica 2 | Hlavný sklad\n", r[16]);
                Assert.Contains("== Umiestnenie produktov (PagePlace) ==", r[17]);
                Assert.Contains("Entry[TxName] \"A-01 - Regál A, polica 1\"", r[17]);
                // The place page lists what lies on that place: product name | code | quantity |
                // warranty.
                Assert.Contains("ListView[LvStockDivisionState] 2 rows\n  #0 Skrutka M8 | SKR-M8 | 95.00 | Záruka: 30.11.2028\n  #1 Matica M8 | MAT-M8 | 10.00 | Záruka: 31.01.2029\n", r[17]);
                // Refreshing the place keeps the same two rows.
                Assert.Contains("ListView[LvStockDivisionState] 2 rows", r[18]);
                // "košice" matches only K-01, which holds 20 of Skrutka M8.
                Assert.Contains("ListView[LvStockDivisionState] 1 rows\n  #0 Skrutka M8 | SKR-M8 | 20.00 | Záruka: 31.10.2028\n", r[22]);
                Assert.Contains("(PageHome)", r[23]);
            }
        }

        [Fact]
        public void FinderSearchesEachSourceAndHandsBackTheChosenRow()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The customer is searched in Nastavenia (screens 13-16). The task is searched on
                // the work-performance page (20-27), once with an empty keyword in between. Then
                // the job (28-31) and the device (32-35) are searched and their first rows picked
                // by index.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Nastavenia", "tap BtnIncomeNegativeCompanyFind", "type TxKeyword žilina",
                    "enter TxKeyword", "row LvItems 0", "menu", "row ListViewMenu Domov", "tap Pracovný výkon", "tap BtnTaskFind", "type TxKeyword filtra", "enter TxKeyword",
                    "type TxKeyword", "enter TxKeyword", "type TxKeyword filtra", "enter TxKeyword", "row LvItems 0", "tap BtnJobFind", "type TxKeyword regál", "enter TxKeyword",
                    "row LvItems 0", "tap BtnDeviceFind", "type TxKeyword lis", "enter TxKeyword", "row LvItems 0"));
                // The lowercase "žilina" matches the city shown in the second column, so the
                // search ignores case.
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Odberateľ s.r.o. | 87654321 Žilina\n", r[15]);
                Assert.Contains("Entry[TxIncomeNegativeCompanyName] \"Odberateľ s.r.o.\"", r[16]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Výmena filtra | Z-2026-001 - Servis\n", r[22]);
                Assert.Contains("ListView[LvItems] 0 rows", r[24]); // an empty keyword clears the list
                // Picking a row closes the finder and fills the field on the page that opened it.
                Assert.Contains("Entry[TxTaskName] \"Výmena filtra\"", r[27]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Z-2026-003 - Montáž regálov | Dodávateľ a.s.\n", r[30]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-003 - Montáž regálov\"", r[31]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Lis hydraulický | LIS-02\n", r[34]);
                Assert.Contains("Entry[TxDeviceName] \"Lis hydraulický\"", r[35]);
            }
        }

        [Fact]
        public void FinderSearchesTheOfflineCopyOfJobsAndDevices()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string home = PhoneRun.NewHome();
                // Turning offline mode on and reloading the database fills the copy that the third
                // run searches.
                PhoneRun.Run(home, Login(s, "menu", "row ListViewMenu Nastavenia", "toggle SwGenerallyEnableOffline", "tap BtnAppReloadDatabase", "answer Ok"));
                s.Stop(); // the server is out of reach: the remembered login fails and the person clears its address
                // In this second run on the same folder, screen 0 is the failed login and "answer
                // Ok" closes it. Saving an empty TxEndpoint clears the address.
                PhoneRun.Run(home, "answer Ok", "tap BtnSettings", "type TxEndpoint", "tap BtnSave");
                string[] r;
                // The variable is set in this process, and the started app gets it because
                // ProcessStartInfo starts from the current environment. Parallel tests are turned
                // off for the assembly, so no other test's app sees it; the finally block clears
                // it again.
                System.Environment.SetEnvironmentVariable("TITAN_NETWORK", "off");
                try
                {
                    r = PhoneRun.Run(home, "answer Áno", "menu", "row ListViewMenu Prílohy", "tap BtnJobFind", "type TxKeyword servis", "enter TxKeyword", "tap Späť",
                        "tap BtnDeviceFind", "type TxKeyword 0101", "enter TxKeyword", "row LvItems 0");
                }
                finally
                {
                    System.Environment.SetEnvironmentVariable("TITAN_NETWORK", null);
                }
                // Screen 0 of the third run is the start screen, and it asks about offline mode.
                Assert.Contains("Chcete pokračovať v režime offline?", r[0]);
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Z-2026-001 - Servis | Odberateľ s.r.o.\n", r[6]);
                // "0101" matches the end of the EAN shown in the device's second column, so the
                // offline search also covers the EAN.
                Assert.Contains("ListView[LvItems] 1 rows\n  #0 Vŕtačka Bosch | VRT-01, 8590000000101\n", r[10]);
                Assert.Contains("Entry[TxDeviceName] \"Vŕtačka Bosch\"", r[11]);
            }
        }
    }
}
