// Stand-in for the company's Titan server: work-performance activity types, technological procedures (TLGP) of the
// jobs with their operations, devices, and the record of deleted rows the app's offline sync asks for.
using System;
using System.Collections.Generic;
using Api;

namespace Titan.Server
{
    // A job's technological procedure (its operations carry the realized flags).
    public class TlgpRow
    {
        public int IdJob { get; set; }
        public Class.Tlgp Tlgp { get; set; } = new Class.Tlgp();
    }

    // What only the server knows about an operation: the device (product) it works on and its target amounts.
    public class OperationRow
    {
        public int Id { get; set; }
        public int IdDevice { get; set; }
        public Class.Tlgp.OperationTarget Target { get; set; } = new Class.Tlgp.OperationTarget();
    }

    // A device with the time it last changed.
    public class DeviceRow
    {
        public Class.Device Device { get; set; } = new Class.Device();
        public DateTime Changed { get; set; }
    }

    // A deleted row: its type (1 job, 6 device), id and when it was deleted.
    public class DeletedRow
    {
        public int Type { get; set; }
        public int Id { get; set; }
        public DateTime Changed { get; set; }
    }

    public partial class Store
    {
        public List<Class.WorkPerformance.WorkPerformanceActivityType> WorkPerformanceActivityTypes { get; set; } = new List<Class.WorkPerformance.WorkPerformanceActivityType>();
        public List<TlgpRow> Tlgps { get; set; } = new List<TlgpRow>();
        public List<OperationRow> Operations { get; set; } = new List<OperationRow>();
        public List<DeviceRow> Devices { get; set; } = new List<DeviceRow>();
        public List<DeletedRow> Deleted { get; set; } = new List<DeletedRow>();
    }
}
