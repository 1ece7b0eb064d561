/*
 * Holds per-contract resource lines (catalog items, services, PO and pricing data) fetched from
 * the CIS_ContractServiceResource REST routes and cached both in a static in-memory list and in a
 * local SQLite table, plus a facilities list kept in SQLite only.
 * ContractServiceResourceRepository is the entry point: it fills its cache from SQLite first, then
 * from the API through ContractServiceResourceAPI. It writes fresh API results back through
 * ContractServiceResourceDB by deleting all rows before inserting. The endpoint used depends on
 * App.AS.UserIsSubcontractor, and the subcontractor path blanks purchase-order data belonging to
 * other parties before anything is stored. The two computed properties classify each line for
 * billing and payment.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Services;
using SQLite;
using Newtonsoft.Json;
using Cyrotor.Interfaces;
using System.Threading.Tasks;

namespace GARRILIX.Models
{
    public class ContractServiceResource
    {

        /// <summary>
        /// Seven resource-kind codes numbered 1 to 7; being static fields, they are neither SQLite
        /// columns nor JSON members of each row.
        /// </summary>
        public static int MATERIAL = 1;
        public static int LABOR = 2;
        public static int EQUIPMENT = 3;
        public static int RENTAL = 4;
        public static int SUBCONTRACT = 5;
        public static int MISC_FEE = 6;
        public static int SERVICE = 7;
        //Twin REST call to CIS_ContractServiceResource
        public int ContractID { get; set; }
        public int CtxID { get; set; }
        public int ChargeToCtxID { get; set; }
        public int CtxSvcVisitIDFor1stVisit { get; set; }
        public string CtxDescription { get; set; }
        public string ChargeToCtx { get; set; }
        public decimal CtxUnitPrice { get; set; }
        public int CtxSettings { get; set; }
        public int EventFlatRate { get; set; }
        public int WhenIf { get; set; }
        public int PerOccurrence { get; set; }
        public int TM { get; set; }
        public int TMSvcLevel { get; set; }
        public int Other { get; set; }
        public int ConfirmationRequired { get; set; }
        public int InstallmentImplied { get; set; }
        public int InstallmentSet { get; set; }
        public int CtxPoID { get; set; }                    //PO Line for Sub: POID:Sub-Subcontract on CatItemID
        public int CtxPoXoID { get; set; }                  //PO Line for Sub: Sub XoID:Sub-Subcontractor
        public int CtxPoItemID { get; set; }                //POITEMID
        public decimal CtxPoUnitcost { get; set; } //PO Line for Sub-Subcontractor on Site
        public int ServiceID { get; set; }
        public string Service { get; set; }
        public string ServiceUOM { get; set; }
        public int CatalogItemID { get; set; }
        public string CatalogItem { get; set; }
        public int CatalogItemCategoryID { get; set; }
        public string CatalogItemSize { get; set; }
        public string CatalogItemDescription { get; set; }
        public string CatalogItemUnits { get; set; }
        public decimal CatalogItemUnitCost { get; set; }
        public decimal QtyBudgeted { get; set; }
        public int RxPoID { get; set; }
        public int RxPoXoID { get; set; }
        public int RxPoItemID { get; set; }
        public decimal RxPoUnitCost { get; set; }
        public decimal TMUnitPrice { get; set; }
        public int ResourceClassID { get; set; }
        public string ResourceClass { get; set; }
        public string JrSxOps { get; set; }
        public int JrSxOpsPrimaryCatalogItemID { get; set; }

        public int JrSxOpsLaborID { get; set; }
        public string JrSxOpsLabor { get; set; }
        public int JrSxOpsEquipmentID { get; set; }
        public string JrSxOpsEquipment { get; set; }
        public int JrSxOpsMiscID { get; set; }
        public string JrSxOpsMisc { get; set; }

        /// <summary>
        /// Computed from the flag columns and kept out of the SQLite table by [Ignore]. The checks
        /// run in a fixed order and the first positive flag wins, so a row with WhenIf 0,
        /// PerOccurrence 1 and TM 1 is PerPerformance, not TM. Both installment flags map to
        /// EventFlatRate, and a row with all five flags at zero or below is NonBillable.
        /// </summary>
        [Ignore]
        public BillingType BillingType
        {
            get
            {
                if (WhenIf > 0) return BillingType.AdditionalInch;
                if (PerOccurrence > 0) return BillingType.PerPerformance;
                if (TM > 0) return BillingType.TM;
                if (InstallmentImplied > 0) return BillingType.EventFlatRate;
                if (InstallmentSet > 0) return BillingType.EventFlatRate;
                return BillingType.NonBillable;
            }
        }
        /// <summary>
        /// Any positive CtxPoID makes the line ServicePerformancePayment; otherwise it is
        /// TMPayment. For a subcontractor, RefreshContractServiceResourcesForSubAsync zeroes
        /// CtxPoID on lines whose PO belongs to another party, so those lines read as TMPayment.
        /// </summary>
        [Ignore]
        public PaymentType PaymentType
        {
            get
            {
                if (CtxPoID > 0) return PaymentType.ServicePerformancePayment;
                return PaymentType.TMPayment;
            }
        }
    }

    #region ContractServiceResourceRepository
    /// <summary>
    /// Static cache and loader for resource rows. Every method shares ListAllResources, and an
    /// empty list is taken to mean not yet loaded, so a user with no rows in SQLite or from the API
    /// triggers a reload on every call.
    /// </summary>
    public static class ContractServiceResourceRepository
    {
        /// <summary>
        /// Process-wide cache holding every contract's rows for the current user. Refreshes replace
        /// it with a new list object rather than changing it in place, and callers get filtered
        /// copies rather than this list.
        /// </summary>
        static List<ContractServiceResource> ListAllResources = new List<ContractServiceResource>();
        /// <summary>
        /// Tries SQLite first; if the table is also empty, the role-specific method below fetches
        /// from the API, and the result is then filtered by contract. The role check only chooses
        /// which endpoint that refresh uses.
        /// </summary>
        public static async Task<List<ContractServiceResource>> GetContractServiceResourcesAsync(int contractID)
        {
            if (ListAllResources.Count == 0)
                ListAllResources = await ContractServiceResourceDB.SelectContractServiceResourcesAsync();
            if (App.AS.UserIsSubcontractor)
                return await GetContractServiceResourcesForSubByContractAsync(contractID);
            else
                return await GetContractServiceResourcesForUserByContractAsync(contractID);

        }
        /// <summary>
        /// Returns the cached rows whose ContractID matches; an unknown contract yields an empty
        /// list, not null.
        /// </summary>
        public static async Task<List<ContractServiceResource>> GetContractServiceResourcesForSubByContractAsync(int contractID)
        {
            if (ListAllResources.Count == 0)
                await RefreshContractServiceResourcesForSubAsync();
            return ListAllResources.Where(x => x.ContractID == contractID).ToList();
        }

        /// <summary>
        /// Fetches every row visible to the subcontractor, passing App.AS.UserID as the route id.
        /// If the result is empty, the table and the cache are left as they were; otherwise the
        /// table is wiped and rewritten.
        /// </summary>
        public static async Task RefreshContractServiceResourcesForSubAsync()
        {
            List<ContractServiceResource> listAllSubContractsResources = await ContractServiceResourceAPI.RetrieveContractServiceResourceForSubAsync(App.AS.UserID);
            if (listAllSubContractsResources.Count > 0)
            {

                // The delete runs before the loop, but the loop only changes objects in memory, so
                // this order does not change what is inserted.
                await ContractServiceResourceDB.DeleteContractServiceResourcesAsync();
                foreach (ContractServiceResource r in listAllSubContractsResources)
                {
                    // A PO line counts as this subcontractor's only when its XoID equals
                    // App.AS.UserXoID; otherwise the PO id, item and unit cost are cleared, so
                    // they are never stored locally. Example: CtxPoXoID 12 with UserXoID 7 leaves
                    // CtxPoID 0, which turns PaymentType into TMPayment.
                    if (r.CtxPoXoID != App.AS.UserXoID)
                    {
                        r.CtxPoXoID = 0;
                        r.CtxPoID = 0;
                        r.CtxPoItemID = 0;
                        r.CtxPoUnitcost = 0.0m;
                    }
                    // The Rx PO columns are checked separately, so a row can keep its Ctx PO data
                    // and lose its Rx PO data, or the other way round.
                    if (r.RxPoXoID != App.AS.UserXoID)
                    {
                        r.RxPoXoID = 0;
                        r.RxPoID = 0;
                        r.RxPoItemID = 0;
                        r.RxPoUnitCost = 0.0m;
                    }

                }
                // Runs after the blanking above, so only scrubbed values reach SQLite; the cache
                // is swapped in last, after both database writes have completed.
                await ContractServiceResourceDB.InsertContractServiceResourceAsync(listAllSubContractsResources);
                ListAllResources = listAllSubContractsResources;
            }
        }
        /// <summary>
        /// Same as the subcontractor variant, but an empty cache is refilled through the user
        /// endpoint.
        /// </summary>
        public static async Task<List<ContractServiceResource>> GetContractServiceResourcesForUserByContractAsync(int contractID)
        {
            if (ListAllResources.Count == 0)
                await RefreshContractServiceResourcesForUserAsync();
            return ListAllResources.Where(x => x.ContractID == contractID).ToList();
        }


        /// <summary>
        /// Non-subcontractor refresh: stores the API rows unchanged, with no PO scrubbing; an empty
        /// response keeps the old table and cache.
        /// </summary>
        public static async Task RefreshContractServiceResourcesForUserAsync()
        {
            List<ContractServiceResource> listAllSubContractsResources = await ContractServiceResourceAPI.RetrieveContractServiceResourceForUserAsync(App.AS.UserID);
            if (listAllSubContractsResources.Count > 0)
            {

                await ContractServiceResourceDB.DeleteContractServiceResourcesAsync();
                await ContractServiceResourceDB.InsertContractServiceResourceAsync(listAllSubContractsResources);
                ListAllResources = listAllSubContractsResources;
            }
        }
        /// <summary>
        /// Finds one row by CtxID and CatalogItemID across all contracts. Unlike the list getters,
        /// it never reads SQLite: it goes straight to the API when the cache is empty. It returns
        /// null when no row matches and the first in list order when several do.
        /// </summary>
        public static async Task<ContractServiceResource> GetContractServiceResourceAsync(int ctxID, int catalogItemID)
        {
            if (ListAllResources.Count == 0)
            {
                if (App.AS.UserIsSubcontractor)
                    await RefreshContractServiceResourcesForSubAsync();
                else
                    await RefreshContractServiceResourcesForUserAsync();
            }
            return ListAllResources.FirstOrDefault(x => x.CtxID == ctxID && x.CatalogItemID == catalogItemID);
        }

        /// <summary>
        /// Facilities have no in-memory cache: each call reads SQLite and calls the API only when
        /// the table is empty.
        /// </summary>
        public static async Task<List<IxFacilities>> GetContractServiceResourceFacilitiesAsync()
        {
            List<IxFacilities> l = await ContractServiceResourceDB.SelectIxFacilitiesAsync();
            if (l.Count == 0)
                l = await RefreshContractServiceResourceFacilitiesAsync();
            return l;
        }

        /// <summary>
        /// Unlike the resource refreshes, this deletes and rewrites the facilities table even when
        /// the API returns no rows, so an empty response clears the local copy.
        /// </summary>
        public static async Task<List<IxFacilities>> RefreshContractServiceResourceFacilitiesAsync()
        {
            List<IxFacilities> l = await ContractServiceResourceAPI.RetrieveContractServiceResourceFacilitiesAsync(App.AS.UserID);
            await ContractServiceResourceDB.DeleteIxFacilitiesAsync();
            await ContractServiceResourceDB.InsertIxFacilitiesAsync(l);
            return l;
        }
    }
    #endregion ContractServiceResourcesRepository 


    /// <summary>
    /// Each method logs, issues a GET against a CIS_ContractServiceResource route with the id in
    /// the path, and deserializes the JSON body into a list.
    /// </summary>
    class ContractServiceResourceAPI
    {
        public static async Task<List<ContractServiceResource>> RetrieveContractServiceResourceForUserAsync(int userID)
        {
            Logger.LogInfo("Performing RetrieveContractServiceResourceForUser");
            string serviceStatusJson = await RestService.GetREST(string.Format("CIS_ContractServiceResource/User/{0}", userID), "");
            return JsonConvert.DeserializeObject<List<ContractServiceResource>>(serviceStatusJson);
        }
        public static async Task<List<ContractServiceResource>> RetrieveContractServiceResourceForSubAsync(int xoID)
        {
            Logger.LogInfo("Performing RetrieveContractServiceResourceForSub");
            string serviceStatusJson = await RestService.GetREST(string.Format("CIS_ContractServiceResource/Sub/{0}", xoID), "");
            return JsonConvert.DeserializeObject<List<ContractServiceResource>>(serviceStatusJson);
        }

        public static async Task<List<IxFacilities>> RetrieveContractServiceResourceFacilitiesAsync(int userID)
        {
            Logger.LogInfo("Performing RetrieveContractServiceResourceFacilitiesAsync");
            string serviceStatusJson = await RestService.GetREST(string.Format("CIS_ContractServiceResource/Facilities/{0}", userID), "");
            return JsonConvert.DeserializeObject<List<IxFacilities>>(serviceStatusJson);
        }
    }
    /// <summary>
    /// Each method gets the async connection from DbService and runs one statement; inserts return
    /// the count from InsertAllAsync, and deletes return the count from ExecuteAsync.
    /// </summary>
    public static class ContractServiceResourceDB
    {
        public static async Task<List<ContractServiceResource>> SelectContractServiceResourcesAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.QueryAsync<ContractServiceResource>("SELECT * FROM ContractServiceResource");
        }
        public static async Task<int> InsertContractServiceResourceAsync(List<ContractServiceResource> listContractServiceResource)
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.InsertAllAsync(listContractServiceResource);
        }
        public static async Task<int> DeleteContractServiceResourcesAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.ExecuteAsync("DELETE FROM ContractServiceResource ");
        }


        public static async Task<List<IxFacilities>> SelectIxFacilitiesAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.QueryAsync<IxFacilities>("SELECT * FROM IxFacilities");
        }
        public static async Task<int> InsertIxFacilitiesAsync(List<IxFacilities> listIxFacilities)
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.InsertAllAsync(listIxFacilities);
        }
        public static async Task<int> DeleteIxFacilitiesAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.ExecuteAsync("DELETE FROM IxFacilities ");
        }
    }




    /// <summary>
    /// Facility row used both for the IxFacilities table and for selectable lists. DisplayText
    /// shows the facility name, and the selection flags are UI state kept out of the table by
    /// [Ignore].
    /// </summary>
    public class IxFacilities : ISelectableListItem
    {
        public int IxFacilityID { get; set; }
        public string IxFacility { get; set; }
        public int IxFacilityStatusID { get; set; }

        [Ignore]
        public string DisplayText
        {
            get
            {
                return IxFacility;
            }
        }
        [Ignore]
        public bool IsSelected { get; set; }
        [Ignore]
        public bool Indicator { get; set; }

    }
}
