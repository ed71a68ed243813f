/*
 * Defines the shared contract of a request/response service API: serializable data classes whose
 * data-contract names fix the keys used on the wire, and, for each business area, a server-side
 * interface of handlers plus a client-side interface of typed calls. Every server-side interface
 * except IPublic extends IService, so a handler class must also provide Process, which receives
 * the request path and the ServiceHeader. Client calls return entity objects, lists of them, or a
 * State carrying a success flag and a string result. Change-feed classes derive from Changed and
 * pair its timestamp with an items list, and the matching GetChanged-style calls take a DateTime
 * argument alongside a count or type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
//ulohy spojene s rozhranim - mozu byt definovane ako dedicnost z uz existujucej struktury
namespace Api
{
    /// <summary>
    /// Class has no members of its own and only acts as an outer container: every data class, enum
    /// and interface of the API is nested inside it, so outside code names them as Class.Income,
    /// Class.Partner.Roles and so on, while nested types can refer to each other, IService
    /// included, without the prefix.
    /// </summary>
    public class Class
    {
        #region Cls_Stav
        //struktura reprezentuje stav spracovanej requestu, obsahuje status, pripdane data a jej format pre serializaciu
        [DataContract(Name = "state")]
        public class State
        {
            /// <summary>
            /// A freshly built State reports failure with no result, so a handler that returns one
            /// without setting success tells the client the call did not succeed; for example, new
            /// State() serializes with success false and result null.
            /// </summary>
            public State()
            {
                success = false;
                result = null;
            }
            /// <summary>
            /// The wire key comes from the DataMember name, not from the property name, so renaming
            /// the property in C# leaves the serialized key unchanged.
            /// </summary>
            [DataMember(Name = "success")]
            public bool success { get; set; }

            /// <summary>
            /// The result is a plain string, so any structured payload has to be turned into text
            /// by the sender and parsed back by the receiver.
            /// </summary>
            [DataMember(Name = "result")]
            public String result { get; set; }
        }
        #endregion

        #region hlavicka request headera
        //struktura reprezentuje HTTP request hlavicku, je vyuzita na kontrolu autorizovaneho pristupu prichadzajucich requestov, POZOR, obsahuje citlive data
        public class ServiceHeader
        {
            /// <summary>
            /// The header is handed to IService.Process and to IPublic.Report together with the
            /// request, which is how handlers get the caller's user and company ids and the
            /// connection string.
            /// </summary>
            public int id_user { get; set; }
            public int id_company { get; set; }
            public String connection { get; set; }

            /// <summary>
            /// The defaults give a header that nobody filled zero ids and an empty connection
            /// rather than nulls, so string operations on connection do not throw on an unfilled
            /// header.
            /// </summary>
            public ServiceHeader()
            {
                id_user = 0;
                id_company = 0;
                connection = String.Empty;
            }
        }
        #endregion

        #region triedy vynimky
        /// <summary>
        /// Carries an HTTP status instead of a message: the base Exception is constructed without a
        /// message, so the status is the only information the exception itself holds.
        /// </summary>
        public class ServiceException : Exception
        {
            /// <summary>
            /// StatusCode is the numeric form of the same enum value; for HttpStatusCode.NotFound,
            /// Status holds NotFound and StatusCode holds 404, and for Unauthorized it holds 401.
            /// </summary>
            public ServiceException(HttpStatusCode code) : base()
            {
                Status = code;
                StatusCode = (Int32)code;
            }

            /// <summary>
            /// Both properties have public setters and are only matched in the constructor, so code
            /// that changes one of them afterwards has to change the other as well or they stop
            /// agreeing.
            /// </summary>
            public Int32 StatusCode { get; set; }

            public HttpStatusCode Status { get; set; }

        }
        #endregion

        #region kontrola zmien - trieda obsahuje datum podla ktoreho sa nasledne urcuje ci je nutne poziadavku vyhodnocovat and pokracovat
        /// <summary>
        /// Base of the three change-feed results shown here, DeletedChanged, Device.DeviceChanged
        /// and Job.JobChanged, each of which adds an items list next to the inherited changed
        /// timestamp.
        /// </summary>
        public class Changed
        {
            public Changed()
            {
                // The constructor puts a fixed, concrete early date into changed instead of
                // leaving DateTime.MinValue, so a Changed that is never filled still carries a
                // real date.
                changed = new DateTime(2000, 1, 1);
            }

            [DataMember(Name = "changed")]
            public DateTime changed { get; set; }
        }

        /// <summary>
        /// items holds plain integer ids rather than whole objects; this is the type
        /// IGenerallyClient.GetDeletedChanged returns.
        /// </summary>
        public class DeletedChanged : Changed
        {
            public DeletedChanged()
            {
                // Starting with an empty list means a result without entries serializes an empty
                // list instead of a missing one, and callers can add to it or iterate it without a
                // null check.
                items = new List<int>();
            }
            [DataMember(Name = "items")]
            public List<int> items { get; set; }
        }
        #endregion

    #region prilohy
    /// <summary>
    /// Holds attachment metadata together with the file content itself: filebytes carries the raw
    /// bytes, and filename and filename_original are two separate name fields. id_parent together
    /// with type_parent points at the owning record, and the client GetList asks by exactly that
    /// pair.
    /// </summary>
    [DataContract(Name = "attachment")]
    public class Attachment
    {
        //atributy
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "id_parent")]
        public int id_parent { get; set; }
        [DataMember(Name = "type_parent")]
        public int type_parent { get; set; }
        [DataMember(Name = "type_attachment")]
        public int type_attachment { get; set; }
        [DataMember(Name = "name")]
        public String name { get; set; }
        [DataMember(Name = "desc")]
        public String desc { get; set; }
        [DataMember(Name = "order")]
        public int order { get; set; }
        [DataMember(Name = "filename")]
        public String filename { get; set; }
        [DataMember(Name = "filename_original")]
        public String filename_original { get; set; }
        [DataMember(Name = "filebytes")]
        public Byte[] filebytes { get; set; }

        /// <summary>
        /// type_parent and type_attachment are plain ints on the wire, so these enums are applied
        /// by casting: (int)TypeParent.Job is 2, and a stored 7 reads back as WorkPerformance. A
        /// value that no member has, such as 4, still casts without error but matches no named
        /// member.
        /// </summary>
        public enum TypeParent { Income = 1, Job = 2, Device = 3, WorkPerformance = 7 } // type_parent
        /// <summary>
        /// TypeAttachment.None is 0, which is also the default of an unset int, so an Attachment
        /// whose type_attachment was never assigned reads as None.
        /// </summary>
        public enum TypeAttachment { None = 0, Other = 1 } // type_attachment

        #region metody
        //server side
        public interface IAttachment : IService
        {
            /// <summary>
            /// Server-side handlers like these take no arguments and return nothing, so request
            /// input and response output cannot pass through their signatures; Process, inherited
            /// from IService, is the member that receives the path and the header.
            /// </summary>
            void Create();
            void GetList();
        }

        //client side
        public interface IAttachmentClient
        {
            /// <summary>
            /// Create sends a whole Attachment, bytes included, and gets a State back; GetList
            /// takes a parent id and a parent type, the same pair stored in id_parent and
            /// type_parent.
            /// </summary>
            State Create(Class.Attachment iAttachment);
            List<Attachment> GetList(int id_parent, int id_parent_type);
        }
        #endregion
    }
    #endregion

    #region constant
    /// <summary>
    /// Pairs an id with its text; the client fetches several at once by passing an int array of ids
    /// to GetList and receives a list of Constant back.
    /// </summary>
    [DataContract(Name = "Constant")]
    public class Constant
    {
        //atributy
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "text")]
        public String text { get; set; }

        #region metody
        //server side
        public interface IConstant : IService
        {
            void GetList();
        }

        //client side
        public interface IConstantClient
        {
            List<Constant> GetList(int[] id);
        }
        #endregion
    }
    #endregion

    #region Despatch
    /// <summary>
    /// Despatch declares no constructor, so every member starts at its type default: strings null,
    /// numbers 0, finished false and date DateTime.MinValue.
    /// </summary>
    [DataContract(Name = "Despatch")]
    public class Despatch
    {
        //atributy
        [DataMember(Name = "id")]
        public int id { get; set; }
        /// <summary>
        /// With EmitDefaultValue false, a date equal to DateTime.MinValue is left out of the
        /// serialized output instead of being written; since Despatch has no constructor, a new
        /// instance sends no date key until date is assigned.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "date")]
        public DateTime date { get; set; }
        [DataMember(Name = "id_company")]
        public int id_company { get; set; }
        [DataMember(Name = "id_job")]
        public int id_job { get; set; }
        [DataMember(Name = "id_product")]
        public int id_product { get; set; }
        [DataMember(Name = "company")]
        public String company { get; set; }
        [DataMember(Name = "job")]
        public String job { get; set; }
        [DataMember(Name = "job_number")]
        public String job_number { get; set; }
        [DataMember(Name = "product")]
        public String product { get; set; }
        [DataMember(Name = "finished")]
        public Boolean finished { get; set; }
        /// <summary>
        /// quantity is a decimal, like the return value of GetDeliveredQuantity, so fractional
        /// amounts are kept exactly instead of being rounded the way a floating-point type would.
        /// </summary>
        [DataMember(Name = "quantity")]
        public Decimal quantity { get; set; }

        //methods
        public interface IDespatch : IService
        {
            /// <summary>
            /// The four server handlers match the four client calls one to one by name.
            /// </summary>
            void GetList();
            void GetCustomFilter();
            void GetDeliveredQuantity();
            void UpdPlaceByIncome();
        }

        //client side
        public interface IDespatchClient
        {
            /// <summary>
            /// GetList and GetCustomFilter both take a Boolean income flag; UpdPlaceByIncome takes
            /// the despatch id together with a job id and a product id and reports its outcome
            /// through State.
            /// </summary>
            List<Despatch> GetList(Boolean income);
            List<DespatchFilter> GetCustomFilter(Boolean income);
            Decimal GetDeliveredQuantity(int id);
            State UpdPlaceByIncome(int id, int id_job, int id_product);
        }

        //filter
        [DataContract]
        public class DespatchFilter
        {
            /// <summary>
            /// Defaults of 0 and empty strings mean a filter entry serializes no null strings
            /// unless a caller sets one to null.
            /// </summary>
            public DespatchFilter()
            {
                id_job = 0;
                job_number = String.Empty;
                value = String.Empty;
            }

            [DataMember(Name = "id_job")]
            public int id_job { get; set; }

            [DataMember(Name = "job_number")]
            public String job_number { get; set; }

            [DataMember(Name = "value")]
            public String value { get; set; }
        }
    }
    #endregion
        
    #region zariadenia
    //trieda reprezentuje obal, ktory nesie informacie o zmenach v triede zariadenie
    [DataContract(Name = "device")]
    public class Device
    {
        /// <summary>
        /// Strings start empty rather than null, so a newly made Device serializes empty values and
        /// string calls on its members do not throw.
        /// </summary>
        public Device()
        {
            id = 0;
            name = String.Empty;
            code = String.Empty;
            ean = String.Empty;
        }

        //atributy
        [DataMember(Name = "id")]
        public int id { get; set; }

        [DataMember(Name = "name")]
        public String name { get; set; }

        [DataMember(Name = "code")]
        public String code { get; set; }

        [DataMember(Name = "ean")]
        public String ean { get; set; }

        //metody
        public class DeviceChanged : Changed
        {
            /// <summary>
            /// Combines the inherited changed timestamp with the devices of one response; the list
            /// starts empty, so a response with no devices still has an items array.
            /// </summary>
            public DeviceChanged()
            {
                items = new List<Device>();
            }

            [DataMember(Name = "items")]
            public List<Device> items { get; set; }
        }

        /// <summary>
        /// Devices are reached only through change retrieval here; this interface offers no create
        /// or get-by-id handler.
        /// </summary>
        public interface IDevice:IService
        {
            void GetChanged(); 
        }

        public interface IDeviceClient
        {
            /// <summary>
            /// GetChanged takes an int iBatchCount and a DateTime dChanged and returns a
            /// DeviceChanged, whose inherited changed member has the same type as dChanged.
            /// </summary>
            DeviceChanged GetChanged(int iBatchCount, DateTime dChanged);
        }
    }
    #endregion

    #region finder
    //trieda je pouzita na vyhladavanie v ramci aplikacie (externe api aplikacia tuto triedu nevyuziva)
    [DataContract(Name = "finder")]
    public class Finder
    {
        //atributy
        [DataMember(Name = "id")]
        public int id { get; set; }
        /// <summary>
        /// Search results for every entity share this one shape of id, name and note.
        /// </summary>
        [DataMember(Name = "name")]
        public String name { get; set; }
        [DataMember(Name = "note")]
        public String note { get; set; }

        //metody
        public interface IFinder : IService
        {
            /// <summary>
            /// The server exposes one FindData handler taking a source string, while the client has
            /// a separate method per entity kind, each taking a keyword.
            /// </summary>
            void FindData(String sSource);
        }

        //metody klientska strana
        public interface IFinderClient
        {
            /// <summary>
            /// Every client search returns List&lt;Finder&gt;, so callers get only id, name and
            /// note and need a further call, such as Job.IJobClient.GetByID, when they want the
            /// full record.
            /// </summary>
            List<Finder> Company(String sKeyword);
            List<Finder> Job(String sKeyword);
            List<Finder> Product(String sKeyword);
            List<Finder> Device(String sKeyword);
            List<Finder> Task(String sKeyword);
            List<Finder> Place(String sKeyword);
        }
    }
    #endregion

    #region Income
    //trieda reprezentujuca hlavicku prijemky
    [DataContract(Name = "income")]
    public class Income
    {
        //definice tovarni
        public Income()
        {
            // date starts at DateTime.Now, the local time of the machine creating the object;
            // kind_name and id_stock are not set here and so start as null and 0. Data contract
            // deserialization does not run constructors, so these defaults apply only to objects
            // created in code, and a received Income has only the values its payload contained.
            id = 0;
            type = 0;
            kind = 0;
            date = DateTime.Now;
            number = String.Empty;
            id_company = 0;
            id_job = 0;
            company = String.Empty;
            job = String.Empty;
            job_number = String.Empty;
            // items starts as an empty list, so an Income holding only its head still serializes
            // an items array, and code can append items without creating the list first.
            items = new List<IncomeItem>();
        }

        //atributy
        [DataMember(Name = "id")]
        public int id { get; set; }

        [DataMember(Name = "type")]
        public int type { get; set; }

        [DataMember(Name = "kind")]
        public int kind { get; set; }

        [DataMember(Name = "kind_name")]
        public String kind_name { get; set; }

        /// <summary>
        /// Unlike Despatch, a new Income already holds the current time, so the EmitDefaultValue
        /// rule drops date only when a caller explicitly sets it to DateTime.MinValue.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "date")]
        public DateTime date { get; set; }

        [DataMember(Name = "number")]
        public String number { get; set; }

        /// <summary>
        /// id_stock is left out of the constructor and therefore starts at 0, like any unset int.
        /// </summary>
        [DataMember(Name = "id_stock")]
        public int id_stock { get; set; }

        [DataMember(Name = "id_company")]
        public int id_company { get; set; }

        [DataMember(Name = "id_job")]
        public int id_job { get; set; }

        [DataMember(Name = "company")]
        public String company { get; set; }

        [DataMember(Name = "job")]
        public String job { get; set; }

        [DataMember(Name = "job_number")]
        public String job_number { get; set; }

        [DataMember(Name = "items")]
        public List<IncomeItem> items { get; set; }

        //trieda, ktora reprezentuje polozky prijemky
        [DataContract]
        public class IncomeItem
        {
            /// <summary>
            /// Each item starts with zero amounts and zero ids; id_income ties an item back to its
            /// Income by id and stays 0 until it is assigned.
            /// </summary>
            public IncomeItem()
            {
                id = 0;
                id_income = 0;
                id_product = 0;
                id_delivery_place = 0;
                name = String.Empty;
                code = String.Empty;
                quantity = Decimal.Zero;
                price = Decimal.Zero;
                price_sale = Decimal.Zero;
                // The unit default is a fixed text, so an item created without a unit still
                // serializes one; Order.OrderItem uses the same default, while Product starts with
                // an empty unit.
                unit = "ks";
                vat = 0;
            }

            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "id_income")]
            public int id_income { get; set; }

            [DataMember(Name = "id_product")]
            public int id_product { get; set; }

            [DataMember(Name = "id_delivery_place")]
            public int id_delivery_place { get; set; }

            [DataMember(Name = "name")]
            public String name { get; set; }

            [DataMember(Name = "code")]
            public String code { get; set; }

            [DataMember(Name = "quantity")]
            public Decimal quantity { get; set; }

            /// <summary>
            /// price and price_sale are two independent decimals; nothing here derives one from the
            /// other, so whoever builds the item has to fill both.
            /// </summary>
            [DataMember(Name = "price")]
            public Decimal price { get; set; }

            [DataMember(Name = "price_sale")]
            public Decimal price_sale { get; set; }

            [DataMember(Name = "unit")]
            public String unit { get; set; }

            [DataMember(Name = "vat")]
            public int vat { get; set; }
        }

        //trieda reprezentuje kontaktnu osobu dodavatela
        [DataContract]
        public class IncomeContactPerson
        {
            /// <summary>
            /// Strings start empty, so a contact without an email serializes an empty value rather
            /// than null. On the server side of Income, Create takes a Boolean OnlyHead flag, while
            /// the client splits creation into Create and CreateHead.
            /// </summary>
            public IncomeContactPerson()
            {
                id = 0;
                name = String.Empty;
                email = String.Empty;
            }

            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "name")]
            public String name { get; set; }

            [DataMember(Name = "email")]
            public String email { get; set; }
        }

        //metody
        //server side
        public interface IIncome : IService
        {
            //ziskava prijemku podla ID
            void Get();

            //ziskava zoznam aktualnych prijemiek
            void GetList();

            //vytvori prijemku
            void Create(Boolean OnlyHead);

            //vytvori polozku prijemky
            void CreateItem();

            //vraci prijemku do teoretickeho stavu pred editaciou
            void Rollback();

            //zmaze prijemku
            void Delete();

            //vrati zoznam emailov na ktore sa moze zaslat notifikacia o prijemke
            void GetContactPersons();

            //odosle mailom notifikaciu o prijatom tovare
            void SendViaEmail();
        }

        //client side
        public interface IIncomeClient
        {
            //ziskava prijemku podla id
            Income Get(int id);

            //ziskava zoznam aktualnych prijemiek
            List<Income> GetList(int iType, DateTime dFrom, DateTime dTo);

            // vytvori prijemku
            State Create(Income iIncome);

            //vytvori hlavicku prijemky
            State CreateHead(Income iIncome);

            //vytvori polozku prijemky
            State CreateItem(Income iIncomeItem);

            //vraci prijemku do teoretickeho stavu pred editaciou
            State Rollback(Income iIncome);

            //zmaze prijemku
            State Delete(int id);

            //vrati zoznam emailov na ktore sa moze zaslat notifikacia o prijemke
            List<IncomeContactPerson> GetContactPersons(int id);

            //odosle mailom notifikaciu o prijatom tovare
            State SendViaEmail(int id);
        }
    }
        #endregion Income

        #region zakazky
        //trieda reprezentujuca zakazku
        [DataContract(Name = "job")]
        public class Job
        {
            /// <summary>
            /// A new Job gets the current time for both date and date_production and a fresh
            /// Partner, which in turn builds its own Roles, so a Job created in code holds a
            /// complete partner object from the start.
            /// </summary>
            public Job()
            {
                id = 0;
                id_parent = 0;
                date = DateTime.Now;
                date_production = DateTime.Now;
                name = String.Empty;
                number_job = String.Empty;
                number_demand = String.Empty;
                name = String.Empty;
                description = String.Empty;
                // Because partner is set here, code can read job.partner.roles without null checks
                // on a locally built Job; a Job received from the wire has a partner only if the
                // payload contained one, since deserialization skips constructors.
                partner = new Partner();
            }

            //atributy
            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "id_parent")]
            public int id_parent { get; set; }

            /// <summary>
            /// Both dates start at DateTime.Now, so the EmitDefaultValue rule omits them only when
            /// they are set to DateTime.MinValue.
            /// </summary>
            [DataMember(EmitDefaultValue = false, Name = "date")]
            public DateTime date { get; set; }

            [DataMember(EmitDefaultValue = false, Name = "date_production")]
            public DateTime date_production { get; set; }

            [DataMember(Name = "name")]
            public String name { get; set; }
            
            [DataMember(Name = "description")]
            public String description { get; set; }

            [DataMember(Name = "number_job")]
            public String number_job { get; set; }

            [DataMember(Name = "number_demand")]
            public String number_demand { get; set; }

            [DataMember(Name = "partner")]
            public Partner partner { get; set; }

            //uchova zmenu zoznamu zakazok
            public class JobChanged : Changed
            {
                /// <summary>
                /// Nested inside Job, so outside code names it Class.Job.JobChanged; this is the
                /// type IJobClient.GetChanged returns, and its items list starts empty.
                /// </summary>
                public JobChanged()
                {
                    items = new List<Job>();
                }

                [DataMember(Name = "items")]
                public List<Job> items { get; set; }
            }

        //metody
        //server side
        public interface IJob : IService
        {
            /// <summary>
            /// The server has one Get handler, while the client looks a job up in two ways, by
            /// database id and by Tlgp operation id, alongside Create, GetChanged and a filtered
            /// GetList.
            /// </summary>
            void Get();
            void GetList();
            void GetChanged();
            void Create();
        }

        //client side
        public interface IJobClient
        {
            //prida novu zakazku
            State Create(Job iJob);

            //ziskava zakazku podla jej ID v databaze
            Job GetByID(int id);

            //nacita zakazku podla pridruzeneho TLGP operations
            Job GetByTlgpOperation(int id);

            //ziskava zmeny
            JobChanged GetChanged(int iBatchCount, DateTime dChanged);

            //ziskava zoznam zakazok
            List<Job> GetList(DateTime dFrom, DateTime dTo, int iJobState, int iCompanyId, string sNumber);
        }
        }
        #endregion

        #region login/logout
        //trieda reprezentujuca prihlasenie uzivatela do systemu
        [DataContract]
        public class Login
        {
            /// <summary>
            /// Every reference member starts non-null: a fresh Partner for user and empty strings
            /// for the three auth strings, with auth_id at 0, so until authorization fills them a
            /// Login names no one.
            /// </summary>
            public Login()
            {
                user = new Partner();
                auth_token = String.Empty;
                auth_token_auto = String.Empty;
                auth_cid = String.Empty;
                auth_id = 0;
            }

            [DataMember(Name = "user")]
            public Partner user { get; set; }

            [DataMember(Name = "auth_token")]
            public String auth_token { get; set; }

            /// <summary>
            /// auth_token and auth_token_auto are separate values; ILoginClient.Logout takes both
            /// as sToken and sTokenAuto, and AuthorizeAuto takes a cid with an auto token, the same
            /// kinds of values as auth_cid and auth_token_auto.
            /// </summary>
            [DataMember(Name = "auth_token_auto")]
            public String auth_token_auto { get; set; }

            [DataMember(Name = "auth_cid")]
            public String auth_cid { get; set; }

            [DataMember(Name = "auth_id")]
            public int auth_id { get; set; }

            //metody
            public interface ILogin : IService
            {
                /// <summary>
                /// The four server handlers match the four client calls one to one by name.
                /// </summary>
                void Authorize();
                void AuthorizeAuto();
                void AuthorizeBanTime();
                void Logout();
            }

            public interface ILoginClient
            {
                /// <summary>
                /// Authorize receives a cid, user name, password and rfid string together with an
                /// auto-login flag and returns a Login holding the user and the auth values.
                /// </summary>
                Login Authorize(String sCID, String sUserName, String sUserPassword, string sRfid, Boolean bAutoLogin);
                Login AuthorizeAuto(String sCID, String sTokenAuto);
                int AuthorizeBanTime();
                State Logout(String sToken, String sTokenAuto);
            }
        }
        #endregion

        #region objednavky
        //trieda reprezentujuca objednavku
        [DataContract(Name = "order")]
        public class Order
        {
            /// <summary>
            /// Same layout and defaults as Income without kind, kind_name and id_stock: date starts
            /// at DateTime.Now and items at an empty list.
            /// </summary>
            public Order()
            {
                id = 0;
                type = 0;
                date = DateTime.Now;
                number = String.Empty;
                id_company = 0;
                id_job = 0;
                company = String.Empty;
                job = String.Empty;
                job_number = String.Empty;
                items = new List<OrderItem>();
            }

            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "type")]
            public int type { get; set; }

            [DataMember(EmitDefaultValue = false, Name = "date")]
            public DateTime date { get; set; }

            [DataMember(Name = "number")]
            public String number { get; set; }

            [DataMember(Name = "id_company")]
            public int id_company { get; set; }

            [DataMember(Name = "id_job")]
            public int id_job { get; set; }

            [DataMember(Name = "company")]
            public String company { get; set; }

            [DataMember(Name = "job")]
            public String job { get; set; }

            [DataMember(Name = "job_number")]
            public String job_number { get; set; }

            [DataMember(Name = "items")]
            public List<OrderItem> items { get; set; }

            //trieda reprezentujuca polozku objednavky
            [DataContract]
            public class OrderItem
            {
                /// <summary>
                /// quantity_instock is not set in the constructor and starts at 0 like any unset
                /// decimal, while the other amounts are zeroed explicitly and unit defaults to
                /// "ks".
                /// </summary>
                public OrderItem()
                {
                    id = 0;
                    id_order = 0;
                    id_product = 0;
                    name = String.Empty;
                    code = String.Empty;
                    quantity = Decimal.Zero;
                    price = Decimal.Zero;
                    unit = "ks";
                    vat = 0;
                }

                [DataMember(Name = "id")]
                public int id { get; set; }

                [DataMember(Name = "id_order")]
                public int id_order { get; set; }

                [DataMember(Name = "id_product")]
                public int id_product { get; set; }

                [DataMember(Name = "name")]
                public String name { get; set; }

                [DataMember(Name = "code")]
                public String code { get; set; }

                [DataMember(Name = "quantity")]
                public Decimal quantity { get; set; }

                [DataMember(Name = "quantity_instock")]
                public Decimal quantity_instock { get; set; }

                [DataMember(Name = "price")]
                public Decimal price { get; set; }

                [DataMember(Name = "unit")]
                public String unit { get; set; }

                [DataMember(Name = "vat")]
                public int vat { get; set; }
            }

            //metody
            public interface IOrder : IService
            {
                void Get();
                void GetList();
            }

            public interface IOrderClient
            {
                /// <summary>
                /// Get fetches one order by id; the GetList arguments line up with the Order
                /// members type, date, id_job, id_company and number.
                /// </summary>
                Order Get(int id);
                List<Order> GetList(int iType, DateTime dFrom, DateTime dTo, int iJobId, int iCompanyId, String sNumber);
            }
        }
        #endregion

        #region pouzivatelia aplikacie
        //trieda reprezentujuca pouzivatela
        [DataContract(Name = "partner")]
        public class Partner
        {
            /// <summary>
            /// Only id, the two names, company and roles are set; type is not assigned and
            /// therefore starts as PartnerType.Company, because an enum member defaults to the
            /// value 0, and the remaining strings start as null.
            /// </summary>
            public Partner()
            {
                id = 0;
                firstname = String.Empty;
                lastname = String.Empty;
                company = String.Empty;
                // roles is created here, so a fresh Partner has a permission object in which every
                // flag is false rather than no permission object at all.
                roles = new Roles();
            }

            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "type")]
            public PartnerType type { get; set; }

            [DataMember(Name="company")]
            public String company { get; set; }

            [DataMember(Name = "regid")]
            public String regid { get; set; }

            [DataMember(Name = "taxid")]
            public String taxid { get; set; }

            [DataMember(Name = "vatid")]
            public String vatid { get; set; }

            [DataMember(Name = "firstname")]
            public String firstname { get; set; }

            [DataMember(Name = "lastname")]
            public String lastname { get; set; }

            [DataMember(Name = "street")]
            public String street { get; set; }

            [DataMember(Name = "country")]
            public String country { get; set; }

            [DataMember(Name = "city")]
            public String city { get; set; }

            [DataMember(Name = "zip")]
            public String zip { get; set; }

            [DataMember(Name = "email")]
            public String email { get; set; }

            [DataMember(Name = "phone")]
            public String phone { get; set; }

            [DataMember(Name = "rfid")]
            public String rfid { get; set; }
            
            [DataMember(Name = "administrator")]
            public Boolean administrator { get; set; }

            [DataMember(Name = "titanuser")]
            public Boolean titanuser { get; set; }

            [DataMember(Name = "titancompany")]
            public String titancompany { get; set; }

            [DataMember(Name = "roles")]
            public Roles roles { get; set; }

            //permissions
            [DataContract]
            public class Roles
            {
                /// <summary>
                /// Every flag of a new Roles is false, so a permission holds only where something
                /// explicitly sets it to true.
                /// </summary>
                public Roles()
                {
                    claim_read = false;
                    claim_read = false;
                    document_read = false;
                    document_write = false;
                    job_read = false;
                    job_write = false;
                    job_tlgp_read = false;
                    job_tlgp_write = false;
                    invoice_read = false;
                    invoice_write = false;
                    work_performance_read = false;
                    work_performance_write = false;
                    task_read = false;
                    task_write = false;
                    order_read = false;
                    order_write = false;
                    income_read = false;
                    income_write = false;
                    income_negative_read = false;
                    income_negative_write = false;
                    income_delivery_read = false;
                    income_delivery_write = false;
                    attachment_read = false;
                    attachment_write = false;
                    despatch_read = false;
                    despatch_write = false;
                    despatch_income_read = false;
                    despatch_income_write = false;
                }

                /// <summary>
                /// Flags come in read and write pairs per area; nothing here links the two, so a
                /// write flag can be true while its read flag is false.
                /// </summary>
                [DataMember(Name = "claim_read")]
                public Boolean claim_read { get; set; }

                [DataMember(Name = "claim_write")]
                public Boolean claim_write { get; set; }

                [DataMember(Name = "document_read")]
                public Boolean document_read { get; set; }

                [DataMember(Name = "document_write")]
                public Boolean document_write { get; set; }

                [DataMember(Name = "job_read")]
                public Boolean job_read { get; set; }

                [DataMember(Name = "job_write")]
                public Boolean job_write { get; set; }

                [DataMember(Name = "order_read")]
                public Boolean order_read { get; set; }

                [DataMember(Name = "order_write")]
                public Boolean order_write { get; set; }

                [DataMember(Name = "job_tlgp_read")]
                public Boolean job_tlgp_read { get; set; }

                [DataMember(Name = "job_tlgp_write")]
                public Boolean job_tlgp_write { get; set; }

                [DataMember(Name = "invoice_read")]
                public Boolean invoice_read { get; set; }

                [DataMember(Name = "invoice_write")]
                public Boolean invoice_write { get; set; }

                [DataMember(Name = "work_performance_read")]
                public Boolean work_performance_read { get; set; }

                [DataMember(Name = "work_performance_write")]
                public Boolean work_performance_write { get; set; }

                [DataMember(Name = "task_read")]
                public Boolean task_read { get; set; }

                [DataMember(Name = "task_write")]
                public Boolean task_write { get; set; }

                [DataMember(Name = "income_read")]
                public Boolean income_read { get; set; }

                [DataMember(Name = "income_write")]
                public Boolean income_write { get; set; }

                [DataMember(Name = "income_negative_read")]
                public Boolean income_negative_read { get; set; }

                [DataMember(Name = "income_negative_write")]
                public Boolean income_negative_write { get; set; }

                [DataMember(Name = "income_delivery_read")]
                public Boolean income_delivery_read { get; set; }

                [DataMember(Name = "income_delivery_write")]
                public Boolean income_delivery_write { get; set; }

                [DataMember(Name = "attachment_read")]
                public Boolean attachment_read { get; set; }

                [DataMember(Name = "attachment_write")]
                public Boolean attachment_write { get; set; }

                [DataMember(Name = "despatch_read")]
                public Boolean despatch_read { get; set; }

                [DataMember(Name = "despatch_write")]
                public Boolean despatch_write { get; set; }

                [DataMember(Name = "despatch_income_read")]
                public Boolean despatch_income_read { get; set; }

                [DataMember(Name = "despatch_income_write")]
                public Boolean despatch_income_write { get; set; }

                [DataMember(Name = "product_read")]
                public Boolean product_read { get; set; }

                [DataMember(Name = "product_write")]
                public Boolean product_write { get; set; }

                [DataMember(Name = "device_read")]
                public Boolean device_read { get; set; }

                [DataMember(Name = "device_write")]
                public Boolean device_write { get; set; }
            }

            //enums
            public enum PartnerType
            {
                Company = 0,
                Person = 1
            }

            /// <summary>
            /// Passed to IPartnerClient.GetRFIDList, which returns a list of strings; it is not a
            /// member of Partner itself.
            /// </summary>
            public enum FilterRFIDType
            {
                Employee = 0,
                Customer = 1
            }

            //metody
            public interface IPartner : IService
            {
                /// <summary>
                /// The server has one Get handler, while the client looks a partner up in three
                /// ways: by id, by RFID and by PIN.
                /// </summary>
                void Get();
                void GetRabat();
                void GetRFIDList();
                void UpdRFID();
                void Create();
            }

            public interface IPartnerClient
            {
                Partner GetByID(int id);
                Partner GetByRFID(String rfid);
                Partner GetByPIN(String pin);
                Decimal GetRabat(int id);
                List<String> GetRFIDList(FilterRFIDType eType);
                /// <summary>
                /// UpdRFID receives only the rfid string and no partner id, so the partner it
                /// applies to has to be known to the server from outside the call.
                /// </summary>
                State UpdRFID(String rfid);
                State Create(Partner iPartner);
            }
        }
        #endregion

        #region produkty
        //trieda reprezentujuca produkt
        [DataContract(Name = "product")]
        public class Product
        {
            /// <summary>
            /// unit starts empty here, unlike income and order items, which default to "ks";
            /// price_discount is not set and starts at zero like any unset decimal.
            /// </summary>
            public Product()
            {
                id = 0;
                name = String.Empty;
                code = String.Empty;
                ean = String.Empty;
                price = Decimal.Zero;
                price_average = Decimal.Zero;
                unit = String.Empty;
                vat = 0;
            }

            //atributy
            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "name")]
            public String name { get; set; }

            [DataMember(Name = "code")]
            public String code { get; set; }

            [DataMember(Name = "ean")]
            public String ean { get; set; }

            [DataMember(Name = "price")]
            public Decimal price { get; set; }

            [DataMember(Name = "price_average")]
            public Decimal price_average { get; set; }

            [DataMember(Name = "price_discount")]
            public Decimal price_discount { get; set; }

            [DataMember(Name = "unit")]
            public String unit { get; set; }

            [DataMember(Name = "vat")]
            public int vat { get; set; }

            //metody
            //server side
            public interface IProduct : IService
            {
                void Get();
                void GetStockBalance();
                void Create();
            }

            //client side
            public interface IProductClient
            {
                /// <summary>
                /// The client finds a product by code, EAN, id or Tlgp operation id, while the
                /// server side offers a single Get handler for lookups.
                /// </summary>
                Product GetByCode(String sCode);
                Product GetByEan(String sEan);
                Product GetByID(int id);
                Product GetByTlgpOperation(int id);
                /// <summary>
                /// GetStockBalance returns a decimal for one product id;
                /// Stock.IStockClient.GetBalanceStock also takes a stock id.
                /// </summary>
                Decimal GetStockBalance(int id);
                State Create(Product iProduct);
            }
        }
        #endregion

        #region sms
        /// <summary>
        /// Sms has no constructor, so created is DateTime.MinValue and posted is null until set;
        /// both members have EmitDefaultValue false and are therefore left out of the output in
        /// that state.
        /// </summary>
        [DataContract(Name = "Sms")]
        public class Sms
        {
            //atributy
            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(EmitDefaultValue = false, Name = "created")]
            public DateTime created { get; set; }

            /// <summary>
            /// posted is nullable, so its default is null rather than DateTime.MinValue, and null
            /// is what the EmitDefaultValue rule compares against here.
            /// </summary>
            [DataMember(EmitDefaultValue = false, Name = "posted")]
            public DateTime? posted { get; set; }

            /// <summary>
            /// The property number is written and read under the key desc, so payloads and other
            /// consumers see this value as desc.
            /// </summary>
            [DataMember(Name = "desc")]
            public String number { get; set; }

            [DataMember(Name = "message")]
            public String message { get; set; }

            //metody
            public interface ISms : IService
            {
                void Get();
                void GetList();
                void UpdPosted();
            }

            public interface ISmsClient
            {
                Sms Get(int id);
                List<Sms> GetList(Boolean post);
                /// <summary>
                /// UpdPosted takes only the message id and returns State; no timestamp is passed,
                /// so any posted value is set by the server.
                /// </summary>
                State UpdPosted(int id);
            }
        }
        #endregion

        #region sklady
        //trieda reprezentujuca sklad
        [DataContract(Name = "Stock")]
        public class Stock
        {
            /// <summary>
            /// Stock has no constructor, so name is null and quantity 0 until filled.
            /// </summary>
            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "name")]
            public String name { get; set; }

            [DataMember(Name = "quantity")]
            public Decimal quantity { get; set; }

            //trieda reprezentujuca rozpis skladu
            [DataContract(Name = "Division")]
            public class Division
            {
                [DataMember(Name = "id")]
                public int id { get; set; }

                [DataMember(Name = "ean")]
                public String ean { get; set; }

                [DataMember(Name = "code")]
                public String code { get; set; }

                [DataMember(Name = "name")]
                public String name { get; set; }

                [DataMember(Name = "quantity_input")]
                public Decimal quantity_input { get; set; }

                [DataMember(Name = "quantity_output")]
                public Decimal quantity_output { get; set; }

                /// <summary>
                /// quantity is computed on every read as quantity_input minus quantity_output: 12
                /// in and 5 out give 7, and 3 in with 5 out give -2, since nothing clamps it. It
                /// has no DataMember attribute and no setter, so under the data contract it is not
                /// serialized; receivers get both parts and recompute it.
                /// </summary>
                public Decimal quantity { get { return quantity_input - quantity_output; } }

                /// <summary>
                /// warranty has no EmitDefaultValue setting, so an unset value is still written, as
                /// DateTime.MinValue.
                /// </summary>
                [DataMember(Name = "warranty")]
                public DateTime warranty { get; set; }

                [DataMember(Name = "note")]
                public String note { get; set; }

                [DataMember(Name = "place")]
                public String place { get; set; }
            }

            //metody
            //server side
            public interface IStock : IService
            {
                /// <summary>
                /// The five server handlers match the five client calls one to one by name.
                /// </summary>
                void GetList();
                void GetBalanceList();
                void GetBalanceStock();
                void GetProductDivisionList();
                void GetPlaceDivisionList();
            }

            //client side
            public interface IStockClient
            {
                List<Stock> GetList();
                List<Stock> GetBalanceList(int id_product);
                Decimal GetBalanceStock(int id_product, int id_stock);
                /// <summary>
                /// Division lists come either per product or per place, using the same Division
                /// shape in both cases.
                /// </summary>
                List<Division> GetProductDivisionList(int id_product);
                List<Division> GetPlaceDivisionList(int id_place);
            }
        }
        #endregion

        #region ukoly
        //trieda reprezentujuca ukol
        [DataContract(Name = "task")]
        public class Task
        {
            //atributy
            [DataMember(Name = "id")]
            public int id { get; set; }

            /// <summary>
            /// Task has no constructor, so its strings are null and date is DateTime.MinValue,
            /// which the EmitDefaultValue rule on date drops from the output.
            /// </summary>
            [DataMember(Name = "id_job")]
            public int id_job { get; set; }

            [DataMember(Name = "name")]
            public String name { get; set; }

            [DataMember(Name = "desc")]
            public String desc { get; set; }

            [DataMember(EmitDefaultValue = false, Name = "date")]
            public DateTime date { get; set; }

            [DataMember(Name = "number_job")]
            public String number_job { get; set; }

            [DataMember(Name = "name_job")]
            public String name_job { get; set; }

            //metody
            public interface ITask : IService
            {
                //ziskava ukol podla ID
                void Get();

                //ziskava ukoly podla filtra
                void GetList();

                //splni ukol
                void Realize();
            }

            /// <summary>
            /// GetList filters by a user id and a realized flag; Realize sends the task id, a note
            /// string and a single byte array, and answers with State.
            /// </summary>
            public interface ITaskClient
            {
                //ziskava ukol podla ID
                Task GetByID(int id);

                //ziskava ukoly podla filtra
                List<Task> GetList(int id_user, Boolean realized);

                //splni ukol
                State Realize(int id, String note, Byte[] files);
            }
        }
        #endregion

        #region TLGP
        //trieda reprezentujuca postupovy list
        [DataContract(Name = "tlgp")]
        public class Tlgp
        {
            //atributy
            [DataMember(Name = "id")]
            public int id { get; set; }

            /// <summary>
            /// Tlgp has no constructor, so operations stays null until set and a foreach over it
            /// would throw; date has no EmitDefaultValue setting and is always written.
            /// </summary>
            [DataMember(Name = "date")]
            public DateTime date { get; set; }

            [DataMember(Name = "name")]
            public String name { get; set; }

            [DataMember(Name = "number")]
            public String number { get; set; }

            [DataMember(Name = "operations")]
            public List<Operation> operations { get; set; }

            //trieda reprezentujuca operacie postupoveho listu 
            [DataContract]
            public class Operation
            {
                /// <summary>
                /// A new operation starts with id and number 0, an empty name and realized false.
                /// </summary>
                public Operation()
                {
                    id = 0;
                    name = String.Empty;
                    number = 0;
                    realized = false;
                }

                [DataMember(Name = "id")]
                public int id { get; set; }

                [DataMember(Name = "number")]
                public int number { get; set; }

                [DataMember(Name = "name")]
                public String name { get; set; }

                [DataMember(Name = "realized")]
                public Boolean realized { get; set; }
            }

            //trieda reprezentujuca operacie postupoveho listu 
            [DataContract]
            public class OperationTarget
            {
                /// <summary>
                /// target, produce and produced are three independent decimals, all starting at
                /// zero; nothing here computes one from the others.
                /// </summary>
                public OperationTarget()
                {
                    target = Decimal.Zero;
                    produce = Decimal.Zero;
                    produced = Decimal.Zero;
                }

                [DataMember(Name = "target")]
                public Decimal target { get; set; }
                [DataMember(Name = "produce")]
                public Decimal produce { get; set; }
                [DataMember(Name = "produced")]
                public Decimal produced { get; set; }
            }

            //metody
            public interface ITlgp : IService
            {
                /// <summary>
                /// OperationRealized is a query returning Boolean, while OperationRealize is the
                /// action returning State; the names differ by one letter, so callers have to pick
                /// the right one.
                /// </summary>
                void GetList();
                void GetOperationTarget();
                void OperationRealized();
                void OperationRealize();
            }

            public interface ITlgpClient
            {
                List<Tlgp> GetList(int id_job);
                /// <summary>
                /// GetOperationTarget needs both a job id and an operation id, while the two
                /// realize calls take a single id.
                /// </summary>
                OperationTarget GetOperationTarget(int id_job, int id_operation);
                Boolean OperationRealized(int id);
                State OperationRealize(int id);
            }
        }
        #endregion

        #region dochadzka
        //trieda reprezentujuca dochadzku pracovinika
        [DataContract(Name = "workperformance")]
        public class WorkPerformance
        {
            //vytvori novu hodinu
            public WorkPerformance()
            {
                // Every member except id_place_of_delivery and gps is set here: numbers to zero,
                // strings empty, both flags false, start and stop to DateTime.MinValue and
                // totalhours to zero; the two left out start at 0 and null.
                id = 0;
                id_job = 0;
                id_user = 0;
                // id_kind is a Byte holding only 0 to 255, while WorkPerformanceKind.id and the
                // other ids are int; assigning a kind id needs an explicit cast, and in an
                // unchecked context a value of 300 becomes 44.
                id_kind = 0;
                id_kind2 = 0;
                id_device = 0;
                id_task = 0;
                id_operation = 0;
                job = String.Empty;
                device = String.Empty;
                task = String.Empty;
                note = String.Empty;
                value1 = String.Empty;
                value2 = String.Empty;
                amountused = Decimal.Zero;
                amountbroken = Decimal.Zero;
                amountwaste = Decimal.Zero;
                nobilling = false;
                operationrealized = false;
                // start and stop begin at DateTime.MinValue, exactly the value that
                // EmitDefaultValue false drops, so a new record omits both until they are set, and
                // a record with only start set is sent without stop.
                start = DateTime.MinValue;
                stop = DateTime.MinValue;
                // totalhours is a stored value, not computed from start and stop, so whoever sets
                // those also has to keep totalhours consistent with them.
                totalhours = Decimal.Zero;
            }

            //atributy
            [DataMember(Name = "id")]
            public int id { get; set; }

            [DataMember(Name = "id_job")]
            public int id_job { get; set; }

            [DataMember(Name = "id_user")]
            public int id_user { get; set; }

            [DataMember(Name = "id_kind")]
            public Byte id_kind { get; set; }

            [DataMember(Name = "id_kind2")]
            public int id_kind2 { get; set; }

            [DataMember(Name = "id_device")]
            public int id_device { get; set; }

            [DataMember(Name = "id_task")]
            public int id_task { get; set; }

            [DataMember(Name = "id_operation")]
            public int id_operation { get; set; }

            [DataMember(Name = "id_place_of_delivery")]
            public int id_place_of_delivery { get; set; }

            [DataMember(Name = "job")]
            public String job { get; set; }

            [DataMember(Name = "device")]
            public String device { get; set; }

            [DataMember(Name = "task")]
            public String task { get; set; }

            [DataMember(Name = "note")]
            public String note { get; set; }

            [DataMember(Name = "value1")]
            public String value1 { get; set; }

            [DataMember(Name = "value2")]
            public String value2 { get; set; }

            [DataMember(Name = "amountused")]
            public Decimal amountused { get; set; }

            [DataMember(Name = "amountbroken")]
            public Decimal amountbroken { get; set; }

            [DataMember(Name = "amountwaste")]
            public Decimal amountwaste { get; set; }

            [DataMember(Name = "nobilling")]
            public Boolean nobilling { get; set; }

            [DataMember(Name = "operationrealized")]
            public Boolean operationrealized { get; set; }

            [DataMember(EmitDefaultValue = false, Name = "start")]
            public DateTime start { get; set; }

            [DataMember(EmitDefaultValue = false, Name = "stop")]
            public DateTime stop { get; set; }

            [DataMember(Name = "totalhours")]
            public Decimal totalhours { get; set; }

            /// <summary>
            /// gps is a free-form string; IWorkPerformanceClient.UpdateGps takes the same kind of
            /// string together with an id.
            /// </summary>
            [DataMember(Name = "gps")]
            public String gps { get; set; }

            //trieda reprezentujuca druh prace
            [DataContract]
            public class WorkPerformanceKind
            {
                /// <summary>
                /// Kinds come from GetKindList; id here is an int, while WorkPerformance.id_kind is
                /// a Byte.
                /// </summary>
                public WorkPerformanceKind()
                {
                    id = 0;
                    name = String.Empty;
                    shortname = String.Empty;
                    attendance = false;
                }

                [DataMember(Name = "id")]
                public int id { get; set; }

                [DataMember(Name = "name")]
                public String name { get; set; }

                [DataMember(Name = "shortname")]
                public String shortname { get; set; }

                [DataMember(Name = "attendance")]
                public Boolean attendance { get; set; }
            }

            //trieda reprezentujuca typ aktivity
            [DataContract]
            public class WorkPerformanceActivityType
            {
                /// <summary>
                /// Holds only an id and a name; a list of these is what GetActivityTypeList
                /// returns.
                /// </summary>
                public WorkPerformanceActivityType()
                {
                    id = 0;
                    name = String.Empty;
                }

                [DataMember(Name = "id")]
                public int id { get; set; }

                [DataMember(Name = "name")]
                public String name { get; set; }
            }

            //trieda reprezentujuca aktivitu
            [DataContract]
            public class WorkPerformanceActivity
            {
                /// <summary>
                /// A flattened listing view: user, job, job number and kind come as strings rather
                /// than ids, apart from id_user; start and stop begin at DateTime.MinValue and are
                /// omitted until set.
                /// </summary>
                public WorkPerformanceActivity()
                {
                    id_user = 0;
                    user = String.Empty;
                    job = String.Empty;
                    job_number = String.Empty;
                    kind = String.Empty;
                    start = DateTime.MinValue;
                    stop = DateTime.MinValue;
                }

                [DataMember(Name = "id_user")]
                public int id_user { get; set; }

                [DataMember(Name = "user")]
                public String user { get; set; }

                [DataMember(Name = "job")]
                public String job { get; set; }

                [DataMember(Name = "job_number")]
                public String job_number { get; set; }

                [DataMember(Name = "kind")]
                public String kind { get; set; }

                [DataMember(EmitDefaultValue = false, Name = "start")]
                public DateTime start { get; set; }

                [DataMember(EmitDefaultValue = false, Name = "stop")]
                public DateTime stop { get; set; }
            }

            //Metody
            public interface IWorkPerformance : IService
            {
                //Ziskava aktivitu podla ID
                void Get();

                //Ziska aktualnu aktivitu uzivatela
                void GetActive();

                //Ziska aktualnu aktivitu pouzivatela
                void GetActiveList();

                //Ziskava zoznam aktivit podla filtra
                void GetList();

                //Ziskava zoznam aktivit podla filtra
                void GetActiveListByDeliveryPlace();

                //Ziskava vsetky druhy prace
                void GetKindList();

                //Ziskava aktualne aktivity pracovnikov
                void GetActivityList();

                //Ziskava aktualne aktivity pracovnikov podla skupiny
                void GetActivityTypeList();

                //nova aktivita
                void Create();

                //zastavi aktivitu
                void Stop();

                //zastavi vsetky aktivity
                void StopAll();

                //pre ziskanie vstupu do geofence, spustia sa automaticky akcie pre prepnutie do praceho stavu
                void UpdateGps();
            }

            /// <summary>
            /// GetActive answers with State, not with a WorkPerformance, so anything about the
            /// active activity can come back only through success and the result string, whereas
            /// GetActiveList returns full objects.
            /// </summary>
            public interface IWorkPerformanceClient
            {
                //ziskava aktivitu podla ID
                WorkPerformance Get(int id);

                //ziskava aktualnu aktivitu uzivatela
                State GetActive(int id_user);

                //ziskava aktualnu aktivitu uzivatela
                List<WorkPerformance> GetActiveList(int id_user);

                //Ziskava zoznam delivery_place pouzivatelov, ktori vykonavaju prislusnu aktivitu
                List<int> GetActiveListByDeliveryPlace(int id_user, int id_operation, int id_delivery_place);

                //Nacita aktualne aktivity uzivatelov
                List<WorkPerformanceActivity> GetActivityList(int id_user, Boolean active);

                //Nacita typy aktivit
                List<WorkPerformanceActivityType> GetActivityTypeList();

                //ziskava druhy prace
                List<WorkPerformanceKind> GetKindList();

                //ziskava zoznam aktivit podla filtra
                List<WorkPerformance> GetList(DateTime dFrom, DateTime dTo, int id_user, int id_job);

                //nova aktivita
                State Create(WorkPerformance iWorkPerformance);

                //zastavi aktivitu
                State Stop(int id_user, int id);

                //zastavi vsetky aktivity
                State StopAll(List<int> ids);

                //pre ziskanie vstupu do geofence, spustia sa automaticky akcie pre prepnutie do praceho stavu
                State UpdateGps(int id, String gps);
            }
        }
        #endregion

        #region podpora
        /*
         * nasledujuce metody su urcene pre system ako podporu - nema definovane datove struktury ale uchovava metody v ramci api
         */

        //metody serverovej casti
        public interface IGenerally : IService
        {
            /// <summary>
            /// The two server handlers match the two client calls by name.
            /// </summary>
            void GetDeletedChanged();

            void Feedback();
        }

        //metody klientskej casti
        public interface IGenerallyClient
        {
            /// <summary>
            /// Takes an int type and a DateTime and returns a DeletedChanged, the id-only
            /// counterpart of DeviceChanged and JobChanged.
            /// </summary>
            DeletedChanged GetDeletedChanged(int iType, DateTime dChanged);

            /// <summary>
            /// Feedback returns void on the client side as well, so the caller gets no State back
            /// to check.
            /// </summary>
            void Feedback(String sMessage);
        }
        #endregion

        #region get post test
        //metody serverovej casti
        public interface IPublic
        {
            /// <summary>
            /// IPublic does not extend IService, so a class implementing only IPublic has no
            /// Process method; Report is the one handler here that receives a ServiceHeader
            /// directly as its argument.
            /// </summary>
            void ServerTime();
            void GetTest();
            void PostTest();
            void AppVersionAndroid();
            //nemozno pouzit ak je pouzita metoda Header()
            void Report(ServiceHeader header);
        }

        //metody klientskej casti
        public interface IPublicClient
        {
            DateTime ServerTime();
            State GetTest();
            /// <summary>
            /// GetTest and PostTest return State, and PostTest also takes one, so a State goes up
            /// and another comes back; ServerTime returns a DateTime and AppVersionAndroid a plain
            /// string.
            /// </summary>
            State PostTest(State iStateInput);
            String AppVersionAndroid();
        }
        #endregion

        #region HLAVNA ROZMENA
        //metody, ktore sluzia pre hlavnu triedu / obsluhu - lieta pre vsetky interfacy, ktore maju handler
        /// <summary>
        /// hlavna metoda, ktora musi byt zavolana u kazdeho interface handler ktory bol implemetnovany
        /// </summary>
        public interface IService
        {
            /// <summary>
            /// Every server-side interface except IPublic inherits this, which makes Process the
            /// common entry point of a handler. path is a SortedList keyed by int, so enumerating
            /// it yields entries in ascending key order: keys 2, 0 and 1 added in that order come
            /// back as 0, 1 and 2. Adding a duplicate key with Add throws ArgumentException, while
            /// the indexer setter replaces the existing value.
            /// </summary>
            void Process(SortedList<int, String> path, ServiceHeader header);
        }
        #endregion
    }
}
