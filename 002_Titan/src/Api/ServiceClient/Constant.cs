/*
 * Fetches constants by an id array, which ServiceClientBase sends as the JSON request body.
 */
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Constant : ServiceClientBase, Class.Constant.IConstantClient
    {
        public List<Class.Constant> GetList(int[] id) { return Call<List<Class.Constant>>("GetList", id); }
    }
}
