using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cyrotor.ViewModels;
using GARRILIX.Models;
using GARRILIX.Platform;
using Microsoft.AspNetCore.Builder;
using Prism.Navigation;
using SQLite;
using Xamarin.Forms;

namespace GARRILIX.Tests
{
    /// <summary>
    /// A device for one test: its own storage folder with saved settings, the API stand-in on
    /// 127.0.0.1 with its own store, and the real App started on the platform stand-in.
    /// </summary>
    public sealed class TestDevice : IDisposable
    {
        public const int PrimeUserID = 101, SubUserID = 201;

        public string Storage { get; } = Directory.CreateTempSubdirectory("garrilix-").FullName;
        public string ApiStore => Path.Combine(Storage, "api-store.json");
        public string RoutePrefix { get; private set; } = "http://127.0.0.1:9/api/";
        public App App { get; private set; }
        WebApplication _api;

        public TestDevice(bool subcontractor = false, bool withApi = true)
        {
            // Set first, so that the API and the app both resolve their storage to this device's
            // folder.
            Environment.SetEnvironmentVariable(Services.LocalSQLite.StorageVariable, Storage);
            if (withApi)
            {
                // Port 0 lets the OS pick a free port, so parallel devices don't collide; the real
                // address is read back from Urls below.
                _api = GARRILIX.Api.ApiServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--store", ApiStore });
                _api.StartAsync().Wait();
                // Without an API the prefix keeps its default value.
                RoutePrefix = _api.Urls.First() + "/api/";
            }
            // The device's saved settings, written as the platform stand-in keeps them.
            HostPlatform.Init();
            // Subcontractor devices get user 201 with organisation type 3; the default gets user
            // 101 with type 1.
            new PropertiesDeserializer().SerializePropertiesAsync(new Dictionary<string, object>
            {
                ["RoutePrefix"] = RoutePrefix,
                ["UserID"] = subcontractor ? SubUserID : PrimeUserID,
                ["UserXoID"] = subcontractor ? 3001 : 1,
                ["UserXoTypeID"] = subcontractor ? 3 : 1,
                ["UserName"] = subcontractor ? "Sam Sub Plowing" : "Pat Field",
            }).Wait();
        }

        /// <summary>
        /// Each call opens a new connection, so callers dispose it, as SeedReport and RowsOf do
        /// with using.
        /// </summary>
        public SQLiteConnection Db() => new SQLiteConnection(Path.Combine(Storage, Cyrotor.Services.DbService._dbFilename));

        /// <summary>A saved report with one item in every JrSx table.</summary>
        public void SeedReport(long localJrID, DateTime start, int status)
        {
            using var db = Db();
            // CreateTable only adds what is missing, so seeding into a database the app already
            // created works.
            foreach (var type in new[] { typeof(JrSx), typeof(JrSxService), typeof(JrSxTimesheet), typeof(JrSxSub), typeof(JrSxMaterial), typeof(JrSxEquipment), typeof(JrSxMisc) })
                db.CreateTable(type);
            // Seven rows in all, one per table, so RowsOf returns 7 right after one seed.
            db.Insert(new JrSx { LocalJrID = localJrID, StartDate = start, EndDate = start, LocalStatusID = status, ContractID = 5001, Site = "Maple Plaza", PrimaryServicePerformed = "Snow Plowing", PerformedBy = "Report " + localJrID });
            db.Insert(new JrSxService { LocalJrID = localJrID, CtxID = 50011, ServiceID = 11, ContractID = 5001 });
            db.Insert(new JrSxTimesheet { LocalJrID = localJrID, CatalogItemID = 201 });
            db.Insert(new JrSxSub { LocalJrID = localJrID, CatalogItemID = 501, CatalogItemUnits = "Hour" });
            db.Insert(new JrSxMaterial { LocalJrID = localJrID, CatalogItemID = 101 });
            db.Insert(new JrSxEquipment { LocalJrID = localJrID, CatalogItemID = 301, CatalogItemUnits = "Hour" });
            db.Insert(new JrSxMisc { LocalJrID = localJrID, CatalogItemID = 601 });
        }

        public int RowsOf(long localJrID)
        {
            using var db = Db();
            // Table names come from this fixed list and the ID is bound as a parameter; a table
            // that doesn't exist yet makes the query throw.
            return new[] { "JrSx", "JrSxService", "JrSxTimesheet", "JrSxSub", "JrSxMaterial", "JrSxEquipment", "JrSxMisc" }
                .Sum(table => db.ExecuteScalar<int>($"SELECT COUNT(*) FROM {table} WHERE LocalJrID = ?", localJrID));
        }

        /// <summary>Starts the app as the platform head does and waits for the first page.</summary>
        public TestDevice Start()
        {
            ResetStatics();
            HostPlatform.Init();
            // Dialogs.Shown is shared with the app's threads, so every access goes through its
            // lock.
            lock (Dialogs.Shown) Dialogs.Shown.Clear();
            App = new App();
            HostPlatform.Start(App);
            // Start fails with an exception if the list page isn't on top and idle within 15
            // seconds.
            Assert(Until(() => Top is Views.SSListPage && Idle), "SSListPage was not shown");
            return this;
        }

        // The app's caches live in statics; a new device starts with them empty, as a new process would.
        static void ResetStatics()
        {
            // GetField returns null for a renamed field, so renaming any of these fields makes
            // SetValue throw a NullReferenceException.
            void Set(Type type, string field, object value) => type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
            Set(typeof(G_JrSxL), "_Instance", null);
            Set(typeof(JrSxRepository), "_gJrSxL", null);
            Set(typeof(ContractSitesRepository), "ListContractSite", new List<ContractSite>());
            Set(typeof(ContractServiceResourceRepository), "ListAllResources", new List<ContractServiceResource>());
        }

        public Page Top => Application.Current?.MainPage == null ? null : PageUtilities.GetCurrentPage(PageUtilities.GetTopPage());
        /// <summary>
        /// Also true when there is no page, or when the page's context isn't a ViewModelBase.
        /// </summary>
        public bool Idle => !(Top?.BindingContext is ViewModelBase vm && vm.IsBusy);
        public T Vm<T>() where T : class => Top.BindingContext as T;
        public T Find<T>(string name) where T : Element => Top.FindByName<T>(name);

        public static bool Until(Func<bool> condition, int seconds = 15)
        {
            // Polls every 50 ms and returns false once the deadline passes, so callers must check
            // the result.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            // Waits one more 50 ms tick after success before returning.
            Thread.Sleep(50);
            return true;
        }

        static void Assert(bool condition, string message)
        {
            if (!condition) throw new Exception(message);
        }

        /// <summary>
        /// Works only on views whose first gesture recognizer is a TapGestureRecognizer; otherwise
        /// the cast throws.
        /// </summary>
        public static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

        /// <summary>The buttons that a BindableLayout made for each item, inside the named overlay.</summary>
        public List<Button> ButtonsIn(string overlay) => Descendants(Find<Layout>(overlay)).OfType<Button>().ToList();

        /// <summary>
        /// Depth-first, with each parent listed before its children.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>
        /// Returns a copy, so callers can enumerate it while the app keeps adding dialogs.
        /// </summary>
        public List<string> Dialogs_Shown() { lock (Dialogs.Shown) return Dialogs.Shown.ToList(); }

        public void Dispose()
        {
            // Sends sleep to the app before the API stops, while the API can still answer.
            App?.SendSleep();
            _api?.StopAsync().Wait();
        }
    }
}
