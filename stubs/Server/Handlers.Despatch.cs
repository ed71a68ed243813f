// Stand-in for the company's Titan server: despatch endpoints (packages received onto the expedition and despatched).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Api;

namespace Titan.Server
{
    public static partial class Handlers
    {
        static readonly Dictionary<string, Func<Call, object>> DespatchEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Despatch/GetList"] = c => Packages(c.Store, c.Bool(0)),
            ["Despatch/GetCustomFilter"] = c => Packages(c.Store, c.Bool(0)).Where(p => p.id_job > 0).GroupBy(p => p.id_job)
                .Select(g => new Class.Despatch.DespatchFilter { id_job = g.Key, job_number = g.First().job_number, value = g.First().job }).ToList(),
            ["Despatch/GetDeliveredQuantity"] = c => Delivered(c.Store, c.Store.Packages.Find(p => p.id == c.Int(0)) ?? throw Status(HttpStatusCode.NotFound)),
        };

        // The lines of saved documents of one type that name the package.
        static IEnumerable<Tuple<Class.Income, Class.Income.IncomeItem>> PackageLines(Store s, Class.Despatch package, int type)
        {
            return s.Incomes.Where(i => i.type == type).SelectMany(i => i.items.Where(t => t.id_delivery_place == package.id).Select(t => Tuple.Create(i, t)));
        }

        static decimal Delivered(Store s, Class.Despatch package)
        {
            return PackageLines(s, package, 1).Sum(l => l.Item2.quantity);
        }

        // GetList(income): the packages waiting to be received (true), or received and not yet despatched (false),
        // each under its job or the job of the last receipt that took it in.
        static List<Class.Despatch> Packages(Store s, bool income)
        {
            return s.Packages.Where(p => !p.finished).Select(p =>
            {
                Class.Income receipt = p.id_job > 0 ? null : PackageLines(s, p, 0).Select(l => l.Item1).LastOrDefault();
                return receipt == null ? p : new Class.Despatch { id = p.id, date = p.date, id_company = p.id_company, company = p.company, id_product = p.id_product,
                    product = p.product, quantity = p.quantity, id_job = receipt.id_job, job = receipt.job, job_number = receipt.job_number };
            }).Where(p => income ? p.id_job == 0 : p.id_job > 0 && Delivered(s, p) == 0).OrderBy(p => p.id).ToList();
        }
    }
}
