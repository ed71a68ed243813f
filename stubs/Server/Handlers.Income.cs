// Stand-in for the company's Titan server: income endpoints (príjemky, výdajky, dodacie listy), products, stock balances, rabat.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Api;

namespace Titan.Server
{
    public static partial class Handlers
    {
        static readonly Dictionary<string, Func<Call, object>> IncomeEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Income/Get"] = c => FindIncome(c, c.Int(0)),
            ["Income/GetList"] = GetIncomeList,
            ["Income/CreateHead"] = c => BodyOf<Class.Income>(c) is Class.Income sent && sent.id == 0 && sent.number == IncomeDraft ? IncomeDone(SaveHead(c, sent).id) : ReplaceIncome(c), // a new draft: its lines follow by CreateItem
            ["Income/CreateItem"] = CreateIncomeItem,
            ["Income/Create"] = ReplaceIncome,
            ["Income/Rollback"] = ReplaceIncome,
            ["Income/Delete"] = c => IncomeDone(c.Store.Incomes.Remove(FindIncome(c, c.Int(0))) ? c.Int(0) : 0),
            ["Income/GetContactPersons"] = GetIncomeContactPersons,
            ["Income/SendViaEmail"] = SendIncomeViaEmail,
            ["Product/GetByID"] = c => c.Store.Products.Find(p => p.id == c.Int(0)) ?? DeviceProduct(c, c.Int(0)),
            ["Product/GetByCode"] = c => IncomeProduct(c, p => p.code == c.Text(0)),
            ["Product/GetByEan"] = c => IncomeProduct(c, p => !String.IsNullOrEmpty(p.ean) && p.ean == c.Text(0)),
            ["Product/Create"] = CreateIncomeProduct,
            ["Finder/Product"] = c => c.Store.Products.Where(p => Has(p.code + " " + p.ean + " " + p.name, c.Text(0)))
                .Select(p => new Class.Finder { id = p.id, name = p.name, note = p.code }).ToList(),
            ["Partner/GetRabat"] = c => IncomeCustomer(c, c.Int(0)).Rabat,
            ["Stock/GetBalanceList"] = c => c.Store.Stocks.Select(s => new Class.Stock { id = s.id, name = s.name, quantity = c.Store.StockBalance(IncomeProduct(c, p => p.id == c.Int(0)).id, s.id) }).ToList(),
            ["Stock/GetBalanceStock"] = c => c.Store.StockBalance(IncomeProduct(c, p => p.id == c.Int(0)).id, c.Int(1)),
        };

        // Kinds of movement (Income.kind) by their names, and the number prefix of each type.
        static readonly Dictionary<int, string> IncomeKindNames = new Dictionary<int, string> { [1] = "Tuzemsko", [2] = "Inventúra", [3] = "Tuzemsko", [4] = "Dodací list" };
        static readonly string[] IncomeNumberPrefix = { "PR", "VY", "DL" };
        const string IncomeDraft = "-";

        static Class.State IncomeDone(int id)
        {
            return new Class.State { success = id > 0, result = id.ToString(CultureInfo.InvariantCulture) };
        }

        static Class.Income FindIncome(Call c, int id)
        {
            return c.Store.Incomes.Find(i => i.id == id) ?? throw Status(HttpStatusCode.NotFound);
        }

        static Class.Product IncomeProduct(Call c, Predicate<Class.Product> match)
        {
            return c.Store.Products.Find(match) ?? throw Status(HttpStatusCode.NotFound);
        }

        static Person IncomeCustomer(Call c, int id)
        {
            return c.Store.Persons.Find(p => !p.Employee && p.Partner.id == id) ?? throw Status(HttpStatusCode.NotFound);
        }

        // GetList(type, from, to): the saved documents of that type dated in the days from..to, newest first.
        static object GetIncomeList(Call c)
        {
            int type = c.Int(0);
            DateTime from = Date(c, 1).Date, to = Date(c, 2).Date.AddDays(1);
            return c.Store.Incomes.Where(i => i.type == type && i.number != IncomeDraft && i.date >= from && i.date < to)
                .OrderByDescending(i => i.date).Take(ListMax).Select(i => IncomeHeadOf(i)).ToList();
        }

        static Class.Income IncomeHeadOf(Class.Income i)
        {
            return new Class.Income { id = i.id, type = i.type, kind = i.kind, kind_name = i.kind_name, date = i.date, number = i.number, id_stock = i.id_stock,
                id_company = i.id_company, id_job = i.id_job, company = i.company, job = i.job, job_number = i.job_number };
        }

