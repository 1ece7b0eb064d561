/*
 * Prism application class that registers its pages for navigation and, once initialized, calls
 * CreateTable for each local model before opening the site list inside a navigation page.
 * Lifecycle hooks set up the REST route prefix, logger identity and geolocation on start, then
 * pause or resume geolocation with the app.
 */
using Cyrotor;
using Cyrotor.Models;
using Cyrotor.Services;
using Prism;
using Prism.Ioc;
using Newtonsoft.Json;
using Xamarin.Forms;
using GARRILIX.Models;
using GARRILIX.ViewModels;
using GARRILIX.Views;

namespace GARRILIX {
	public partial class App {
        /// <summary>
        /// Single static settings instance, read in OnStart to fill the logger's user fields.
        /// </summary>
        public static AppSettings AS { get; } = new AppSettings();

        public App() {
			InitializeComponent();
		}

		protected override void RegisterTypes(IContainerRegistry containerRegistry) {
			containerRegistry.RegisterForNavigation<NavigationPage>();
			containerRegistry.RegisterForNavigation<SSListPage, SSListPageViewModel>();
			containerRegistry.RegisterForNavigation<PropertyListPage, PropertyListPageViewModel>();
			containerRegistry.RegisterForNavigation<SSPerformancePage, SSPerformancePageViewModel>();
		}

		protected override async void OnInitialized() {
			using (var db = DbService.GetDb()) {
				db.CreateTable<JrSx>();
				db.CreateTable<JrSxService>();
				db.CreateTable<JrSxTimesheet>();
				db.CreateTable<JrSxSub>();
				db.CreateTable<JrSxMaterial>();
				db.CreateTable<JrSxEquipment>();
				db.CreateTable<JrSxMisc>();
				db.CreateTable<ContractSite>();
				db.CreateTable<ContractServiceResource>();
				db.CreateTable<IxFacilities>();
				db.CreateTable<Crewmember>();
			}
			// Runs after the table setup so the first page can query them; the URI nests
			// SSListPage in the NavigationPage registered above.
			await NavigationService.NavigateAsync("NavigationPage/SSListPage");
		}

		protected override void OnStart() {
			// Falls back to an empty prefix when no value is stored.
			RestService.RoutePrefix = Settings.GetValueOrDefault("RoutePrefix", "");
			Logger._app = "GARRILIX";
			Logger._user = AS.UserName;
			Logger._userType = AS.UserIsSubcontractor ? "Subcontractor" : "Prime";
			Logger._userID = AS.UserID;
			Logger._enableLogSubmit = true;
			// The returned task is discarded, so startup continues without waiting for log
			// submission.
			_ = Logger.DoLogSubmit();
			GeoService.Initialize();
			base.OnStart();
		}

		protected override void OnSleep() {
			GeoService.Pause();
		}

		protected override void OnResume() {
			GeoService.Resume();
		}
	}
}
