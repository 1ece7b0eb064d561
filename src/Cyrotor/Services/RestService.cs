/*
 * Thin static wrappers over HttpClient for the app's REST API. Each call creates its own
 * HttpClient, usually with RoutePrefix as BaseAddress so that routes are relative, plus an
 * application/json Accept header and a timeout of RestServiceTimeout seconds. A non-success status
 * becomes an Exception carrying the reason phrase. GetJsonREST packages the body into a
 * RestResponse; the other calls return the body text.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.IO;

using Newtonsoft.Json;

namespace Cyrotor.Services {
    /// <summary>
    /// The defaults stand for failure, with an empty message and body, until a call fills them in.
    /// </summary>
    public class RestResponse {
        /// <summary>
        /// In the code here, only GetJsonREST sets this, and only on a success status.
        /// </summary>
        public bool _result;
        public string _resultMessage;
        public string _jsonText;

        public RestResponse() {
            _result = false;
            _resultMessage = "";
            _jsonText = "";
        }
    }

    public class RestService {
        /// <summary>
        /// Applied per request; when the time elapses, HttpClient cancels the call and throws, so
        /// callers see an exception rather than a failed status.
        /// </summary>
        static int _restServiceTimeout = 30; // in seconds
        /// <summary>
        /// Base URI for relative routes, shared by every caller. It must end in a slash so that
        /// routes are appended to it rather than replacing its last segment; for example,
        /// ".../api/" plus "CIS_Sys/Log" gives ".../api/CIS_Sys/Log".
        /// </summary>
        public static string RoutePrefix { get; set; }

        public static int RestServiceTimeout {
            get {
                return _restServiceTimeout;
            }
            set {
                _restServiceTimeout = value;
            }
        }

        public static async Task<string> GetREST(string route, string routePrefix = "") {

            try {
                using HttpClient httpClient = new HttpClient();
                if (routePrefix == "")
                    routePrefix = RoutePrefix;

                // An empty route makes the prefix itself the full request URI, with no BaseAddress
                // set; otherwise the route is resolved against the prefix.
                if (route == "")
                    route = routePrefix;
                else
                    httpClient.BaseAddress = new Uri(routePrefix);

                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.Timeout = TimeSpan.FromSeconds(RestServiceTimeout);

                HttpResponseMessage rsp = await httpClient.GetAsync(route);
                if (rsp == null) {
                    httpClient.Dispose();
                    throw new Exception("GetREST - response was NULL");
                }

                // The body is read before the status check, but on a non-success status it is
                // discarded and only the reason phrase reaches the caller.
                var result = await rsp.Content.ReadAsStringAsync();
                httpClient.Dispose();

                if (!rsp.IsSuccessStatusCode)
                    throw new Exception("GetREST - response reported error: " + rsp.ReasonPhrase);

                return result;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// On success this returns a RestResponse with _result true and the body in _jsonText. A
        /// non-success status or any exception is thrown on to the caller, so the RestResponse is
        /// only seen on success.
        /// </summary>
        public static async Task<RestResponse> GetJsonREST(string route, string routePrefix = "") {
            RestResponse rr = new RestResponse();
            string jsonResult = "";

            HttpClient httpClient = new HttpClient();

            try {
                httpClient.BaseAddress = new Uri(routePrefix == "" ? RoutePrefix : routePrefix);

                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.Timeout = TimeSpan.FromSeconds(RestServiceTimeout);

                HttpResponseMessage response = await httpClient.GetAsync(route);
                if (response == null) {
                    httpClient.Dispose();
                    throw new Exception("GetJsonREST - response was NULL");
                }

                jsonResult = await response.Content.ReadAsStringAsync();
                rr._jsonText = jsonResult;
                httpClient.Dispose();

                if (response.IsSuccessStatusCode)
                    rr._result = true;
                else {
                    rr._resultMessage = response.ReasonPhrase;
                    throw new Exception("GetJsonREST - response reported error: " + response.ReasonPhrase);
                }

                return rr;
            }
            catch (Exception ex) {
                httpClient.Dispose();
                rr._resultMessage = ex.Message;
                throw ex;
            }
        }

        public static async Task<string> PostByRouteREST(string route, object obj) {

            using HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(RoutePrefix);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.Timeout = TimeSpan.FromSeconds(RestServiceTimeout);

            // The object is serialized with Json.NET's default settings and sent with an
            // application/json content type.
            HttpContent content = new StringContent(JsonConvert.SerializeObject(obj));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await httpClient.PostAsync(route, content);

            if (response == null)
                throw new Exception("PostByRouteREST - no response received");

            // The status is checked before the body is read, so a failed post reports only the
            // reason phrase.
            if (!response.IsSuccessStatusCode)
                throw new Exception("PostByRouteREST failed - " + response.ReasonPhrase);

            string rspText = await response.Content.ReadAsStringAsync();
            httpClient.Dispose();

            return rspText;
        }

        /// <summary>
        /// Sends a multipart form with two parts: the raw stream under the name "file" with
        /// fxd.Filename as its file name, and fxd serialized to JSON under "FileXferData". No
        /// Timeout is set here, so HttpClient's own default applies instead of RestServiceTimeout.
        /// </summary>
        public static async Task<string> UploadFileREST(string route, FileXferData fxd, Stream stream) {

            using HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(RoutePrefix);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StreamContent(stream), "\"file\"", "\"" + fxd.Filename + "\"");

            form.Add(new StringContent(JsonConvert.SerializeObject(fxd), Encoding.UTF8, "application/json"), "FileXferData");

            HttpResponseMessage response = await httpClient.PostAsync(route, form);

            if (response == null)
                throw new Exception("UploadFileREST - no response received");

            if (!response.IsSuccessStatusCode)
                throw new Exception("UploadFileREST failed - " + response.ReasonPhrase);

            string rspText = await response.Content.ReadAsStringAsync();
            httpClient.Dispose();

            return rspText;
        }

        /// <summary>
        /// Follows the same pattern as PostByRouteREST but uses PUT: the status is checked before
        /// the body is read, and failures throw with the reason phrase.
        /// </summary>
        public static async Task<string> PutByRouteREST(string route, object obj) {

            try { // do not catch exceptions here - let them be passed on
                using HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(RoutePrefix);
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.Timeout = TimeSpan.FromSeconds(RestServiceTimeout);

                HttpContent content = new StringContent(JsonConvert.SerializeObject(obj));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await httpClient.PutAsync(route, content);

                if (response == null) {
                    httpClient.Dispose();
                    throw new Exception("PutByRouteREST - no response received");
                }

                if (!response.IsSuccessStatusCode) {
                    httpClient.Dispose();
                    throw new Exception("PutByRouteREST failed - " + response.ReasonPhrase);
                }

                string rspText = await response.Content.ReadAsStringAsync();
                httpClient.Dispose();

                return rspText;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the other calls, this sets no Accept header and reads the body before the status
        /// check; a non-success status still throws with the reason phrase.
        /// </summary>
        public static async Task<string> DeleteREST(string route) {
            using HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(RoutePrefix);
            httpClient.Timeout = TimeSpan.FromSeconds(RestServiceTimeout);

            HttpResponseMessage response = await httpClient.DeleteAsync(route);
            string rspText = await response.Content.ReadAsStringAsync();

            httpClient.Dispose();

            if (!response.IsSuccessStatusCode)
                throw new Exception("DeleteREST failed - " + response.ReasonPhrase);

            return rspText;
        }

        /// <summary>
        /// Metadata for UploadFileREST, serialized whole into the FileXferData form part; it is
        /// nested inside RestService, so outside code refers to it as RestService.FileXferData.
        /// </summary>
        public class FileXferData {
            public int UniqueID { get; set; } // set to 0 when creating, returned by API, used to update
            public int UserID { get; set; }
            public string Subject { get; set; }
            public string Classification { get; set; }
            public string Description { get; set; }
            public string Filename { get; set; }
            public string Filepath { get; set; } // only returned from GET request
            public string Source { get; set; }
            public int SourceID { get; set; } // like InspectionID
            public DateTime SourceDate { get; set; }
            public int SiteID { get; set; }
            public int ContractID { get; set; }
            public int XoID { get; set; }
        }

    }
}
