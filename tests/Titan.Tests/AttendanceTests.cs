/*
 * Drives the phone app through its attendance kiosk against a test server, and checks both the
 * rendered screens and the work performances the server stores. Kiosk logs in once to switch the
 * kiosk on and returns the phone's home directory; every later PhoneRun.Run on that home starts in
 * the kiosk. Steps and Pin build the step lists. Each run returns one screen dump per step, with
 * r[0] the screen before the first step, so an index equals the number of steps taken. Store reads
 * and changes take the store's lock, the same monitor the server's handlers hold while they run.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using server::Titan.Server;
using Xunit;
using WorkPerformance = server::Api.Class.WorkPerformance;

namespace Titan.Tests
{
    // Issue 10: the attendance system (dochádzka): clock in and out by card or PIN.
    public class AttendanceTests
    {
        // The administrator logs in, turns the attendance system on with these settings; the next start is the kiosk.
        static string Kiosk(TitanServer s, params string[] settings)
        {
            // A fresh home keeps settings and login from other tests out of this one, and
            // returning it lets the next run start from what this run saved.
            string home = PhoneRun.NewHome();
            // The settings steps are spliced in after the confirmation, so each extra toggle or
            // pick runs on the settings page once the attendance switch is on.
            PhoneRun.Run(home, PhoneRun.Login(s.BaseUrl, Steps("menu", "row ListViewMenu Nastavenia", "toggle SwAttendanceSystemActive", "answer Ok, rozumiem", settings)));
            return home;
        }

        static string[] Steps(params object[] parts)
        {
            // Flattens single steps and step arrays into one list, keeping their order; any other
            // argument type fails the string cast with InvalidCastException.
            return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        }

        // The PIN pad's button, then the four digits (five screens).
        static string[] Pin(string digits)
        {
            // For "1111" this gives "tap FrmEntryPIN" and then "tap FrBtn1" four times, so a PIN
            // whose first tap is step 1 is read from r[5].
            return new[] { "tap FrmEntryPIN" }.Concat(digits.Select(d => "tap FrBtn" + d)).ToArray();
        }

        static List<WorkPerformance> Running(TitanServer s, int user)
        {
            // A record that is still running has stop left at DateTime.MinValue; records the
            // server has stopped carry a real time.
            lock (s.Store) return s.Store.WorkPerformances.Where(w => w.id_user == user && w.stop == DateTime.MinValue).ToList();
        }

        [Fact]
        public void KioskOpensOnTheAttendanceKindsWithTheMenuCut()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The first "menu" opens the side menu (r[1]) and the second closes it (r[2]);
                // r[3] is the info page and r[4] is the kiosk again after its Ok.
                string[] r = PhoneRun.Run(Kiosk(s), "menu", "menu", "tap Informácie", "tap Ok");
                Assert.Contains("(PageAttendanceSystem)", r[0]);
                Assert.Contains("Label \"PR\"\nLabel \"Príchod do práce\"\nLabel \"LE\"\nLabel \"Lekár\"\nLabel \"SC\"\nLabel \"Služobná cesta\"", r[0]);
                Assert.DoesNotContain("Práca na zákazke", r[0]); // not an attendance kind
                Assert.Contains("Toolbar: Aktívne výkony | Informácie\n", r[0]); // no zoom buttons
                Assert.Contains("ListView[ListViewMenu] 4 rows\n  #0 Domov\n  #1 Nastavenia\n  #2 Odhlásiť\n  #3 Ukončiť", r[1]);
                Assert.Contains("(PageAttendanceSystemInfo)", r[3]);
                Assert.Contains("(PageAttendanceSystem)", r[4]);
            }
        }

        [Fact]
        public void ClockInAndOutByPinCardOrCamera()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // PIN 1111 ends at r[5] and the wrong 9999 at r[10]; user 1's card A1B2C3D4 asks
                // about the running job at r[11] and stops at r[12]; the typed card at r[13] finds
                // no kind picked; the camera page is r[15], its start r[17], and the unknown scan
                // r[18].
                string[] r = PhoneRun.Run(Kiosk(s), Steps(Pin("1111"), Pin("9999"), "nfc A1B2C3D4", "answer Áno, ukončiť",
                    "keys B2C3D4E5", "tap Lekár", "tap FrmReadBarcode", "camera B2C3D4E5", "wait 1", "scan NEZNAMA")); // the camera page answers after 0.5 s
                Assert.Contains("Label[LblStateTitle] \"Ján Správca\"\nLabel[LblStateDesc] \"Príchod do práce - ŠTART\"", r[5]);
                Assert.Contains("Label[LblStateTitle] \"STOP\"\nLabel[LblStateDesc] \"Chybný PIN!\"", r[10]);
                Assert.Contains("!! Spustené výkony: 1: Chcete spolu s dochádzkou ukončiť všetky spustené výkony?", r[11]);
                Assert.Contains("Label[LblStateTitle] \"Ján Správca\"\nLabel[LblStateDesc] \"STOP\"", r[12]);
                Assert.Empty(Running(s, 1)); // the attendance and the job's work performance
                // The stopped record with id_job 0 is the attendance itself, of kind 2, the
                // arrival kind the PIN started.
                Assert.Contains(s.Store.WorkPerformances, w => w.id_user == 1 && w.id_job == 0 && w.id_kind == 2 && w.stop > w.start);
                Assert.Contains("Label[LblStateDesc] \"Najskôr vyberte druh výkonu!\"", r[13]);
                Assert.Contains("(ZXingBarcodePage)", r[15]);
                Assert.Contains("Label[LblStateTitle] \"Peter Skladník\"\nLabel[LblStateDesc] \"Lekár - ŠTART\"", r[17]);
                // Card B2C3D4E5 belongs to user 2, and "Lekár", tapped before the camera opened,
                // is kind 3.
                Assert.Equal(3, Running(s, 2).Single(w => w.id_job == 0).id_kind);
                Assert.Contains("Label[LblStateTitle] \"STOP\"\nLabel[LblStateDesc] \"Neznáme ID!\"", r[18]);
            }
        }

        [Fact]
        public void ActivityStripShowsWhoIsInAndRefreshesEvery30Seconds()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // The extra toggle turns on the activity strip shown under the attendance kinds.
                string home = Kiosk(s, "toggle SwAttendanceSystemShowActivity");
                // An empty store leaves the strip empty at r[0] and leaves the callback only the
                // record this run creates.
                lock (s.Store) s.Store.WorkPerformances.Clear();
                // Peter clocks out at another terminal a moment after clocking in here.
                string[] r = PhoneRun.Run(home, 5, () =>
                {
                    // Stopping the record after the PIN has started it leaves r[5] still showing
                    // user 2 in the strip, so only the refresh during the 31-second wait can
                    // remove the entry by r[6].
                    lock (s.Store) s.Store.WorkPerformances.ForEach(w => w.stop = DateTime.Now);
                }, Steps(Pin("2222"), "wait 31"));
                Assert.Contains("Label \"Služobná cesta\"\nFrame[FrmReadBarcode]", r[0]);
                Assert.Contains("Label \"Služobná cesta\"\nLabel \"SKP 00:00\"\nFrame[FrmReadBarcode]", r[5]);
                Assert.Contains("Label \"Služobná cesta\"\nFrame[FrmReadBarcode]", r[6]);
            }
        }

        [Fact]
        public void MyRecordsAfterCardOrPin()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Card B2C3D4E5 is user 2's, who has nothing running, so r[3] reports no records;
                // PIN 1111 (steps 5–9) is user 1's, whose running job record is listed at r[9] and
                // survives the pull at r[10].
                string[] r = PhoneRun.Run(Kiosk(s), Steps("tap Aktívne výkony", "pull LvActivity", "nfc B2C3D4E5", "answer Ok", Pin("1111"), "pull LvActivity"));
                Assert.Contains("(PageAttendanceSystemActivity)", r[1]);
                Assert.Contains("Label[LblListState] \"Autorizujte sa\"\nListView[LvActivity] 0 rows\n", r[2]); // no spinner left running
                Assert.Contains("!! Aktivity: Neboli nájdené žiadne aktívne záznamy.", r[3]);
                Assert.Contains("ListView[LvActivity] 0 rows\n", r[4]);
                Assert.Contains("ListView[LvActivity] 1 rows\n  #0 Ján Správca | Z-2026-001 - Servis | 07:00 | 10.12.2026", r[9]);
                Assert.Contains("ListView[LvActivity] 1 rows\n", r[10]);
            }
        }

        [Fact]
        public void KindTapAsksForThePinAndTheDefaultKindComesBack()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // With the PIN-request action, tapping "Lekár" opens the PIN page, and four taps
                // of 2 start that kind for PIN 2222; the card then starts the default kind because
                // no kind was tapped before it.
                string[] r = PhoneRun.Run(Kiosk(s, "pick PckAttendanceSystemItemAction Vyžiadať PIN kód", "toggle SwAttendanceSystemHideButtonCamera",
                    "toggle SwAttendanceSystemAutoUseDefault"), "tap Lekár", "tap FrBtn2", "tap FrBtn2", "tap FrBtn2", "tap FrBtn2", "nfc A1B2C3D4");
                Assert.DoesNotContain("FrmReadBarcode", r[0]);
                Assert.Contains("Frame[FrmEntryPIN]", r[0]);
                Assert.Contains("(PageEntryPIN)", r[1]);
                Assert.Contains("Label[LblStateDesc] \"Lekár - ŠTART\"", r[5]);
                Assert.Contains("Label[LblStateTitle] \"Ján Správca\"\nLabel[LblStateDesc] \"Príchod do práce - ŠTART\"", r[6]);
                // Kind 2 is the default that came back for the card, not kind 3 picked for the
                // previous person.
                Assert.Equal(2, Running(s, 1).Single(w => w.id_job == 0).id_kind);
            }
        }

        [Fact]
        public void FailedLookupOfRunningRecordsStartsNothing()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string home = Kiosk(s);
                lock (s.Store)
                {
                    // A record already running for user 2, with no stop time.
                    s.Store.WorkPerformances.Add(new WorkPerformance { id = 50, id_user = 2, id_kind = 2, start = DateTime.Today });
                    // Fail maps an endpoint to the status the server answers with; here the lookup
                    // of running records gets 500.
                    s.Store.Fail["WorkPerformance/GetActiveList"] = 500;
                }
                string[] r = PhoneRun.Run(home, Pin("2222"));
                Assert.Contains("!! Neznáma chyba:", r[5]);
                Assert.DoesNotContain("ŠTART", r[5]);
                // Record 50 is still the only running one, so the PIN after the failed lookup
                // neither stopped it nor started another.
                Assert.Equal(50, Running(s, 2).Single().id);
            }
        }

        [Fact]
        public void StopRefusedByTheServerIsNotShownAsDone()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string home = Kiosk(s);
                // User 1 has a record running, so user 1's card leads to the question about
                // running work performances.
                lock (s.Store) s.Store.WorkPerformances.Add(new WorkPerformance { id = 50, id_user = 1, id_kind = 2, start = DateTime.Today });
                // While the phone asks about the running job, the attendance is stopped at another terminal.
                string[] r = PhoneRun.Run(home, 1, () =>
                {
                    // Once stop is set, the record no longer counts as running, so the stop sent
                    // with the answer reaches a server that has nothing running, and r[2] shows
                    // the error instead of STOP.
                    lock (s.Store) s.Store.WorkPerformances.Find(w => w.id == 50).stop = DateTime.Now;
                }, "nfc A1B2C3D4", "answer Áno, ukončiť");
                Assert.Contains("!! Spustené výkony: 1:", r[1]);
                Assert.Contains("!! Neznáma chyba:", r[2]);
                Assert.DoesNotContain("Label[LblStateDesc] \"STOP\"", r[2]);
            }
        }
    }
}
