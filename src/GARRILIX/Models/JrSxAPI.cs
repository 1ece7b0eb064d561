/*
 * Sends a job report and its item lists to REST routes under CIS_JrSx through
 * RestService.PostByRouteREST. SubmitJrSxAsync posts the header, logs the raw reply, and parses it
 * into JrSxSubmitResponse. It throws on an empty reply or on one that deserializes to null. Each
 * per-item method logs a line, then posts one list to its own sub-route and ignores the reply. The
 * shown code sets no order in which these calls must be made.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Cyrotor.Services;

namespace GARRILIX.Models
{
    /// <summary>
    /// Filled by JSON deserialization of the header submit reply, so these property names must
    /// match the reply's keys.
    /// </summary>
    public class JrSxSubmitResponse
    {
        public Int32 JrID { get; set; }
        public string Status { get; set; }
        public string SubmissionKey { get; set; }
    }

    class JrSxAPI
    {
        #region end point methods
        public static async Task<JrSxSubmitResponse> SubmitJrSxAsync(JrSx jrsx)
        {
            // Transmit JrSx
            string rsp = await RestService.PostByRouteREST("CIS_JrSx", jrsx);
            // A null or empty reply counts as a failure before any parsing, so callers get an
            // exception instead of a null result.
            if (String.IsNullOrEmpty(rsp))
                throw new Exception("Submit Job Report did not receive expected response!!");

            Logger.LogInfo("Submited Job Report Result - " + rsp);
            JrSxSubmitResponse jrRsp = JsonConvert.DeserializeObject<JrSxSubmitResponse>(rsp);
            // A reply of the JSON text null deserializes to null, and that is rejected here as
            // well.
            if (jrRsp == null)
                throw new Exception("Could not understand Submit Job Report response!!  jrRsp is NULL");

            return jrRsp;
        }
        #endregion

        #region Submit JrSx Items one at a time
        /// <summary>
        /// Unlike the header submit, these methods discard the route's reply, so a failure shows up
        /// only when PostByRouteREST itself throws.
        /// </summary>
        public static async Task SubmitJrSxServiceAsync(List<JrSxService> listJrService)
        {
            Logger.LogInfo("Performing SubmitJrSxServiceAsync");
            await RestService.PostByRouteREST("CIS_JrSx/Service", listJrService);
        }

        public static async Task SubmitJrSxSubAsync(List<JrSxSub> listJrSxSub)
        {
            Logger.LogInfo("Performing SubmitJrSxSubAsync (Posting sub timesheets)");
            await RestService.PostByRouteREST("CIS_JrSx/Sub", listJrSxSub);
        }

        public static async Task SubmitJrSxTimesheetAsync(List<JrSxTimesheet> listJrPx)
        {
            Logger.LogInfo("Performing SubmitJrSxTimesheetAsync (Posting timesheets)");
            await RestService.PostByRouteREST("CIS_JrSx/Timesheet", listJrPx);
        }

        public static async Task SubmitJrSxMaterialAsync(List<JrSxMaterial> listJrIx)
        {
            Logger.LogInfo("Performing SubmitJrSxMaterialAsync (Posting material)");
            await RestService.PostByRouteREST("CIS_JrSx/Material", listJrIx);
        }

        public static async Task SubmitJrSxEquipmentAsync(List<JrSxEquipment> listJrCe)
        {
            Logger.LogInfo("Performing SubmitJrSxEquipmentAsync (Posting equipment)");
            await RestService.PostByRouteREST("CIS_JrSx/Equipment", listJrCe);
        }

        public static async Task SubmitJrSxMiscAsync(List<JrSxMisc> listJrMisc)
        {
            Logger.LogInfo("Performing SubmitJrSxMiscAsync (Posting miscellaneous items)");
            await RestService.PostByRouteREST("CIS_JrSx/Misc", listJrMisc);
        }
        #endregion

    }
}
