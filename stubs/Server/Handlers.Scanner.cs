// Stand-in for the company's Titan server: scanner and card endpoints (Partner.GetRFIDList is in Handlers.cs).
using System;
using System.Collections.Generic;
using System.Net;
using Api;

namespace Titan.Server
{
    public static partial class Handlers
    {
        static readonly Dictionary<string, Func<Call, object>> ScannerEndpoints = new Dictionary<string, Func<Call, object>>
        {
            ["Partner/UpdRFID"] = UpdRFID,
        };

        // UpdRFID(rfid): the card becomes the caller's (the old one is dropped); a card someone else holds is refused.
        static object UpdRFID(Call c)
        {
            string rfid = c.Text(0) ?? throw Status(HttpStatusCode.BadRequest);
            Person me = c.Store.FindPerson(c.Header.id_user) ?? throw Status(HttpStatusCode.NotFound);
            if (c.Store.Persons.Exists(p => p != me && p.Partner.rfid == rfid)) return new Class.State { success = false, result = string.Empty };
            me.Partner.rfid = rfid;
            return new Class.State { success = true, result = rfid };
        }
    }
}
