// Stand-in for the company's Titan server: product endpoints (stock per place and lot, places) and the place and task finders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Api;

namespace Titan.Server
{
    public static partial class Handlers
    {
        static readonly Dictionary<string, Func<Call, object>> ProductEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Stock/GetProductDivisionList"] = c => DivisionsOf(c.Store, IncomeProduct(c, p => p.id == c.Int(0)).id, 0),
            ["Stock/GetPlaceDivisionList"] = c => DivisionsOf(c.Store, 0, (c.Store.Places.Find(p => p.Id == c.Int(0)) ?? throw Status(HttpStatusCode.NotFound)).Id),
            ["Finder/Place"] = c => c.Store.Places.Where(p => Has(p.Code + " " + p.Name, c.Text(0)))
                .Select(p => new Class.Finder { id = p.Id, name = PlaceName(p), note = c.Store.Stocks.Find(s => s.id == p.IdStock)?.name ?? string.Empty }).ToList(),
            ["Finder/Task"] = c => c.Store.Tasks.Where(t => !t.Realized && Has(t.Task.name + " " + t.Task.number_job + " " + t.Task.name_job, c.Text(0)))
                .Select(t => new Class.Finder { id = t.Task.id, name = t.Task.name, note = t.Task.number_job + " - " + t.Task.name_job }).ToList(),
        };

        static string PlaceName(Place p)
        {
            return p.Code + " - " + p.Name;
        }

        // The lots still holding something, of one product (its places) or at one place (its products).
        static List<Class.Stock.Division> DivisionsOf(Store s, int product, int place)
        {
            return s.Divisions.Where(d => (product == 0 || d.IdProduct == product) && (place == 0 || d.IdPlace == place) && d.QuantityInput > d.QuantityOutput)
                .Select(d => new Class.Stock.Division
                {
                    id = d.Id, ean = d.Ean ?? string.Empty, code = s.Products.Find(p => p.id == d.IdProduct)?.code ?? string.Empty,
                    name = s.Products.Find(p => p.id == d.IdProduct)?.name ?? string.Empty, quantity_input = d.QuantityInput, quantity_output = d.QuantityOutput,
                    warranty = d.Warranty, note = d.Note ?? string.Empty, place = s.Places.Find(x => x.Id == d.IdPlace) is Place at ? PlaceName(at) : string.Empty
                }).ToList();
        }
    }
}
