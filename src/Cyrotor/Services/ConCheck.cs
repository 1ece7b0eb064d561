/*
 * Runs a staged connectivity check and reports the outcome in the returned ConCheck rather than by
 * throwing. The stages run in order and stop at the first failure: platform network state, then
 * the form of the API prefix, then a GET of CIS_Sys/Check/{userID} through RestService. result
 * turns true only when that GET succeeds.
 */
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Cyrotor.Services {
    public class ConCheck {
        static public string MSG_CHECKING_NET = "Checking network connection";
        static public string MSG_BAD_SERVER_ADDRESS = "Server address is not correctly formatted - ";
        static public string MSG_NOT_CONNECTED = "Network connectivity check indicates NOT CONNECTED";
        static public string MSG_NET_CHECK_OK = "Communication with API server is OK";
        static public string MSG_NET_CHECK_TIMED_OUT = "Was NOT able to communicate with server within timeout";

        public bool     result;
		public string   msg;
		public string   api;
		public bool     hasNetworkConnectivity;

		public static async Task<ConCheck> DoFullConnectivityCheckAsync(int userID, string routePrefix = "") {
			// An empty routePrefix falls back to the shared RestService.RoutePrefix.
			ConCheck cc = new ConCheck {
				msg              = ConCheck.MSG_CHECKING_NET,
				result           = false,
				api              = (routePrefix == "" ? RestService.RoutePrefix : routePrefix),
				hasNetworkConnectivity = true
			};

			string apiSuffix = "/api/";

			if (await ConCheck.AreWeConnected() == false) {
				cc.msg = ConCheck.MSG_NOT_CONNECTED;
				cc.hasNetworkConnectivity = false;
			}
			else if (!cc.api.EndsWith(apiSuffix)) {
				cc.msg = ConCheck.MSG_BAD_SERVER_ADDRESS;
			}
			else {
				RestResponse rsp = new RestResponse();
				try {
					rsp = await RestService.GetJsonREST(string.Format("CIS_Sys/Check/{0}", userID), cc.api);
				}
				catch (System.Exception ex) {
					cc.result = false;
					cc.msg = ConCheck.MSG_NET_CHECK_TIMED_OUT + "\r\n" + ex.Message;
					return cc;
				}

				if (rsp._result) {
					cc.result = true;
					cc.msg = ConCheck.MSG_NET_CHECK_OK;
				}
				else {
					cc.result = false;
					cc.msg = ConCheck.MSG_NET_CHECK_TIMED_OUT;
				}
			}
			return cc;
		}

		public static async Task<bool> AreWeConnected() {
			return await TestNetworkAvailability();
		}

		static async Task<bool> TestNetworkAvailability() {
			var networkConnection = DependencyService.Get<INetworkConnection>();
			if (networkConnection != null) {
				await Task.Run(() => { networkConnection.CheckNetworkConnection(); });
				return networkConnection.IsConnected;
			}
			else
				return false;
		}
	}
}
