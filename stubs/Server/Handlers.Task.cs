// Stand-in for the company's Titan server: task and constant endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Api;

namespace Titan.Server
{
    public static partial class Handlers
    {
        static readonly Dictionary<string, Func<Call, object>> TaskEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Task/GetByID"] = c => c.Store.Tasks.Find(t => t.Task.id == c.Int(0))?.Task ?? throw Status(HttpStatusCode.NotFound),
            ["Task/GetList"] = GetTaskList,
            ["Task/Realize"] = RealizeTask,
            ["Constant/GetList"] = GetConstantList,
        };

        // GetList(id_user, realized): the user's tasks, realized or open, oldest first.
        static object GetTaskList(Call c)
        {
            int user = c.Int(0);
            bool realized = c.Bool(1);
            return c.Store.Tasks.Where(t => t.IdUser == user && t.Realized == realized).Select(t => t.Task).OrderBy(t => t.date).Take(ListMax).ToList();
        }

        // Realize(id, note): marks an open task realized and records it as the caller's finished work performance,
        // whose id is the result (the app attaches the files to it, parent type 7).
        static object RealizeTask(Call c)
        {
            Store s = c.Store;
            TaskRow row = s.Tasks.Find(t => t.Task.id == c.Int(0)) ?? throw Status(HttpStatusCode.NotFound);
            if (row.Realized) throw Status(HttpStatusCode.Conflict);
            row.Realized = true;
            row.Note = c.Text(1) ?? string.Empty;
            Class.WorkPerformance wp = new Class.WorkPerformance
            {
                id = s.WorkPerformances.Select(w => w.id).DefaultIfEmpty().Max() + 1, id_user = c.Header.id_user, id_kind = 1, id_job = row.Task.id_job,
                id_task = row.Task.id, job = row.Task.name_job, task = row.Task.name, note = row.Note, start = DateTime.Now, stop = DateTime.Now
            };
            s.WorkPerformances.Add(wp);
            return new Class.State { success = true, result = wp.id.ToString() };
        }

        // GetList(ids in the body): the constants asked for that exist.
        static object GetConstantList(Call c)
        {
            int[] ids = Serializer.Deserialize(c.Body ?? string.Empty, typeof(int[])) as int[] ?? throw Status(HttpStatusCode.BadRequest);
            return c.Store.Constants.Where(k => ids.Contains(k.id)).ToList();
        }
    }
}
