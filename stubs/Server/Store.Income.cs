// Stand-in for the company's Titan server: its products, stock balances and documents (príjemky, výdajky, dodacie listy).
using System.Collections.Generic;
using System.Linq;
using Api;

namespace Titan.Server
{
    // What one stock held of one product before the documents in the store.
    public class Balance
    {
        public int IdProduct { get; set; }
        public int IdStock { get; set; }
        public decimal Quantity { get; set; }
    }

    public partial class Store
    {
        public List<Class.Product> Products { get; set; } = new List<Class.Product>();
        public List<Balance> Balances { get; set; } = new List<Balance>();
        public List<Class.Income> Incomes { get; set; } = new List<Class.Income>();

        // Run-time state: the e-mails sent, as "address: document number".
        public List<string> Mails { get; } = new List<string>();

        // The stock a document moves: its own, or the first one.
        public int StockOf(Class.Income income)
        {
            return income.id_stock > 0 ? income.id_stock : Stocks.Select(s => s.id).FirstOrDefault();
        }

        // The quantity in stock: the opening balance, plus receipts, minus issue slips and delivery notes (drafts too).
        public decimal StockBalance(int product, int stock)
        {
            return Balances.Where(b => b.IdProduct == product && b.IdStock == stock).Sum(b => b.Quantity)
                + Incomes.Where(i => StockOf(i) == stock).SelectMany(i => i.items.Where(t => t.id_product == product)
                .Select(t => i.type == 0 ? t.quantity : -t.quantity)).Sum();
        }
    }
}
