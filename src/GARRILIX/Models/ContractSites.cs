/*
 * Keeps the list of contract sites the current user can work with, caching it in a static list and
 * in a SQLite table and fetching from the CIS_ContractSite REST routes when both are empty.
 * ContractSitesRepository reads memory, then SQLite, then the API, choosing the subcontractor or
 * user route from App.AS.UserIsSubcontractor. A refresh that returns rows replaces both the table
 * and the cache, while an empty response leaves them untouched. ContractSite adds display-only
 * properties that are kept out of the table.
 */
using System.Collections.Generic;
using Cyrotor.Services;
using SQLite;
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace GARRILIX.Models
{
    public class ContractSite
    {
        /// <summary>
        /// ContractID is the table key, so each contract is stored as one row.
        /// </summary>
        [PrimaryKey]
        public int ContractID { get; set; }
        public int ContractStatusID { get; set; }
        /// <summary>
        /// Maps three status codes to labels; for example, 1024 gives "Will Call". Any other value
        /// gives "Unknown", including 0 or a sum such as 16 plus 1024, because each test is an
        /// exact equality.
        /// </summary>
        [Ignore]
        public string ContractStatus
        {
            get
            {
                if (this.ContractStatusID == 16) return "T&M";
                if (this.ContractStatusID == 1024) return "Will Call";
                if (this.ContractStatusID == 32768) return "Per Inch";
                return "Unknown";
            }
        }
        public int ContractXoID { get; set; }
        public string ContractClient { get; set; }
        public string ContractNotes { get; set; }
        public string ContractAcctMgr { get; set; }
        public int ContractOrgDivisionID { get; set; }
        public string ContractOrgDivision { get; set; }
        public int ContractAcctMgrID { get; set; }
        public string ContractSalesperson { get; set; }
        public int ContractSalespersonID { get; set; }
        public string ContractAcctMgrTcOffice { get; set; }
        public string ContractAcctMgrTcCellular { get; set; }
        public string ContractAcctMgrTcPersonal { get; set; }
        public string ContractAcctMgrTcEmail { get; set; }
        public string ContractSalespersonTcOffice { get; set; }
        public string ContractSalespersonTcCellular { get; set; }
        public string ContractSalespersonTcPersonal { get; set; }
        public string ContractSalespersonTcEmail { get; set; }

        public string Site { get; set; }
        public string SiteOrgDivision { get; set; }
        public string SiteNotes { get; set; }
        public string SiteAddress { get; set; }
        public string SiteAddressState { get; set; }
        public string SiteAddressZip { get; set; }

        public string ContractSiteEventStatus { get; set; }

        
        /// <summary>
        /// Label built from the id; for example, ContractID 42 gives "Contract # 42".
        /// </summary>
        [Ignore]
        public string ContractTag
        {
            get
            {
                return "Contract # " + ContractID.ToString();
            }
        }
        /// <summary>
        /// Site with a leading space; a null Site yields just the space, since string concatenation
        /// treats null as empty.
        /// </summary>
        [Ignore]
        public string SearchTag
        {
            get
            {
                return " " + this.Site;
            }
        }

    }





    #region ContractSiteRepository
    public static class ContractSitesRepository
    {
        /// <summary>
        /// Shared cache; GetContractSitesAsync hands this same list object to callers, so they see
        /// any later in-place change to it.
        /// </summary>
        static List<ContractSite> ListContractSite = new List<ContractSite>();
        /// <summary>
        /// Tries three sources in turn and stops at the first non-empty one. Rows read from SQLite
        /// come sorted by Site, but after an API refresh the list keeps the server's order.
        /// </summary>
        public static async Task<List<ContractSite>> GetContractSitesAsync()
        {
            if (ListContractSite.Count == 0)
                ListContractSite = await ContractSiteDB.SelectContractSitesAsync();
            if (ListContractSite.Count == 0)
                await RefreshContractSitesAsync();

            return ListContractSite;
        }
        /// <summary>
        /// Also callable on its own to force a reload from the server; it returns the cache, which
        /// is still the old list if the server sent no rows.
        /// </summary>
        public static async Task<List<ContractSite>> RefreshContractSitesAsync()
        {
            List<ContractSite> listContractSite;
            if (App.AS.UserIsSubcontractor)
                listContractSite = await ContractSiteAPI.RetrieveContractSiteForSubAsync(App.AS.UserID);
            else
                listContractSite = await ContractSiteAPI.RetrieveContractSiteForUserAsync(App.AS.UserID);
            if (listContractSite.Count > 0)
            {
                // Clearing the old list before replacing it also empties any list a caller got
                // earlier from GetContractSitesAsync, since that was this same object.
                ListContractSite.Clear();
                await ContractSiteDB.DeleteContractSitesAsync();
                ListContractSite = listContractSite;
                // Runs after ListContractSite is reassigned, so the cache already holds the new
                // rows while the table is being written.
                await ContractSiteDB.InsertContractSitesAsync(ListContractSite);
            }
            return ListContractSite;
        }
    }
    #endregion ContractSitesRepository 


    #region ContractSiteAPI
    /// <summary>
    /// Each method logs, issues a GET against the route with the id in the path, and deserializes
    /// the JSON body.
    /// </summary>
    public static class ContractSiteAPI
    {
        public static async Task<List<ContractSite>> RetrieveContractSiteForUserAsync(int userID)
        {
            Logger.LogInfo("Performing RetrieveContractSiteForUser");
            string serviceStatusJson = await RestService.GetREST(string.Format("CIS_ContractSite/User/{0}", userID), "");
            return JsonConvert.DeserializeObject<List<ContractSite>>(serviceStatusJson);
        }
        public static async Task<List<ContractSite>> RetrieveContractSiteForSubAsync(int xoID)
        {
            Logger.LogInfo("Performing RetrieveContractSiteForSub");
            string serviceStatusJson = await RestService.GetREST(string.Format("CIS_ContractSite/Sub/{0}", xoID), "");
            return JsonConvert.DeserializeObject<List<ContractSite>>(serviceStatusJson);
        }
    }
    #endregion ContractSiteAPI
    

    #region ContractSiteDB
    public static class ContractSiteDB    //use for ContractSites
    {
        public static async Task<List<ContractSite>> SelectContractSitesAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            // ORDER BY Site gives the alphabetical order callers see after a load from the
            // database.
            return await dbAsync.QueryAsync<ContractSite>("SELECT * FROM ContractSite ORDER BY Site");
        }
        public static async Task<int> InsertContractSitesAsync(List<ContractSite> contractSites)
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.InsertAllAsync(contractSites);
        }
        public static async Task<int> DeleteContractSitesAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.ExecuteAsync("DELETE FROM ContractSite");
        }
    }
    #endregion ContractSites 
}
