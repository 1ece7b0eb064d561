/*
 * Tests the JrSx service-report rules. The JrSxRepository setters round start and stop times to
 * the quarter hour, carry onsite hours into timesheets and hour-based items, and fill in who
 * performed the service and at what rates. The tests also pin the billing type, payment type and
 * quantity format that JrSxService and JrSxOperation derive from their fields.
 */
using System;
using System.Collections.Generic;
using GARRILIX;
using GARRILIX.Models;
using Xunit;

namespace GARRILIX.Tests
{
    public class JrSxRulesTests
    {
        /// <summary>
        /// Builds a report with only a header, whose start and end are both the given moment.
        /// </summary>
        static JrSxPerformanceDetails NewReport(DateTime start)
        {
            return new JrSxPerformanceDetails { JrSxHeader = new JrSx { StartDate = start, EndDate = start } };
        }

        /// <summary>
        /// Minutes round to the nearest quarter hour. 7:07 goes down to 7:00, 7:08 up to 7:15, 7:37
        /// to 7:30, 7:38 to 7:45, and 7:53 over the hour to 8:00.
        /// </summary>
        [Theory]
        [InlineData(7, 7, 7, 0)]
        [InlineData(7, 8, 7, 15)]
        [InlineData(7, 37, 7, 30)]
        [InlineData(7, 38, 7, 45)]
        [InlineData(7, 53, 8, 0)]
        public void StartTimeIsRoundedToTheQuarterHour(int hours, int minutes, int roundedHours, int roundedMinutes)
        {
            var pd = NewReport(new DateTime(2026, 12, 10, 0, 0, 0));
            TimeSpan rounded = JrSxRepository.SetServicePerformedStartTime(pd, new TimeSpan(hours, minutes, 0));
            Assert.Equal(new TimeSpan(roundedHours, roundedMinutes, 0), rounded);
            // Only the time of day is replaced; the header keeps the report's start day.
            Assert.Equal(new DateTime(2026, 12, 10) + rounded, pd.JrSxHeader.StartDate);
        }

        [Fact]
        public void StopTimeBeforeStartTimeLandsOnTheNextDay()
        {
            // The report starts at 22:00. A stop of 2:10 rounds to 2:15 and, being earlier than
            // the start, is put on the next day.
            var pd = NewReport(new DateTime(2026, 12, 10, 22, 0, 0));
            TimeSpan stop = JrSxRepository.SetServicePerformedStopTime(pd, new TimeSpan(2, 10, 0));
            Assert.Equal(new TimeSpan(2, 15, 0), stop);
            Assert.Equal(new DateTime(2026, 12, 11, 2, 15, 0), pd.JrSxHeader.EndDate);

            // A stop later than the start, such as 23:00, stays on the start day.
            JrSxRepository.SetServicePerformedStopTime(pd, new TimeSpan(23, 0, 0));
            Assert.Equal(new DateTime(2026, 12, 10, 23, 0, 0), pd.JrSxHeader.EndDate);
        }

        [Fact]
        public void OnsiteHoursFlowIntoTimesheetsAndHourBasedItems()
        {
            var pd = NewReport(DateTime.Now);
            pd.TimesheetItems.Add(new JrSxTimesheet());
            pd.SubItems.Add(new JrSxSub { CatalogItemUnits = "Hours" });
            pd.SubItems.Add(new JrSxSub { CatalogItemUnits = "Each", Qty = 1 });
            pd.EquipmentItems.Add(new JrSxEquipment { CatalogItemUnits = "Per Hr" });
            pd.EquipmentItems.Add(new JrSxEquipment { CatalogItemUnits = "Day", Qty = 1 });

            // 150 minutes is 2.5 hours. That value goes to the header, to the timesheet's ManHrs
            // and BillingQty, and to the Qty of items in Hours or Per Hr units. Items in Each or
            // Day units keep their Qty of 1.
            JrSxRepository.SetServicePerformedOnsiteHours(pd, TimeSpan.FromMinutes(150));

            Assert.Equal(2.5M, pd.JrSxHeader.OnsiteHours);
            Assert.Equal(2.5M, pd.TimesheetItems[0].ManHrs);
            Assert.Equal(2.5M, pd.TimesheetItems[0].BillingQty);
            Assert.Equal(2.5M, pd.SubItems[0].Qty);
            Assert.Equal(2.5M, pd.SubItems[0].BillingQty);
            Assert.Equal(1M, pd.SubItems[1].Qty);
            Assert.Equal(2.5M, pd.EquipmentItems[0].Qty);
            Assert.Equal(1M, pd.EquipmentItems[1].Qty);
        }

