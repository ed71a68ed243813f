// Stand-in for the company's Titan server: the endpoints, one handler per "Class/Method", working on the Store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Api;

namespace Titan.Server
{
    public static partial class Handlers
    {
        // Classes callable without a login token (the rest answer 401 without one).
        public static readonly HashSet<string> Open = new HashSet<string> { "Login", "Public" };

        // Every endpoint: Core below, and each area's table (a static field "<Area>Endpoints" in Handlers.<Area>.cs).
        static Dictionary<string, Func<Call, object>> all;
        public static Dictionary<string, Func<Call, object>> All
        {
            get
            {
                if (all == null)
                {
                    Dictionary<string, Func<Call, object>> merged = new Dictionary<string, Func<Call, object>>(Core);
                    foreach (System.Reflection.FieldInfo f in typeof(Handlers).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                    {
                        if (f.Name.EndsWith("Endpoints") && f.GetValue(null) is Dictionary<string, Func<Call, object>> area)
                        {
                            foreach (KeyValuePair<string, Func<Call, object>> e in area) merged[e.Key] = e.Value;
                        }
                    }
                    all = merged;
                }
                return all;
            }
        }

        static readonly Dictionary<string, Func<Call, object>> Core = new Dictionary<string, Func<Call, object>>
        {
            ["Login/Authorize"] = Authorize,
            ["Login/AuthorizeAuto"] = AuthorizeAuto,
            ["Login/AuthorizeBanTime"] = AuthorizeBanTime,
            ["Login/Logout"] = Logout,
            ["Public/AppVersionAndroid"] = c => c.Store.AppVersionAndroid,
            ["Generally/Feedback"] = Feedback,
            ["Stock/GetList"] = c => c.Store.Stocks,
            ["Partner/GetRFIDList"] = GetRFIDList,
            ["WorkPerformance/GetActiveList"] = GetActiveList,
            ["Finder/Company"] = FindCompany,
        };

        static Class.ServiceException Status(HttpStatusCode code)
        {
            return new Class.ServiceException(code);
        }

        // Authorize(cid, user, password, rfid, auto): by name and password, or by card with both empty.
        static object Authorize(Call c)
        {
            Store s = c.Store;
            string cid = c.Text(0), user = c.Text(1) ?? string.Empty, password = c.Text(2) ?? string.Empty, rfid = c.Text(3) ?? string.Empty;
            bool auto = c.Bool(4);
            if (cid != s.Company.Cid) throw Status(HttpStatusCode.Forbidden);
            s.LastCid[c.Remote] = cid;
            Ban ban = s.BanOf(cid);
            if (ban.Until > DateTime.Now) throw Status(HttpStatusCode.MethodNotAllowed);

            Person person = s.Persons.Find(p => p.Partner.titanuser && (user.Length > 0
                ? String.Equals(p.Login, user, StringComparison.OrdinalIgnoreCase) && p.Password == password
                : password.Length == 0 && rfid.Length > 0 && p.Partner.rfid == rfid));
            if (person == null)
            {
                if (++ban.Failures >= s.BanAttempts)
                {
                    ban.Failures = 0;
                    ban.Until = DateTime.Now.AddSeconds(s.BanSeconds);
                }
                throw Status(HttpStatusCode.Forbidden);
            }
            ban.Failures = 0;
            return Session(s, person, auto ? s.NewToken() : string.Empty);
        }

        // AuthorizeAuto(cid, token_auto): a new session for the remembered login.
        static object AuthorizeAuto(Call c)
        {
            Store s = c.Store;
            string tokenAuto = c.Text(1) ?? string.Empty;
            if (c.Text(0) != s.Company.Cid || !s.AutoSessions.TryGetValue(tokenAuto, out Class.ServiceHeader header)) throw Status(HttpStatusCode.Unauthorized);
            Person person = s.FindPerson(header.id_user);
            if (person == null || !person.Partner.titanuser) throw Status(HttpStatusCode.Unauthorized);
            return Session(s, person, tokenAuto);
        }

        static Class.Login Session(Store s, Person person, string tokenAuto)
        {
            Class.ServiceHeader header = new Class.ServiceHeader { id_user = person.Partner.id, id_company = s.Company.Id, connection = s.Company.Cid };
            string token = s.NewToken();
            s.Sessions[token] = header;
            if (tokenAuto.Length > 0) s.AutoSessions[tokenAuto] = header;
            return new Class.Login { user = person.Partner, auth_token = token, auth_token_auto = tokenAuto, auth_cid = s.Company.Cid, auth_id = s.Company.Id };
        }

        // Seconds left of the ban on the CID this caller last tried to log in to.
        static object AuthorizeBanTime(Call c)
        {
            if (!c.Store.LastCid.TryGetValue(c.Remote, out string cid)) return 0;
            return Math.Max(0, (int)Math.Ceiling((c.Store.BanOf(cid).Until - DateTime.Now).TotalSeconds));
        }

        // Logout(token, token_auto): ends both.
        static object Logout(Call c)
        {
            bool ended = c.Store.Sessions.Remove(c.Text(0) ?? string.Empty);
            ended |= c.Store.AutoSessions.Remove(c.Text(1) ?? string.Empty);
            return new Class.State { success = ended, result = String.Empty };
        }

        static object Feedback(Call c)
        {
            string message = c.Text(0) ?? string.Empty;
            c.Store.Feedback.Add(message);
            Class.Partner user = c.Store.FindPerson(c.Header.id_user)?.Partner;
            Console.WriteLine("Feedback from " + user?.firstname + " " + user?.lastname + " (" + c.Header.id_user + "): " + message);
            return null;
        }

        // GetRFIDList(type): the card codes of the employees or of the customers.
        static object GetRFIDList(Call c)
        {
            bool employee = c.Enum<Class.Partner.FilterRFIDType>(0) == Class.Partner.FilterRFIDType.Employee;
            return c.Store.Persons.Where(p => p.Employee == employee && !String.IsNullOrEmpty(p.Partner.rfid)).Select(p => p.Partner.rfid).ToList();
        }

        // GetActiveList(id_user): the user's work performances still running (not stopped).
        static object GetActiveList(Call c)
        {
            int user = c.Int(0);
            return c.Store.WorkPerformances.Where(w => w.id_user == user && w.stop == DateTime.MinValue).ToList();
        }

        // Finder/Company(keyword): the partners (not employees) whose name, IČO or city contains the keyword.
        static object FindCompany(Call c)
        {
            string keyword = c.Text(0) ?? string.Empty;
            return c.Store.Persons.Where(p => !p.Employee).Select(p => p.Partner)
                .Select(p => new Class.Finder { id = p.id, name = String.IsNullOrEmpty(p.company) ? (p.firstname + " " + p.lastname).Trim() : p.company, note = (p.regid + " " + p.city).Trim() })
                .Where(f => (f.name + " " + f.note).IndexOf(keyword, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
        }
    }
}
