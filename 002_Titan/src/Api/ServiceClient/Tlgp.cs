/*
 * Calls the server's Tlgp methods. GetList and GetOperationTarget take the job id.
 * OperationRealized deserializes a Boolean from the reply JSON, and OperationRealize posts the id
 * with no body.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Tlgp : ServiceClientBase, Class.Tlgp.ITlgpClient
    {
        public List<Class.Tlgp> GetList(int id_job) { return Call<List<Class.Tlgp>>("GetList", null, id_job); }
        public Class.Tlgp.OperationTarget GetOperationTarget(int id_job, int id_operation) { return Call<Class.Tlgp.OperationTarget>("GetOperationTarget", null, id_job, id_operation); }
        public Boolean OperationRealized(int id) { return Call<Boolean>("OperationRealized", null, id); }
        public Class.State OperationRealize(int id) { return Call<Class.State>("OperationRealize", null, id); }
    }
}
