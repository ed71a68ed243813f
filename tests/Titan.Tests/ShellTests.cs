/*
 * Checks the app's frame: menu entries and home tiles that depend on the user's rights and
 * settings, Back and quitting, settings that outlive a restart, logout after inactivity, the
 * offline page, and the home-page action for a scanned code. Each server test logs in as a named
 * user through PhoneRun and gets one screen per command. One test keeps a data folder across two
 * runs so it can compare the second start with the first run's choices. One test calls Load on a
 * DataTable row in this process.
 */
extern alias server;
using System.Collections.Generic;
using server::Titan.Server;
using Xunit;

namespace Titan.Tests
{
    // Issue 4: the main page, menu, home, settings and the offline screen.
    public class ShellTests
    {
        static string[] Login(TitanServer s, string user, string password, params string[] then)
        {
            // Logs in as the given user. Screen 10 is home and `then` starts at index 11.
            return PhoneRun.LoginAs(s.BaseUrl, user, password, then);
        }

        /// <summary>
        /// The messages show this text after the name of the section that refused, as in "Prílohy:
        /// ".
        /// </summary>
        const string Refused = "Nemáte dostatočné práva na prístup do vybranej sekcie.";

        [Fact]
        public void MenuAndHomeTilesFollowRolesAndSettings()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Screens: the menu at 11, Prílohy at 12, and Prílohy again at 14 without
                // reopening the menu. Then the menu at 16, the Pracovný výkon tile at 17, and the
                // code scanned at home at 19, each refusal closed with Ok.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "skladnik", "Sklad456", "menu", "row ListViewMenu Prílohy", "answer Ok",
                    "row ListViewMenu Prílohy", "answer Ok", "menu", "tap Pracovný výkon", "answer Ok", "scan 111_000"));
                Assert.Contains("Frame[FrBtn5] White", r[10]); // no running work performance
                Assert.DoesNotContain("FrBtn4", r[10]);
                Assert.Contains("#11 Prílohy", r[11]);
                Assert.Contains("!! Prílohy: " + Refused, r[12]);
                // The menu still offers its rows after a refusal, so the second pick is refused
                // the same way.
                Assert.Contains("!! Prílohy: " + Refused, r[14]);
                Assert.Contains("!! Pracovný výkon: " + Refused, r[17]);
                Assert.Contains("!! Pracovný výkon: " + Refused, r[19]); // a work-performance code scanned at home
                Assert.DoesNotContain("unhandled exception", r[19]);

                // As the administrator: Nastavenia at 12, tile 8 set to Odhlásiť at 13, home at
                // 14, tapping the tile at 15, and confirming at 16.
                r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "spravca", "Spravca123", "menu", "row ListViewMenu Nastavenia",
                    "pick PckPageHomeButton8 Odhlásiť", "back", "tap Odhlásiť", "answer Áno, odhlásiť"));
                Assert.Contains("Frame[FrBtn5] LightGreen", r[10]);
                Assert.Contains("(PageSettings)", r[12]);
                Assert.Contains("Frame[FrBtn8] #F0F0F0", r[14]);
                Assert.Contains("!! Odhlásenie: Naozaj sa chcete odhlásiť?", r[15]);
                Assert.Contains("(MainPageLogin)", r[16]);
            }
        }

        [Fact]
        public void BackGoesHomeHelpOpensAndQuitAsks()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Back from Nastavenia goes home (13). Back at home asks to quit (14) and is
                // declined. Nápoveda (17) opens the help, Ukončiť (18) asks again, and the yes at
                // 19 ends the process.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "spravca", "Spravca123", "menu", "row ListViewMenu Nastavenia", "back",
                    "back", "answer Nie", "menu", "row ListViewMenu Nápoveda", "row ListViewMenu Ukončiť", "answer Áno, ukončiť", "show"));
                Assert.Contains("(PageHome)", r[13]);
                Assert.DoesNotContain("!!", r[13]);
                Assert.Contains("!! Ukončenie: Naozaj chcete ukončiť aplikáciu?", r[14]);
                // Help is handed off as a ">> open" of the help document's address.
                Assert.Contains(">> open https://www.app-vendor.example/titan3android.pdf", r[17]);
                Assert.Contains("!! Ukončenie: Naozaj chcete ukončiť aplikáciu?", r[18]);
                Assert.Equal(20, r.Length); // the app ended: the last "show" never ran
            }
        }

        [Fact]
        public void SettingsAreKeptAcrossRestartAndInactivityLogsOut()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string home = PhoneRun.NewHome();
                // Each pick and toggle is one screen from 13 to 20. The customer is searched at
                // 21-23 and picked at 24.
                string[] r = PhoneRun.Run(home, Login(s, "spravca", "Spravca123", "menu", "row ListViewMenu Nastavenia",
                    "pick PckGenerallyHomePage Nastavenia", "toggle SwGenerallyAllMediaWithMultiSelect", "pick PckGenerallySaveTakenPhotoToDevice 1024 px",
                    "pick PckGenerallyLogoutInactive Po 1 minúte", "toggle SwIncomeNegativeItemSaleIsWithVAT", "pick PckInputDeviceHomeAction Vypnuté",
                    "pick PckPageHomeButton4 Produkty", "pick PckWorkPerformanceMethodOfUse Produkty na operáciach",
                    "tap BtnIncomeNegativeCompanyFind", "type TxKeyword odber", "enter TxKeyword", "row LvItems Odberateľ s.r.o."));
                Assert.Contains("Label[LblGenerallyAllMediaWithMultiSelect] \"Áno\"", r[14]);
                Assert.Contains("#0 Odberateľ s.r.o. | 87654321 Žilina", r[23]);

                // A second run on the same folder is a restart. Its screen 0 starts on Nastavenia
                // because of the home page picked above, and the customer is cancelled at 1-2. The
                // app information opens at 3, Back goes to 4, and 65 seconds pass at 5.
                r = PhoneRun.Run(home, "tap BtnIncomeNegativeCompanyCancel", "answer Áno, zrušiť", "tap BtnAppInformation", "back", "wait 65");
                Assert.Contains("(PageSettings)", r[0]);
                Assert.Contains("Entry[TxIncomeNegativeCompanyName] \"Odberateľ s.r.o.\"", r[0]);
                Assert.Contains("Naozaj chcete zrušiť predvoleného odberateľa?", r[1]);
                Assert.Contains("Entry[TxIncomeNegativeCompanyName] ()", r[2]);
                // Once the customer is cleared, its cancel button is no longer drawn.
                Assert.DoesNotContain("BtnIncomeNegativeCompanyCancel", r[2]);
                foreach (string kept in new[] { "Picker[PckGenerallyHomePage] \"Nastavenia\"", "Switch[SwGenerallyAllMediaWithMultiSelect] on",
                    "Picker[PckGenerallySaveTakenPhotoToDevice] \"1024 px\"", "Picker[PckGenerallyLogoutInactive] \"Po 1 minúte\"",
                    "Label[LblIncomeNegativeItemSaleIsWithVAT] \"Nie\"", "Picker[PckInputDeviceHomeAction] \"Vypnuté\"",
                    "Picker[PckPageHomeButton4] \"Produkty\"", "Picker[PckWorkPerformanceMethodOfUse] \"Produkty na operáciach\"" })
                {
                    Assert.Contains(kept, r[0]);
                }
                Assert.Contains("Label[LblAppVersion] \"Verzia 3.7.20\"", r[3]);
                Assert.Contains("(PageSettings)", r[4]);
                // 65 seconds passes the one-minute inactivity limit picked in the first run, so
                // the app is back on the login page.
                Assert.Contains("(MainPageLogin)", r[5]);
            }
        }

        [Fact]
        public void OfflineScreenComesAndGoesWithTheNetwork()
        {
            // No server is needed. The network is cut at 1, Back is tried at 3, the network
            // returns at 5, and settings are opened at 7.
            string[] r = PhoneRun.Run(PhoneRun.NewHome(), "network off", "answer Ok", "back", "answer Ok", "network on", "answer Ok", "tap BtnSettings");
            Assert.Contains("(PageOffline)", r[1]);
            Assert.Contains("Bar: Black", r[1]);
            Assert.Contains("!! Offline: Žiadne internetové pripojenie.", r[1]);
            // Back on the offline page doesn't leave it; it only repeats the warning.
            Assert.Contains("!! Offline: Skontrolujte pripojenie!", r[3]);
            Assert.Contains("(MainPageLogin)", r[5]);
            Assert.Contains("!! Online: Internetové pripojenie je znovu funkčné.", r[5]);
            // The bar is black while offline and this color again once the network is back.
            Assert.Contains("Bar: #2196F3", r[7]);
        }

        /// <summary>
        /// The property names are the column names as they stand, and quantity is an int? filled
        /// from an int column.
        /// </summary>
        class PlaceRow
        {
            public int? quantity { get; set; }
            public string name { get; set; }
        }

        [Fact]
        public void RowLoadFillsNullableProperties()
        {
            System.Data.DataTable t = new System.Data.DataTable();
            t.Columns.Add("quantity", typeof(int));
            t.Columns.Add("name", typeof(string));
            t.Rows.Add(7, "A-01");
            // The result of Load is cast back to PlaceRow before it is checked.
            PlaceRow row = (PlaceRow)new PlaceRow().Load(t.Rows[0]);
            Assert.Equal(7, row.quantity);
            Assert.Equal("A-01", row.name);
        }

        [Fact]
        public void HomeScanDoesTheChosenAction()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // With the home action set to Pridať prílohy, the scan at 15 opens the attachments
                // page with that code. With the action set to Vypnuté, the same scan at 22 stays
                // home.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "spravca", "Spravca123", "menu", "row ListViewMenu Nastavenia",
                    "pick PckInputDeviceHomeAction Pridať prílohy", "back", "scan 444_999", "answer Ok", "back",
                    "menu", "row ListViewMenu Nastavenia", "pick PckInputDeviceHomeAction Vypnuté", "back", "scan 444_999"));
                Assert.Contains("(PageAttachments)", r[15]);
                // 444_999 is not a known job, so the attachments page opens and reports it.
                Assert.Contains("!! Chyba: Zákazka s kódom: 444_999 nebola nájdená.", r[15]);
                Assert.Contains("(PageHome)", r[22]);
                Assert.Contains("!! Nasnímaný čiarový kód: Akcia po nasnímaní čiarového kódu na úvode je vypnutá.", r[22]);
            }
        }
    }
}
