/*
 * Calls the server's Income methods. Create, CreateHead, CreateItem and Rollback each post a
 * Class.Income as the JSON body and return the server's Class.State. Get, Delete,
 * GetContactPersons and SendViaEmail send only the id in the path. GetList sends the type and both
 * dates as path segments, with each date cut to whole seconds.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Income : ServiceClientBase, Class.Income.IIncomeClient
    {
        public Class.Income Get(int id) { return Call<Class.Income>("Get", null, id); }
        public List<Class.Income> GetList(int iType, DateTime dFrom, DateTime dTo) { return Call<List<Class.Income>>("GetList", null, iType, dFrom, dTo); }
        public Class.State Create(Class.Income iIncome) { return Call<Class.State>("Create", iIncome); }
        public Class.State CreateHead(Class.Income iIncome) { return Call<Class.State>("CreateHead", iIncome); }
        public Class.State CreateItem(Class.Income iIncomeItem) { return Call<Class.State>("CreateItem", iIncomeItem); }
        public Class.State Rollback(Class.Income iIncome) { return Call<Class.State>("Rollback", iIncome); }
        public Class.State Delete(int id) { return Call<Class.State>("Delete", null, id); }
        public List<Class.Income.IncomeContactPerson> GetContactPersons(int id) { return Call<List<Class.Income.IncomeContactPerson>>("GetContactPersons", null, id); }
        public Class.State SendViaEmail(int id) { return Call<Class.State>("SendViaEmail", null, id); }
    }
}
