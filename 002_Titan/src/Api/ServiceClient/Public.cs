/*
 * Calls that take no parameters, except PostTest, which posts a Class.State as the body and reads
 * one back. ServerTime parses the server's JSON date with Api.Serializer.
 */
using System;

namespace Api.ServiceClient
{
    public class Public : ServiceClientBase, Class.IPublicClient
    {
        public DateTime ServerTime() { return Call<DateTime>("ServerTime", null); }
        public Class.State GetTest() { return Call<Class.State>("GetTest", null); }
        public Class.State PostTest(Class.State iStateInput) { return Call<Class.State>("PostTest", iStateInput); }
        public String AppVersionAndroid() { return Call<String>("AppVersionAndroid", null); }
    }
}
