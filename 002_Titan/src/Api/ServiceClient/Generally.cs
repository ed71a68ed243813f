/*
 * GetDeletedChanged deserializes a DeletedChanged reply. Feedback uses Send instead of Call, so
 * its reply body is read but never deserialized.
 */
using System;

namespace Api.ServiceClient
{
    public class Generally : ServiceClientBase, Class.IGenerallyClient
    {
        public Class.DeletedChanged GetDeletedChanged(int iType, DateTime dChanged) { return Call<Class.DeletedChanged>("GetDeletedChanged", null, iType, dChanged); }
        public void Feedback(String sMessage) { Send("Feedback", null, sMessage); }
    }
}