        // CreateHead: a new document (id 0) or the head of an existing one; number "-" keeps it a draft, "" numbers it.
        static Class.Income SaveHead(Call c, Class.Income sent)
        {
            Store s = c.Store;
            Class.Income income = sent.id > 0 ? FindIncome(c, sent.id) : null;
            if (income == null)
            {
                if (sent.type < 0 || sent.type > 2) throw Status(HttpStatusCode.BadRequest);
                income = new Class.Income { id = s.Incomes.Select(i => i.id).DefaultIfEmpty().Max() + 1, type = sent.type, date = DateTime.Now, number = IncomeDraft };
                s.Incomes.Add(income);
            }
            if (sent.kind == 0) sent.kind = new[] { 1, 3, 4 }[income.type]; // no kind sent (despatch documents): the type's usual one
            if (!IncomeKindNames.ContainsKey(sent.kind) || (sent.id_stock > 0 && !s.Stocks.Exists(k => k.id == sent.id_stock))) throw Status(HttpStatusCode.BadRequest);
            Class.Partner partner = sent.id_company > 0 ? IncomeCustomer(c, sent.id_company).Partner : null;
            Class.Job job = sent.id_job > 0 ? s.FindJob(sent.id_job) ?? throw Status(HttpStatusCode.NotFound) : null;
            income.kind = sent.kind;
            income.kind_name = IncomeKindNames[sent.kind];
            income.id_stock = sent.id_stock;
            income.id_company = sent.id_company;
            income.company = !String.IsNullOrEmpty(sent.company) ? sent.company : partner?.company ?? string.Empty;
            income.id_job = sent.id_job;
            income.job = job == null ? string.Empty : sent.job;
            income.job_number = job == null ? string.Empty : String.IsNullOrEmpty(job.number_job) ? job.number_demand : job.number_job;
            if (income.number == IncomeDraft && sent.number != IncomeDraft)
            {
                if (partner == null) throw Status(HttpStatusCode.BadRequest);
                int n = s.Incomes.Count(i => i.type == income.type && i.number != IncomeDraft) + 1;
                income.number = IncomeNumberPrefix[income.type] + "-" + income.date.Year + "-" + n.ToString("000");
            }
            return income;
        }

        // One line (new when id is 0), checked against its product.
        static Class.Income.IncomeItem SaveItem(Call c, Class.Income income, Class.Income.IncomeItem sent)
        {
            Class.Product product = IncomeProduct(c, p => p.id == sent.id_product);
            if (sent.quantity < 0) throw Status(HttpStatusCode.BadRequest);
            Class.Income.IncomeItem item = sent.id > 0 ? income.items.Find(i => i.id == sent.id) ?? throw Status(HttpStatusCode.NotFound) : null;
            if (item == null)
            {
                item = new Class.Income.IncomeItem { id = c.Store.Incomes.SelectMany(i => i.items).Select(i => i.id).DefaultIfEmpty().Max() + 1, id_income = income.id };
                income.items.Add(item);
            }
            item.id_product = product.id;
            item.code = product.code;
            item.name = product.name;
            item.unit = product.unit;
            item.vat = sent.vat;
            item.quantity = sent.quantity;
            item.price = sent.price;
            item.price_sale = sent.price_sale;
            item.id_delivery_place = sent.id_delivery_place;
            return item;
        }

        // CreateItem(head with one line): the line's id.
        static object CreateIncomeItem(Call c)
        {
            Class.Income sent = BodyOf<Class.Income>(c);
            if (sent.items == null || sent.items.Count != 1) throw Status(HttpStatusCode.BadRequest);
            return IncomeDone(SaveItem(c, FindIncome(c, sent.id), sent.items[0]).id);
        }

        // CreateHead (but of a new draft) / Create / Rollback(document): head and lines as sent (lines not sent are removed).
        static object ReplaceIncome(Call c)
        {
            Class.Income sent = BodyOf<Class.Income>(c);
            if (sent.id < 0) throw Status(HttpStatusCode.BadRequest); // 0: a new document at once (despatch)
            Class.Income income = SaveHead(c, sent);
            List<Class.Income.IncomeItem> lines = sent.items ?? new List<Class.Income.IncomeItem>();
            income.items.RemoveAll(i => !lines.Exists(l => l.id == i.id));
            foreach (Class.Income.IncomeItem line in lines)
            {
                if (!income.items.Exists(i => i.id == line.id)) line.id = 0; // a line removed meanwhile comes back as a new one
                SaveItem(c, income, line);
            }
            return IncomeDone(income.id);
        }

        // The contact persons of the document's partner.
        static object GetIncomeContactPersons(Call c)
        {
            Class.Income income = FindIncome(c, c.Int(0));
            Person person = c.Store.Persons.Find(p => !p.Employee && p.Partner.id == income.id_company);
            if (person == null) return new List<Class.Income.IncomeContactPerson>();
            Class.Partner p = person.Partner;
            string name = (p.firstname + " " + p.lastname).Trim();
            return new List<Class.Income.IncomeContactPerson> { new Class.Income.IncomeContactPerson { id = p.id, name = name.Length > 0 ? name : p.company, email = p.email ?? string.Empty } };
        }

        // SendIncomeViaEmail(id): the document to its partner's e-mail, or "emptyemail" when the partner has none.
        static object SendIncomeViaEmail(Call c)
        {
            Class.Income income = FindIncome(c, c.Int(0));
            string email = c.Store.Persons.Find(p => !p.Employee && p.Partner.id == income.id_company)?.Partner.email;
            if (String.IsNullOrEmpty(email)) return new Class.State { success = false, result = "emptyemail" };
            c.Store.Mails.Add(email + ": " + income.number);
            return new Class.State { success = true, result = string.Empty };
        }

        // Create(product): a new product with a unique code (and EAN when given).
        static object CreateIncomeProduct(Call c)
        {
            Store s = c.Store;
            Class.Product p = BodyOf<Class.Product>(c);
            if (String.IsNullOrEmpty(p.code) || String.IsNullOrEmpty(p.name) || s.Products.Exists(x => x.code == p.code || (!String.IsNullOrEmpty(p.ean) && x.ean == p.ean))) throw Status(HttpStatusCode.BadRequest);
            p.id = s.Products.Select(x => x.id).DefaultIfEmpty().Max() + 1;
            s.Products.Add(p);
            return IncomeDone(p.id);
        }
    }
}
