// Stand-in for the company's Titan server: the work-performance kinds (druhy výkonu), attendance kinds among them.
using System.Collections.Generic;
using Api;

namespace Titan.Server
{
    public partial class Store
    {
        public List<Class.WorkPerformance.WorkPerformanceKind> WorkPerformanceKinds { get; set; } = new List<Class.WorkPerformance.WorkPerformanceKind>();
    }
}
