// Stand-in for the company's Titan server: work-performance endpoints, the jobs' technological procedures (TLGP) and
// operations, devices, and the changed/deleted lists the app's offline sync pulls.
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
        static readonly Dictionary<string, Func<Call, object>> WorkPerformanceEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["WorkPerformance/Get"] = c => c.Store.WorkPerformances.Find(w => w.id == c.Int(0)) ?? throw Status(HttpStatusCode.NotFound),
            ["WorkPerformance/GetList"] = GetWorkPerformanceList,
            ["WorkPerformance/GetActiveListByDeliveryPlace"] = GetActiveListByDeliveryPlace,
            ["WorkPerformance/GetActivityTypeList"] = c => c.Store.WorkPerformanceActivityTypes,
            ["WorkPerformance/Create"] = CreateWorkPerformance,
            ["WorkPerformance/Stop"] = c => StopWorkPerformances(c, new List<int> { c.Int(1) }, c.Int(0)),
            ["WorkPerformance/StopAll"] = c => StopWorkPerformances(c, WpBody<List<int>>(c), 0),
            ["WorkPerformance/UpdateGps"] = UpdateGps,
            ["Tlgp/GetList"] = c => c.Store.Tlgps.Where(t => t.IdJob == c.Int(0)).Select(t => t.Tlgp).ToList(),
            ["Tlgp/GetOperationTarget"] = c => OperationOf(c.Store, c.Int(1), c.Int(0)).Item2.Target,
            ["Tlgp/OperationRealized"] = c => OperationOf(c.Store, c.Int(0), 0).Item1.realized,
            ["Tlgp/OperationRealize"] = RealizeOperation,
            ["Job/GetByTlgpOperation"] = c => c.Store.FindJob(OperationOf(c.Store, c.Int(0), 0).Item3) ?? throw Status(HttpStatusCode.NotFound),
            ["Job/GetChanged"] = GetJobChanged,
            ["Product/GetByTlgpOperation"] = GetProductByTlgpOperation,
            ["Device/GetChanged"] = GetDeviceChanged,
            ["Generally/GetDeletedChanged"] = GetDeletedChanged,
        };

        static T WpBody<T>(Call c) where T : class
        {
            return Serializer.Deserialize(c.Body ?? string.Empty, typeof(T)) as T ?? throw Status(HttpStatusCode.BadRequest);
        }

        static DateTime WpDate(Call c, int i)
        {
            if (!DateTime.TryParseExact(c.Text(i), "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value)) throw Status(HttpStatusCode.BadRequest);
            return value;
        }

        static Class.State WpDone(int id)
        {
            return new Class.State { success = true, result = id.ToString(CultureInfo.InvariantCulture) };
        }

        // An operation (by id; with id_job > 0 only in that job's procedures), its server-side row and its job; 404 if unknown.
        static Tuple<Class.Tlgp.Operation, OperationRow, int> OperationOf(Store s, int id, int job)
        {
            TlgpRow tlgp = s.Tlgps.Find(t => (job == 0 || t.IdJob == job) && t.Tlgp.operations.Any(o => o.id == id)) ?? throw Status(HttpStatusCode.NotFound);
            return Tuple.Create(tlgp.Tlgp.operations.Find(o => o.id == id), s.Operations.Find(o => o.Id == id) ?? new OperationRow { Id = id }, tlgp.IdJob);
        }

        // GetList(from, to, id_user, id_job): the user's work performances started in the days from..to (of the job when
        // id_job > 0), newest first, with the hours worked (until now for a running one).
        static object GetWorkPerformanceList(Call c)
        {
            DateTime from = WpDate(c, 0).Date, to = WpDate(c, 1).Date.AddDays(1);
            int user = c.Int(2), job = c.Int(3);
            List<Class.WorkPerformance> list = c.Store.WorkPerformances.Where(w => w.id_user == user && (job == 0 || w.id_job == job) && w.start >= from && w.start < to)
                .OrderByDescending(w => w.start).Take(ListMax).ToList();
            list.ForEach(w => w.totalhours = Math.Round((decimal)((w.stop == DateTime.MinValue ? DateTime.Now : w.stop) - w.start).TotalHours, 2));
            return list;
        }

        // GetActiveListByDeliveryPlace(id_user, id_operation, id_delivery_place): ids of the user's running work performances there.
        static object GetActiveListByDeliveryPlace(Call c)
        {
            int user = c.Int(0), operation = c.Int(1), place = c.Int(2);
            return c.Store.WorkPerformances.Where(w => w.id_user == user && w.id_operation == operation && w.id_place_of_delivery == place && w.stop == DateTime.MinValue)
                .Select(w => w.id).ToList();
        }

        // Create(work performance): a new one for a known user and kind (id 0; starting now when no start is given), or the
        // changes to an existing one (id > 0). Marking the operation realized realizes it. The result is the id.
        static object CreateWorkPerformance(Call c)
        {
            Store s = c.Store;
            Class.WorkPerformance sent = WpBody<Class.WorkPerformance>(c);
            if (s.FindPerson(sent.id_user) == null || sent.id_kind == 0 || (sent.id_job > 0 && s.FindJob(sent.id_job) == null)) throw Status(HttpStatusCode.BadRequest);
            int index = s.WorkPerformances.FindIndex(w => w.id == sent.id);
            if (sent.id != 0 && index < 0) throw Status(HttpStatusCode.NotFound);
            if (sent.id == 0) sent.id = s.WorkPerformances.Select(w => w.id).DefaultIfEmpty().Max() + 1;
            if (sent.start == DateTime.MinValue) sent.start = index < 0 ? DateTime.Now : s.WorkPerformances[index].start;
            if (index < 0) s.WorkPerformances.Add(sent);
            else s.WorkPerformances[index] = sent;
            if (sent.operationrealized && sent.id_operation > 0) OperationOf(s, sent.id_operation, 0).Item1.realized = true;
            return WpDone(sent.id);
        }

        // Stop(id_user, id) and StopAll(ids): stops the running ones (of that user when id_user > 0); 404 for an unknown id.
        static object StopWorkPerformances(Call c, List<int> ids, int user)
        {
            List<Class.WorkPerformance> list = ids.Select(id => c.Store.WorkPerformances.Find(w => w.id == id && (user == 0 || w.id_user == user)) ?? throw Status(HttpStatusCode.NotFound)).ToList();
            bool running = list.All(w => w.stop == DateTime.MinValue);
            list.Where(w => w.stop == DateTime.MinValue).ToList().ForEach(w => w.stop = DateTime.Now);
            return new Class.State { success = running, result = string.Join(",", ids) };
        }

        // UpdateGps(id, "lat;lon[!]"): the position where it started.
        static object UpdateGps(Call c)
        {
            Class.WorkPerformance wp = c.Store.WorkPerformances.Find(w => w.id == c.Int(0)) ?? throw Status(HttpStatusCode.NotFound);
            wp.gps = c.Text(1) ?? string.Empty;
            return WpDone(wp.id);
        }

        static object RealizeOperation(Call c)
        {
            Class.Tlgp.Operation operation = OperationOf(c.Store, c.Int(0), 0).Item1;
            operation.realized = true;
            return WpDone(operation.id);
        }

        // Product/GetByTlgpOperation(id): the device the operation works on, as a product.
        static object GetProductByTlgpOperation(Call c)
        {
            return DeviceProduct(c, OperationOf(c.Store, c.Int(0), 0).Item2.IdDevice);
        }

        // A device as the product it is (also Product/GetByID of a device's id).
        static Class.Product DeviceProduct(Call c, int device)
        {
            Class.Device d = c.Store.Devices.Find(r => r.Device.id == device)?.Device ?? throw Status(HttpStatusCode.NotFound);
            return new Class.Product { id = d.id, name = d.name, code = d.code, ean = d.ean };
        }

        // Job/GetChanged(count, since): up to count jobs dated after since, oldest first; changed = the last one's date.
        static object GetJobChanged(Call c)
        {
            DateTime since = WpDate(c, 1);
            List<Class.Job> items = c.Store.Jobs.Select(r => r.Job).Where(j => j.date > since).OrderBy(j => j.date).Take(c.Int(0)).ToList();
            return new Class.Job.JobChanged { items = items, changed = items.Count > 0 ? items.Last().date : since };
        }

        // Device/GetChanged(count, since): up to count devices changed after since, oldest first.
        static object GetDeviceChanged(Call c)
        {
            DateTime since = WpDate(c, 1);
            List<DeviceRow> rows = c.Store.Devices.Where(d => d.Changed > since).OrderBy(d => d.Changed).Take(c.Int(0)).ToList();
            return new Class.Device.DeviceChanged { items = rows.Select(d => d.Device).ToList(), changed = rows.Count > 0 ? rows.Last().Changed : since };
        }

        // Generally/GetDeletedChanged(type, since): ids of the rows of that type deleted after since.
        static object GetDeletedChanged(Call c)
        {
            int type = c.Int(0);
            DateTime since = WpDate(c, 1);
            List<DeletedRow> rows = c.Store.Deleted.Where(d => d.Type == type && d.Changed > since).ToList();
            return new Class.DeletedChanged { items = rows.Select(d => d.Id).ToList(), changed = rows.Select(d => d.Changed).DefaultIfEmpty(since).Max() };
        }
    }
}
