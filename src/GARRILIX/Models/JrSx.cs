/*
 * Defines JrSx, a locally created record of work done at a site, stored in SQLite keyed by
 * LocalJrID and bound to the UI through Prism's BindableBase. Properties the UI edits raise change
 * notifications. Some setters also notify derived text properties, so labels built from them
 * refresh.
 */
using GARRILIX.Models;
using System;
using Cyrotor.Services;
using SQLite;
using Cyrotor.Interfaces;
using Cyrotor;
//used for Master-Detail Child Detail Page in Snow Service
using Prism.Mvvm;
using Prism.Navigation;
using GARRILIX.ViewModels;
using Newtonsoft.Json;

namespace GARRILIX.Models
{
    #region JrSx

    public class JrSx : BindableBase    //See ChildDetailPageViewModel
    {
        /// <summary>
        /// New records start open, with start and end both set to the creation time and with empty
        /// strings for notes and performer names, so bindings never see null for these.
        /// </summary>
        public JrSx()
        {
            StartDate = DateTime.Now;
            EndDate = StartDate;        //Handles most of days
            Notes = "";
            PerformedByXo = "";        //Handles most of days
            PerformedBy = "";
            LocalStatusID = AppSettings._JrSxOpen;
        }
        //Base JrSx Fields
        [PrimaryKey]
        public long LocalJrID { get; set; }
        public string SubmissionKey { get; set; }
        public int JrID { get; set; }                                       //Filled in once returned
        private int _LocalStatusID;
        /// <summary>
        /// SetProperty raises a change only when the value differs, but LocalStatusText is notified
        /// on every set, so the status label refreshes after any assignment.
        /// </summary>
        public int LocalStatusID
        {
            get { return _LocalStatusID; }
            set
            {
                SetProperty(ref _LocalStatusID, value);
                RaisePropertyChanged("LocalStatusText");
            }
        }
        //Base JrSx Fields end
        [Ignore]
        public string LocalStatusText
        {
            // Compares against the AppSettings status constants in this order; a value that
            // matches none of them shows "unknown".
            get
            {
                if (LocalStatusID == AppSettings._JrSxOpen)
                    return AppSettings._JrSxOpenText;                         //SimpleList Form 
                else if (LocalStatusID == AppSettings._JrSxInProcess)
                    return AppSettings._JrSxInProcessText;                    //SimpleList Form - locked so unlikely
                else if (LocalStatusID == AppSettings._JrSxSubmitted)
                    return AppSettings._JrSxSubmittedText;                    //SimpleList Form - locked so unlikely
                else if (LocalStatusID == AppSettings._JrSxAccepted)        //SimpleList Form Local only - may be locked but will be deleted once sent
                    return AppSettings._JrSxAcceptedText;
                else
                    return "unknown";
            }
        }

        public int EventID { get; set; }                                    //From Master Page Event Selection
        public int ContractID { get; set; }                                 //Taken from Master Page Event Selection
        public string Site { get; set; }                                    //Taken from Master Page Event Selection

        public int PerformedByXoID { get; set; }                            //Master Selection
        public int PerformedByXoTypeID { get; set; }                        //Master Data From Crewmember      
        public string PerformedByXo { get; set; }                           //Master Selection data
        public int PerformedByPxID { get; set; }                            //Taken from Crewmember Selection
        public int PerformedByCrewID { get; set; }                          //Crew Chief
        public string PerformedBy { get; set; }
        public string PrimaryServicePerformed { get; set; }
        public int SubResourceCatalogItemID { get; set; }
        public int LaborResourceCatalogItemID { get; set; }
        public int EquipmentResourceCatalogItemID { get; set; }
        public int MiscResourceCatalogItemID { get; set; }

        private DateTime _StartDate;
        /// <summary>
        /// PerformedByTag begins with the start time, so it is notified together with StartDate.
        /// </summary>
        public DateTime StartDate
        {
            get { return _StartDate; }
            set
            {
                SetProperty(ref _StartDate, value);
                RaisePropertyChanged("PerformedByTag");
            }
        }
        private DateTime _EndDate;
        /// <summary>
        /// Also notifies PerformedByTag, even though the tag reads only StartDate.
        /// </summary>
        public DateTime EndDate
        {
            get { return _EndDate; }
            set
            {
                SetProperty(ref _EndDate, value);
                RaisePropertyChanged("PerformedByTag");
            }
        }
        private decimal _OnsiteHours;
        public decimal OnsiteHours
        {
            get { return _OnsiteHours; }
            set
            {
                SetProperty(ref _OnsiteHours, value);
            }
        }



        private string _Notes;
        public string Notes
        {
            get { return _Notes; }
            set
            {
                SetProperty(ref _Notes, value);
            }
        }
        /// <summary>
        /// Kept apart from LocalStatusID; changing it does not affect LocalStatusText.
        /// </summary>
        private int _StatusID;
        public int StatusID
        {
            get { return _StatusID; }
            set
            {
                SetProperty(ref _StatusID, value);
            }
        }
        /// <summary>
        /// Two-line label: the start time and the service, a line break, then the performer. Day
        /// and month appear as the current culture's short names, and hh gives zero-padded 12-hour
        /// time, so a 2:05 PM start shows "02:05 PM". PrimaryServicePerformed and PerformedBy are
        /// plain auto-properties, so changing only them does not notify this label.
        /// </summary>
        [Ignore]
        public string PerformedByTag
        {
            get
            {
                return StartDate.ToString("ddd MMM d  hh:mm tt    ") + PrimaryServicePerformed + Environment.NewLine + PerformedBy;
            }
        }
    }
    #endregion JrSx
}
