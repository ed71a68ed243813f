/*
 * Reads orders: Get by id, and GetList filtered by type, date range, job, company and number, all
 * sent as path segments.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Order : ServiceClientBase, Class.Order.IOrderClient
    {
        public Class.Order Get(int id) { return Call<Class.Order>("Get", null, id); }
        public List<Class.Order> GetList(int iType, DateTime dFrom, DateTime dTo, int iJobId, int iCompanyId, String sNumber) { return Call<List<Class.Order>>("GetList", null, iType, dFrom, dTo, iJobId, iCompanyId, sNumber); }
    }
}
