// Stand-in for the company's REST API server (the real one can't be had here). It answers the
// routes that the app calls from the data file it is given, filtering by user or subcontractor,
// and keeps what is posted (log entries, job report headers and items) in a JSON store file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace GARRILIX.Api
{
    public static class ApiServer
    {
        static readonly string[] ItemKinds = { "Service", "Sub", "Timesheet", "Material", "Equipment", "Misc" };

        public static int Main(string[] args)
        {
            Build(args).Run();
            return 0;
        }

        /// <summary>
        /// Options: --urls (e.g. http://127.0.0.1:5080), --data (the data file, data.json beside
        /// the program by default), --store (where posts are kept, api-store.json by default).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            string dataPath = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
            string storePath = builder.Configuration["store"] ?? "api-store.json";
            JObject data = JObject.Parse(File.ReadAllText(dataPath));
            JObject store = File.Exists(storePath) ? JObject.Parse(File.ReadAllText(storePath)) : new JObject();
            object gate = new object();

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next();
                Console.WriteLine($"{context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
            });

            JObject User(int userID) => data["Users"].Children<JObject>().FirstOrDefault(u => (int)u["UserID"] == userID);
            IEnumerable<JObject> Resources() => data["ContractServiceResources"].Children<JObject>();
            IEnumerable<JObject> Sites(IEnumerable<int> contractIDs) => data["ContractSites"].Children<JObject>().Where(s => contractIDs.Contains((int)s["ContractID"]));
            // The subcontractor routes are called with a user id or a subcontractor's XoID.
            int SubXoID(int id) => (int?)User(id)?["UserXoID"] ?? id;
            IEnumerable<int> SubContracts(int xoID) => Resources().Where(r => (int?)r["CtxPoXoID"] == xoID || (int?)r["RxPoXoID"] == xoID)
                .Select(r => (int)r["ContractID"]).Distinct().ToList();
            IEnumerable<int> UserContracts(int userID) => User(userID)?["ContractIDs"].Values<int>() ?? Enumerable.Empty<int>();
            IResult Json(JToken token) => Results.Content(token.ToString(), "application/json");
            IResult ForUser(int userID, Func<JToken> answer) => User(userID) == null ? Results.NotFound() : Json(answer());
            void Save() => File.WriteAllText(storePath, store.ToString());
            JArray Kept(string kind) => (JArray)(store[kind] ?? (store[kind] = new JArray()));

            app.MapGet("/api/CIS_Sys/Check/{userID:int}", (int userID) => ForUser(userID, () => new JObject(new JProperty("UserID", userID), new JProperty("Status", "OK"))));
            app.MapGet("/api/CIS_ContractSite/User/{userID:int}", (int userID) => ForUser(userID, () => new JArray(Sites(UserContracts(userID)))));
            app.MapGet("/api/CIS_ContractSite/Sub/{id:int}", (int id) => Json(new JArray(Sites(SubContracts(SubXoID(id))))));
            app.MapGet("/api/CIS_ContractServiceResource/User/{userID:int}", (int userID) =>
                ForUser(userID, () => new JArray(Resources().Where(r => UserContracts(userID).Contains((int)r["ContractID"])))));
            app.MapGet("/api/CIS_ContractServiceResource/Sub/{id:int}", (int id) =>
                Json(new JArray(Resources().Where(r => SubContracts(SubXoID(id)).Contains((int)r["ContractID"])))));
            app.MapGet("/api/CIS_ContractServiceResource/Facilities/{userID:int}", (int userID) =>
                ForUser(userID, () => new JArray(data["Facilities"].Children<JObject>().Where(f => (int)f["IxFacilityStatusID"] == 1))));
            app.MapGet("/api/CIS_Crewmembers/Snow/{userID:int}", (int userID) =>
                ForUser(userID, () => new JArray(data["Crewmembers"].Children<JObject>().Where(c => (bool)c["Active"]))));

            app.MapPost("/api/CIS_Sys/Log", async (HttpRequest request) =>
            {
                JArray entries = JArray.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                lock (gate) { foreach (var entry in entries) Kept("Log").Add(entry); Save(); }
                return Results.Ok();
            });
            app.MapPost("/api/CIS_JrSx", async (HttpRequest request) =>
            {
                JObject header = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                lock (gate)
                {
                    int jrID = Kept("JrSx").Select(h => (int)h["JrID"]).DefaultIfEmpty(9000).Max() + 1;
                    header["JrID"] = jrID;
                    Kept("JrSx").Add(header);
                    Save();
                    return Json(new JObject(new JProperty("JrID", jrID), new JProperty("Status", "Accepted"), new JProperty("SubmissionKey", header["SubmissionKey"])));
                }
            });
            foreach (string kind in ItemKinds)
            {
                app.MapPost("/api/CIS_JrSx/" + kind, async (HttpRequest request) =>
                {
                    JArray items = JArray.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                    lock (gate)
                    {
                        var given = Kept("JrSx").Select(h => (int)h["JrID"]).ToHashSet();
                        var unknown = items.Select(i => (int)i["JrID"]).FirstOrDefault(id => !given.Contains(id), -1);
                        if (unknown != -1)
                            return Results.Problem($"No job report was given JrID {unknown}", statusCode: StatusCodes.Status422UnprocessableEntity);
                        foreach (var item in items) Kept(kind).Add(item);
                        Save();
                        return Results.Ok();
                    }
                });
            }
            return app;
        }
    }
}
