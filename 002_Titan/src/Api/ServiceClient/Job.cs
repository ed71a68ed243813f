/*
 * Calls the server's Job methods. Create sends the job as the JSON body; every other call uses
 * path segments. In GetList a null sNumber goes as "-" and an empty one as an empty segment, so
 * the two reach the server differently.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Job : ServiceClientBase, Class.Job.IJobClient
    {
        public Class.State Create(Class.Job iJob) { return Call<Class.State>("Create", iJob); }
        public Class.Job GetByID(int id) { return Call<Class.Job>("GetByID", null, id); }
        public Class.Job GetByTlgpOperation(int id) { return Call<Class.Job>("GetByTlgpOperation", null, id); }
        public Class.Job.JobChanged GetChanged(int iBatchCount, DateTime dChanged) { return Call<Class.Job.JobChanged>("GetChanged", null, iBatchCount, dChanged); }
        public List<Class.Job> GetList(DateTime dFrom, DateTime dTo, int iJobState, int iCompanyId, string sNumber) { return Call<List<Class.Job>>("GetList", null, dFrom, dTo, iJobState, iCompanyId, sNumber); }
    }
}