        /// <summary>
        /// Each case pairs a combination of CtxSettings bits with the BillingType expected from it.
        /// 0 and 4|65536 both fall to Seasonal.
        /// </summary>
        [Theory]
        [InlineData(8 | 262144, BillingType.AdditionalInch)]
        [InlineData(262144 | 524288, BillingType.PerPerformance)]
        [InlineData(524288, BillingType.TM)]
        [InlineData(524288 | 0x4000000, BillingType.TMSvcLevel)]
        [InlineData(16, BillingType.EventFlatRate)]
        [InlineData(0, BillingType.Seasonal)]
        [InlineData(4 | 65536, BillingType.Seasonal)]
        [InlineData(131072, BillingType.NonBillable)]
        public void BillingTypeFollowsCtxSettings(int ctxSettings, BillingType expected)
        {
            Assert.Equal(expected, new JrSxService { CtxSettings = ctxSettings }.BillingType);
        }

        [Fact]
        public void PaymentTypeFollowsServicePo()
        {
            // With no ServicePoID the payment type is TMPayment. A set ID, such as 800, gives
            // ServicePerformancePayment.
            Assert.Equal(PaymentType.TMPayment, new JrSxService().PaymentType);
            Assert.Equal(PaymentType.ServicePerformancePayment, new JrSxService { ServicePoID = 800 }.PaymentType);
        }

        /// <summary>
        /// Counted units drop the fraction rather than round it, so 3.7 Each shows as 3 and 2.9
        /// Days as 2. Hours keep two decimals, so 1.5 shows as 1.50.
        /// </summary>
        [Theory]
        [InlineData("Each", 3.7, "3")]
        [InlineData("Days", 2.9, "2")]
        [InlineData("Hours", 1.5, "1.50")]
        public void OperationQtyIsWholeForCountedUnits(string units, double qty, string expected)
        {
            Assert.Equal(expected, new JrSxOperation { Units = units }.FormatJrSxOperationQty((decimal)qty));
        }

        [Fact]
        public void PerformedByGivesLabourOrOperatorRates()
        {
            // Labour-class timesheets take RateLabor and other classes take RateOperator; each
            // timesheet also takes the worker's PxID.
            var pd = NewReport(DateTime.Now);
            pd.TimesheetItems.Add(new JrSxTimesheet { ResourceClassID = App.AS.ResourceClassLabor });
            pd.TimesheetItems.Add(new JrSxTimesheet { ResourceClassID = App.AS.ResourceClassLabor + 1 });
            var employee = new Crewmember { CrewMemberXoID = 1, CrewMemberXoTypeID = App.AS.EmployeeXoTypeID, CrewMemberPxID = 11, CrewMember = "Alex Driver", RateLabor = 22.5M, RateOperator = 30M };

            JrSxRepository.SetServicePerformedBy(pd, employee);
            Assert.Equal(22.5M, pd.TimesheetItems[0].Rate);
            Assert.Equal(30M, pd.TimesheetItems[1].Rate);
            Assert.Equal(11, pd.TimesheetItems[1].PerformedByPxID);
            Assert.Equal("Alex Driver", pd.JrSxHeader.PerformedBy);
            // An employee fills PerformedBy but not PerformedByXo, while a casual worker is
            // written to PerformedByXo.
            Assert.NotEqual("Alex Driver", pd.JrSxHeader.PerformedByXo);

            var casual = new Crewmember { CrewMemberXoID = 2001, CrewMemberXoTypeID = App.AS.CasualLaborXoTypeID, CrewMemberPxID = 21, CrewMember = "Drew Temp", RateLabor = 18M };
            JrSxRepository.SetServicePerformedBy(pd, casual);
            Assert.Equal("Drew Temp", pd.JrSxHeader.PerformedByXo);
            Assert.Equal(18M, pd.TimesheetItems[0].Rate);

            // Passing null clears the header's PxID and sets every timesheet rate to 0.
            JrSxRepository.SetServicePerformedBy(pd, null);
            Assert.Equal(0, pd.JrSxHeader.PerformedByPxID);
            Assert.All(pd.TimesheetItems, t => Assert.Equal(0M, t.Rate));
        }
    }
}
