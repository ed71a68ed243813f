/*
 * Partner lookups and updates on the server. Lookups by id, RFID or PIN, and UpdRFID, carry their
 * value in the path. GetRFIDList sends the FilterRFIDType enum as its number, and Create posts the
 * partner as the JSON body.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Partner : ServiceClientBase, Class.Partner.IPartnerClient
    {
        public Class.Partner GetByID(int id) { return Call<Class.Partner>("GetByID", null, id); }
        public Class.Partner GetByRFID(String rfid) { return Call<Class.Partner>("GetByRFID", null, rfid); }
        public Class.Partner GetByPIN(String pin) { return Call<Class.Partner>("GetByPIN", null, pin); }
        public Decimal GetRabat(int id) { return Call<Decimal>("GetRabat", null, id); }
        public List<String> GetRFIDList(Class.Partner.FilterRFIDType eType) { return Call<List<String>>("GetRFIDList", null, eType); }
        public Class.State UpdRFID(String rfid) { return Call<Class.State>("UpdRFID", null, rfid); }
        public Class.State Create(Class.Partner iPartner) { return Call<Class.State>("Create", iPartner); }
    }
}
