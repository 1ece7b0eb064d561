/*
 * Provides the list of active crewmembers for selection lists, reading it from a SQLite table and
 * falling back to the CIS_Crewmembers REST route when the table is empty. CrewmemberRepository
 * keeps no in-memory cache, so every call queries the database. A refresh replaces the table only
 * when the server returns rows.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Interfaces;
using Cyrotor.Services;
using SQLite;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GARRILIX.Models
{
    public class Crewmember : ISelectableListItem
    {
        public int CrewMemberXoID { get; set; }
        public int CrewMemberXoTypeID { get; set; }
        /// <summary>
        /// CrewMemberPxID is the key, so two rows with the same PxID cannot both be stored.
        /// </summary>
        [PrimaryKey]
        public int CrewMemberPxID { get; set; }
        public string EmployeeID { get; set; }
        public string CrewMember { get; set; }
        public string Tag { get; set; }
        public decimal RateLabor { get; set; }
        public decimal RateOperator { get; set; }

        /// <summary>
        /// Selection lists show Tag, which is also the column the table is sorted by.
        /// </summary>
        [Ignore]
        public string DisplayText
        {
            get
            {
                return Tag;
            }
        }
        [Ignore]
        public bool IsSelected { get; set; }
        [Ignore]
        public bool Indicator { get; set; }

    }

    #region CrewmemberRepository
    public static class CrewmemberRepository
    {
        /// <summary>
        /// Rows from SQLite are ordered by Tag; after a refresh, the caller gets the server's order
        /// instead.
        /// </summary>
        public static async Task<List<Crewmember>> GetAllActiveCrewmembersAsync()
        {
            List<Crewmember> l = await CrewmembersDB.SelectCrewmembersAsync();
            if (l.Count == 0)
                l = await RefreshActiveCrewmembersAsync();
            return l;
        }
        /// <summary>
        /// Returns the fetched list even when it is empty, and in that case the existing table is
        /// kept.
        /// </summary>
        public static async Task<List<Crewmember>> RefreshActiveCrewmembersAsync()
        {

            List<Crewmember> listCm= await CrewmembersAPI.RetrieveActiveCrewmembersForUserAsync(App.AS.UserID);
            if (listCm.Count > 0)
            {
                await CrewmembersDB.DeleteCrewmembersAsync();
                await CrewmembersDB.InsertCrewmembersAsync(listCm);
            }
            return listCm;
        }
    }
    #endregion PersonnelRepository 

    #region CrewmemberAPI
    public static class CrewmembersAPI
    {
        #region APIRetrievals
        public static async Task<List<Crewmember>> RetrieveActiveCrewmembersForUserAsync(int userID)
        {
            Logger.LogInfo("Performing RetrieveActiveCrewmembersForUserAsync");
            // The user id goes in the path of the Snow route, and the JSON body is deserialized
            // into the list.
            string serviceStatusJson = await RestService.GetREST(string.Format("CIS_Crewmembers/Snow/{0}", userID), "");
            return JsonConvert.DeserializeObject<List<Crewmember>>(serviceStatusJson);
        }
        #endregion APIRetrievals

    }
    #endregion  PersonnelAPIRoutines

    #region CrewmemberDB

    class CrewmembersDB //use for Personnel
    {
        public static async Task<List<Crewmember>> SelectCrewmembersAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            return await dbAsync.QueryAsync<Crewmember>("SELECT * FROM Crewmember ORDER BY Tag");
        }
        /// <summary>
        /// Inserts row by row, so a failing row, such as a duplicate CrewMemberPxID, is logged and
        /// skipped while the rest are still stored. It returns 1 whatever the outcome, not a row
        /// count.
        /// </summary>
        public static async Task<int> InsertCrewmembersAsync(List<Crewmember> crewmembers)
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            foreach (Crewmember c in crewmembers)
            {
                try
                {
                    await dbAsync.InsertAsync(c);
                }
                catch (Exception ex) //must be primary key violation
                {
                    Logger.LogError("Could not add " + c.Tag + " - error received was " + ex.Message);
                }
            }
            return 1;
        }
        /// <summary>
        /// Clears every row; the refresh calls it only after checking that the server returned
        /// rows.
        /// </summary>
        public static async Task<int> DeleteCrewmembersAsync()
        {
            SQLiteAsyncConnection dbAsync = DbService.GetAsyncConnection();
            string sql = "DELETE FROM Crewmember";
            return await dbAsync.ExecuteAsync(sql);
        }

    }
    #endregion CrewmemberDB
}
