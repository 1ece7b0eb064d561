/*
 * Checks the shared REST, connectivity and logging helpers. RestService calls go to a local
 * ASP.NET Core listener that records each request, ConCheck runs against the TestDevice API with
 * good, malformed and failing prefixes, and Logger contexts are checked in memory and by
 * submitting to the device's store. Several tests reassign the static RestService.RoutePrefix or
 * the registered INetworkConnection, so they change state that later tests share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Cyrotor.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GARRILIX.Tests
{
    public class ServicesTests
    {
        /// <summary>A listener on 127.0.0.1 that records each request and answers 404 under /missing.</summary>
        sealed class Listener : IDisposable
        {
            public readonly List<string> Requests = new List<string>();
            readonly WebApplication _app;
            public string Prefix { get; }

            public Listener()
            {
                _app = WebApplication.CreateBuilder().Build();
                // Port 0 lets the system pick a free port, and Prefix is read after StartAsync so
                // that it holds the address actually bound.
                _app.Urls.Add("http://127.0.0.1:0");
                _app.Run(async context =>
                {
                    var request = context.Request;
                    string body = await new StreamReader(request.Body).ReadToEndAsync();
                    // The lock guards the list because requests are handled on server threads, not
                    // on the test's thread.
                    lock (Requests) Requests.Add($"{request.Method} {request.Path} {request.ContentType} {body}");
                    // Paths under /api/missing get 404 for the error tests, and every response
                    // body names the request method.
                    context.Response.StatusCode = request.Path.StartsWithSegments("/api/missing") ? 404 : 200;
                    await context.Response.WriteAsync("answer to " + request.Method);
                });
                _app.StartAsync().Wait();
                Prefix = _app.Urls.First() + "/api/";
            }

            public void Dispose() => _app.StopAsync().Wait();
        }

        class Offline : INetworkConnection
        {
            /// <summary>
            /// Reports no connection and does nothing when asked to check, so ConCheck takes its
            /// offline path.
            /// </summary>
            public bool IsConnected => false;
            public void CheckNetworkConnection() { }
        }

        [Fact]
        public async Task RestCallsSendTheirMethodRouteAndJson()
        {
            using var listener = new Listener();
            RestService.RoutePrefix = listener.Prefix;
            var body = new { JrID = 7 };

            Assert.Equal("answer to GET", await RestService.GetREST("CIS_Sys/Check/1"));
            Assert.Equal("answer to GET", (await RestService.GetJsonREST("CIS_Sys/Check/2"))._jsonText);
            Assert.Equal("answer to POST", await RestService.PostByRouteREST("CIS_JrSx", body));
            Assert.Equal("answer to PUT", await RestService.PutByRouteREST("CIS_JrSx/7", body));
            Assert.Equal("answer to DELETE", await RestService.DeleteREST("CIS_JrSx/7"));
            // A PATCH sent with a plain HttpClient is recorded with the StringContent default
            // content type.
            using (var client = new HttpClient { BaseAddress = new Uri(listener.Prefix) })
                Assert.True((await client.PatchAsync("CIS_JrSx/7", new StringContent("{}"))).IsSuccessStatusCode);
            // With an empty route, the second argument is used as the whole URL.
            Assert.Equal("answer to GET", await RestService.GetREST("", listener.Prefix + "whole/route"));

            // GET and DELETE carry no content type or body, which leaves two trailing spaces in
            // each record, while POST and PUT send the object as JSON.
            Assert.Equal(new[]
            {
                "GET /api/CIS_Sys/Check/1  ", "GET /api/CIS_Sys/Check/2  ",
                "POST /api/CIS_JrSx application/json {\"JrID\":7}", "PUT /api/CIS_JrSx/7 application/json {\"JrID\":7}",
                "DELETE /api/CIS_JrSx/7  ", "PATCH /api/CIS_JrSx/7 text/plain; charset=utf-8 {}", "GET /api/whole/route  ",
            }, listener.Requests);
        }

        [Fact]
        public async Task RestErrorStatusesThrow()
        {
            using var listener = new Listener();
            RestService.RoutePrefix = listener.Prefix;

            // GET calls report "response reported error", the others report "failed", and each
            // message ends with the status's reason phrase.
            Assert.Equal("GetREST - response reported error: Not Found", (await Assert.ThrowsAsync<Exception>(() => RestService.GetREST("missing"))).Message);
            Assert.Equal("GetJsonREST - response reported error: Not Found", (await Assert.ThrowsAsync<Exception>(() => RestService.GetJsonREST("missing"))).Message);
            Assert.Equal("PostByRouteREST failed - Not Found", (await Assert.ThrowsAsync<Exception>(() => RestService.PostByRouteREST("missing", 1))).Message);
            Assert.Equal("PutByRouteREST failed - Not Found", (await Assert.ThrowsAsync<Exception>(() => RestService.PutByRouteREST("missing", 1))).Message);
            Assert.Equal("UploadFileREST failed - Not Found", (await Assert.ThrowsAsync<Exception>(() =>
                RestService.UploadFileREST("missing", new RestService.FileXferData { Filename = "a.txt" }, new MemoryStream()))).Message);
            Assert.Equal("DeleteREST failed - Not Found", (await Assert.ThrowsAsync<Exception>(() => RestService.DeleteREST("missing"))).Message);
        }

        [Fact]
        public async Task UploadSendsTheFileAndItsDescription()
        {
            using var listener = new Listener();
            RestService.RoutePrefix = listener.Prefix;
            var fxd = new RestService.FileXferData { Filename = "photo.jpg", Subject = "Dock", ContractID = 5001 };

            // The upload posts multipart form data: a "file" part with the filename and the
            // stream's bytes, and a FileXferData part holding the description as JSON.
            Assert.Equal("answer to POST", await RestService.UploadFileREST("CIS_File", fxd, new MemoryStream(new byte[] { 65, 66, 67 })));
            string request = listener.Requests.Single();
            Assert.StartsWith("POST /api/CIS_File multipart/form-data", request);
            Assert.Contains("name=\"file\"; filename=\"photo.jpg\"", request);
            Assert.Contains("ABC", request);
            Assert.Contains("name=FileXferData", request);
            Assert.Contains("\"Subject\":\"Dock\"", request);
        }

        [Fact]
        public async Task ConnectivityCheckTellsEachFailureApart()
        {
            using var device = new TestDevice();
            device.Start();

            // A reachable server and a known user give success and echo the prefix that was
            // checked.
            var ok = await ConCheck.DoFullConnectivityCheckAsync(TestDevice.PrimeUserID);
            Assert.True(ok.result);
            Assert.Equal(ConCheck.MSG_NET_CHECK_OK, ok.msg);
            Assert.Equal(device.RoutePrefix, ok.api);

            // An unknown user ID fails with the timed-out message.
            var unknownUser = await ConCheck.DoFullConnectivityCheckAsync(999);
            Assert.False(unknownUser.result);
            Assert.StartsWith(ConCheck.MSG_NET_CHECK_TIMED_OUT, unknownUser.msg);

            // A prefix without its trailing slash is reported as a bad server address.
            RestService.RoutePrefix = device.RoutePrefix.TrimEnd('/');
            Assert.Equal(ConCheck.MSG_BAD_SERVER_ADDRESS, (await ConCheck.DoFullConnectivityCheckAsync(TestDevice.PrimeUserID)).msg);

            // On a prefix where requests fail, the network still counts as connected, but the
            // check fails with the timed-out message followed by CRLF and more detail.
            RestService.RoutePrefix = "http://127.0.0.1:9/api/";
            var down = await ConCheck.DoFullConnectivityCheckAsync(TestDevice.PrimeUserID);
            Assert.False(down.result);
            Assert.True(down.hasNetworkConnectivity);
            Assert.StartsWith(ConCheck.MSG_NET_CHECK_TIMED_OUT + "\r\n", down.msg);
            // An address given to the check is the one checked.
            Assert.True((await ConCheck.DoFullConnectivityCheckAsync(TestDevice.PrimeUserID, device.RoutePrefix)).result);
            // The static prefix is still failing at this point, so the check above passing shows
            // that the given address replaced it; a given address without its trailing slash is
            // rejected the same way.
            Assert.Equal(ConCheck.MSG_BAD_SERVER_ADDRESS, (await ConCheck.DoFullConnectivityCheckAsync(TestDevice.PrimeUserID, device.RoutePrefix.TrimEnd('/'))).msg);

            DependencyService.Register<INetworkConnection, Offline>();
            try
            {
                var offline = await ConCheck.DoFullConnectivityCheckAsync(TestDevice.PrimeUserID);
                Assert.False(offline.hasNetworkConnectivity);
                Assert.Equal(ConCheck.MSG_NOT_CONNECTED, offline.msg);
            }
            finally
            {
                // The registration is global, so finally restores the normal one rather than
                // leaving later tests offline.
                DependencyService.Register<INetworkConnection, Services.NetworkConnection>();
            }
        }

        [Fact]
        public void LoggerContextsGatherTheirMessagesUntilEnded()
        {
            Logger.BeginContext("Sync");
            Logger.LogInfo("loading sites");
            Assert.False(Logger.AnyErrorsInContext("Sync"));
            Logger.LogError(new Exception("no route"));
            Assert.True(Logger.AnyErrorsInContext("Sync"));
            // Each message in the context is preceded by CRLF, and GetLastErrorMsg returns the
            // last error once and then an empty string.
            Assert.Equal("\r\nloading sites\r\nno route", Logger.FormatContextMessages("Sync"));
            Assert.Equal("no route", Logger.GetLastErrorMsg());
            Assert.Equal("", Logger.GetLastErrorMsg());

            // Ending the context discards its messages and its error flag.
            Logger.EndContext("Sync");
            Assert.False(Logger.IsActiveContext("Sync"));
            Assert.False(Logger.AnyErrorsInContext("Sync"));
            Assert.Equal("", Logger.FormatContextMessages("Sync"));
        }

        [Fact]
        public async Task LogEntriesAreSubmittedOnceWithTheSubmitContext()
        {
            using var device = new TestDevice();
            Logger._logEntries.Clear(); // else the start sends what earlier tests logged
            device.Start();
            // Cleared again after Start, so only the entries logged below are submitted.
            Logger._logEntries.Clear();
            Logger.BeginContext("SSListPage<.>- Auto 1");
            Logger.LogError("first");
            Logger.EndContext("SSListPage<.>- Auto 1");
            Logger.LogInfo("second");

            // The first submit posts both entries, and the second posts nothing new, so the store
            // still holds exactly two. Each entry's context ends with the submitting context: the
            // one logged in "SSListPage<.>- Auto 1" keeps its part up to "<.>", and the one logged
            // outside any context becomes "<.>- Manual".
            Assert.True(await Logger.SubmitLogEnties("- Manual"));
            Assert.True(await Logger.SubmitLogEnties("- Again"));
            var kept = JObject.Parse(File.ReadAllText(device.ApiStore))["Log"];
            Assert.Equal(new[] { "first", "second" }, kept.Select(e => (string)e["EntryText"]));
            Assert.Equal(new[] { "SSListPage<.>- Manual", "<.>- Manual" }, kept.Select(e => (string)e["Context"]));
            Assert.Equal("Pat Field", (string)kept[0]["UserName"]);

            RestService.RoutePrefix = "http://127.0.0.1:9/api/";
            Logger.LogInfo("third");
            // With a failing prefix the submit returns false, the unsent entry's context, "<.>"
            // plus the 80-character suffix, is cut to 63 characters, and a failure entry is logged
            // last.
            Assert.False(await Logger.SubmitLogEnties(new string('x', 80)));
            Assert.Equal(63, Logger._logEntries.First(e => e.EntryText == "third").Context.Length);
            Assert.StartsWith("Posting Log entries to API failed", Logger._logEntries.Last().EntryText);
        }
    }
}
