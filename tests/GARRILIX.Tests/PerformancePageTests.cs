/*
 * Exercises the performance page on a TestDevice: helpers reach it either through AddButton and
 * the site list for a new report or through the list's context menu for a saved one. They then
 * fill in the service, operation, performed-by, times and materials through pickers and overlays.
 * Tests check the view model's performance details, the labels shown, validation messages, rows
 * saved in the local database and the JSON the device's API wrote to device.ApiStore. Helpers that
 * wait use TestDevice.Until because loading and dialogs finish asynchronously, and every helper
 * after OpenNewReport or ViewFirstReport assumes the page is already loaded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cyrotor.Services;
using Cyrotor.Controls;
using GARRILIX.Models;
using GARRILIX.Platform;
using GARRILIX.ViewModels;
using GARRILIX.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GARRILIX.Tests
{
    public class PerformancePageTests
    {
        // OnNavigatedTo loads without IsBusy and sets Status last.
        static bool Loaded(TestDevice device) => device.Top is SSPerformancePage && device.Idle && device.Vm<SSPerformancePageViewModel>().Status != null;

        /// <summary>
        /// Clicks Add, waits until the site list page is idle with sites loaded, taps the row of
        /// the named site and waits until the performance page is loaded; First throws if no site
        /// has that name.
        /// </summary>
        static SSPerformancePageViewModel OpenNewReport(TestDevice device, string site)
        {
            device.Find<Button>("AddButton").SendClicked();
            Assert.True(TestDevice.Until(() => device.Top is PropertyListPage && device.Idle && device.Vm<PropertyListPageViewModel>().ContractSiteList.Count > 0));
            var sites = device.Vm<PropertyListPageViewModel>().ContractSiteList;
            device.Find<ListView>("ContractSiteListView").NotifyRowTapped(sites.IndexOf(sites.First(s => s.Site == site)), null);
            Assert.True(TestDevice.Until(() => Loaded(device)));
            return device.Vm<SSPerformancePageViewModel>();
        }

        /// <summary>
        /// Taps the first listed report, clicks the first context menu button, View, and waits for
        /// the page to load.
        /// </summary>
        static SSPerformancePageViewModel ViewFirstReport(TestDevice device)
        {
            device.Find<ListView>("JrSxListView").NotifyRowTapped(0, null);
            device.ButtonsIn("ContextMenu")[0].SendClicked();
            Assert.True(TestDevice.Until(() => Loaded(device)));
            return device.Vm<SSPerformancePageViewModel>();
        }

        static void PickService(TestDevice device, string service)
        {
            var picker = device.Find<Picker>("ServicePicker");
            // FindIndex gives -1 for an unknown service, which leaves no selection, so the wait
            // below fails.
            picker.SelectedIndex = picker.ItemsSource.Cast<ContractService>().ToList().FindIndex(s => s.Service == service);
            // Picking a service resolves a service asynchronously, so the helper returns only once
            // SelectedResolvedService is set.
            Assert.True(TestDevice.Until(() => device.Idle && device.Vm<SSPerformancePageViewModel>().SelectedResolvedService != null));
        }

        [Fact]
        public async Task AddOpensANewReportForThePickedSite()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = OpenNewReport(device, "Oak Office Park");

            Assert.Equal("Oak Office Park", device.Find<Label>("SiteLabel").Text);
            Assert.Equal("Open", vm.Status);
            Assert.Equal(new[] { "Snow Plowing" }, vm.ServicesList.Select(s => s.Service));
            // Until a crewmember is picked, the performed-by label shows the same text as
            // st.Tap_to_Select.
            Assert.Equal(st.Tap_to_Select, device.Find<LabelEx>("PerformedByLabel").Text);
            Assert.Equal(2, vm.FacilityList.Count);

            // A refresh that fails keeps the sites already cached.
            RestService.RoutePrefix = "http://127.0.0.1:9/api/";
            // The failing prefix makes RefreshContractSitesAsync throw, yet the two sites loaded
            // at start must remain in the repository and in the ContractSite table.
            await Assert.ThrowsAnyAsync<Exception>(() => ContractSitesRepository.RefreshContractSitesAsync());
            Assert.Equal(2, (await ContractSitesRepository.GetContractSitesAsync()).Count);
            using var db = device.Db();
            Assert.Equal(2, db.Table<ContractSite>().Count());
        }
    
        /// <summary>Maple Plaza, Snow Plowing, Plow with truck, by Alex Driver from 7:00 to 9:45, materials at North Salt Dome.</summary>
        static SSPerformancePageViewModel FillPrimeReport(TestDevice device)
        {
            var vm = OpenNewReport(device, "Maple Plaza");
            PickService(device, "Snow Plowing");
            PickOperation(device, "Plow with truck");
            PickPerformedBy(device, "Employee", "Alex Driver (E-11)");
            // 7:05 is rounded to 7:00 and 9:40 to 9:45, which gives the 2.75 hours the submit test
            // expects for the timesheet and equipment.
            device.Find<TimePickerEx>("StartTimePicker").TimeValue = new TimeSpan(7, 5, 0);
            device.Find<TimePickerEx>("StopTimePicker").TimeValue = new TimeSpan(9, 40, 0);
            // Sets every material's quantity, so a submit posts two materials, each with Qty 2.
            foreach (var qty in QtyEntries(device)) qty.Text = "2";
            PickFacility(device, "North Salt Dome");
            return vm;
        }

        static void PickOperation(TestDevice device, string operation)
        {
            TestDevice.Tap(device.Find<LabelEx>("OperationLabel"));
            Assert.True(device.Find<StackLayout>("OperationOverlay").IsVisible);
            // First throws if the overlay has no button with exactly this text.
            device.ButtonsIn("OperationOverlay").First(b => b.Text == operation).SendClicked();
            Assert.False(device.Find<StackLayout>("OperationOverlay").IsVisible);
        }

        static void PickPerformedBy(TestDevice device, string kind, string crewmember)
        {
            // The answer is queued before the tap because tapping the label raises the action
            // sheet that uses it; the crewmember overlay appears only after that dialog returns,
            // hence the wait.
            Dialogs.Reply(kind);
            TestDevice.Tap(device.Find<LabelEx>("PerformedByLabel"));
            Assert.True(TestDevice.Until(() => device.Find<StackLayout>("CrewmemberOverlay").IsVisible));
            device.ButtonsIn("CrewmemberOverlay").First(b => b.Text == crewmember).SendClicked();
            Assert.False(device.Find<StackLayout>("CrewmemberOverlay").IsVisible);
        }

        static void PickFacility(TestDevice device, string facility)
        {
            var form = device.Find<GridEntryForm>("MaterialForm");
            // The facility overlay opens from the material form's header label, found by its
            // "Material @" prefix, which later changes to name the picked facility.
            TestDevice.Tap(TestDevice.Descendants(form).OfType<LabelEx>().First(l => l.Text.StartsWith("Material @")));
            Assert.True(device.Find<StackLayout>("FacilityOverlay").IsVisible);
            device.ButtonsIn("FacilityOverlay").First(b => b.Text == facility).SendClicked();
            Assert.False(device.Find<StackLayout>("FacilityOverlay").IsVisible);
        }

        /// <summary>
        /// One Entry per material row in row order, as the deletion test shows when the count drops
        /// with the items.
        /// </summary>
        static Entry[] QtyEntries(TestDevice device) => TestDevice.Descendants(device.Find<GridEntryForm>("MaterialForm")).OfType<Entry>().ToArray();
        /// <summary>
        /// Labels with this glyph text count only when they carry a CommandParameter.
        /// </summary>
        static LabelEx[] DeleteButtons(TestDevice device) => TestDevice.Descendants(device.Find<GridEntryForm>("MaterialForm")).OfType<LabelEx>().Where(l => l.Text == "\uF00D" && l.CommandParameter != null).ToArray();

        /// <summary>
        /// True only if the element and every VisualElement ancestor is visible, because a
        /// control's own IsVisible can stay true while its container is hidden.
        /// </summary>
        static bool Shown(VisualElement element) => element.IsVisible && (!(element.Parent is VisualElement parent) || Shown(parent));

        /// <summary>
        /// Reads the API's JSON file, or returns an empty object when nothing has been written yet,
        /// so a key that was never posted reads as null.
        /// </summary>
        static JObject Store(TestDevice device) => System.IO.File.Exists(device.ApiStore) ? JObject.Parse(System.IO.File.ReadAllText(device.ApiStore)) : new JObject();

        [Fact]
        public async Task PrimeServiceComesFromOperationRowsAndBuildsItsItems()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = OpenNewReport(device, "Maple Plaza");
            Assert.Equal(new[] { "Other Services", "Salting per Application", "Snow Plowing" }, vm.ServicesList.Select(s => s.Service));

            PickService(device, "Snow Plowing");
            // At this site Snow Plowing resolves to more than one service, so the resolved-service
            // picker shows, starting on CtxID 50011.
            Assert.True(device.Find<Picker>("ResolvedServicePicker").IsVisible);
            Assert.Equal(50011, vm.SelectedResolvedService.CtxID);
            Assert.Equal("Ice Melt", (await ContractServiceResourceRepository.GetContractServiceResourceAsync(50011, 102)).CatalogItem);
            var pd = vm.JrSxPerformanceDetails;
            // The first resolved service builds two timesheet items, two materials, one equipment
            // item and no subcontract items, and leaves the operation unselected.
            Assert.Equal(new[] { 201, 202 }, pd.TimesheetItems.Select(t => t.CatalogItemID));
            Assert.Equal(new[] { "Rock Salt", "Ice Melt" }, pd.MaterialItems.Select(m => m.CatalogItem));
            Assert.Single(pd.EquipmentItems);
            Assert.Empty(pd.SubItems);
            Assert.True(device.Find<GridEntryForm>("MaterialForm").IsVisible);
            Assert.Equal("<Select Operation Performed>", device.Find<LabelEx>("OperationLabel").Text);

            // Choosing the second resolved service, CtxID 50014, rebuilds the details with a
            // single timesheet item and selects its operation, "Plow with truck", by itself.
            device.Find<Picker>("ResolvedServicePicker").SelectedIndex = 1;
            Assert.Equal(50014, pd.JrSxSvc.CtxID);
            Assert.Single(pd.TimesheetItems);
            Assert.Equal("Plow with truck", device.Find<LabelEx>("OperationLabel").Text);
        }

        [Fact]
        public void SubcontractorServiceTakesItsPoAndCrewSize()
        {
            // With the subcontractor flag set, the performed-by label is filled as soon as the
            // report opens.
            using var device = new TestDevice(subcontractor: true);
            device.Start();
            var vm = OpenNewReport(device, "Oak Office Park");
            Assert.Equal("Sam Sub Plowing", device.Find<LabelEx>("PerformedByLabel").Text);

            PickService(device, "Snow Plowing");
            // The single subcontract item takes PO 803 and rate 72, while the service line takes
            // PO 802.
            var sub = vm.JrSxPerformanceDetails.SubItems.Single();
            Assert.Equal(803, sub.SubRxPoID);
            Assert.Equal(72M, sub.SubRxRate);
            Assert.Equal(802, vm.JrSxPerformanceDetails.JrSxSvc.ServicePoID);
            Assert.Equal("Subcontract Plowing", device.Find<LabelEx>("OperationLabel").Text);
            using (var db = device.Db())
            {
                // Another subcontractor's POs on the same contract are not kept.
                var other = db.Table<ContractServiceResource>().Single(r => r.CtxID == 50022);
                Assert.Equal((0, 0), (other.CtxPoID, other.RxPoID));
            }

            device.Find<TimePickerEx>("StartTimePicker").TimeValue = new TimeSpan(6, 0, 0);
            device.Find<TimePickerEx>("StopTimePicker").TimeValue = new TimeSpan(8, 30, 0);
            // The crew size becomes CostMultiplier: 6:00 to 8:30 is 2.5 hours, and 2.5 times 3
            // gives the "7 Hrs. 30 Mins." extended total.
            device.Find<Entry>("CrewSizeEntry").Text = "3";
            Assert.Equal(3, sub.CostMultiplier);
            Assert.Equal(2.5M, sub.Qty);
            Assert.Equal("Total: 7 Hrs. 30 Mins.", device.Find<Label>("ExtendedTimeLabel").Text);

            device.Find<Button>("SubmitButton").SendClicked();
            // The dialogs shown are joined into the failure message, so a failed submit reports
            // why.
            Assert.True(TestDevice.Until(() => vm.Status == "Submitted" && device.Idle), string.Join("\n", device.Dialogs_Shown()));
            var posted = Store(device)["Sub"].Single();
            // The posted subcontract item carries the JrID of the posted header, and the posted
            // service keeps PO 802.
            Assert.Equal((int)Store(device)["JrSx"].Single()["JrID"], (int)posted["JrID"]);
            Assert.Equal(3, (int)posted["CostMultiplier"]);
            Assert.Equal(803, (int)posted["SubRxPoID"]);
            Assert.Equal(802, (int)Store(device)["Service"].Single()["ServicePoID"]);
        }

        [Fact]
        public void OperationAndPerformedBySetTheResourcesAndRates()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = OpenNewReport(device, "Maple Plaza");
            PickService(device, "Snow Plowing");
            var pd = vm.JrSxPerformanceDetails;

            // "Hand shovel walks" sets only the labor resource, 202, and leaves equipment at 0,
            // while "Plow with truck" sets labor 201 and equipment 301.
            PickOperation(device, "Hand shovel walks");
            Assert.Equal(202, pd.JrSxHeader.LaborResourceCatalogItemID);
            Assert.Equal(0, pd.JrSxHeader.EquipmentResourceCatalogItemID);
            PickOperation(device, "Plow with truck");
            Assert.Equal(201, pd.JrSxHeader.LaborResourceCatalogItemID);
            Assert.Equal(301, pd.JrSxHeader.EquipmentResourceCatalogItemID);

            // After "Casual Labor" the crew list has one member; switching back to "Employee"
            // records the action sheet with both choices and the answer given.
            PickPerformedBy(device, "Casual Labor", "Drew Temp (Casual)");
            Assert.Single(vm.CrewmembersList);
            PickPerformedBy(device, "Employee", "Alex Driver (E-11)");
            Assert.Contains("[action sheet] Select Performed By: Employee | Casual Labor -> Employee", device.Dialogs_Shown());
            Assert.Equal("Alex Driver (E-11)", device.Find<LabelEx>("PerformedByLabel").Text);
            // Once an employee is picked, the rates follow the labor catalog item: 30 for 201 and
            // 22.5 for 202.
            Assert.Equal(30M, pd.TimesheetItems.Single(t => t.CatalogItemID == 201).Rate);
            Assert.Equal(22.5M, pd.TimesheetItems.Single(t => t.CatalogItemID == 202).Rate);
        }

        [Fact]
        public void NonStandardAndPerOccurrenceServicesAskForTheirQuantities()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = OpenNewReport(device, "Maple Plaza");

            PickService(device, "Other Services");
            // "Other Services" takes a misc quantity labelled "Each", and validation fails until
            // an explanation is entered.
            Assert.True(Shown(device.Find<Entry>("MiscQtyEntry")));
            Assert.Equal("Each", vm.MiscQtyLabelText);
            device.Find<Entry>("MiscQtyEntry").Text = "3";
            Assert.Equal(3M, vm.JrSxPerformanceDetails.JrSxMisc.Qty);
            Assert.Contains("'Explanation' must be provided", JrSxRepository.Validate(vm.JrSxPerformanceDetails)._message);
            device.Find<Editor>("ExplanationEditor").Text = "Hauled snow off site";
            Assert.DoesNotContain("'Explanation'", JrSxRepository.Validate(vm.JrSxPerformanceDetails)._message);

            // Switching to the per-application service hides the misc quantity and shows an
            // application number starting at "0". Validation rejects that until the value is above
            // zero, and the entry writes to JrSxSvc.CtxVisit.
            PickService(device, "Salting per Application");
            Assert.False(Shown(device.Find<Entry>("MiscQtyEntry")));
            var applicationNumber = device.Find<Entry>("ApplicationNumberEntry");
            Assert.True(Shown(applicationNumber));
            Assert.Equal("0", applicationNumber.Text);
            Assert.Contains("'Application #' must be > 0", JrSxRepository.Validate(vm.JrSxPerformanceDetails)._message);
            applicationNumber.Text = "2";
            Assert.Equal(2, vm.JrSxPerformanceDetails.JrSxSvc.CtxVisit);
        }

        [Fact]
        public void TimesAreRoundedAndTotalledPastMidnight()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = OpenNewReport(device, "Maple Plaza");
            PickService(device, "Snow Plowing");
            device.Find<DatePicker>("ServiceDatePicker").Date = new DateTime(2026, 12, 17);

            var start = device.Find<TimePickerEx>("StartTimePicker");
            // 22:08 rounds to 22:15 and 1:20 to 1:15, the nearest quarter hour. A stop earlier
            // than the start is taken as the next day, so the total is 3 hours and EndDate falls
            // on the day after the service date.
            start.TimeValue = new TimeSpan(22, 8, 0);
            device.Find<TimePickerEx>("StopTimePicker").TimeValue = new TimeSpan(1, 20, 0);

            Assert.Equal(new TimeSpan(22, 15, 0), start.TimeValue);
            // The picker's own label shows the rounded time in 12-hour form.
            Assert.Equal("10:15 PM", TestDevice.Descendants(start).OfType<LabelEx>().Single().Text);
            Assert.Equal("3 Hrs. 0 Mins.", device.Find<Label>("TotalTimeLabel").Text);
            var header = vm.JrSxPerformanceDetails.JrSxHeader;
            Assert.Equal(new DateTime(2026, 12, 17, 22, 15, 0), header.StartDate);
            Assert.Equal(new DateTime(2026, 12, 18, 1, 15, 0), header.EndDate);
            Assert.All(vm.JrSxPerformanceDetails.TimesheetItems, t => Assert.Equal(3M, t.ManHrs));
        }

        [Fact]
        public void MaterialsTakeQtyDeleteWithConfirmationKeepTheLastAndTakeAFacility()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = OpenNewReport(device, "Maple Plaza");
            PickService(device, "Snow Plowing");
            var materials = vm.JrSxPerformanceDetails.MaterialItems;

            QtyEntries(device)[1].Text = "4.5";
            Assert.Equal(4.5M, materials[1].Qty);

            // No reply is queued, so the first confirmation leaves both materials in place; the
            // second tap is answered "OK" and deletes the first one, leaving "Ice Melt".
            TestDevice.Tap(DeleteButtons(device)[0]);
            Assert.True(TestDevice.Until(() => device.Dialogs_Shown().Count == 1));
            Assert.Equal(2, materials.Count);
            Dialogs.Reply("OK");
            TestDevice.Tap(DeleteButtons(device)[0]);
            Assert.True(TestDevice.Until(() => materials.Count == 1));
            Assert.Equal("Ice Melt", materials.Single().CatalogItem);
            Assert.Single(QtyEntries(device));

            // Deleting the last material raises a third dialog saying it cannot be removed, and
            // the item stays.
            TestDevice.Tap(DeleteButtons(device)[0]);
            Assert.True(TestDevice.Until(() => device.Dialogs_Shown().Count == 3));
            Assert.Contains("item cannot be removed", device.Dialogs_Shown().Last());
            Assert.Single(materials);

            PickFacility(device, "North Salt Dome");
            // The picked facility is stored on the material as IxFacilityID 1 and named both in
            // the view model's header and in the form's label.
            Assert.Equal(1, materials.Single().IxFacilityID);
            Assert.Equal("Material @ North Salt Dome", vm.MaterialHeader);
            Assert.Contains(TestDevice.Descendants(device.Find<GridEntryForm>("MaterialForm")).OfType<LabelEx>(), l => l.Text == "Material @ North Salt Dome");
        }

        [Fact]
        public void DoneSavesANewReportAndChangesToAnExistingOne()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = FillPrimeReport(device);
            // Done saves without submitting and returns to the list, where the new report appears
            // with 7 rows and a tag naming its service.
            device.Find<Button>("DoneButton").SendClicked();
            Assert.True(TestDevice.Until(() => device.Top is SSListPage && device.Idle));
            var report = device.Vm<SSListPageViewModel>().JrSxList.Single();
            Assert.Equal(7, device.RowsOf(report.LocalJrID));
            Assert.Contains("Snow Plowing", report.PerformedByTag);

            ViewFirstReport(device);
            // Editing the saved report and pressing Done again updates it: the notes change, the
            // status becomes _JrSxInProcess, and the two materials are not duplicated.
            device.Find<Editor>("ExplanationEditor").Text = "Drifts at the loading dock";
            device.Find<Button>("DoneButton").SendClicked();
            Assert.True(TestDevice.Until(() => device.Top is SSListPage && device.Idle));
            using var db = device.Db();
            var saved = db.Get<JrSx>(report.LocalJrID);
            Assert.Equal("Drifts at the loading dock", saved.Notes);
            Assert.Equal(AppSettings._JrSxInProcess, saved.LocalStatusID);
            Assert.Equal(2, db.Table<JrSxMaterial>().Count());
        }

        [Fact]
        public void ViewReopensASavedReportReadOnlyOnceSubmitted()
        {
            using var device = new TestDevice();
            device.SeedReport(1, DateTime.Now.AddHours(-1), AppSettings._JrSxSubmitted);
            device.Start();

            var vm = ViewFirstReport(device);
            Assert.Equal("Submitted", vm.Status);
            Assert.Equal("Snow Plowing", vm.SelectedService.Service);
            Assert.Equal(101, vm.JrSxPerformanceDetails.MaterialItems.Single().CatalogItemID);
            // A submitted report opens with editing off, so Submit and the service picker are
            // disabled, while Done still returns to the list.
            Assert.False(vm.EditIsEnabled);
            Assert.False(device.Find<Button>("SubmitButton").IsEnabled);
            Assert.False(device.Find<Picker>("ServicePicker").IsEnabled);

            device.Find<Button>("DoneButton").SendClicked();
            Assert.True(TestDevice.Until(() => device.Top is SSListPage));
        }

        [Fact]
        public void ViewReopensAReportOnItsServicesSecondChargeTo()
        {
            using var device = new TestDevice();
            device.Start();
            OpenNewReport(device, "Maple Plaza");
            PickService(device, "Snow Plowing");
            // The second resolved service is chosen before saving, so reopening must restore it
            // rather than the first, together with its operation, stop time and single timesheet
            // item.
            device.Find<Picker>("ResolvedServicePicker").SelectedIndex = 1;
            PickPerformedBy(device, "Employee", "Alex Driver (E-11)");
            device.Find<TimePickerEx>("StartTimePicker").TimeValue = new TimeSpan(7, 0, 0);
            device.Find<TimePickerEx>("StopTimePicker").TimeValue = new TimeSpan(8, 30, 0);
            device.Find<Button>("DoneButton").SendClicked();
            Assert.True(TestDevice.Until(() => device.Top is SSListPage && device.Idle));

            var vm = ViewFirstReport(device);
            Assert.Equal(50014, vm.SelectedResolvedService.CtxID);
            Assert.Equal(50014, vm.JrSxPerformanceDetails.JrSxSvc.CtxID);
            Assert.Equal("Plow with truck", vm.SelectedOperation.Name);
            Assert.Equal(201, vm.JrSxPerformanceDetails.TimesheetItems.Single().CatalogItemID);
            Assert.Equal(new TimeSpan(8, 30, 0), vm.StopTime);
            Assert.Empty(vm.JrSxPerformanceDetails.MaterialItems);
        }

        [Fact]
        public void SubmitWithoutPerformedByShowsTheValidationAndPostsNothing()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = OpenNewReport(device, "Maple Plaza");
            PickService(device, "Snow Plowing");
            PickOperation(device, "Plow with truck");
            // With no performed-by, the submit fails validation: one dialog names the missing
            // field, the store gets no header, and the status stays "Open".
            device.Find<Button>("SubmitButton").SendClicked();
            Assert.True(TestDevice.Until(() => device.Dialogs_Shown().Count == 1 && device.Idle));
            Assert.Contains("'Performed By' must be selected", device.Dialogs_Shown().Single());
            Assert.Null(Store(device)["JrSx"]);
            Assert.Equal("Open", vm.Status);
        }

        [Fact]
        public void SubmitPostsTheHeaderAndItsItems()
        {
            using var device = new TestDevice();
            device.Start();
            var vm = FillPrimeReport(device);
            device.Find<Button>("SubmitButton").SendClicked();
            Assert.True(TestDevice.Until(() => vm.Status == "Submitted" && device.Idle), string.Join("\n", device.Dialogs_Shown()));

            var store = Store(device);
            // The JrID of the posted header also ends up on the view model's service line and on
            // every posted item.
            int jrID = (int)store["JrSx"].Single()["JrID"];
            Assert.Equal(jrID, vm.JrSxPerformanceDetails.JrSxSvc.JrID);
            var timesheet = store["Timesheet"].Single();
            Assert.Equal(201, (int)timesheet["CatalogItemID"]);
            Assert.Equal(30M, (decimal)timesheet["Rate"]);
            // 7:00 to 9:45 gives 2.75 hours, which is posted as ManHrs at rate 30 and as the
            // equipment quantity.
            Assert.Equal(2.75M, (decimal)timesheet["ManHrs"]);
            Assert.Equal(new[] { 2M, 2M }, store["Material"].Select(m => (decimal)m["Qty"]));
            Assert.Equal(2.75M, (decimal)store["Equipment"].Single()["Qty"]);
            // Two service lines are posted, CtxIDs 50015 and 50011, in that order.
            Assert.Equal(new[] { 50015, 50011 }, store["Service"].Select(s => (int)s["CtxID"]));
            Assert.All(new[] { "Timesheet", "Material", "Equipment", "Service" }.SelectMany(k => store[k]), item => Assert.Equal(jrID, (int)item["JrID"]));
            using var db = device.Db();
            // After posting, the local row is marked _JrSxSubmitted.
            Assert.Equal(AppSettings._JrSxSubmitted, db.Table<JrSx>().Single().LocalStatusID);
        }
    }
}
