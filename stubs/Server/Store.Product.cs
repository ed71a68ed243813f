// Stand-in for the company's Titan server: storage places (umiestnenia) and what lies where (lots with EAN and warranty).
using System;
using System.Collections.Generic;

namespace Titan.Server
{
    // A storage place in a stock.
    public class Place
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int IdStock { get; set; }
    }

    // A lot of a product at a place: its EAN, the quantities put there and taken away, its warranty.
    public class DivisionRow
    {
        public int Id { get; set; }
        public int IdProduct { get; set; }
        public int IdPlace { get; set; }
        public string Ean { get; set; }
        public decimal QuantityInput { get; set; }
        public decimal QuantityOutput { get; set; }
        public DateTime Warranty { get; set; }
        public string Note { get; set; }
    }

    public partial class Store
    {
        public List<Place> Places { get; set; } = new List<Place>();
        public List<DivisionRow> Divisions { get; set; } = new List<DivisionRow>();
    }
}
