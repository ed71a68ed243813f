/*
 * Keeps a per-login local SQLite store of attachments, devices, income documents with their items,
 * jobs, work performances and synchronization times, and pulls server changes into it. All access
 * goes through one lazily opened SQLiteAsyncConnection. Every query blocks on its task with Wait
 * or Result, and most failures are logged through Utility.WriteError instead of being thrown. The
 * nested Class types are the table rows and convert to and from Api.Class objects, while the
 * static classes of the same names wrap the queries for each table. Synchronize drives the
 * download: for each SynchronizeType it fetches records from Api.ServiceClient, writes them
 * through those wrappers and, for jobs and devices, records in SynchronizeTime how far it got so
 * the next call asks only for newer changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Titan
{
    /// <summary>
    /// Every table wrapper reaches SQLite through the Connection property, so the first query
    /// against any table opens the database and creates all tables.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Connection shared by all wrappers; it stays null until Open runs and is then reused.
        /// </summary>
        private static SQLite.SQLiteAsyncConnection ConnectionField;
        /// <summary>
        /// Database path under the local application data folder, with App.Instance.Logged.auth_id
        /// in the file name so each login gets its own file; an auth_id of 42 gives
        /// AppTitanSQLite42.db3. The path is read only when Open runs, so an already opened
        /// connection keeps using the file of the login that was current at that moment.
        /// </summary>
        public static string ConnectionFile
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format("AppTitanSQLite{0}.db3", App.Instance.Logged.auth_id));
            }
        }
        /// <summary>
        /// Opens the connection and creates every table. It has no try block, so a failure here
        /// reaches whoever first read Connection.
        /// </summary>
        public static void Open()
        {
            // The field must be assigned before the CreateTable calls. Each of those calls goes
            // through the Connection getter, which would call Open again, without end, while the
            // field is still null. The second argument is sqlite-net's storeDateTimeAsTicks, so
            // DateTime columns such as updated, start, stop and time are stored as ticks.
            ConnectionField = new SQLite.SQLiteAsyncConnection(ConnectionFile, true);
            // CreateTableAsync creates a missing table and adds missing columns to an existing
            // one, so running it against an existing file on every open keeps the stored rows.
            Database.Income.CreateTable();
            Database.IncomeItem.CreateTable();
            Database.Device.CreateTable();
            Database.Job.CreateTable();
            Database.SynchronizeTime.CreateTable();
            Database.WorkPerformance.CreateTable();
            Database.Attachment.CreateTable();
        }
        /// <summary>
        /// Lazy accessor used by every query in this file; the first read triggers Open, and later
        /// reads return the same connection.
        /// </summary>
        public static SQLite.SQLiteAsyncConnection Connection
        {
            get
            {
                if (ConnectionField == null)
                {
                    Database.Open();
                }
                return ConnectionField;
            }
        }
        /// <summary>
        /// Kinds of data that Synchronize handles. Each member carries a SynchronizeTypeInfo id;
        /// for Job and Device that id keys the SynchronizeTime row and is sent to
        /// GetDeletedChanged. These ids differ from the enum's own underlying values (0, 1, 2),
        /// which only decide the order used by UpdateAll and ResetAll.
        /// </summary>
        public enum SynchronizeType
        {
            [Database.SynchronizeTypeInfo(1)]
            Job,
            [Database.SynchronizeTypeInfo(6)]
            Device,
            [Database.SynchronizeTypeInfo(0)]
            WorkPerformance
        }
        /// <summary>
        /// Attribute that attaches a numeric TypeID to a SynchronizeType member; GetTypeID reads it
        /// back through GetAttribute.
        /// </summary>
        protected class SynchronizeTypeInfo : System.Attribute
        {
            internal SynchronizeTypeInfo(int iTypeID)
            {
                TypeID = iTypeID;
            }
            public int TypeID { get; private set; }
        }
        /// <summary>
        /// Maps a SynchronizeType member to the TypeID on its attribute, so Device gives 6. A
        /// member without the attribute throws NullReferenceException, because GetAttribute then
        /// returns null.
        /// </summary>
        private static int GetTypeID(this Database.SynchronizeType eType)
        {
            return eType.GetAttribute<Database.SynchronizeTypeInfo>().TypeID;
        }
        /// <summary>
        /// Finds the enum member's field by name through reflection and returns its single
        /// TAttribute, or null when it has none. SingleOrDefault throws if the member carries more
        /// than one. A value with no named member makes Enum.GetName return null, and GetField then
        /// throws.
        /// </summary>
        private static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            return value.GetType().GetField(Enum.GetName(value.GetType(), value)).GetCustomAttributes(false).OfType<TAttribute>().SingleOrDefault();
        }
        /// <summary>
        /// Query wrapper for the Attachment table. Each row belongs to a parent identified by the
        /// pair id_parent and type_parent.
        /// </summary>
        public static class Attachment
        {
            /// <summary>
            /// Blocks until the table exists; called from Open.
            /// </summary>
            public static void CreateTable()
            {
                Database.Connection.CreateTableAsync<Database.Class.Attachment>(SQLite.CreateFlags.None).Wait();
            }
            /// <summary>
            /// Returns the row with this id, or null when none exists, because FirstOrDefault finds
            /// nothing. The caller gets the blank Attachment created up front, with id 0, only when
            /// the query throws.
            /// </summary>
            public static Database.Class.Attachment Get(int id)
            {
                Database.Class.Attachment attachment = new Database.Class.Attachment();
                try
                {
                    attachment = Database.Connection.Table<Database.Class.Attachment>().Where((Database.Class.Attachment i) => i.id == id).FirstOrDefaultAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return attachment;
            }
            /// <summary>
            /// All attachments of one parent; both id_parent and type_parent must match. Returns an
            /// empty list when nothing matches or the query fails.
            /// </summary>
            public static List<Database.Class.Attachment> GetList(int id_parent, int type_parent)
            {
                List<Database.Class.Attachment> list = new List<Database.Class.Attachment>();
                try
                {
                    list = Database.Connection.Table<Database.Class.Attachment>().Where((Database.Class.Attachment item) => item.type_parent == type_parent && item.id_parent == id_parent).ToListAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return list;
            }
            /// <summary>
            /// An id of 0 means insert: the AutoIncrement key is assigned by SQLite, and sqlite-net
            /// writes it back into iAttachment, so the returned id is the new row's id. Any other
            /// id goes through InsertOrReplace. On failure the id comes back unchanged, so a new
            /// attachment still reports 0.
            /// </summary>
            public static int Save(Database.Class.Attachment iAttachment)
            {
                try
                {
                    if (iAttachment.id == 0)
                    {
                        Database.Connection.InsertAsync(iAttachment).Wait();
                    }
                    else
                    {
                        Database.Connection.InsertOrReplaceAsync(iAttachment).Wait();
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return iAttachment.id;
            }
            /// <summary>
            /// Deletes by the object's primary key; rows with other keys are untouched.
            /// </summary>
            public static void Delete(Database.Class.Attachment iAttachment)
            {
                try
                {
                    Database.Connection.DeleteAsync(iAttachment).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes by id after loading the row. An id of 0 returns at once, and a row found
            /// with a non-positive id stays in place because of the id &gt; 0 check.
            /// </summary>
            public static void Delete(int id)
            {
                try
                {
                    if (id == 0)
                    {
                        return;
                    }
                    Database.Class.Attachment attachment = Database.Attachment.Get(id);
                    if (attachment != null && attachment.id > 0)
                    {
                        Database.Attachment.Delete(attachment);
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Removes every attachment of one parent in a single statement. Both arguments are
            /// ints, so the formatted SQL contains only their decimal forms.
            /// </summary>
            public static void DeleteAllByParent(int id_parent, int type_parent)
            {
                try
                {
                    Database.Connection.ExecuteAsync(string.Format("DELETE FROM [{0}] WHERE id_parent={1} AND type_parent={2}", "Attachment", id_parent, type_parent), new object[0]).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
        }
        /// <summary>
        /// Container for the row types. sqlite-net maps each nested class to a table named after
        /// the class, such as Attachment, Device or WorkPerformance, and the raw DELETE statements
        /// in this file depend on those names.
        /// </summary>
        public class Class
        {
            /// <summary>
            /// Attachment row. The key is AutoIncrement, so new rows get their id from SQLite on
            /// insert.
            /// </summary>
            public class Attachment
            {
                [SQLite.PrimaryKey, SQLite.AutoIncrement]
                public int id { get; set; }
                public int id_parent { get; set; }
                public int type_parent { get; set; }
                public bool created { get; set; }
                /// <summary>
                /// Each new instance gets a fresh Guid; for rows read from the table, sqlite-net
                /// replaces it with the stored value.
                /// </summary>
                public Guid Guid { get; set; } = Guid.NewGuid();
                [SQLite.MaxLength(255)]
                public string filesource { get; set; } = string.Empty;
                [SQLite.MaxLength(255)]
                public string filename { get; set; } = string.Empty;
                [SQLite.MaxLength(255)]
                public string name { get; set; } = string.Empty;
                [SQLite.MaxLength(3000)]
                public string @desc { get; set; } = string.Empty;
            }
            /// <summary>
            /// Device row mirroring Api.Class.Device. The key has no AutoIncrement, so the id must
            /// be set before saving, and the synchronization code takes it from the server record.
            /// </summary>
            public class Device
            {
                /// <summary>
                /// Copies the API fields into this instance and returns it, so callers can write
                /// new Device().ConvertFromApi(x) in one expression. A null argument is logged, and
                /// the instance comes back with its defaults.
                /// </summary>
                public Database.Class.Device ConvertFromApi(Api.Class.Device iDeviceAPI)
                {
                    try
                    {
                        this.id = iDeviceAPI.id;
                        this.name = iDeviceAPI.name;
                        this.code = iDeviceAPI.code;
                        this.ean = iDeviceAPI.ean;
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return this;
                }
                /// <summary>
                /// Builds the API form of this row. The id is sent as it is only when it is
                /// positive or bAllowNegativeId is true; otherwise it is sent as 0. For example, id
                /// -3 gives 0 by default and -3 with true, while id 15 gives 15 either way. If
                /// building fails, the blank Api object created first is returned.
                /// </summary>
                public Api.Class.Device ConvertToApi(bool bAllowNegativeId = false)
                {
                    Api.Class.Device result = new Api.Class.Device();
                    try
                    {
                        result = new Api.Class.Device
                        {
                            id = ((this.id > 0 | bAllowNegativeId) ? this.id : 0),
                            name = this.name,
                            code = this.code,
                            ean = this.ean
                        };
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                /// <summary>
                /// Same mapping and id rule as ConvertToApi, but it produces an Api.Class.Product
                /// with the same four fields.
                /// </summary>
                public Api.Class.Product ConvertToApiAlter(bool bAllowNegativeId = false)
                {
                    Api.Class.Product result = new Api.Class.Product();
                    try
                    {
                        result = new Api.Class.Product
                        {
                            id = ((this.id > 0 | bAllowNegativeId) ? this.id : 0),
                            name = this.name,
                            code = this.code,
                            ean = this.ean
                        };
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                [SQLite.PrimaryKey]
                public int id { get; set; }
                [SQLite.MaxLength(255)]
                public string name { get; set; } = string.Empty;
                [SQLite.MaxLength(30)]
                public string code { get; set; } = string.Empty;
                [SQLite.MaxLength(13)]
                public string ean { get; set; } = string.Empty;
            }
            /// <summary>
            /// Income document header. Its items live in the IncomeItem table and are linked by
            /// id_income.
            /// </summary>
            public class Income
            {
                public enum IncomeType { Income = 0, IncomeNegative = 1, IncomeDelivery = 2 } // príjemka, výdajka, dodací list

                /// <summary>
                /// Copies the header from the API object, then converts and appends each API item.
                /// The type is copied before the loop because each item conversion needs it to
                /// choose its price. Items are appended without clearing the list, so calling this
                /// twice on one instance adds them twice. If the API item list is null, the loop
                /// throws after the header fields are already set.
                /// </summary>
                public Database.Class.Income ConvertFromApi(Api.Class.Income iIncomeAPI)
                {
                    try
                    {
                        this.id = iIncomeAPI.id;
                        // A positive server id marks the document as saved; an id of 0 or below
                        // leaves saved false.
                        this.saved = iIncomeAPI.id > 0;
                        this.type = iIncomeAPI.type;
                        this.kind = iIncomeAPI.kind;
                        this.id_stock = iIncomeAPI.id_stock;
                        this.id_company = iIncomeAPI.id_company;
                        this.id_job = iIncomeAPI.id_job;
                        this.company = iIncomeAPI.company;
                        this.job = iIncomeAPI.job;
                        this.number = iIncomeAPI.number;
                        foreach (Api.Class.Income.IncomeItem iIncomeItemAPI in iIncomeAPI.items)
                        {
                            this.items.Add(new Database.Class.IncomeItem().ConvertFromApi(iIncomeItemAPI, this.type));
                        }
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return this;
                }
                /// <summary>
                /// API form of the header plus its items, each converted with this.type. The id
                /// follows the same rule as in Device.ConvertToApi: it is kept if positive or
                /// allowed, otherwise sent as 0.
                /// </summary>
                public Api.Class.Income ConvertToApi(bool bAllowNegativeId = false)
                {
                    Api.Class.Income result = new Api.Class.Income();
                    try
                    {
                        result = new Api.Class.Income
                        {
                            id = ((this.id > 0 | bAllowNegativeId) ? this.id : 0),
                            type = this.type,
                            kind = this.kind,
                            id_stock = this.id_stock,
                            id_company = this.id_company,
                            id_job = this.id_job,
                            company = this.company,
                            job = this.job,
                            number = this.number
                        };
                        foreach (Database.Class.IncomeItem iIncomeItem in this.items)
                        {
                            result.items.Add(iIncomeItem.ConvertToApi(this.type));
                        }
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                [SQLite.PrimaryKey]
                public int id { get; set; }
                public bool saved { get; set; }
                public int type { get; set; }
                public int kind { get; set; }
                public int id_stock { get; set; }
                public int id_company { get; set; }
                public int id_job { get; set; }
                [SQLite.MaxLength(100)]
                public string company { get; set; } = string.Empty;
                [SQLite.MaxLength(100)]
                public string job { get; set; } = string.Empty;
                [SQLite.MaxLength(100)]
                public string number { get; set; } = string.Empty;
                /// <summary>
                /// Ignore keeps the item list out of the Income table. Database.Income.Get fills it
                /// from IncomeItem, and Database.Income.Save does not write it.
                /// </summary>
                [SQLite.Ignore]
                public List<Database.Class.IncomeItem> items { get; set; } = new List<Database.Class.IncomeItem>();
            }
            /// <summary>
            /// One line of an income document. id is the local AutoIncrement key, and the server's
            /// item id is kept separately in id_item.
            /// </summary>
            public class IncomeItem
            {
                /// <summary>
                /// Copies one API item. type is the parent document's type and decides which API
                /// price becomes price.
                /// </summary>
                public Database.Class.IncomeItem ConvertFromApi(Api.Class.Income.IncomeItem iIncomeItemAPI, int type)
                {
                    try
                    {
                        this.id_item = iIncomeItemAPI.id;
                        this.id_income = iIncomeItemAPI.id_income;
                        this.id_product = iIncomeItemAPI.id_product;
                        this.id_delivery_place = iIncomeItemAPI.id_delivery_place;
                        this.name = iIncomeItemAPI.name;
                        this.code = iIncomeItemAPI.code;
                        this.quantity = iIncomeItemAPI.quantity;
                        // For type 0 (Income), price takes the API price; for any other type it
                        // takes price_sale. For example, type 1 with API price 10 and price_sale
                        // 12 gives price 12 and price_unit 10, while type 0 with price 10 gives 10
                        // for both.
                        this.price = ((type == (int)Database.Class.Income.IncomeType.Income) ? iIncomeItemAPI.price : iIncomeItemAPI.price_sale);
                        // price_unit always holds the API price, so ConvertToApi can send it back
                        // for documents of other types.
                        this.price_unit = iIncomeItemAPI.price;
                        this.unit = iIncomeItemAPI.unit;
                        this.vat = iIncomeItemAPI.vat;
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return this;
                }
                /// <summary>
                /// Reverse of ConvertFromApi. For type 0, price is sent as price and price_sale as
                /// 0. For other types, price_unit goes back as price and price as price_sale.
                /// Continuing the example, type 1 with price 12 and price_unit 10 sends price 10
                /// and price_sale 12, which matches what was received.
                /// </summary>
                public Api.Class.Income.IncomeItem ConvertToApi(int type)
                {
                    Api.Class.Income.IncomeItem result = new Api.Class.Income.IncomeItem();
                    try
                    {
                        result = new Api.Class.Income.IncomeItem
                        {
                            id = this.id_item,
                            id_income = this.id_income,
                            id_product = this.id_product,
                            id_delivery_place = this.id_delivery_place,
                            name = this.name,
                            code = this.code,
                            quantity = this.quantity,
                            price = ((type == (int)Database.Class.Income.IncomeType.Income) ? this.price : this.price_unit),
                            price_sale = ((type == (int)Database.Class.Income.IncomeType.Income) ? 0.0m : this.price),
                            unit = this.unit,
                            vat = this.vat
                        };
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                /// <summary>
                /// Defaults for a new item: quantity 1, unit "ks", updated set to the current local
                /// time, and all ids and prices 0. changed is not set here and stays false.
                /// </summary>
                public IncomeItem()
                {
                    this.id = 0;
                    this.id_item = 0;
                    this.id_income = 0;
                    this.id_product = 0;
                    this.id_delivery_place = 0;
                    this.updated = DateTime.Now;
                    this.name = string.Empty;
                    this.code = string.Empty;
                    this.quantity = 1;
                    this.price = 0m;
                    this.price_unit = 0m;
                    this.unit = "ks";
                    this.vat = 0;
                }
                /// <summary>
                /// Local key assigned by SQLite on insert; Database.IncomeItem.Save uses it to
                /// choose between insert and update.
                /// </summary>
                [SQLite.PrimaryKey, SQLite.AutoIncrement]
                public int id { get; set; }
                public bool changed { get; set; }
                public int id_item { get; set; }
                public int id_income { get; set; }
                public int id_product { get; set; }
                public int id_delivery_place { get; set; }
                public DateTime updated { get; set; }
                [SQLite.MaxLength(70)]
                public string name { get; set; }
                [SQLite.MaxLength(50)]
                public string code { get; set; }
                public decimal quantity { get; set; }
                public decimal price { get; set; }
                public decimal price_unit { get; set; }
                /// <summary>
                /// Price shown to the user; it is not stored. When the
                /// IncomeNegativeItemsDisplayPriceWithVAT setting is on, VAT is added: price 12.34
                /// with vat 20 gives 12.34 × 1.2 = 14.808, rounded to 14.81. Math.Round on decimal
                /// rounds halves to even, so 0.125 becomes 0.12. Any exception while the setting is
                /// read is swallowed, and the net price is returned.
                /// </summary>
                [SQLite.Ignore]
                public decimal price_display
                {
                    get
                    {
                        decimal result = this.price;
                        try
                        {
                            if (Titan.Storage.Settings.Instance.IncomeNegativeItemsDisplayPriceWithVAT)
                            {
                                result = Math.Round(this.price * ((100m + this.vat) / 100m), 2);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        return result;
                    }
                }
                /// <summary>
                /// Display price times quantity. Rounding happens per unit first, so 14.81 × 3
                /// gives 44.43, not the 44.42 that rounding the full total would give. The product
                /// itself is not rounded, so a fractional quantity such as 1.5 yields 22.215.
                /// </summary>
                [SQLite.Ignore]
                public decimal price_display_total
                {
                    get
                    {
                        return this.price_display * this.quantity;
                    }
                }
                [SQLite.MaxLength(20)]
                public string unit { get; set; }
                public int vat { get; set; }
            }
            /// <summary>
            /// Job row; the key is taken from the server id, not generated.
            /// </summary>
            public class Job
            {
                /// <summary>
                /// Copies the job. company is the partner's company name when it is non-empty;
                /// otherwise it is the first and last name joined by one space. A null partner
                /// throws after the other fields are set; the exception is logged, and company
                /// keeps its previous value.
                /// </summary>
                public Database.Class.Job ConvertFromApi(Api.Class.Job iJobAPI)
                {
                    try
                    {
                        this.id = iJobAPI.id;
                        this.name = iJobAPI.name;
                        this.number_job = iJobAPI.number_job;
                        this.number_demand = iJobAPI.number_demand;
                        this.company = ((!string.IsNullOrEmpty(iJobAPI.partner.company)) ? iJobAPI.partner.company : (iJobAPI.partner.firstname + " " + iJobAPI.partner.lastname));
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return this;
                }
                /// <summary>
                /// API form of the job. The partner object carries only the company string, so
                /// first and last names are not sent back separately. The id follows the same
                /// positive-or-allowed rule.
                /// </summary>
                public Api.Class.Job ConvertToApi(bool bAllowNegativeId = false)
                {
                    Api.Class.Job result = new Api.Class.Job();
                    try
                    {
                        result = new Api.Class.Job
                        {
                            id = ((this.id > 0 | bAllowNegativeId) ? this.id : 0),
                            name = this.name,
                            number_job = this.number_job,
                            number_demand = this.number_demand,
                            partner = new Api.Class.Partner
                            {
                                company = this.company
                            }
                        };
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                [SQLite.PrimaryKey]
                public int id { get; set; }
                [SQLite.MaxLength(255)]
                public string name { get; set; } = string.Empty;
                [SQLite.MaxLength(25)]
                public string number_job { get; set; } = string.Empty;
                [SQLite.MaxLength(25)]
                public string number_demand { get; set; } = string.Empty;
                [SQLite.MaxLength(100)]
                public string company { get; set; } = string.Empty;
            }
            /// <summary>
            /// One row per SynchronizeType TypeID. It holds the latest change time reported by the
            /// server that has been applied for that type.
            /// </summary>
            public class SynchronizeTime
            {
                [SQLite.PrimaryKey]
                public int type { get; set; }
                /// <summary>
                /// Starting point for a type that has never been synchronized. GetTime returns this
                /// fixed value when no row exists, so the first update asks for every change since
                /// then.
                /// </summary>
                public DateTime time { get; set; } = new DateTime(2000, 1, 1);
            }
            /// <summary>
            /// Work performance row. Local records get negative ids from
            /// Database.WorkPerformance.NewId, and the synchronization code removes only rows with
            /// positive ids.
            /// </summary>
            public class WorkPerformance
            {
                /// <summary>
                /// Copies every field of the API record into this instance and returns it; it
                /// mirrors ConvertToApi field for field.
                /// </summary>
                public Database.Class.WorkPerformance ConvertFromApi(Api.Class.WorkPerformance iWorkPerformanceAPI)
                {
                    try
                    {
                        this.id = iWorkPerformanceAPI.id;
                        this.id_job = iWorkPerformanceAPI.id_job;
                        this.id_user = iWorkPerformanceAPI.id_user;
                        this.id_kind = iWorkPerformanceAPI.id_kind;
                        this.id_kind2 = iWorkPerformanceAPI.id_kind2;
                        this.id_device = iWorkPerformanceAPI.id_device;
                        this.id_operation = iWorkPerformanceAPI.id_operation;
                        this.id_task = iWorkPerformanceAPI.id_task;
                        this.id_place_of_delivery = iWorkPerformanceAPI.id_place_of_delivery;
                        this.job = iWorkPerformanceAPI.job;
                        this.device = iWorkPerformanceAPI.device;
                        this.note = iWorkPerformanceAPI.note;
                        this.task = iWorkPerformanceAPI.task;
                        this.start = iWorkPerformanceAPI.start;
                        this.stop = iWorkPerformanceAPI.stop;
                        this.gps = iWorkPerformanceAPI.gps;
                        this.value1 = iWorkPerformanceAPI.value1;
                        this.value2 = iWorkPerformanceAPI.value2;
                        this.nobilling = iWorkPerformanceAPI.nobilling;
                        this.operationrealized = iWorkPerformanceAPI.operationrealized;
                        this.amountused = iWorkPerformanceAPI.amountused;
                        this.amountbroken = iWorkPerformanceAPI.amountbroken;
                        this.amountwaste = iWorkPerformanceAPI.amountwaste;
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return this;
                }
                /// <summary>
                /// API form with the same fields. The id follows the positive-or-allowed rule, so a
                /// local negative id is sent as 0 unless bAllowNegativeId is true.
                /// </summary>
                public Api.Class.WorkPerformance ConvertToApi(bool bAllowNegativeId = false)
                {
                    Api.Class.WorkPerformance result = new Api.Class.WorkPerformance();
                    try
                    {
                        result = new Api.Class.WorkPerformance
                        {
                            id = ((this.id > 0 | bAllowNegativeId) ? this.id : 0),
                            id_job = this.id_job,
                            id_user = this.id_user,
                            id_kind = this.id_kind,
                            id_kind2 = this.id_kind2,
                            id_device = this.id_device,
                            id_operation = this.id_operation,
                            id_task = this.id_task,
                            id_place_of_delivery = this.id_place_of_delivery,
                            job = this.job,
                            device = this.device,
                            note = this.note,
                            task = this.task,
                            start = this.start,
                            stop = this.stop,
                            gps = this.gps,
                            value1 = this.value1,
                            value2 = this.value2,
                            nobilling = this.nobilling,
                            operationrealized = this.operationrealized,
                            amountused = this.amountused,
                            amountbroken = this.amountbroken,
                            amountwaste = this.amountwaste
                        };
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                [SQLite.PrimaryKey]
                public int id { get; set; }
                public int id_job { get; set; }
                public int id_user { get; set; }
                public byte id_kind { get; set; }
                public int id_kind2 { get; set; }
                public int id_device { get; set; }
                public int id_operation { get; set; }
                public int id_task { get; set; }
                public int id_place_of_delivery { get; set; }
                [SQLite.MaxLength(255)]
                public string job { get; set; }
                [SQLite.MaxLength(255)]
                public string device { get; set; }
                [SQLite.MaxLength(255)]
                public string task { get; set; }
                [SQLite.MaxLength(255)]
                public string note { get; set; }
                public DateTime start { get; set; }
                public DateTime stop { get; set; }
                [SQLite.MaxLength(40)]
                public string gps { get; set; }
                [SQLite.MaxLength(255)]
                public string value1 { get; set; }
                [SQLite.MaxLength(255)]
                public string value2 { get; set; }
                public decimal amountused { get; set; }
                public decimal amountbroken { get; set; }
                public decimal amountwaste { get; set; }
                public bool nobilling { get; set; }
                public bool operationrealized { get; set; }
            }
        }
        /// <summary>
        /// Query wrapper for the Device table.
        /// </summary>
        public static class Device
        {
            public static void CreateTable()
            {
                Database.Connection.CreateTableAsync<Database.Class.Device>(SQLite.CreateFlags.None).Wait();
            }

            /// <summary>
            /// Returns the row with this id, or null when it is absent; a blank Device with id 0
            /// comes back only if the query throws.
            /// </summary>
            public static Database.Class.Device Get(int id)
            {
                Database.Class.Device result = new Database.Class.Device();
                try
                {
                    result = Database.Connection.Table<Database.Class.Device>().Where((Database.Class.Device i) => i.id == id).FirstOrDefaultAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return result;
            }
            /// <summary>
            /// Every stored device; an empty list on failure.
            /// </summary>
            public static List<Database.Class.Device> GetList()
            {
                List<Database.Class.Device> list = new List<Database.Class.Device>();
                try
                {
                    list = Database.Connection.Table<Database.Class.Device>().ToListAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return list;
            }
            /// <summary>
            /// InsertOrReplace on the caller-set id: a row with the same id is overwritten,
            /// otherwise a new row is added. Returns the id it was given.
            /// </summary>
            public static int Save(Database.Class.Device iDevice)
            {
                try
                {
                    Database.Connection.InsertOrReplaceAsync(iDevice).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return iDevice.id;
            }
            public static void Delete(Database.Class.Device iDevice)
            {
                try
                {
                    Database.Connection.DeleteAsync(iDevice).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes the stored row with this id. An id of 0 returns immediately, and a row is
            /// removed only if it is found with a positive id, so negative ids are never deleted
            /// here.
            /// </summary>
            public static void Delete(int id)
            {
                try
                {
                    if (id == 0)
                    {
                        return;
                    }
                    Database.Class.Device device = Database.Device.Get(id);
                    if (device != null && device.id > 0)
                    {
                        Database.Device.Delete(device);
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Bulk delete by the sign of the id: saved true removes rows with positive ids, and
            /// false removes rows with id 0 or below. ResetDevice passes true, which keeps the
            /// non-positive rows.
            /// </summary>
            public static void DeleteAll(bool saved = true)
            {
                try
                {
                    if (saved)
                    {
                        Database.Connection.ExecuteAsync("DELETE FROM [Device] WHERE id > 0", new object[0]).Wait();
                    }
                    else
                    {
                        Database.Connection.ExecuteAsync("DELETE FROM [Device] WHERE id <= 0", new object[0]).Wait();
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
        }
        /// <summary>
        /// Query wrapper for Income headers that also keeps each header's items in step through
        /// IncomeItem.
        /// </summary>
        public static class Income
        {
            public static void CreateTable()
            {
                Database.Connection.CreateTableAsync<Database.Class.Income>(SQLite.CreateFlags.None).Wait();
            }
            /// <summary>
            /// Loads the header with this id and, when it is found, its items from IncomeItem by
            /// id_income. Returns null if the header is absent; a blank Income comes back only if
            /// the query throws.
            /// </summary>
            public static Database.Class.Income Get(int id)
            {
                Database.Class.Income income = new Database.Class.Income();
                try
                {
                    income = Database.Connection.Table<Database.Class.Income>().Where((Database.Class.Income i) => i.id == id).FirstOrDefaultAsync().Result;
                    if (income != null)
                    {
                        income.items = Database.IncomeItem.GetList(income.id);
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return income;
            }
            /// <summary>
            /// Headers of one document type without their items; items stays empty, and only Get
            /// loads them.
            /// </summary>
            public static List<Database.Class.Income> GetList(int type)
            {
                List<Database.Class.Income> list = new List<Database.Class.Income>();
                try
                {
                    list = Database.Connection.Table<Database.Class.Income>().Where((Database.Class.Income i) => i.type == type).ToListAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return list;
            }
            /// <summary>
            /// Writes the header only, replacing any row with the same id. Items must be saved
            /// separately through IncomeItem.Save.
            /// </summary>
            public static void Save(Database.Class.Income iIncome)
            {
                try
                {
                    // Blocking on Result waits just as Wait does; the returned row count is
                    // discarded.
                    _ = Database.Connection.InsertOrReplaceAsync(iIncome).Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes the header, then all items with its id. If deleting the header throws, the
            /// catch skips the item delete, and the items remain.
            /// </summary>
            public static void Delete(Database.Class.Income iIncome)
            {
                try
                {
                    Database.Connection.DeleteAsync(iIncome).Wait();
                    Database.IncomeItem.DeleteByParent(iIncome.id);
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
        }
        /// <summary>
        /// Query wrapper for income items, grouped by id_income.
        /// </summary>
        public static class IncomeItem
        {
            public static void CreateTable()
            {
                Database.Connection.CreateTableAsync<Database.Class.IncomeItem>(SQLite.CreateFlags.None).Wait();
            }
            /// <summary>
            /// Items of one income; an empty list when there are none or the query fails.
            /// </summary>
            public static List<Database.Class.IncomeItem> GetList(int id_income)
            {
                List<Database.Class.IncomeItem> list = new List<Database.Class.IncomeItem>();
                try
                {
                    list = Database.Connection.Table<Database.Class.IncomeItem>().Where((Database.Class.IncomeItem i) => i.id_income == id_income).ToListAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return list;
            }
            /// <summary>
            /// A positive local id means update. Otherwise the item is inserted, and sqlite-net
            /// writes the generated id back into iIncomeItem, which is then returned. On failure
            /// the old id is returned, which is 0 for a new item.
            /// </summary>
            public static int Save(Database.Class.IncomeItem iIncomeItem)
            {
                try
                {
                    if (iIncomeItem.id > 0)
                    {
                        Database.Connection.UpdateAsync(iIncomeItem).Wait();
                    }
                    else
                    {
                        Database.Connection.InsertAsync(iIncomeItem).Wait();
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return iIncomeItem.id;
            }
            public static void Delete(Database.Class.IncomeItem iIncomeItem)
            {
                try
                {
                    Database.Connection.DeleteAsync(iIncomeItem).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes all items of one income in one statement built from the Where filter.
            /// </summary>
            public static void DeleteByParent(int id_income)
            {
                try
                {
                    Database.Connection.Table<Database.Class.IncomeItem>().Where((Database.Class.IncomeItem i) => i.id_income == id_income).DeleteAsync().Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
        }
        /// <summary>
        /// Query wrapper for the Job table, following the same pattern as Device.
        /// </summary>
        public static class Job
        {
            public static void CreateTable()
            {
                Database.Connection.CreateTableAsync<Database.Class.Job>(SQLite.CreateFlags.None).Wait();
            }

            /// <summary>
            /// Returns the row with this id, or null when it is absent; a blank Job comes back only
            /// if the query fails.
            /// </summary>
            public static Database.Class.Job Get(int id)
            {
                Database.Class.Job result = new Database.Class.Job();
                try
                {
                    result = Database.Connection.Table<Database.Class.Job>().Where((Database.Class.Job i) => i.id == id).FirstOrDefaultAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return result;
            }

            public static List<Database.Class.Job> GetList()
            {
                List<Database.Class.Job> list = new List<Database.Class.Job>();
                try
                {
                    list = Database.Connection.Table<Database.Class.Job>().ToListAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return list;
            }
            /// <summary>
            /// InsertOrReplace on the server-assigned id, so synchronizing a job again overwrites
            /// the stored row.
            /// </summary>
            public static int Save(Database.Class.Job iJob)
            {
                try
                {
                    Database.Connection.InsertOrReplaceAsync(iJob).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return iJob.id;
            }
            public static void Delete(Database.Class.Job iJob)
            {
                try
                {
                    Database.Connection.DeleteAsync(iJob).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes a job by id. An id of 0 is ignored, and only rows with a positive id are
            /// removed. UpdateJob passes in the ids from the server's deleted list.
            /// </summary>
            public static void Delete(int id)
            {
                try
                {
                    if (id == 0)
                    {
                        return;
                    }
                    Database.Class.Job job = Database.Job.Get(id);
                    if (job != null && job.id > 0)
                    {
                        Database.Job.Delete(job);
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Bulk delete by the sign of the id: true clears rows with positive ids, as ResetJob
            /// does, and false clears rows with id 0 or below.
            /// </summary>
            public static void DeleteAll(bool saved = true)
            {
                try
                {
                    if (saved)
                    {
                        Database.Connection.ExecuteAsync("DELETE FROM [Job] WHERE id > 0", new object[0]).Wait();
                    }
                    else
                    {
                        Database.Connection.ExecuteAsync("DELETE FROM [Job] WHERE id <= 0", new object[0]).Wait();
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
        }
        /// <summary>
        /// Pulls server data into the local tables. Update and Reset work on one SynchronizeType;
        /// UpdateAll and ResetAll loop over all of them.
        /// </summary>
        public static class Synchronize
        {
            /// <summary>
            /// Page size for change queries. A reply with this many items or more is taken to mean
            /// that more may remain, and another round follows.
            /// </summary>
            private static int UpdateBatchCount
            {
                get
                {
                    return 100;
                }
            }
            /// <summary>
            /// Runs Update for every type in the enum's value order: Job, Device, WorkPerformance.
            /// Every type is attempted even after one succeeds. Returns true if any type changed
            /// local data.
            /// </summary>
            public static bool UpdateAll()
            {
                bool result = false;
                Database.SynchronizeType[] lTypes = (Database.SynchronizeType[])Enum.GetValues(typeof(Database.SynchronizeType));
                for (int i = 0; i < lTypes.Length; i++)
                {
                    if (Database.Synchronize.Update(lTypes[i]))
                    {
                        result = true;
                    }
                }
                return result;
            }
            /// <summary>
            /// Runs Reset for every type in the same order. Returns true if any reset's following
            /// Update reported changes.
            /// </summary>
            public static bool ResetAll()
            {
                bool result = false;
                Database.SynchronizeType[] lTypes = (Database.SynchronizeType[])Enum.GetValues(typeof(Database.SynchronizeType));
                for (int i = 0; i < lTypes.Length; i++)
                {
                    if (Database.Synchronize.Reset(lTypes[i]))
                    {
                        result = true;
                    }
                }
                return result;
            }
            /// <summary>
            /// Synchronizes one type, but only when offline mode is enabled in settings, the app is
            /// online and Offline.SendFinish is true. Otherwise it returns false without touching
            /// local data. True means the type's routine wrote or deleted something.
            /// </summary>
            public static bool Update(Database.SynchronizeType eType)
            {
                if (!Titan.Storage.Settings.Instance.GenerallyEnableOffline)
                {
                    return false;
                }
                if (!App.Instance.IsOnline)
                {
                    return false;
                }
                if (!Offline.SendFinish)
                {
                    return false;
                }
                bool result = false;
                try
                {
                    switch (eType)
                    {
                        case Database.SynchronizeType.Job:
                            result = Database.Synchronize.Data.UpdateJob();
                            break;
                        case Database.SynchronizeType.Device:
                            result = Database.Synchronize.Data.UpdateDevice();
                            break;
                        case Database.SynchronizeType.WorkPerformance:
                            result = Database.Synchronize.Data.UpdateWorkPerformance();
                            break;
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return result;
            }
            /// <summary>
            /// Clears the type's synchronized rows and, for jobs and devices, its stored time, then
            /// runs Update so the data is loaded again from the start. The clearing does not depend
            /// on the checks inside Update, so while the app is offline the rows are removed and
            /// Reset returns false.
            /// </summary>
            public static bool Reset(Database.SynchronizeType eType)
            {
                bool result = false;
                try
                {
                    switch (eType)
                    {
                        case Database.SynchronizeType.Job:
                            Database.Synchronize.Data.ResetJob();
                            break;
                        case Database.SynchronizeType.Device:
                            Database.Synchronize.Data.ResetDevice();
                            break;
                        case Database.SynchronizeType.WorkPerformance:
                            Database.Synchronize.Data.ResetWorkPerformance();
                            break;
                    }
                    result = Database.Synchronize.Update(eType);
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return result;
            }
            /// <summary>
            /// Per-type routines behind Update and Reset.
            /// </summary>
            private static class Data
            {
                /// <summary>
                /// Incremental job download. It reads the last stored time for Job and asks the
                /// server for up to 100 jobs changed since then and for the ids of jobs deleted
                /// since then. It saves and deletes those locally, then stores the newest change
                /// time it received. Server errors are shown with ApiExceptionAlert, and other
                /// request failures are ignored; either way, the reply object created before that
                /// request is kept, and the other request still runs. Returns true if this batch
                /// saved or deleted anything.
                /// </summary>
                public static bool UpdateJob()
                {
                    bool result = false;
                    bool bRepeat = false;
                    try
                    {
                        DateTime date = Database.SynchronizeTime.GetTime(Database.GetTypeID(Database.SynchronizeType.Job));
                        Api.Class.Job.JobChanged iJobChangedAPI = new Api.Class.Job.JobChanged();
                        try
                        {
                            iJobChangedAPI = new Api.ServiceClient.Job().GetChanged(Database.Synchronize.UpdateBatchCount, date);
                        }
                        catch (Api.Class.ServiceException iApiException)
                        {
                            Utility.ApiExceptionAlert(iApiException);
                        }
                        catch (Exception)
                        {
                        }
                        // When the request failed, the reply here is the object created before the
                        // call, so nothing is saved unless it holds items.
                        if (iJobChangedAPI != null && iJobChangedAPI.items.Count > 0)
                        {
                            // A full page of 100 or more items means more changes may be waiting,
                            // so another round runs after the time is saved.
                            if (iJobChangedAPI.items.Count >= Database.Synchronize.UpdateBatchCount)
                            {
                                bRepeat = true;
                            }
                            foreach (Api.Class.Job iJobAPI in iJobChangedAPI.items)
                            {
                                // Each API job becomes a row through ConvertFromApi and replaces
                                // any stored row with the same id.
                                Database.Job.Save(new Database.Class.Job().ConvertFromApi(iJobAPI));
                            }
                            result = true;
                        }
                        Api.Class.DeletedChanged iDeletedChangedAPI = new Api.Class.DeletedChanged();
                        try
                        {
                            // Deletions are requested from the same start time as the changes, not
                            // from the time reached by this batch.
                            iDeletedChangedAPI = new Api.ServiceClient.Generally().GetDeletedChanged(Database.GetTypeID(Database.SynchronizeType.Job), date);
                        }
                        catch (Api.Class.ServiceException iApiException)
                        {
                            Utility.ApiExceptionAlert(iApiException);
                        }
                        catch (Exception)
                        {
                        }
                        if (iDeletedChangedAPI != null && iDeletedChangedAPI.items.Count > 0)
                        {
                            foreach (int id in iDeletedChangedAPI.items)
                            {
                                // Delete(int) ignores 0 and removes only rows with a positive id.
                                Database.Job.Delete(id);
                            }
                            result = true;
                        }
                        // The stored time moves only if something was applied, and only forward:
                        // it becomes the latest of the stored time and the changed times of the
                        // non-empty replies. Example: with stored time T0, a change reply with
                        // changed T2 and a deletion reply with the earlier time T1, the saved time
                        // is T2.
                        if (result)
                        {
                            if (iJobChangedAPI != null && iJobChangedAPI.items.Count > 0 && iJobChangedAPI.changed > date)
                            {
                                date = iJobChangedAPI.changed;
                            }
                            if (iDeletedChangedAPI != null && iDeletedChangedAPI.items.Count > 0 && iDeletedChangedAPI.changed > date)
                            {
                                date = iDeletedChangedAPI.changed;
                            }
                            Database.SynchronizeTime.Save(Database.GetTypeID(Database.SynchronizeType.Job), date);
                        }
                        // The repeat calls UpdateJob again. That call rereads the time just saved
                        // and so asks for the next page, but its result is not added to this
                        // call's return value. With 250 pending changes, the rounds would fetch
                        // 100, 100 and 50 items, as long as each reply's changed time moves
                        // forward.
                        if (bRepeat)
                        {
                            Database.Synchronize.Data.UpdateJob();
                        }
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                /// <summary>
                /// Deletes all jobs with positive ids and the Job time, so the next UpdateJob
                /// starts again from the default start time.
                /// </summary>
                public static void ResetJob()
                {
                    try
                    {
                        Database.Job.DeleteAll(true);
                        Database.SynchronizeTime.Delete(Database.GetTypeID(Database.SynchronizeType.Job));
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                }
                /// <summary>
                /// Same algorithm as UpdateJob, applied to devices, with the Device TypeID used for
                /// the stored time and the deleted-ids query.
                /// </summary>
                public static bool UpdateDevice()
                {
                    bool result = false;
                    bool bRepeat = false;
                    try
                    {
                        DateTime date = Database.SynchronizeTime.GetTime(Database.GetTypeID(Database.SynchronizeType.Device));
                        Api.Class.Device.DeviceChanged iDeviceChangedAPI = new Api.Class.Device.DeviceChanged();
                        try
                        {
                            iDeviceChangedAPI = new Api.ServiceClient.Device().GetChanged(Database.Synchronize.UpdateBatchCount, date);
                        }
                        catch (Api.Class.ServiceException iApiException)
                        {
                            Utility.ApiExceptionAlert(iApiException);
                        }
                        catch (Exception)
                        {
                        }
                        if (iDeviceChangedAPI != null && iDeviceChangedAPI.items.Count > 0)
                        {
                            if (iDeviceChangedAPI.items.Count >= Database.Synchronize.UpdateBatchCount)
                            {
                                bRepeat = true;
                            }
                            foreach (Api.Class.Device iDeviceAPI in iDeviceChangedAPI.items)
                            {
                                Database.Device.Save(new Database.Class.Device().ConvertFromApi(iDeviceAPI));
                            }
                            result = true;
                        }
                        Api.Class.DeletedChanged iDeletedChangedAPI = new Api.Class.DeletedChanged();
                        try
                        {
                            iDeletedChangedAPI = new Api.ServiceClient.Generally().GetDeletedChanged(Database.GetTypeID(Database.SynchronizeType.Device), date);
                        }
                        catch (Api.Class.ServiceException iApiException)
                        {
                            Utility.ApiExceptionAlert(iApiException);
                        }
                        catch (Exception)
                        {
                        }
                        if (iDeletedChangedAPI != null && iDeletedChangedAPI.items.Count > 0)
                        {
                            foreach (int id in iDeletedChangedAPI.items)
                            {
                                Database.Device.Delete(id);
                            }
                            result = true;
                        }
                        if (result)
                        {
                            if (iDeviceChangedAPI != null && iDeviceChangedAPI.items.Count > 0 && iDeviceChangedAPI.changed > date)
                            {
                                date = iDeviceChangedAPI.changed;
                            }
                            if (iDeletedChangedAPI != null && iDeletedChangedAPI.items.Count > 0 && iDeletedChangedAPI.changed > date)
                            {
                                date = iDeletedChangedAPI.changed;
                            }
                            Database.SynchronizeTime.Save(Database.GetTypeID(Database.SynchronizeType.Device), date);
                        }
                        // Fetches the next page, as in UpdateJob; the result of this call is not
                        // returned.
                        if (bRepeat)
                        {
                            Database.Synchronize.Data.UpdateDevice();
                        }
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                /// <summary>
                /// Deletes devices with positive ids and the Device time; rows with id 0 or below
                /// stay.
                /// </summary>
                public static void ResetDevice()
                {
                    try
                    {
                        Database.Device.DeleteAll(true);
                        Database.SynchronizeTime.Delete(Database.GetTypeID(Database.SynchronizeType.Device));
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                }
                /// <summary>
                /// Full refresh, not incremental. It asks for the logged-in user's active work
                /// performances and keeps those with a job. It then removes local server rows that
                /// are no longer in that list and reloads each listed record by id. No time is read
                /// or written. Returns true only when a non-empty list was applied.
                /// </summary>
                public static bool UpdateWorkPerformance()
                {
                    bool result = false;
                    try
                    {
                        List<Api.Class.WorkPerformance> iWorkPerformanceAPIList = new List<Api.Class.WorkPerformance>();
                        try
                        {
                            // If this request fails in any way, the routine ends with false before
                            // local data is touched.
                            iWorkPerformanceAPIList = new Api.ServiceClient.WorkPerformance().GetActiveList(App.Instance.Logged.user.id);
                        }
                        catch (Api.Class.ServiceException iApiException)
                        {
                            Utility.ApiExceptionAlert(iApiException);
                            return result;
                        }
                        catch (Exception)
                        {
                            return result;
                        }
                        if (iWorkPerformanceAPIList != null && iWorkPerformanceAPIList.Count > 0)
                        {
                            // Entries with id_job 0 or below are dropped. If that leaves nothing,
                            // the else branch below clears the user's rows with positive ids.
                            iWorkPerformanceAPIList = iWorkPerformanceAPIList.Where((Api.Class.WorkPerformance i) => i.id_job > 0).ToList<Api.Class.WorkPerformance>();
                        }
                        if (iWorkPerformanceAPIList != null && iWorkPerformanceAPIList.Count > 0)
                        {
                            // Local rows of this user. Only rows with positive ids can be removed
                            // below, so local records with negative ids stay.
                            List<Database.Class.WorkPerformance> list = Database.WorkPerformance.GetList(App.Instance.Logged.user.id);
                            if (list != null && list.Count > 0)
                            {
                                foreach (Database.Class.WorkPerformance iWorkPerformance in list)
                                {
                                    // A local row with a positive id that is missing from the
                                    // server list is deleted. Deleting it from the table does not
                                    // change list, which is an in-memory copy, so the loop
                                    // continues normally.
                                    if (iWorkPerformance.id > 0 && iWorkPerformanceAPIList.Find((Api.Class.WorkPerformance item) => item.id == iWorkPerformance.id) == null)
                                    {
                                        Database.WorkPerformance.Delete(iWorkPerformance);
                                    }
                                }
                            }
                            // List entries are used only for their ids. Each record is fetched
                            // again in full and saved only if the reply has a positive id. A
                            // failure on one record is alerted or ignored, and the loop moves on
                            // to the next.
                            foreach (Api.Class.WorkPerformance iWorkPerformanceAPI in iWorkPerformanceAPIList)
                            {
                                try
                                {
                                    Api.Class.WorkPerformance iWorkPerformanceAPISelected = new Api.ServiceClient.WorkPerformance().Get(iWorkPerformanceAPI.id);
                                    if (iWorkPerformanceAPISelected.id > 0)
                                    {
                                        Database.WorkPerformance.Save(new Database.Class.WorkPerformance().ConvertFromApi(iWorkPerformanceAPISelected));
                                    }
                                }
                                catch (Api.Class.ServiceException iApiException)
                                {
                                    Utility.ApiExceptionAlert(iApiException);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // True even if every individual fetch failed, since the list itself
                            // was non-empty.
                            result = true;
                        }
                        else
                        {
                            // For an empty or null list, all of the user's rows with positive ids
                            // are removed, rows with id 0 or below are kept, and the routine
                            // returns false.
                            Database.WorkPerformance.DeleteAllByUser(App.Instance.Logged.user.id, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                    return result;
                }
                /// <summary>
                /// Removes the user's work performances with positive ids. This type has no stored
                /// time to clear, and the following Update reloads the list.
                /// </summary>
                public static void ResetWorkPerformance()
                {
                    try
                    {
                        Database.WorkPerformance.DeleteAllByUser(App.Instance.Logged.user.id, true);
                    }
                    catch (Exception e)
                    {
                        Utility.WriteError(e.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Query wrapper for SynchronizeTime rows, keyed by SynchronizeType TypeID.
        /// </summary>
        public static class SynchronizeTime
        {
            public static void CreateTable()
            {
                Database.Connection.CreateTableAsync<Database.Class.SynchronizeTime>(SQLite.CreateFlags.None).Wait();
            }
            /// <summary>
            /// Returns the stored time for a type. When there is no row or the query fails, it
            /// returns the default from the class's initializer, so callers get a start time in
            /// every case.
            /// </summary>
            public static DateTime GetTime(int type)
            {
                DateTime result = new Database.Class.SynchronizeTime().time;
                try
                {
                    Database.Class.SynchronizeTime iSynchronizeTime = Database.Connection.Table<Database.Class.SynchronizeTime>().Where((Database.Class.SynchronizeTime i) => i.type == type).FirstOrDefaultAsync().Result;
                    if (iSynchronizeTime != null)
                    {
                        result = iSynchronizeTime.time;
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return result;
            }
            /// <summary>
            /// InsertOrReplace on type keeps one row per type; saving again overwrites the time.
            /// </summary>
            public static void Save(int type, DateTime time)
            {
                try
                {
                    Database.Connection.InsertOrReplaceAsync(new Database.Class.SynchronizeTime
                    {
                        type = type,
                        time = time
                    }).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Returns the row for a type, or null when it is absent; a blank row, with type 0 and
            /// the default time, comes back only on query failure.
            /// </summary>
            public static Database.Class.SynchronizeTime Get(int type)
            {
                Database.Class.SynchronizeTime result = new Database.Class.SynchronizeTime();
                try
                {
                    result = Database.Connection.Table<Database.Class.SynchronizeTime>().Where((Database.Class.SynchronizeTime i) => i.type == type).FirstOrDefaultAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return result;
            }
            public static void Delete(Database.Class.SynchronizeTime iSynchronizeTime)
            {
                try
                {
                    Database.Connection.DeleteAsync(iSynchronizeTime).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes the row for a type. A type of 0 returns immediately, so the row of a type
            /// whose TypeID is 0 cannot be removed through this overload.
            /// </summary>
            public static void Delete(int type)
            {
                try
                {
                    if (type == 0)
                    {
                        return;
                    }
                    Database.Class.SynchronizeTime synchronizeTime = Database.SynchronizeTime.Get(type);
                    if (synchronizeTime != null)
                    {
                        Database.SynchronizeTime.Delete(synchronizeTime);
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
        }
        /// <summary>
        /// Query wrapper for the WorkPerformance table.
        /// </summary>
        public static class WorkPerformance
        {
            public static void CreateTable()
            {
                Database.Connection.CreateTableAsync<Database.Class.WorkPerformance>(SQLite.CreateFlags.None).Wait();
            }

            public static Database.Class.WorkPerformance Get(int id)
            {
                Database.Class.WorkPerformance result = new Database.Class.WorkPerformance();
                try
                {
                    result = Database.Connection.Table<Database.Class.WorkPerformance>().Where((Database.Class.WorkPerformance i) => i.id == id).FirstOrDefaultAsync().Result;
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return result;
            }
            /// <summary>
            /// A positive id_user returns that user's rows; 0 or a negative value returns all rows.
            /// </summary>
            public static List<Database.Class.WorkPerformance> GetList(int id_user = 0)
            {
                List<Database.Class.WorkPerformance> list = new List<Database.Class.WorkPerformance>();
                try
                {
                    if (id_user > 0)
                    {
                        list = Database.Connection.Table<Database.Class.WorkPerformance>().Where((Database.Class.WorkPerformance item) => item.id_user == id_user).ToListAsync().Result;
                    }
                    else
                    {
                        list = Database.Connection.Table<Database.Class.WorkPerformance>().ToListAsync().Result;
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return list;
            }
            /// <summary>
            /// InsertOrReplace on id, so server records and local records with negative ids are
            /// both written by their key.
            /// </summary>
            public static int Save(Database.Class.WorkPerformance iWorkPerformance)
            {
                try
                {
                    Database.Connection.InsertOrReplaceAsync(iWorkPerformance).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
                return iWorkPerformance.id;
            }
            public static void Delete(Database.Class.WorkPerformance iWorkPerformance)
            {
                try
                {
                    Database.Connection.DeleteAsync(iWorkPerformance).Wait();
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes a row by id. An id of 0 is ignored, and only rows with a positive id are
            /// removed.
            /// </summary>
            public static void Delete(int id)
            {
                try
                {
                    if (id == 0)
                    {
                        return;
                    }
                    Database.Class.WorkPerformance workPerformance = Database.WorkPerformance.Get(id);
                    if (workPerformance != null && workPerformance.id > 0)
                    {
                        Database.WorkPerformance.Delete(workPerformance);
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Deletes one user's rows by the sign of the id: saved true removes positive ids, and
            /// false removes 0 and below. id_user is an int, so the formatted SQL holds only its
            /// decimal form.
            /// </summary>
            public static void DeleteAllByUser(int id_user, bool saved = true)
            {
                try
                {
                    if (saved)
                    {
                        Database.Connection.ExecuteAsync(string.Format("DELETE FROM [{0}] WHERE id_user={1} AND id > 0", "WorkPerformance", id_user), new object[0]).Wait();
                    }
                    else
                    {
                        Database.Connection.ExecuteAsync(string.Format("DELETE FROM [{0}] WHERE id_user={1} AND id <= 0", "WorkPerformance", id_user), new object[0]).Wait();
                    }
                }
                catch (Exception e)
                {
                    Utility.WriteError(e.ToString());
                }
            }
            /// <summary>
            /// Next local id below every negative id in the table: the smallest negative id minus
            /// 1, so -5 gives -6. With no negative ids, MIN yields NULL, which either reads as 0 or
            /// throws, and both paths give -1. Any other failure also gives -1.
            /// </summary>
            public static int NewId()
            {
                int result;
                try
                {
                   result = Database.Connection.ExecuteScalarAsync<int>("SELECT MIN(id) FROM WorkPerformance WHERE id < 0", new object[0]).Result - 1;
                }
                catch (Exception)
                {
                    result = -1;
                }
                return result;
            }
        }
    }
}
