// Stand-in for the company's Titan server: order, job, partner, attachment and job-finder endpoints.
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
        static readonly Dictionary<string, Func<Call, object>> OrderEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Order/Get"] = c => c.Store.Orders.Find(o => o.id == c.Int(0)) ?? throw Status(HttpStatusCode.NotFound),
            ["Order/GetList"] = GetOrderList,
            ["Job/GetByID"] = c => c.Store.FindJob(c.Int(0)) ?? throw Status(HttpStatusCode.NotFound),
            ["Job/GetList"] = GetJobList,
            ["Job/Create"] = CreateJob,
            ["Finder/Job"] = FindJob,
            ["Partner/GetByID"] = c => IncomeCustomer(c, c.Int(0)).Partner,
            ["Partner/Create"] = CreatePartner,
            ["Attachment/Create"] = CreateAttachment,
            ["Attachment/GetList"] = GetAttachmentList,
        };

        const int ListMax = 50;

        static DateTime Date(Call c, int i)
        {
            if (!DateTime.TryParseExact(c.Text(i), "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value)) throw Status(HttpStatusCode.BadRequest);
            return value;
        }

        static bool Has(string text, string part)
        {
            return String.IsNullOrEmpty(part) || (text ?? string.Empty).IndexOf(part, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        static T BodyOf<T>(Call c) where T : class
        {
            return Serializer.Deserialize(c.Body ?? string.Empty, typeof(T)) as T ?? throw Status(HttpStatusCode.BadRequest);
        }

        // GetList(type, from, to, id_job, id_company, number): the orders of that type dated in the days from..to, newest first.
        static object GetOrderList(Call c)
        {
            int type = c.Int(0), job = c.Int(3), company = c.Int(4);
            DateTime from = Date(c, 1).Date, to = Date(c, 2).Date.AddDays(1);
            string number = c.Text(5);
            return c.Store.Orders.Where(o => o.type == type && o.date >= from && o.date < to && (job == 0 || o.id_job == job)
                && (company == 0 || o.id_company == company) && Has(o.number, number)).OrderByDescending(o => o.date).Take(ListMax).ToList();
        }

        // GetList(from, to, state, id_company, number): the jobs created in the days from..to in that state (-1 any), newest first.
        static object GetJobList(Call c)
        {
            DateTime from = Date(c, 0).Date, to = Date(c, 1).Date.AddDays(1);
            int state = c.Int(2), company = c.Int(3);
            string number = c.Text(4);
            return c.Store.Jobs.Where(r => r.Job.date >= from && r.Job.date < to && (state == -1 || r.State == state)
                && (company == 0 || r.Job.partner.id == company) && (Has(r.Job.number_job, number) || Has(r.Job.number_demand, number)))
                .Select(r => r.Job).OrderByDescending(j => j.date).Take(ListMax).ToList();
        }

        // Create(job): a new demand (state 0, numbered D-<year>-<n>), or the changes to an existing job (id > 0).
        static object CreateJob(Call c)
        {
            Store s = c.Store;
            Class.Job sent = BodyOf<Class.Job>(c);
            Class.Job job = sent.id > 0 ? s.FindJob(sent.id) ?? throw Status(HttpStatusCode.NotFound) : null;
            if (String.IsNullOrEmpty(sent.name) || (sent.id_parent > 0 && s.FindJob(sent.id_parent) == null)) throw Status(HttpStatusCode.BadRequest);
            Class.Partner partner = sent.partner == null || sent.partner.id == 0 ? new Class.Partner() : s.FindPerson(sent.partner.id)?.Partner ?? throw Status(HttpStatusCode.NotFound);
            if (job == null)
            {
                int id = s.Jobs.Select(r => r.Job.id).DefaultIfEmpty().Max() + 1;
                job = new Class.Job { id = id, date = DateTime.Now, number_job = string.Empty, number_demand = "D-" + DateTime.Now.Year + "-" + id.ToString("000") };
                s.Jobs.Add(new JobRow { Job = job });
            }
            if (sent.id == 0) job.id_parent = sent.id_parent;
            job.name = sent.name;
            job.description = sent.description ?? string.Empty;
            job.date_production = sent.date_production;
            job.partner = new Class.Partner { id = partner.id, company = String.IsNullOrEmpty(partner.company) ? (partner.firstname + " " + partner.lastname).Trim() : partner.company };
            return new Class.State { success = true, result = job.id.ToString(CultureInfo.InvariantCulture) };
        }

        // Finder/Job(keyword): jobs whose number, name or customer contains the keyword.
        static object FindJob(Call c)
        {
            string keyword = c.Text(0);
            return c.Store.Jobs.Select(r => r.Job).Where(j => Has(j.number_job + " " + j.number_demand + " " + j.name + " " + j.partner.company, keyword))
                .Select(j => new Class.Finder { id = j.id, name = (String.IsNullOrEmpty(j.number_job) ? j.number_demand : j.number_job) + " - " + j.name, note = j.partner.company }).ToList();
        }

        // Create(partner): a new customer, company (needs a name) or person (needs a first or last name).
        static object CreatePartner(Call c)
        {
            Store s = c.Store;
            Class.Partner p = BodyOf<Class.Partner>(c);
            bool named = p.type == Class.Partner.PartnerType.Company ? !String.IsNullOrEmpty(p.company) : !String.IsNullOrEmpty(p.firstname) || !String.IsNullOrEmpty(p.lastname);
            if (!named) throw Status(HttpStatusCode.BadRequest);
            p.id = s.Persons.Select(x => x.Partner.id).DefaultIfEmpty().Max() + 1;
            p.roles = new Class.Partner.Roles();
            p.administrator = p.titanuser = false;
            s.Persons.Add(new Person { Partner = p, Employee = false });
            return new Class.State { success = true, result = p.id.ToString(CultureInfo.InvariantCulture) };
        }

        // Create(attachment): stores the file under a new name, which is the result.
        static object CreateAttachment(Call c)
        {
            Class.Attachment a = BodyOf<Class.Attachment>(c);
            if (a.id_parent <= 0 || a.filebytes == null || a.filebytes.Length == 0) throw Status(HttpStatusCode.BadRequest);
            if (a.filebytes.Length > c.Store.AttachmentMaxBytes) return new Class.State { success = false, result = "Súbor je príliš veľký." };
            a.id = c.Store.Attachments.Select(x => x.id).DefaultIfEmpty().Max() + 1;
            a.filename = a.id + "-" + a.filename_original;
            if (String.IsNullOrEmpty(a.name)) a.name = a.filename_original;
            c.Store.Attachments.Add(a);
            return new Class.State { success = true, result = a.filename };
        }

        // GetList(id_parent, type_parent): the parent's attachments in their order, without their bytes.
        static object GetAttachmentList(Call c)
        {
            int parent = c.Int(0), type = c.Int(1);
            return c.Store.Attachments.Where(a => a.id_parent == parent && a.type_parent == type).OrderBy(a => a.order)
                .Select(a => new Class.Attachment { id = a.id, id_parent = a.id_parent, type_parent = a.type_parent, type_attachment = a.type_attachment,
                    name = a.name, desc = a.desc, order = a.order, filename = a.filename, filename_original = a.filename_original }).ToList();
        }
    }
}
