/*
 * Runs the phone app against a TitanServer that is started for each test and disposed by using.
 * The tests check both the screens from PhoneRun and the server's Store, which they also set to
 * change the server's replies: ban length, app version and a failing status per endpoint. Account
 * puts the account setup steps for the server's BaseUrl before the given ones. Those take seven
 * screens, so the third given step, the first login tap, lands at r[10].
 */
extern alias server;
using System.Collections.Generic;
using System.IO;
using server::Titan.Server;
using Xunit;

namespace Titan.Tests
{
    // Issue 3: logging in, out and back in against the server stand-in.
    public class LoginTests
    {
        static string[] Account(TitanServer s, params string[] then)
        {
            return PhoneRun.Account(s.BaseUrl, then);
        }

        static readonly string[] Admin = { "type TxUsername spravca", "type TxPassword Spravca123", "tap BtnLogin" };

        [Fact]
        public void LogsInWithNameAndPassword()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string home = PhoneRun.NewHome();
                string[] r = PhoneRun.Run(home, Account(s, "type TxUsername spravca", "type TxPassword zle", "tap BtnLogin", "answer Ok",
                    "type TxPassword Spravca123", "tap BtnLogin"));
                Assert.Contains("!! Nesprávne údaje: Nesprávne údaje!", r[10]);
                Assert.Contains("== Ján Správca (PageHome) ==", r[13]);
                Assert.True(File.Exists(Path.Combine(home, "AppTitanSQLite1.db3")));
            }
        }

        [Fact]
        public void RepeatedFailuresBanTheLoginForAWhile()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Two seconds is short enough for the wait 2 step to outlast the ban.
                s.Store.BanSeconds = 2;
                // The fourth try, step 12 at r[19], is refused even with the right password and
                // shows 1 or 2 seconds left, depending on timing. After the wait, step 16 at r[23]
                // logs in.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Account(s, "type TxUsername spravca",
                    "type TxPassword zle", "tap BtnLogin", "answer Ok", "type TxPassword zle", "tap BtnLogin", "answer Ok",
                    "type TxPassword zle", "tap BtnLogin", "answer Ok", "type TxPassword Spravca123", "tap BtnLogin", "answer Ok",
                    "wait 2", "type TxPassword Spravca123", "tap BtnLogin"));
                Assert.Matches("Prihlasovanie je zablokované na [12] sekúnd!", r[19]);
                Assert.Contains("(PageHome)", r[23]);
            }
        }

        [Fact]
        public void AutologinFollowsTheSwitchAndEndsWithLogout()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string home = PhoneRun.NewHome();
                // The switch is on by default, so a start on the same home with no steps opens
                // straight on PageHome.
                PhoneRun.Run(home, Account(s, Admin));
                Assert.Contains("(PageHome)", PhoneRun.Run(home)[0]);

                int sessions = s.Store.Sessions.Count;
                // Logout is a menu row with a confirm prompt, and screen 3 is already the login
                // page.
                string[] r = PhoneRun.Run(home, "menu", "row ListViewMenu Odhlásiť", "answer Áno, odhlásiť");
                Assert.Contains("Naozaj sa chcete odhlásiť?", r[2]);
                Assert.Contains("(MainPageLogin)", r[3]);
                Assert.Equal(sessions, s.Store.Sessions.Count); // the autologin's session ended with the logout
                Assert.Empty(s.Store.AutoSessions);
                // The next start stays on the login page yet keeps Firma selected.
                r = PhoneRun.Run(home);
                Assert.Contains("(MainPageLogin)", r[0]);
                Assert.Contains("Picker[PckCID] \"Firma\"", r[0]);

                string other = PhoneRun.NewHome();
                // Turning the switch off before logging in means the next start on that home stays
                // at the login page.
                PhoneRun.Run(other, Account(s, "toggle SwAutologin", "type TxUsername spravca", "type TxPassword Spravca123", "tap BtnLogin"));
                Assert.Contains("(MainPageLogin)", PhoneRun.Run(other)[0]);
            }
        }

        [Fact]
        public void CardLogsInItsOwner()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // An unknown card is refused like a wrong password at r[8]. After Ok, a known card
                // logs in its owner at r[10] without a name or password.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Account(s, "scan FFFF0000", "answer Ok", "scan B2C3D4E5"));
                Assert.Contains("!! Nesprávne údaje: Nesprávne údaje!", r[8]);
                Assert.Contains("== Peter Skladník (PageHome) ==", r[10]);
            }
        }

        [Fact]
        public void NewerServerVersionAsksForUpdate()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Account(s, Admin));
                Assert.DoesNotContain("Aktualizácia", r[10]);
                // Setting a newer Android version on the server makes the same login show an
                // update alert at r[10]. Answering Ok opens the store link at r[11].
                s.Store.AppVersionAndroid = "3.7.21";
                r = PhoneRun.Run(PhoneRun.NewHome(), Account(s, Admin));
                Assert.Contains("!! Aktualizácia 3.7.21", r[10]);
                r = PhoneRun.Run(PhoneRun.NewHome(), Account(s, "type TxUsername spravca", "type TxPassword Spravca123", "tap BtnLogin", "answer Ok"));
                Assert.Contains("market://details?id=sk.eldalin.TITAN", r[11]);
            }
        }
    
        [Fact]
        public void ServerErrorsAlertAndAreReported()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // Each status injected on Partner/UpdRFID maps to its own alert text. The six
                // steps turn autologin off, log in, read an NFC tag and confirm its assignment, so
                // r[13] is the answer to that request.
                Dictionary<int, string> alerts = new Dictionary<int, string> { { 400, "Nesprávna požiadavka!" }, { 403, "Prístup zamietnutý!" },
                    { 404, "Záznam nebol nájdený!" }, { 405, "Požadovaná metóda nie je povolená!" }, { 408, "Server neodpovedá!" },
                    { 500, "Pri komunikácii so serverom nastala neznáma chyba" } };
                foreach (KeyValuePair<int, string> alert in alerts)
                {
                    s.Store.Fail["Partner/UpdRFID"] = alert.Key;
                    string[] r = PhoneRun.Run(PhoneRun.NewHome(), Account(s, "toggle SwAutologin", "type TxUsername spravca", "type TxPassword Spravca123", "tap BtnLogin",
                        "nfc 0A0B0C0D", "answer Áno, priradiť"));
                    Assert.Contains(alert.Value, r[13]);
                }
                // The 500 is sent to the server's feedback, while no entry reports the 404 as
                // NotFound.
                Assert.Contains(s.Store.Feedback, f => f.Contains("InternalServerError"));
                Assert.DoesNotContain(s.Store.Feedback, f => f.Contains("NotFound: "));

                // A 401 both raises its alert and returns to the login page on the same screen.
                s.Store.Fail["Partner/UpdRFID"] = 401;
                string[] u = PhoneRun.Run(PhoneRun.NewHome(), Account(s, "toggle SwAutologin", "type TxUsername spravca", "type TxPassword Spravca123", "tap BtnLogin",
                    "nfc 0A0B0C0D", "answer Áno, priradiť"));
                Assert.Contains("Neoprávnený prístup!", u[13]);
                Assert.Contains("(MainPageLogin)", u[13]);
                int sessions = s.Store.Sessions.Count;
                // Here autologin is left on and the 401 is still set. The same request ends on
                // PageHome with no alert, and the server gains two sessions over the run.
                u = PhoneRun.Run(PhoneRun.NewHome(), Account(s, "type TxUsername spravca", "type TxPassword Spravca123", "tap BtnLogin",
                    "nfc 0A0B0C0D", "answer Áno, priradiť"));
                Assert.Contains("(PageHome)", u[12]);
                Assert.DoesNotContain("!!", u[12]);
                Assert.Equal(sessions + 2, s.Store.Sessions.Count);
            }
        }
    }
}
