/*
 * Tests device-facing services on the test host. It checks that Settings written with commit
 * survive a restart of the app, and that GeoService tracks positions reported through the
 * GeolocatorDevice behind CrossGeolocator.Current across Pause and Resume. It also checks that
 * GeoService.CalculateDistance gives distances in miles, kilometres and nautical miles.
 */
using System;
using System.Threading;
using Cyrotor.Services;
using GARRILIX.Platform;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GARRILIX.Tests
{
    public class DeviceServicesTests
    {
        [Fact]
        public void SettingsCommittedComeBackAfterARestart()
        {
            var when = new DateTime(2026, 12, 18, 6, 30, 0);
            using (var device = new TestDevice(withApi: false))
            {
                // Start brings up an App. Settings written with commit: true are expected back
                // after a second Start; the one written without commit is kept only in memory.
                device.Start();
                Settings.AddOrUpdateValue("CrewSize", 3, commit: true);
                Settings.AddOrUpdateValue("LastSync", when, commit: true);
                Settings.AddOrUpdateValue("Obsolete", true, commit: true);
                Settings.Remove("Obsolete", commit: true);
                Settings.AddOrUpdateValue("Draft", "kept in memory only");
                Assert.Equal("kept in memory only", Settings.GetValueOrDefault("Draft", ""));

                var app = device.App;
                // The second Start must build a new App, so the checks below read settings after a
                // restart.
                device.Start();
                Assert.NotSame(app, device.App);
                Assert.Equal(3, Settings.GetValueOrDefault("CrewSize", 0));
                Assert.Equal(when, Settings.GetDateValue("LastSync"));
                // A date that was never stored reads as DateTime.MinValue, and the removed flag
                // falls back to its default of false.
                Assert.Equal(DateTime.MinValue, Settings.GetDateValue("Never"));
                Assert.False(Settings.GetValueOrDefault("Obsolete", false));
                Assert.Equal("", Settings.GetValueOrDefault("Draft", ""));
                Assert.Equal(TestDevice.PrimeUserID, App.AS.UserID);
            }
        }

        [Fact]
        public void GeoServiceFollowsTheDeviceWhileListening()
        {
            var device = (GeolocatorDevice)CrossGeolocator.Current;
            // Report pushes a fix to the device. Initialize takes it as the first position and
            // starts listening.
            device.Report(44.98, -93.27);
            GeoService.Initialize();
            Assert.Equal(44.98, GeoService.CurrentPosition.Latitude);
            Assert.Contains("Lat: 44.98 Long: -93.27", GeoService.MostRecentPositionText);
            Assert.True(device.IsListening);

            // Each further report raises PositionUpdatedCount, and the position text starts with
            // that count followed by "->".
            int count = GeoService.PositionUpdatedCount;
            device.Report(45.0, -93.0);
            Assert.True(GeoService.PositionUpdatedCount > count);
            Assert.StartsWith(GeoService.PositionUpdatedCount + "->", GeoService.MostRecentPositionText);
            // The log entry carries the current latitude, so 45.0 is logged as "45".
            Logger.LogInfo("with position");
            Assert.Equal("45", Logger._logEntries[^1].GpsLattitude);
            device.ReportError(GeolocationError.Unauthorized);
            Assert.EndsWith("Location error: Unauthorized", GeoService.MostRecentError);

            // While paused the device stops listening, and a new report leaves the position at 45.
            GeoService.Pause();
            Assert.False(device.IsListening);
            device.Report(46.0, -94.0);
            Assert.Equal(45.0, GeoService.CurrentPosition.Latitude);

            GeoService.Resume();
            device.Report(47.0, -95.0);
            Assert.Equal(47.0, GeoService.CurrentPosition.Latitude);
            // Calling Pause twice in a row is expected not to throw.
            GeoService.Pause();
            GeoService.Pause();

            // Without a fix the first request times out; tracking starts all the same.
            device.LoseFix();
            GeoService.Initialize();
            Assert.True(device.IsListening);
            Assert.StartsWith("Geolocation GetPositionAsync", GeoService.MostRecentError);
            device.Report(48.0, -96.0);
            Assert.Equal(48.0, GeoService.CurrentPosition.Latitude);
            GeoService.Pause();
        }

        [Theory]
        [InlineData('M', 69.09)]
        [InlineData('K', 111.19)]
        [InlineData('N', 60.0)]
        public void DistanceIsGivenInTheUnitAsked(char unit, double expected)
        {
            // One degree of latitude at a fixed longitude is about 69.09 miles, 111.19 km or 60
            // nautical miles, checked to two decimal places. Two equal points give exactly 0.
            Assert.Equal(expected, GeoService.CalculateDistance(10, 20, 11, 20, unit), 2);
            Assert.Equal(0, GeoService.CalculateDistance(45.5, -93.2, 45.5, -93.2, unit));
        }
    }
}
