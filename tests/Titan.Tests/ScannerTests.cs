/*
 * Checks how codes coming from a Zebra scan, keystrokes from a USB reader, NFC and the camera
 * reach the app, and what a scanned card does to the logged-in user. Most tests drive a fresh app
 * process against a test server and check one screen per command. Some also check the server's
 * store afterwards. The last test calls the keyboard handling in this process directly to check
 * how one code is split off from a stream of keys.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using server::Titan.Server;
using Xunit;

namespace Titan.Tests
{
    // Issue 13: codes from the Zebra scanner, a USB/HID reader, NFC and the camera; switching user and assigning a card.
    public class ScannerTests
    {
        static string[] Account(TitanServer s, params string[] then)
        {
            return PhoneRun.Account(s.BaseUrl, then);
        }

        // Logged in as Ján Správca (card A1B2C3D4): the screens of `then` start at index 11.
        static string[] LoggedIn(TitanServer s, params string[] then)
        {
            // The same ten steps as PhoneRun.Login, so index 11 is the screen after the first step
            // of `then`.
            return Account(s, new[] { "type TxUsername spravca", "type TxPassword Spravca123", "tap BtnLogin" }.Concat(then).ToArray());
        }

        [Fact]
        public void ZebraScanReachesTheVisiblePage()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Screen 12 is Nastavenia. Produkty then opens the finder (screen 14), and the
                // scan sent there at screen 15 still brings up the product page.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), LoggedIn(s, "menu", "row ListViewMenu Nastavenia",
                    "menu", "row ListViewMenu Produkty", "scan 8588000000018 LABEL-TYPE-EAN13"));
                Assert.Contains("Entry \"sk.eldalin.TITAN\"", r[12]); // the action DataWedge is told to send
                Assert.Contains("Entry[TxName] \"Skrutka M8\"", r[15]); // the product page shows the scanned EAN's product
            }
        }

        [Fact]
        public void UsbReaderGivesACardOrACodeBySetting()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The keys go in on the login page (screens 8 and 9). The first "444_003" at
                // screen 12 is read as a card, and "answer Nie" turns it down at 13. The setting
                // is toggled at 16, and the same keys at 19 are read as a job code.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Account(s, "keys A1B2C", "keys a1b2c3d4", "menu", "row ListViewMenu Prílohy",
                    "keys 444_003", "answer Nie", "menu", "row ListViewMenu Nastavenia", "toggle SwInputDeviceUseUsbDeviceAsBarcodeReader",
                    "menu", "row ListViewMenu Prílohy", "keys 444_003"));
                Assert.Contains("(MainPageLogin)", r[8]); // 5 characters: no code
                // The reader gave lowercase "a1b2c3d4", and it still logs in with card A1B2C3D4.
                Assert.Contains("== Ján Správca (PageHome) ==", r[9]); // a card: login by it
                Assert.Contains("!! Nová RFID karta: Zistila sa nová RFID karta: 444_003.", r[12]);
                Assert.Contains("Entry[TxJobName] ()", r[13]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-003 - Montáž regálov\"", r[19]);
            }
        }

        [Fact]
        public void CameraGivesTheCodeToThePageThatAsked()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The front camera is turned on at screen 13, the camera is started at 16, the
                // code arrives at 17, and screen 18 comes after one second of waiting.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), LoggedIn(s, "menu", "row ListViewMenu Nastavenia", "toggle SwInputDeviceUseFrontCameraIfAvailable",
                    "menu", "row ListViewMenu Prílohy", "tap Načítať čiarový kód", "camera 444_3", "wait 1"));
                Assert.Contains(">> orientation Locked", r[16]);
                // The orientation stays locked only while the camera is scanning, and screen 17
                // shows it unlocked again.
                Assert.Contains("Scanner[zxingField] scanning (front camera)", r[16]);
                Assert.Contains(">> orientation Unspecified", r[17]);
                // "444_3" brings up the same job that "444_003" does in the USB test.
                Assert.Contains("Entry[TxJobName] \"Z-2026-003 - Montáž regálov\"", r[18]);
            }
        }

        [Fact]
        public void EmployeeCardSwitchesTheUser()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Scanning the logged-in user's own card only warns. After "answer Ok", another
                // employee's card logs that employee in.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), LoggedIn(s, "scan A1B2C3D4", "answer Ok", "scan B2C3D4E5"));
                Assert.Contains("!! Opakované prihlásenie: Pokúšate sa prihlásiť pod aktuálne prihlásený účet.", r[11]);
                Assert.Contains("== Peter Skladník (PageHome) ==", r[13]);
                // The store ends with one session, owned by user 2, so the switch replaces the old
                // session instead of adding one.
                Assert.Equal(2, Assert.Single(s.Store.Sessions).Value.id_user);
            }
        }

        [Fact]
        public void NewCardIsAssignedToTheUserAndTheOldOneDropped()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The NFC card is assigned at screen 12 and the message is closed at 13. The old
                // card is typed in at 14 and declined at 15.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), LoggedIn(s, "nfc 04aabbcc", "answer Áno, priradiť", "answer Ok", "keys A1B2C3D4", "answer Nie"));
                Assert.Contains("!! Nová NFC karta: Zistila sa nová NFC karta: 04AABBCC. Chcete aby Vám bola táto karta priradená?  Aktuálne máte priradenú kartu: A1B2C3D4.", r[11]);
                Assert.Contains("!! Nová NFC karta: Nová karta Vám bola úspešne priradená.", r[12]);
                // The same text is now reported as a new RFID card, because it came from keys and
                // not from NFC.
                Assert.Contains("!! Nová RFID karta: Zistila sa nová RFID karta: A1B2C3D4.", r[14]); // no longer an employee's card here
                Assert.Equal("04AABBCC", s.Store.FindPerson(1).Partner.rfid);

                // A new data folder means a fresh app, logged in again as the same administrator.
                r = PhoneRun.Run(PhoneRun.NewHome(), LoggedIn(s, "keys C3D4E5F6", "answer Áno, priradiť"));
                Assert.Contains("!! Neznáma chyba: Kartu sa nepodarilo priradiť", r[12]); // a customer's card stays theirs
                Assert.Equal("C3D4E5F6", s.Store.FindPerson(10).Partner.rfid);
            }
        }

        [Fact]
        public void ReaderEndingWithCrLfGivesOneCode()
        {
            // An Application with a page is created before any key event is handled.
            new Xamarin.Forms.Application { MainPage = new Xamarin.Forms.ContentPage() };
            List<string> codes = new List<string>();
            EventHandler<BarcodeHID.BarcodeHIDArgs> heard = (o, e) => codes.Add(e.Code);
            BarcodeHID.Changed += heard;
            try
            {
                // A new KeyboardEvent is made for each character, yet one code comes out, so the
                // typed characters are kept outside the instance. CR followed by LF ends one code
                // only, and the code comes out in capitals.
                foreach (char c in "ab12cd\r\n")
                {
                    new KeyboardEvent().OnKeyDown(new KeyboardEvent.KeyboardEventArgs { KeyChar = c });
                }
            }
            finally
            {
                // Changed is a static event, so the handler is removed even when a key event
                // throws.
                BarcodeHID.Changed -= heard;
            }
            Assert.Equal(new[] { "AB12CD" }, codes);
        }
    }
}
