/*
 * Authorize sends sCID, the user name, the password, the RFID and the bAutoLogin flag as escaped
 * path segments, not in a body. Once App.Instance.Logged has an auth_token, ServiceClientBase adds
 * it as a Bearer header to every call, these included.
 */
using System;

namespace Api.ServiceClient
{
    public class Login : ServiceClientBase, Class.Login.ILoginClient
    {
        public Class.Login Authorize(String sCID, String sUserName, String sUserPassword, string sRfid, Boolean bAutoLogin) { return Call<Class.Login>("Authorize", null, sCID, sUserName, sUserPassword, sRfid, bAutoLogin); }
        public Class.Login AuthorizeAuto(String sCID, String sTokenAuto) { return Call<Class.Login>("AuthorizeAuto", null, sCID, sTokenAuto); }
        public int AuthorizeBanTime() { return Call<int>("AuthorizeBanTime", null); }
        public Class.State Logout(String sToken, String sTokenAuto) { return Call<Class.State>("Logout", null, sToken, sTokenAuto); }
    }
}
