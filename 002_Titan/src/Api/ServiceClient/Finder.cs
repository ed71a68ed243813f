/*
 * Keyword search on the server by kind: each method posts to Finder/{its name}/{keyword} and reads
 * back a list of Class.Finder. The keyword is escaped with Uri.EscapeDataString. A null keyword
 * goes as "-", while a keyword of only dots, or "-" itself, is percent-encoded so it does not read
 * as the null marker or a dot segment.
 */
using System;
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Finder : ServiceClientBase, Class.Finder.IFinderClient
    {
        public List<Class.Finder> Company(String sKeyword) { return Call<List<Class.Finder>>("Company", null, sKeyword); }
        public List<Class.Finder> Job(String sKeyword) { return Call<List<Class.Finder>>("Job", null, sKeyword); }
        public List<Class.Finder> Product(String sKeyword) { return Call<List<Class.Finder>>("Product", null, sKeyword); }
        public List<Class.Finder> Device(String sKeyword) { return Call<List<Class.Finder>>("Device", null, sKeyword); }
        public List<Class.Finder> Task(String sKeyword) { return Call<List<Class.Finder>>("Task", null, sKeyword); }
        public List<Class.Finder> Place(String sKeyword) { return Call<List<Class.Finder>>("Place", null, sKeyword); }
    }
}
