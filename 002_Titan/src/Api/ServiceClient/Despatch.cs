/*
 * Calls the server's Despatch methods. Every argument here is a simple value, so each goes as a
 * path segment and no call has a body; the income flag is written as true or false.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Despatch : ServiceClientBase, Class.Despatch.IDespatchClient
    {
        public List<Class.Despatch> GetList(Boolean income) { return Call<List<Class.Despatch>>("GetList", null, income); }
        public List<Class.Despatch.DespatchFilter> GetCustomFilter(Boolean income) { return Call<List<Class.Despatch.DespatchFilter>>("GetCustomFilter", null, income); }
        public Decimal GetDeliveredQuantity(int id) { return Call<Decimal>("GetDeliveredQuantity", null, id); }
        public Class.State UpdPlaceByIncome(int id, int id_job, int id_product) { return Call<Class.State>("UpdPlaceByIncome", null, id, id_job, id_product); }
    }
}
