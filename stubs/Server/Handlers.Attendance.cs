// Stand-in for the company's Titan server: attendance endpoints (employees by PIN or card, kinds, who is in).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Api;

namespace Titan.Server
{
    public static partial class Handlers
    {
        static readonly Dictionary<string, Func<Call, object>> AttendanceEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Partner/GetByPIN"] = c => c.Store.Persons.Find(p => p.Employee && !String.IsNullOrEmpty(p.Pin) && p.Pin == c.Text(0))?.Partner ?? throw Status(HttpStatusCode.NotFound),
            ["Partner/GetByRFID"] = c => c.Store.Persons.Find(p => !String.IsNullOrEmpty(p.Partner.rfid) && String.Equals(p.Partner.rfid, c.Text(0), StringComparison.OrdinalIgnoreCase))?.Partner ?? throw Status(HttpStatusCode.NotFound),
            ["WorkPerformance/GetKindList"] = c => c.Store.WorkPerformanceKinds,
            ["WorkPerformance/GetActivityList"] = GetActivityList,
        };

        // GetActivityList(id_user, active): the work performances of one user (0 = everybody), only the running ones
        // when active, oldest first, with the user's name, the job (name and number) or the kind.
        static object GetActivityList(Call c)
        {
            Store s = c.Store;
            int user = c.Int(0);
            bool active = c.Bool(1);
            return s.WorkPerformances.Where(w => (user == 0 || w.id_user == user) && (!active || w.stop == DateTime.MinValue)).OrderBy(w => w.start)
                .Select(w => new Class.WorkPerformance.WorkPerformanceActivity
                {
                    id_user = w.id_user, user = (s.FindPerson(w.id_user)?.Partner.firstname + " " + s.FindPerson(w.id_user)?.Partner.lastname).Trim(),
                    job = s.FindJob(w.id_job)?.name ?? string.Empty, job_number = s.FindJob(w.id_job)?.number_job ?? string.Empty,
                    kind = s.WorkPerformanceKinds.Find(k => k.id == w.id_kind)?.name ?? string.Empty, start = w.start, stop = w.stop
                }).ToList();
        }
    }
}
