/*
 * Local SQLite storage for job reports: a JrSx header table, plus child tables for service,
 * timesheet, sub timesheet, material, equipment and misc rows, all keyed by LocalJrID. Each method
 * gets the async connection from DbService and runs one statement, binding its parameters through
 * ? placeholders. The header and the service level are read and written one row at a time. The
 * other children are read as lists, inserted in bulk, and removed only by deleting every row of a
 * report. Deleting a header leaves its child rows in place unless each child delete is called as
 * well.
 */
using Cyrotor.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GARRILIX.Models
{
    public static class JrSxDB
    {
        #region Job Report

        /// <summary>
        /// Returns every stored report with the newest StartDate first; an empty table gives an
        /// empty list.
        /// </summary>
        public static async Task<List<JrSx>> SelectJrSxAsync()
        {
            return await DbService.GetAsyncConnection().QueryAsync<JrSx>("SELECT * FROM JrSx ORDER BY StartDate Desc");
        }

        /// <summary>
        /// Looks up one report by its local key, takes the first row if several match, and returns
        /// null when none do.
        /// </summary>
        public static async Task<JrSx> SelectJrSxAsync(Int64 localJrID)
        {
            var sqlConn = DbService.GetAsyncConnection();
            List<JrSx> rows = await sqlConn.QueryAsync<JrSx>("SELECT * FROM JrSx WHERE LocalJrID = ?", localJrID);
            if (rows.Count > 0)
            {
                return rows[0];
            }
            return null;
        }

        /// <summary>
        /// sqlite-net InsertAsync returns the number of rows added.
        /// </summary>
        public static async Task<int> InsertJrSxAsync(JrSx jrSx)
        {
            return await DbService.GetAsyncConnection().InsertAsync(jrSx);
        }

        /// <summary>
        /// UpdateAsync writes all mapped columns of the row that matches the object's primary key
        /// and returns the number of rows changed, so 0 means no stored row matched.
        /// </summary>
        public static async Task<int> UpdateJrSxAsync(JrSx jrSx)
        {
            return await DbService.GetAsyncConnection().UpdateAsync(jrSx);
        }

        //  Track if this Jr is online or local only
        public static async Task<int> UpdateJrSxLocalStatusAsync(JrSx jrSx)
        {
            // Writes only LocalStatusID, so any other changed fields on jrSx are not saved by this
            // call.
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "UPDATE JrSx SET LocalStatusID = ?  WHERE LocalJrID = ?", jrSx.LocalStatusID, jrSx.LocalJrID
            );
        }

        /// <summary>
        /// Removes the header row only and returns the number of rows deleted, which is 0 if the
        /// key was not found.
        /// </summary>
        public static async Task<int> DeleteJrSxAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "DELETE FROM JrSx WHERE LocalJrID = ?", localJrID
            );
        }

        #endregion

        #region Job Report Service Level

        /// <summary>
        /// Treats the service level as one row per report: only the first match is returned, and
        /// null if there is none.
        /// </summary>
        public static async Task<JrSxService> SelectJrSxServiceAsync(Int64 localJrID)
        {
            var sqlConn = DbService.GetAsyncConnection();
            string sql = "SELECT * FROM JrSxService WHERE LocalJrID = ?";
            List<JrSxService> rows = await sqlConn.QueryAsync<JrSxService>(sql, localJrID);
            if (rows.Count > 0)
            {
                return rows[0];
            }
            return null;
        }

        public static async Task<int> InsertJrSxServiceAsync(JrSxService jrSxService)
        {
            return await DbService.GetAsyncConnection().InsertAsync(jrSxService);
        }

        /// <summary>
        /// Follows the same primary-key update rule as UpdateJrSxAsync.
        /// </summary>
        public static async Task<int> UpdateJrSxServiceAsync(JrSxService jrSxService)
        {
            return await DbService.GetAsyncConnection().UpdateAsync(jrSxService);
        }

        /// <summary>
        /// Deletes every service row for the report, not just the first one that the select
        /// returns.
        /// </summary>
        public static async Task<int> DeleteJrSxServiceAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "DELETE FROM JrSxService WHERE LocalJrID = ?", localJrID
            );
        }
        #endregion

        #region Job Report Timesheet

        /// <summary>
        /// Returns all timesheet rows of the report; the query has no ORDER BY, so their order is
        /// not guaranteed.
        /// </summary>
        public static async Task<List<JrSxTimesheet>> SelectJrSxTimesheetAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().QueryAsync<JrSxTimesheet>(
                "SELECT * FROM JrSxTimesheet WHERE LocalJrID = ?", localJrID);
        }

        /// <summary>
        /// InsertAllAsync adds the whole list in one transaction and returns the number inserted;
        /// an empty list inserts nothing and returns 0.
        /// </summary>
        public static async Task<int> InsertJrSxTimesheetAsync(List<JrSxTimesheet> jrSxTimesheet)
        {
            return await DbService.GetAsyncConnection().InsertAllAsync(jrSxTimesheet);
        }

        /// <summary>
        /// Child rows have no per-row update or delete here, so changing a report's timesheets
        /// takes this delete by LocalJrID followed by a fresh insert.
        /// </summary>
        public static async Task<int> DeleteJrSxTimesheetAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "DELETE FROM JrSxTimesheet WHERE LocalJrID = ?", localJrID
            );
        }

        #endregion

        #region Job Report Sub Timesheet

        /// <summary>
        /// Sub timesheets follow the same list pattern as timesheets: read all rows by LocalJrID,
        /// insert in bulk, delete in bulk.
        /// </summary>
        public static async Task<List<JrSxSub>> SelectJrSxSubAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().QueryAsync<JrSxSub>(
                "SELECT * FROM JrSxSub WHERE LocalJrID = ?", localJrID);
        }

        public static async Task<int> InsertJrSxSubAsync(List<JrSxSub> jrSxSub)
        {
            return await DbService.GetAsyncConnection().InsertAllAsync(jrSxSub);
        }

        public static async Task<int> DeleteJrSxSubAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "DELETE FROM JrSxSub WHERE LocalJrID = ?", localJrID
            );
        }

        #endregion

        #region Job Report Material

        public static async Task<List<JrSxMaterial>> SelectJrSxMaterialAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().QueryAsync<JrSxMaterial>(
                "SELECT * FROM JrSxMaterial WHERE LocalJrID = ?", localJrID);
        }

        /// <summary>
        /// Unlike the other bulk inserts, this takes an ObservableCollection, which is passed
        /// straight to InsertAllAsync as an enumerable.
        /// </summary>
        public static async Task<int> InsertJrSxMaterialAsync(System.Collections.ObjectModel.ObservableCollection<JrSxMaterial> jrSxMaterial)
        {
            return await DbService.GetAsyncConnection().InsertAllAsync(jrSxMaterial);
        }

        public static async Task<int> DeleteJrSxMaterialAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "DELETE FROM JrSxMaterial WHERE LocalJrID = ?", localJrID
            );
        }

        #endregion

        #region Job Report Equipment

        /// <summary>
        /// Returns all equipment rows of the report, in no guaranteed order.
        /// </summary>
        public static async Task<List<JrSxEquipment>> SelectJrSxEquipmentAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().QueryAsync<JrSxEquipment>(
                "SELECT * FROM JrSxEquipment WHERE LocalJrID = ?", localJrID);
        }

        public static async Task<int> InsertJrSxEquipmentAsync(List<JrSxEquipment> jrSxEquipment)
        {
            return await DbService.GetAsyncConnection().InsertAllAsync(jrSxEquipment);
        }

        public static async Task<int> DeleteJrSxEquipmentAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "DELETE FROM JrSxEquipment WHERE LocalJrID = ?", localJrID
            );
        }

        #endregion

        #region Job Report Misc Fee

        /// <summary>
        /// Returns all misc fee rows of the report, in no guaranteed order.
        /// </summary>
        public static async Task<List<JrSxMisc>> SelectJrSxMiscAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().QueryAsync<JrSxMisc>(
                "SELECT * FROM JrSxMisc WHERE LocalJrID = ?", localJrID);
        }

        public static async Task<int> InsertJrSxMiscAsync(List<JrSxMisc> jrSxMisc)
        {
            return await DbService.GetAsyncConnection().InsertAllAsync(jrSxMisc);
        }

        /// <summary>
        /// Like the other child deletes, returns the number of rows removed, which is 0 when the
        /// report has none.
        /// </summary>
        public static async Task<int> DeleteJrSxMiscAsync(Int64 localJrID)
        {
            return await DbService.GetAsyncConnection().ExecuteAsync(
                "DELETE FROM JrSxMisc WHERE LocalJrID = ?", localJrID
            );
        }

        #endregion

    }
}
