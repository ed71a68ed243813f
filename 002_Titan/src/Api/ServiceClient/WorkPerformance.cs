/*
 * Calls the server's WorkPerformance methods: reading activities, kinds and lists, creating a
 * record, and stopping one or several. Most calls send ids, flags and dates as path segments in
 * parameter order. Create and StopAll are the two whose argument is the JSON body instead.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class WorkPerformance : ServiceClientBase, Class.WorkPerformance.IWorkPerformanceClient
    {
        public Class.WorkPerformance Get(int id) { return Call<Class.WorkPerformance>("Get", null, id); }
        public Class.State GetActive(int id_user) { return Call<Class.State>("GetActive", null, id_user); }
        public List<Class.WorkPerformance> GetActiveList(int id_user) { return Call<List<Class.WorkPerformance>>("GetActiveList", null, id_user); }
        /// <summary>
        /// Returns bare int ids, not full records.
        /// </summary>
        public List<int> GetActiveListByDeliveryPlace(int id_user, int id_operation, int id_delivery_place) { return Call<List<int>>("GetActiveListByDeliveryPlace", null, id_user, id_operation, id_delivery_place); }
        public List<Class.WorkPerformance.WorkPerformanceActivity> GetActivityList(int id_user, Boolean active) { return Call<List<Class.WorkPerformance.WorkPerformanceActivity>>("GetActivityList", null, id_user, active); }
        public List<Class.WorkPerformance.WorkPerformanceActivityType> GetActivityTypeList() { return Call<List<Class.WorkPerformance.WorkPerformanceActivityType>>("GetActivityTypeList", null); }
        public List<Class.WorkPerformance.WorkPerformanceKind> GetKindList() { return Call<List<Class.WorkPerformance.WorkPerformanceKind>>("GetKindList", null); }
        public List<Class.WorkPerformance> GetList(DateTime dFrom, DateTime dTo, int id_user, int id_job) { return Call<List<Class.WorkPerformance>>("GetList", null, dFrom, dTo, id_user, id_job); }
        public Class.State Create(Class.WorkPerformance iWorkPerformance) { return Call<Class.State>("Create", iWorkPerformance); }
        /// <summary>
        /// id_user comes first, then id. Swapping them changes which segment the server reads as
        /// which.
        /// </summary>
        public Class.State Stop(int id_user, int id) { return Call<Class.State>("Stop", null, id_user, id); }
        /// <summary>
        /// The id list is serialized as a JSON array body; a null list sends no body.
        /// </summary>
        public Class.State StopAll(List<int> ids) { return Call<Class.State>("StopAll", ids); }
        /// <summary>
        /// gps goes as one escaped path segment, so commas or slashes in it are percent-encoded
        /// rather than splitting the path.
        /// </summary>
        public Class.State UpdateGps(int id, String gps) { return Call<Class.State>("UpdateGps", null, id, gps); }
    }
}
