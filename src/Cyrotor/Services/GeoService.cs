/*
 * Tracks device location in static fields through the CrossGeolocator plugin and computes
 * great-circle distances. Initialize resets the fields, tries a one-off position fix, subscribes
 * the two event handlers and starts listening. Pause stops listening and unsubscribes; Resume
 * subscribes again and restarts listening. The handlers keep CurrentPosition,
 * MostRecentPositionText, MostRecentError and PositionUpdatedCount current, and Logger reads
 * CurrentPosition from here. Errors in these methods are caught and logged rather than rethrown,
 * since callers cannot await the async void methods.
 */
using System;
using System.Xml.Serialization;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Cyrotor.Services {
    public static class GeoService {
        public static string      MostRecentPositionText;
        public static string      MostRecentError;
        public static int         PositionUpdatedCount;
        public static Position    CurrentPosition;
    
        /// <summary>
        /// As async void, this returns to its caller at the first pending await, so the caller
        /// cannot tell when the fix has arrived or listening has started.
        /// </summary>
        public static async void Initialize() {
            // Initialize tracking values
            PositionUpdatedCount = 1;
            MostRecentPositionText = "unknown";
            CurrentPosition = null;

            IGeolocator geoLocator = CrossGeolocator.Current;
            try {
                // Attempt to get current position; without one, tracking still starts below

                TimeSpan geoReqTimeout = new TimeSpan(0, 0, 0, 10);

                try {
                    // The 10-second timeout bounds this wait; on failure CurrentPosition stays
                    // null and MostRecentPositionText stays "unknown".
                    CurrentPosition = await geoLocator.GetPositionAsync(geoReqTimeout);
                }
                catch (Exception ex) {
                    MostRecentError = "Geolocation GetPositionAsync in GeoLocationServicesInit " + ex.Message;
                    Logger.LogError(MostRecentError);
                }
                if (CurrentPosition != null)
                    MostRecentPositionText = string.Format("{0} Lat: {1} Long: {2}", CurrentPosition.Timestamp, CurrentPosition.Latitude, CurrentPosition.Longitude);

                geoLocator.PositionChanged += CrossGeolocator_Current_PositionChanged;
                geoLocator.PositionError += CrossGeolocator_Current_PositionError;

                // Now start listening to changes
                if (!geoLocator.IsListening) {
                    TimeSpan minTime = new TimeSpan(0, 1, 0); // every 1 minute
                    // Listening asks for updates no more often than about once a minute, with a
                    // minimum distance of 0, so time alone governs how often updates arrive.
                    await geoLocator.StartListeningAsync(minTime, 0);
                }

            }
            catch (Exception ex) {
                MostRecentError = "Geolocation StartListeningAsync in GeoLocationServicesInit " + ex.Message;
                Logger.LogError(MostRecentError);
            }
		}

        public static async void Pause() {
            try {
                IGeolocator geoLocator = CrossGeolocator.Current;
                await geoLocator.StopListeningAsync();
                geoLocator.PositionChanged -= CrossGeolocator_Current_PositionChanged;
                geoLocator.PositionError -= CrossGeolocator_Current_PositionError;
            }
            catch (Exception ex) {
                MostRecentError = string.Format("Time: {0}  Error reported by GeoService.Pause ", DateTime.Now) + ex.Message;
                Logger.LogError(MostRecentError);
            }
        }

        /// <summary>
        /// Re-adds the handlers that Pause removed; if called without a prior Pause, each handler
        /// would be attached twice and would run twice per event.
        /// </summary>
        public static async void Resume() {
            try {
                IGeolocator geoLocator = CrossGeolocator.Current;
                geoLocator.PositionChanged += CrossGeolocator_Current_PositionChanged;
                geoLocator.PositionError += CrossGeolocator_Current_PositionError;

                // Now start listening to changes
                if (!geoLocator.IsListening) {
                    TimeSpan minTime = new TimeSpan(0, 1, 0); // every 1 minute
                    await geoLocator.StartListeningAsync(minTime, 0);
                }

            }
            catch (Exception ex) {
                MostRecentError = string.Format("Time: {0}  Error reported by GeoService.Resume ", DateTime.Now) + ex.Message;
                Logger.LogError(MostRecentError);
            }
        }

        private static void CrossGeolocator_Current_PositionError(object sender, PositionErrorEventArgs e) {
            MostRecentError = string.Format("Time: {0}  Location error: ", DateTime.Now) + e.Error.ToString();
        }

        private static void CrossGeolocator_Current_PositionChanged(object sender, PositionEventArgs e) {
            // The count starts at 1 in Initialize, so the first update shows "2->" before the time
            // and coordinates.
            PositionUpdatedCount++; // Used to demonstrate that Position is being updated
            string cntIndicator = PositionUpdatedCount.ToString() + "->";

            CurrentPosition = e.Position;
            if (CurrentPosition != null)
                MostRecentPositionText = cntIndicator + string.Format("Time: {0} Lat: {1} Long: {2}", CurrentPosition.Timestamp,
                                                                    CurrentPosition.Latitude, CurrentPosition.Longitude);
        }

        /// <summary>
        /// Uses the spherical law of cosines. The central angle in degrees times 60 gives nautical
        /// miles, and times 1.1515 gives statute miles. Unit 'K' converts to kilometres, 'N' to
        /// nautical miles, and any other char leaves statute miles.
        /// </summary>
        public static double CalculateDistance(double lat1, double lon1, double lat2, double lon2, char unit) {
            double theta = lon1 - lon2;

            double dist = Math.Sin(Deg2Rad(lat1)) * Math.Sin(Deg2Rad(lat2)) + Math.Cos(Deg2Rad(lat1)) * Math.Cos(Deg2Rad(lat2)) * Math.Cos(Deg2Rad(theta));

            // Rounding can push the cosine just outside [-1, 1], for example for identical points,
            // where Math.Acos would return NaN; clamping makes the result 0 instead.
            dist = Math.Min(1.0, Math.Max(-1.0, dist));
            dist = Math.Acos(dist);
            dist = Rad2Deg(dist);
            // Example: for points one degree apart on the equator the angle is 1, so 60 × 1.1515
            // gives 69.09 miles, or 111.19 km with 'K'.
            dist = dist * 60 * 1.1515;

            if (unit == 'K') {
                dist = dist * 1.609344;
            }
            else if (unit == 'N') {
                dist = dist * 0.8684;
            }

            return dist;
        }
        private static double Deg2Rad(double deg) {
            return (deg * Math.PI / 180.0);
        }
        private static double Rad2Deg(double rad) {
            return rad / Math.PI * 180.0;
        }
    }
}
