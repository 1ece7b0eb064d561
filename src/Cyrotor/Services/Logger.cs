/*
 * Collects log entries in memory and periodically posts them to the API. Each entry goes into
 * _logEntries, stamped with the static user fields, the current context and GeoService's last
 * position. While a context is active, a slim copy also goes into _logContextList, where callers
 * can check and format that context's messages until EndContext drops them. DoLogSubmit loops
 * while _enableLogSubmit is true and calls SubmitLogEnties every three minutes; that method tags
 * each pending entry's Context, posts the batch and marks it submitted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Cyrotor.Helpers;

namespace Cyrotor.Services {
    public static class Logger {

        public static string                _app = "";
        public static string                _user = "";
        public static string                _userType = "";
        public static int                   _userID = 0;
        public static bool                  _enableLogSubmit = false;
        public static string                _context = "";
        /// <summary>
        /// Copies here are separate objects, so when SubmitLogEnties rewrites Context on
        /// _logEntries items, the context queries are left unchanged.
        /// </summary>
        public static List<CIS_LogEntry>    _logContextList = new List<CIS_LogEntry>();

        private static object locker = new object();
        public static List<CIS_LogEntry>    _logEntries = new List<CIS_LogEntry>();
        public static bool                  _addingEntry = false;


        private static string _lastErrorMessage = "";


        public static void BeginContext(string context) {
            lock (locker) {
                _context = context;
            }
        }

        public static bool IsActiveContext(string context) {
            return (_context == context);
        }

        public static void EndContext(string context) {
            lock (locker) {
                // Drops every copy for this context even if another context is now current;
                // _context is cleared only when it matches.
                _logContextList.RemoveAll(entry => entry.Context == context);
                if (context == _context)
                    _context = "";
            }
        }

        public static bool AnyErrorsInContext(string context) {
            lock (locker) {
                foreach (CIS_LogEntry entry in _logContextList) {
                    if (context == entry.Context && entry.EntryCode == (int)LogEntryType.Error)
                        return true;
                }
            }
            return false;
        }

        public static string FormatContextMessages(string context) {

            string message = "";
            lock (locker) {
                if (!String.IsNullOrEmpty(context)) {
                    foreach (CIS_LogEntry entry in _logContextList) {
                        if (context == entry.Context)
                            message = message + "\r\n" + entry.EntryText;
                    }
                }
            }
            return message;
        }

        public static void LogInfo(string msg) {
            AddLogEntry(LogEntryType.Info, msg);
        }

        public static void LogError(string msg) {
            AddLogEntry(LogEntryType.Error, msg);
        }

        public static void LogError(Exception ex) {
            AddLogEntry(LogEntryType.Error, ex.Message);
        }

        /// <summary>
        /// Returns the most recent error text and clears it, so a second call returns "" until
        /// another error is logged.
        /// </summary>
        public static string GetLastErrorMsg() {
            string lastMsg = _lastErrorMessage;
            _lastErrorMessage = "";
            return lastMsg;
        }

        public static void LogOperating(string msg) {
            AddLogEntry(LogEntryType.Operating, msg);
        }

        public static void AddLogEntry(LogEntryType code, string msg) {

            lock (locker) { // Lock entire operation to avoid thread issues 

                CIS_LogEntry le = new CIS_LogEntry();
                le.App = _app;
                le.UserName = _user;
                le.UserType = _userType;
                le.ID = _userID;
                le.EntryCode = (int)code;
                // Context is the one set by the latest BeginContext, so entries from any thread
                // are attributed to whatever context is current at that moment.
                le.Context = _context;
                le.EntryText = msg;
                le.EntryTime = DateTime.Now;

                le.GpsLongitude = "";
                le.GpsLattitude = "";
                le.GpsAddress = "";
                // The GPS fields stay empty until a fix has arrived; GpsAddress is never filled
                // here.
                if (GeoService.CurrentPosition != null) {
                    le.GpsLongitude = GeoService.CurrentPosition.Longitude.ToString();
                    le.GpsLattitude = GeoService.CurrentPosition.Latitude.ToString();
                }
                le.Submitted = false;

                // _addingEntry is raised while the lists change, and DoLogSubmit skips its post
                // for that round when it sees the flag set.
                _addingEntry = true;

                _logEntries.Add(le);
                if (!String.IsNullOrEmpty(_context))
                    _logContextList.Add(new CIS_LogEntry { Context = le.Context, EntryCode = le.EntryCode, EntryText = le.EntryText });

                _addingEntry = false;

                if (code == LogEntryType.Error) {
                    _lastErrorMessage = msg; // keep last error msg so client can retrieve
                    msg = "ERROR *** " + msg;
                }
            } //end lock
        }

        public static async Task DoLogSubmit() {
            // Runs until _enableLogSubmit is cleared. The flag is checked both before each post
            // and before each three-minute wait, so clearing it during a wait ends the loop after
            // that wait.
            while (_enableLogSubmit) {
                if (!_addingEntry) {
                    if (_logEntries.Count > 0) {
                        _ = await SubmitLogEnties("- Auto " + DateTimeUtils.DateTimeStampText(DateTime.Now));
                    }
                }
                if (_enableLogSubmit) {
                    await Task.Delay(TimeSpan.FromMinutes(3));
                }
            }
        }

        public static async Task<bool> SubmitLogEnties(string submitContext) {
            bool result = false;
            List<CIS_LogEntry> listEntries; // list of logs that haven't been submitted

            // Cleanup submitted logs then get list of remainders
            lock (locker) {
                // Entries marked by the previous successful post are removed first. The batch then
                // holds the same entry objects, not copies, so marking them after the post updates
                // _logEntries too.
                _logEntries.RemoveAll(s => s.Submitted);
                listEntries = new List<CIS_LogEntry>();
                foreach (CIS_LogEntry entry in _logEntries) {
                    string logContext = entry.Context;
                    // "<.>" separates the entry's own context from the submit context, and any
                    // tail left by an earlier failed attempt is replaced. Example: "Save" with
                    // "retry" gives "Save<.>retry". A later submit of "Save<.>retry" with "next"
                    // finds the marker at 4 and gives "Save<.>next". "<.>x" finds it at 0 and
                    // becomes just "<.>next".
                    int elen = logContext.IndexOf("<.>");
                    if (elen == 0) { // new submit context exists with no old problem context
                        logContext = "";
                    }
                    else if (elen > 0) { // pull old problem context out of log so submit context can be appended
                        try {
                            logContext = logContext.Substring(0, elen);
                        }
                        catch (Exception) { // silent catch is OK because the string will get used that way below
                        }
                    }
                    logContext = logContext + "<.>" + submitContext;

                    int contextLen = logContext.Length;
                    // Context is capped at 63 characters, which cuts the tail off long submit
                    // contexts.
                    if (contextLen > 63)
                        contextLen = 63;
                    entry.Context = logContext.Substring(0, contextLen);
                    listEntries.Add(entry);
                }
            }

            if (listEntries.Count == 0) // nothing to send
                return true;
            try {
                _ = await RestService.PostByRouteREST("CIS_Sys/Log", listEntries);
                result = true;

                // Success - mark them so they won't get submitted again
                foreach (CIS_LogEntry entry in listEntries) {
                    entry.Submitted = true;
                }
            }
            catch (Exception ex2) {
                LogError("Posting Log entries to API failed - " + ex2.Message);
                result = false;
            }
            return result;
        }
    }

    public class CIS_LogEntry {
        public string   App { get; set; }
        public string   UserName { get; set; }
        public string   UserType { get; set; }
        public int      ID { get; set; }
        public int      EntryCode { get; set; }
        public string   Context { get; set; }
        public string   EntryText { get; set; }
        public DateTime EntryTime { get; set; }
        public string   GpsLongitude { get; set; }
        public string   GpsLattitude { get; set; }
        public string   GpsAddress { get; set; }
        public bool     Submitted { get; set; }
        /// <summary>
        /// "T" is the culture's long time pattern, so only the time of day is shown.
        /// </summary>
        public string   EntryTimeStamp {  get => EntryTime.ToString("T"); }
    }
}
