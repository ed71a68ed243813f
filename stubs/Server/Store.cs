// Stand-in for the company's Titan server: its database, held in memory and loaded from data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Api;

namespace Titan.Server
{
    // The tenant: CID is the company's IČO, Id goes to the app as Login.auth_id.
    public class Company
    {
        public string Cid { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }

    // A partner (employee or customer) with what only the server knows about it.
    public class Person
    {
        public Class.Partner Partner { get; set; } = new Class.Partner();
        public string Login { get; set; }
        public string Password { get; set; }
        public string Pin { get; set; }
        public bool Employee { get; set; }
        public decimal Rabat { get; set; }
    }

    // Wrong logins in a row for one CID, and the end of its ban.
    public class Ban
    {
        public int Failures { get; set; }
        public DateTime Until { get; set; }
    }

    public partial class Store
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        public Company Company { get; set; } = new Company();
        public string AppVersionAndroid { get; set; } = string.Empty;
        public int BanAttempts { get; set; } = 3;
        public int BanSeconds { get; set; } = 60;
        public List<Person> Persons { get; set; } = new List<Person>();
        public List<Class.Stock> Stocks { get; set; } = new List<Class.Stock>();
        public List<Class.WorkPerformance> WorkPerformances { get; set; } = new List<Class.WorkPerformance>();

        // Run-time state, not in data.json.
        public List<string> Feedback { get; } = new List<string>();
        public Dictionary<string, Class.ServiceHeader> Sessions { get; } = new Dictionary<string, Class.ServiceHeader>();
        public Dictionary<string, Class.ServiceHeader> AutoSessions { get; } = new Dictionary<string, Class.ServiceHeader>();
        public Dictionary<string, Ban> Bans { get; } = new Dictionary<string, Ban>();
        // The CID each caller's address last tried to log in to (AuthorizeBanTime has no arguments).
        public Dictionary<string, string> LastCid { get; } = new Dictionary<string, string>();
        // "Class/Method" -> the HTTP status that call answers instead (a test's way to make the server fail); 0 drops the connection.
        public Dictionary<string, int> Fail { get; } = new Dictionary<string, int>();

        public static string DefaultPath { get { return Path.Combine(AppContext.BaseDirectory, "data.json"); } }

        public static Store Load(string path = null)
        {
            return JsonSerializer.Deserialize<Store>(File.ReadAllText(path ?? DefaultPath), Options);
        }

        public Person FindPerson(int id)
        {
            return Persons.Find(p => p.Partner.id == id);
        }

        public Ban BanOf(string cid)
        {
            if (!Bans.TryGetValue(cid, out Ban ban))
            {
                Bans[cid] = ban = new Ban();
            }
            return ban;
        }

        public string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
