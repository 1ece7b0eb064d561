/*
 * Drives the saved-report list through TestDevice, which seeds reports with a time and a status,
 * starts the app and exposes the page's controls, view model and per-report row counts. Each test
 * seeds, calls Start, then checks SSListPageViewModel.JrSxList, the ListView rows and the context
 * menu buttons, and the two tapping tests share StartWithOpenAndSubmittedReports.
 */
using System;
using System.Linq;
using GARRILIX.Models;
using GARRILIX.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace GARRILIX.Tests
{
    public class ListPageTests
    {
        [Fact]
        public void StartShowsSavedReportsNewestFirstAndPurgesStaleSubmittedOnes()
        {
            using var device = new TestDevice();
            // Ages and statuses are set so that only report 3, submitted five days ago, is purged
            // at start; report 4, open and older still, keeps its rows, and the rest are listed
            // newest first, giving 2, 1, 4.
            device.SeedReport(1, DateTime.Now.AddDays(-1), AppSettings._JrSxSubmitted);
            device.SeedReport(2, DateTime.Now.AddHours(-1), AppSettings._JrSxOpen);
            device.SeedReport(3, DateTime.Now.AddDays(-5), AppSettings._JrSxSubmitted);
            device.SeedReport(4, DateTime.Now.AddDays(-6), AppSettings._JrSxOpen);
            device.Start();

            var list = device.Vm<SSListPageViewModel>().JrSxList;
            Assert.Equal(new long[] { 2, 1, 4 }, list.Select(j => j.LocalJrID));
            Assert.Equal(0, device.RowsOf(3));
            Assert.Equal(7, device.RowsOf(4));
            // Row 1 is report 1, the submitted one, and the last Label in its cell carries the
            // status text and colour.
            var rows = device.Find<ListView>("JrSxListView").TemplatedItems;
            var status = TestDevice.Descendants(((ViewCell)rows[1]).View).OfType<Label>().Last();
            Assert.Equal("Submitted", status.Text);
            Assert.Equal(Color.FromHex("#02557A"), status.TextColor);
        }

        /// <summary>Report 2, open, shown first; report 1, submitted.</summary>
        static TestDevice StartWithOpenAndSubmittedReports()
        {
            var device = new TestDevice();
            device.SeedReport(1, DateTime.Now.AddHours(-2), AppSettings._JrSxSubmitted);
            device.SeedReport(2, DateTime.Now.AddHours(-1), AppSettings._JrSxOpen);
            // Start returns the same device, so the caller owns disposal through its using
            // declaration.
            return device.Start();
        }

        [Fact]
        public void TappingAReportOpensItsMenuEnabledPerStatus()
        {
            using var device = StartWithOpenAndSubmittedReports();
            var vm = device.Vm<SSListPageViewModel>();
            var listView = device.Find<ListView>("JrSxListView");

            listView.NotifyRowTapped(0, null);
            Assert.True(vm.ShowContextMenu);
            Assert.True(device.Find<StackLayout>("ContextMenu").IsVisible);
            var menu = device.ButtonsIn("ContextMenu");
            // Substring(2) drops the first two characters of each button's text before comparing.
            Assert.Equal(new[] { "View", "Remove" }, menu.Select(b => b.Text.Substring(2)));
            Assert.All(menu, b => Assert.True(b.IsEnabled));

            // Tapping the submitted report makes it active and leaves View enabled but Remove
            // disabled.
            listView.NotifyRowTapped(1, null);
            Assert.Equal(1, vm.ActiveJrSx.LocalJrID);
            Assert.True(menu[0].IsEnabled);
            Assert.False(menu[1].IsEnabled);
        }

        [Fact]
        public void RemoveDeletesAnOpenReportEverywhereButNotASubmittedOne()
        {
            using var device = StartWithOpenAndSubmittedReports();
            var vm = device.Vm<SSListPageViewModel>();
            var listView = device.Find<ListView>("JrSxListView");

            listView.NotifyRowTapped(0, null);
            device.ButtonsIn("ContextMenu")[1].SendClicked();
            // Removal finishes asynchronously, so the test polls until the list shrinks before
            // checking the rest.
            Assert.True(TestDevice.Until(() => vm.JrSxList.Count == 1));
            Assert.False(vm.ShowContextMenu);
            Assert.Equal(0, device.RowsOf(2));
            Assert.Null(vm.ActiveJrSx);
            Assert.False(vm.ViewJrSxCommand.CanExecute());

            // The only row left is the submitted report, and clicking its Remove leaves all 7 of
            // its rows and its list entry in place.
            listView.NotifyRowTapped(0, null);
            device.ButtonsIn("ContextMenu")[1].SendClicked();
            Assert.Equal(7, device.RowsOf(1));
            Assert.Single(vm.JrSxList);
        }
    }
}
