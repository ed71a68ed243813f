/*
 * Reads tasks by id, or by user and realized flag, and realizes one task.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Task : ServiceClientBase, Class.Task.ITaskClient
    {
        public Class.Task GetByID(int id) { return Call<Class.Task>("GetByID", null, id); }
        public List<Class.Task> GetList(int id_user, Boolean realized) { return Call<List<Class.Task>>("GetList", null, id_user, realized); }
        /// <summary>
        /// The files byte array becomes the JSON body, and id and note go in the path; null files
        /// send no body.
        /// </summary>
        public Class.State Realize(int id, String note, Byte[] files) { return Call<Class.State>("Realize", files, id, note); }
    }
}
