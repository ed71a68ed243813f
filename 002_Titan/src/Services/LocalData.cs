/*
 * Keeps data loaded from the server in static fields shared by the whole app: the stock list and
 * two RFID lists for employees and customers. Load refreshes the parts chosen by a LoadType, and a
 * full load also sets every Changes flag to true. Each part is fetched on its own, so a failure in
 * one is logged and does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Stock = Api.Class.Stock;

namespace Titan.Services
{
    public static class LocalData
    {
        #region Data

        /// <summary>
        /// Starts empty, so it can be read before the first Load without a null check.
        /// </summary>
        public static List<Stock> StockList = new List<Stock>();

        /// <summary>
        /// Null until Load fetches this list, so readers must handle null before the first load.
        /// </summary>
        public static List<string> RFIDEmployeeList = null;
        public static List<string> RFIDCustomerList = null;

        #endregion

        public static class Changes
        {
            /// <summary>
            /// Every flag starts true, and Load sets them all back to true when LoadType.All is
            /// set. Nothing in this class sets them to false.
            /// </summary>
            public static bool Despatch = true;
            public static bool DespatchIncome = true;
            public static bool Income = true;
            public static bool IncomeNegative = true;
            public static bool IncomeDelivery = true;
            public static bool Task = true;
            public static bool Job = true;
            public static bool AttendanceSystem = true;
            public static bool Order = true;
            public static bool WorkPerformance = true;
        }

        #region Load Remote Data

        public static void Load(LoadType iTypeList)
        {
            try
            {
                // Only All resets the flags; loading single lists leaves them as they are.
                if(iTypeList.All)
                {
                    Changes.Despatch = true;
                    Changes.DespatchIncome = true;
                    Changes.Income = true;
                    Changes.IncomeNegative = true;
                    Changes.IncomeDelivery = true;
                    Changes.Task = true;
                    Changes.Job = true;
                    Changes.AttendanceSystem = true;
                    Changes.Order = true;
                    Changes.WorkPerformance = true;
                }

                if(iTypeList.All == true || iTypeList.StockList == true)
                {
                    // Replaced with an empty list before the fetch, so a failed fetch leaves an
                    // empty list rather than the previous data.
                    StockList = new List<Stock>();

                    try
                    {
                        StockList = new Api.ServiceClient.Stock().GetList();
                    }
                    catch(Exception objException)
                    {
                        Utility.WriteError(objException.ToString());
                    }
                }

                if (iTypeList.All == true || iTypeList.RFIDEmployeeList == true)
                {
                    // As with StockList, a failed fetch leaves an empty list here rather than null
                    // or old data.
                    RFIDEmployeeList = new List<string>();

                    try
                    {
                        RFIDEmployeeList = new Api.ServiceClient.Partner().GetRFIDList(Api.Class.Partner.FilterRFIDType.Employee);
                    }
                    catch (Exception objException)
                    {
                        Utility.WriteError(objException.ToString());
                    }
                }

                if (iTypeList.All == true || iTypeList.RFIDCustomerList == true)
                {
                    RFIDCustomerList = new List<string>();

                    try
                    {
                        RFIDCustomerList = new Api.ServiceClient.Partner().GetRFIDList(Api.Class.Partner.FilterRFIDType.Customer);
                    }
                    catch (Exception objException)
                    {
                        Utility.WriteError(objException.ToString());
                    }
                }
            }
            catch(Exception objException)
            {
                Utility.WriteError(objException.ToString());
            }
        }

        public class LoadType
        {
            /// <summary>
            /// All has no initializer, so it is false unless set, like the other flags.
            /// </summary>
            public bool All;
            public bool StockList = false;
            public bool RFIDEmployeeList = false;
            public bool RFIDCustomerList = false;
        }
        #endregion
    }
}
