/*
 * Drives the phone app through PhoneRun scripts with no server. It checks the login form, the quit
 * prompt, account editing, the saved endpoint and login validation. Run returns the start screen
 * and then one screen per step, so s[i] follows step i. Running again on a home folder from
 * NewHome restarts the app on the data it stored.
 */
using Xunit;

namespace Titan.Tests
{
    // Issue 2: the app starts on the phone at the login page; accounts, settings and validation before any server.
    public class LoginPageTests
    {
        [Fact]
        public void StartsAtLoginAndBackAsksBeforeEnding()
        {
            string[] s = PhoneRun.Run(PhoneRun.NewHome(), "back", "answer Nie", "back", "answer Áno, ukončiť", "show");
            Assert.Contains("Entry[TxUsername] (Prihlasovacie meno...)", s[0]);
            Assert.Contains("Entry[TxPassword] (Prihlasovacie heslo...)", s[0]);
            Assert.Contains("Picker[PckCID]", s[0]);
            Assert.Contains("Switch[SwAutologin] on", s[0]);
            Assert.Contains("Button[BtnLogin] \"Prihlásiť\"", s[0]);
            Assert.Contains("Naozaj chcete ukončiť aplikáciu?", s[1]);
            // The "!!" prefix marks an open alert. Declining the prompt leaves none, and the app
            // stays on the login page.
            Assert.DoesNotContain("!!", s[2]);
            Assert.Equal(5, s.Length); // the app ended: the last "show" never ran
        }

        [Fact]
        public void AccountsAreCheckedSavedAndRemoved()
        {
            string home = PhoneRun.NewHome();
            // The empty form is refused at s[2]. The second account reuses the name Firma with a
            // different number, and that duplicate is refused at s[10].
            string[] s = PhoneRun.Run(home, "tap BtnCIDAdd", "tap BtnSave", "answer Ok", "type TxName Firma", "type TxCID 12345678", "tap BtnSave",
                "tap BtnCIDAdd", "type TxName Firma", "type TxCID 87654321", "tap BtnSave");
            Assert.Contains("Nový účet (licencia)", s[1]);
            Assert.Contains("Musíte vyplniť názov účtu!", s[2]);
            Assert.Contains("Picker[PckCID] \"Firma\"", s[6]);
            Assert.Contains("Účet s rovnakým názvom už v zozname existuje!", s[10]);

            // This second run on the same home still shows Firma, so the account was stored. After
            // removal, a third run keeps the picker empty.
            s = PhoneRun.Run(home, "tap BtnCIDRemove", "answer Áno, vymazať");
            Assert.Contains("Picker[PckCID] \"Firma\"", s[0]);
            Assert.Contains("Naozaj chcete vymazať položku zo zoznamu?", s[1]);
            Assert.Contains("Picker[PckCID] \"\"", s[2]);
            s = PhoneRun.Run(home);
            Assert.Contains("Picker[PckCID] \"\"", s[0]);
        }

        [Fact]
        public void EndpointIsKeptAcrossRestart()
        {
            string home = PhoneRun.NewHome();
            string[] s = PhoneRun.Run(home, "tap BtnSettings", "type TxEndpoint http://127.0.0.1:5999", "tap BtnSave");
            Assert.Contains("Entry[TxEndpoint]", s[1]);
            s = PhoneRun.Run(home, "tap BtnSettings");
            Assert.Contains("Entry[TxEndpoint] \"http://127.0.0.1:5999\"", s[1]);
        }

        [Fact]
        public void LoginChecksAccountNameAndPassword()
        {
            // Checks come in a fixed order: the missing account first, then the name at s[7], then
            // the password at s[10]. Each alert is dismissed with Ok before the next field is
            // filled.
            string[] s = PhoneRun.Run(PhoneRun.NewHome(), "tap BtnLogin", "answer Ok", "tap BtnCIDAdd", "type TxName Firma", "type TxCID 12345678", "tap BtnSave",
                "tap BtnLogin", "answer Ok", "type TxUsername spravca", "tap BtnLogin");
            Assert.Contains("Musíte vybrať licenčný kľúč!", s[1]);
            Assert.Contains("Musíte vyplniť prihlasovacie meno!", s[7]);
            Assert.Contains("Musíte vyplniť prihlasovacie heslo!", s[10]);
        }
    }
}
