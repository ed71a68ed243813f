/*
 * Passes iBatchCount and dChanged as path segments, the date formatted as yyyy-MM-ddTHH:mm:ss in
 * invariant culture, so fractions of a second are dropped.
 */
using System;

namespace Api.ServiceClient
{
    public class Device : ServiceClientBase, Class.Device.IDeviceClient
    {
        public Class.Device.DeviceChanged GetChanged(int iBatchCount, DateTime dChanged) { return Call<Class.Device.DeviceChanged>("GetChanged", null, iBatchCount, dChanged); }
    }
}
