// Stand-in for the company's Titan server: the packages (delivery places) of the expedition.
using System.Collections.Generic;
using Api;

namespace Titan.Server
{
    public partial class Store
    {
        // A package with id_job 0 waits to be received onto the expedition; a receipt (type 0) whose line names it
        // (id_delivery_place) puts it under the receipt's job, and an issue slip (type 1) line despatches it.
        public List<Class.Despatch> Packages { get; set; } = new List<Class.Despatch>();
    }
}
