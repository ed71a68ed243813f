/*
 * Reads SMS records and marks one as posted. GetList's post flag goes in the path as true or
 * false.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Sms : ServiceClientBase, Class.Sms.ISmsClient
    {
        public Class.Sms Get(int id) { return Call<Class.Sms>("Get", null, id); }
        public List<Class.Sms> GetList(Boolean post) { return Call<List<Class.Sms>>("GetList", null, post); }
        public Class.State UpdPosted(int id) { return Call<Class.State>("UpdPosted", null, id); }
    }
}
