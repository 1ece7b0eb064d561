/*
 * Drives a page that records one JrSx performance, either loaded from an existing JrSx or started
 * fresh for a contract site, and then saved, submitted or closed. OnNavigatedTo fills the details
 * object, loads the service, crewmember and facility lists, and then restores each selection from
 * the loaded data. Bindable setters call Raise...Changed handlers that write every edit into the
 * shared JrSxPerformanceDetails through JrSxRepository, so that object is the state all handlers
 * read and change. Selections cascade: a service rebuilds the resolved-service list, a resolved
 * service rebuilds the operation list, and an operation sets the misc quantity display. Start and
 * stop times feed total and extended time, Done persists and navigates back, and Submit validates,
 * persists and then submits.
 */
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Cyrotor;
using Cyrotor.ViewModels;
using static GARRILIX.AppSettings;
using GARRILIX.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Cyrotor.Services;
using Xamarin.Forms;
using Cyrotor.Models;
using Cyrotor.Controls;
using Cyrotor.Helpers;

namespace GARRILIX.ViewModels
{
    public class SSPerformancePageViewModel : ViewModelBase
    {
        #region Declarations
        private String _Site;
        private String _Status;
        private bool _editIsEnabled;
        private bool _IsSubcontractor;
        private DateTime _ServiceDate;
        private ContractService _SelectedService;
        private CtxServiceAndResources _SelectedResolvedService;
        private bool _IsPerOccurrence;
        private String _ApplicationNumberText;
        private bool _IsNonStandardService;
        private String _SelectedPerformedByTag;
        private String _CrewSizeText;
        private Crewmember _SelectedCrewmember;
        private bool _PerformSelectCrewmember;
        private string _CrewmemberSelectHeader;
        private TimeSpan _StartTime;
        private TimeSpan _StopTime;
        private TimeSpan _TotalTime;
        private String _TotalTimeText;
        private String _ExtendedTimeText;
        private List<GridEntryColumn> _materialUtilizationColumns;
        private bool _PerformSelectFacility;
        private string _SelectedOperationTag;
        private bool _PerformSelectOperation;
        private JrSxOperation _SelectedOperation;
        private bool _IsMiscQty;
        private string _MiscQtyLabelText;
        private string _MiscQtyText;
        private string _Explanation;

        /// <summary>
        /// The single details object every handler changes. OnNavigatedTo fills in its header and
        /// never replaces it, so bindings that point at it stay valid.
        /// </summary>
        private JrSxPerformanceDetails _JrSxPerformanceDetails = new JrSxPerformanceDetails();
        /// <summary>
        /// Cache of all resources for the contract. It is fetched only while empty, and
        /// SetupResolvedServiceList filters this same list by ServiceID instead of querying again.
        /// </summary>
        private List<ContractServiceResource> _listAllResources = new List<ContractServiceResource>();
        /// <summary>
        /// Taken from the JrSx header or the site in OnNavigatedTo. While it is below 1,
        /// SetupServiceAndResourcesList returns 0 and loads nothing.
        /// </summary>
        private int _JrSxContractID;
        #endregion

        #region Bindable Properties

        public String Site
        {
            get => _Site;
            set => SetProperty(ref _Site, value);
        }

        public String Status
        {
            get => _Status;
            set => SetProperty(ref _Status, value);
        }

        public JrSxPerformanceDetails JrSxPerformanceDetails
        {
            get=>_JrSxPerformanceDetails;
            set=>SetProperty(ref _JrSxPerformanceDetails, value);
        }

        public bool EditIsEnabled
        {
            get => _editIsEnabled;
            set => SetProperty(ref _editIsEnabled, value);
        }

        public bool IsSubcontractor
        {
            get => _IsSubcontractor;
            set => SetProperty(ref _IsSubcontractor, value);
        }

        public DateTime ServiceDate
        {
            get => _ServiceDate;
            // Prism's SetProperty runs the callback only when the value actually changes, so
            // assigning the same date again does not re-stamp the times.
            set => SetProperty(ref _ServiceDate, value, RaiseServiceDateChanged);
        }

        ObservableCollection<ContractService> _ServicesList = new ObservableCollection<ContractService>();
        public ObservableCollection<ContractService> ServicesList
        {
            get => _ServicesList;
            set => SetProperty(ref _ServicesList, value);
        }

        public ContractService SelectedService
        {
            get => _SelectedService;
            // A non-null change rebuilds ResolvedServicesList, which in turn selects a resolved
            // service and sets the service on the details.
            set => SetProperty(ref _SelectedService, value, RaiseSelectedServiceChanged);
        }

        ObservableCollection<CtxServiceAndResources> _ResolvedServicesList= new ObservableCollection<CtxServiceAndResources>();
        public ObservableCollection<CtxServiceAndResources> ResolvedServicesList
        {
            get => _ResolvedServicesList;
            set => SetProperty(ref _ResolvedServicesList, value);
        }

        public CtxServiceAndResources SelectedResolvedService
        {
            get => _SelectedResolvedService;
            set => SetProperty(ref _SelectedResolvedService, value, RaiseSelectedResolvedServiceChanged);                
        }

        /// <summary>
        /// Computed from the list count and not raised by list changes, so SetupResolvedServiceList
        /// raises it by hand after refilling the list.
        /// </summary>
        public bool ShowResolvedServiceSelector { get => ResolvedServicesList.Count > 1; }

        public bool IsPerOccurrence
        {
            get => _IsPerOccurrence;
            set => SetProperty(ref _IsPerOccurrence, value);
        }

        public String ApplicationNumberText
        {
            get => _ApplicationNumberText;
            // Each change is parsed back into JrSxSvc.CtxVisit, with 1 used when the text is not
            // an integer.
            set => SetProperty(ref _ApplicationNumberText, value, RaiseApplicationNumberChanged);
        }

        public bool IsNonStandardService
        {
            get => _IsNonStandardService;
            set => SetProperty(ref _IsNonStandardService, value);
        }

        public String SelectedPerformedByTag
        {
            get => _SelectedPerformedByTag;
            set => SetProperty(ref _SelectedPerformedByTag, value);
        }

        private Color _SelectedPerformedByColor = Color.Black;
        public Color SelectedPerformedByColor
        {
            get => _SelectedPerformedByColor;
            set => SetProperty(ref _SelectedPerformedByColor, value);
        }

        public String CrewSizeText
        {
            get => _CrewSizeText;
            // Parsed to an int, with 0 on failure. It is stored as the subcontract crew size and
            // then drives the extended time.
            set => SetProperty(ref _CrewSizeText, value, RaiseCrewSizeChanged);
        }

        /// <summary>
        /// Full list of active crewmembers, loaded only for non-subcontractors. CrewmembersList
        /// holds the filtered subset that the picker shows.
        /// </summary>
        List<Crewmember> _AllCrewmembersList = new List<Crewmember>();
        ObservableCollection<Crewmember> _CrewmembersList = new ObservableCollection<Crewmember>();
        public ObservableCollection<Crewmember> CrewmembersList
        {
            get => _CrewmembersList;
            set => SetProperty(ref _CrewmembersList, value);
        }

        public Crewmember SelectedCrewmember
        {
            get => _SelectedCrewmember;
            set => SetProperty(ref _SelectedCrewmember, value, RaiseSelectedCrewmemberChanged);
        }

        public bool PerformSelectCrewmember
        {
            get => _PerformSelectCrewmember;
            set => SetProperty(ref _PerformSelectCrewmember, value);
        }

        public string CrewmemberSelectHeader
        {
            get => _CrewmemberSelectHeader;
            set => SetProperty(ref _CrewmemberSelectHeader, value);
        }

        public TimeSpan StartTime
        {
            get => _StartTime;
            // The handler writes back whatever SetServicePerformedStartTime returns, so the stored
            // value may differ from what was entered.
            set => SetProperty(ref _StartTime, value, RaiseStartTimeChanged);
        }

        public TimeSpan StopTime
        {
            get => _StopTime;
            set => SetProperty(ref _StopTime, value, RaiseStopTimeChanged);
        }

        public TimeSpan TotalTime
        {
            get => _TotalTime;
            set => SetProperty(ref _TotalTime, value);
        }

        public String TotalTimeText
        {
            get => _TotalTimeText;
            set => SetProperty(ref _TotalTimeText, value);
        }

        public String ExtendedTimeText
        {
            get => _ExtendedTimeText;
            set => SetProperty(ref _ExtendedTimeText, value);
        }

        public List<GridEntryColumn> MaterialUtilizationColumns
        {
            get => _materialUtilizationColumns;
            set => SetProperty(ref _materialUtilizationColumns, value);
        }

        /// <summary>
        /// The null-conditional makes the comparison false when the details object is null. Because
        /// the value is computed, it is raised by hand after a delete and after a resolved-service
        /// change.
        /// </summary>
        public bool ShowMaterialEntry => JrSxPerformanceDetails?.MaterialItems.Count > 0;

        /// <summary>
        /// Starts as a placeholder in the accent color. ExecuteFacilitySelected and OnNavigatedTo
        /// switch it to the facility name in black.
        /// </summary>
        private string _MaterialHeader = "Material @ " + st.Tap_to_Select + " Facility";
        public string MaterialHeader
        {
            get => _MaterialHeader;
            set => SetProperty(ref _MaterialHeader, value);
        }

        private Color _MaterialHeaderColor = ApplicationGlobal._accentColor;
        public Color MaterialHeaderColor
        {
            get => _MaterialHeaderColor;
            set => SetProperty(ref _MaterialHeaderColor, value);
        }

        ObservableCollection<IxFacilities> _FacilityList = new ObservableCollection<IxFacilities>();
        public ObservableCollection<IxFacilities> FacilityList
        {
            get => _FacilityList;
            set => SetProperty(ref _FacilityList, value);
        }

        public bool PerformSelectFacility
        {
            get => _PerformSelectFacility;
            set => SetProperty(ref _PerformSelectFacility, value);
        }

        public string SelectedOperationTag
        {
            get => _SelectedOperationTag;
            set => SetProperty(ref _SelectedOperationTag, value);
        }

        private Color _SelectedOperationColor = Color.Black;
        public Color SelectedOperationColor
        {
            get => _SelectedOperationColor;
            set => SetProperty(ref _SelectedOperationColor, value);
        }

        public bool PerformSelectOperation
        {
            get => _PerformSelectOperation;
            set => SetProperty(ref _PerformSelectOperation, value);
        }

        ObservableCollection<JrSxOperation> _OperationList = new ObservableCollection<JrSxOperation>();
        public ObservableCollection<JrSxOperation> OperationList
        {
            get => _OperationList;
            set => SetProperty(ref _OperationList, value);
        }

        public JrSxOperation SelectedOperation
        {
            get => _SelectedOperation;
            set => SetProperty(ref _SelectedOperation, value, RaiseSelectedOperationChanged);
        }

        public bool IsMiscQty
        {
            get => _IsMiscQty;
            set => SetProperty(ref _IsMiscQty, value);
        }

        public string MiscQtyLabelText
        {
            get => _MiscQtyLabelText;
            set => SetProperty(ref _MiscQtyLabelText, value);
        }

        public string MiscQtyText
        {
            get => _MiscQtyText;
            set => SetProperty(ref _MiscQtyText, value, RaiseMiscQtyChanged);
        }

        public string Explanation
        {
            get => _Explanation;
            set => SetProperty(ref _Explanation, value, RaiseExplanationChanged);
        }
        #endregion
        #region Construction and Initialization
        /// <summary>
        /// Each command observes IsBusy and/or EditIsEnabled, so Prism re-queries CanExecute
        /// whenever those change. EditIsEnabled is set true last, and OnNavigatedTo may turn it off
        /// for an existing record.
        /// </summary>
        public SSPerformancePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService)
            : base()
        {
            _navigationService = navigationService;
            _pageDialogService=pageDialogService;

            IsSubcontractor = App.AS.UserIsSubcontractor;

            SelectedOperationTappedCommand = new DelegateCommand(
                ExecuteSelectedOperationTapped, CanDoSelectedOperation)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => EditIsEnabled);

            OperationSelectedCommand = new DelegateCommand<JrSxOperation>(
                ExecuteOperationSelected, CanDoOperationSelected)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => EditIsEnabled);

            ChooseCrewmemberTappedCommand = new DelegateCommand(
                ExecuteChooseCrewmemberTapped, CanDoChooseCrewmember)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => EditIsEnabled);

            CrewmemberSelectedCommand = new DelegateCommand<Crewmember>(
                ExecuteCrewmemberSelected, CanDoCrewmemberSelected)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => EditIsEnabled);

            // Star widths are proportions of their sum, 1.10, so the Item column gets .85/1.10,
            // about 77% of the row, and Qty about 14%. PropertyName binds each column to a
            // JrSxMaterial member.
            _materialUtilizationColumns = new List<GridEntryColumn>();
            _materialUtilizationColumns.Add(new GridEntryColumn
            {
                HeaderText = "Item",
                PropertyName = "CatalogItem",
                Type = GridEntryColumnType.Label,
                Width = new GridLength(.85, GridUnitType.Star)
            });
            _materialUtilizationColumns.Add(new GridEntryColumn
            {
                HeaderText = "Qty",
                PropertyName = "Qty",
                Type = GridEntryColumnType.DecimalEdit,
                Width = new GridLength(.15, GridUnitType.Star)
            });
            _materialUtilizationColumns.Add(new GridEntryColumn
            {
                HeaderText = "",
                PropertyName = "",
                Type = GridEntryColumnType.ActionDelete,
                Width = new GridLength(.10, GridUnitType.Star)
            });
            AddMaterialCommand = new DelegateCommand(
                ExecuteAddMaterials, CanExecuteAddMaterials)
                .ObservesProperty(() => EditIsEnabled);
            MaterialItemDeletedCommand = new DelegateCommand<JrSxMaterial>(
                ExecuteMaterialItemDeleted, CanExecuteMaterialItemDeleted)
                .ObservesProperty(() => EditIsEnabled);
            MaterialFacilitySelectCommand = new DelegateCommand<string>(
				ExecuteMaterialFacilitySelect, CanExecuteMaterialFacilitySelect)
                .ObservesProperty(() => EditIsEnabled);
            FacilitySelectedCommand = new DelegateCommand<IxFacilities>(
                ExecuteFacilitySelected, CanDoFacilitySelected)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => EditIsEnabled);

            // Observes only IsBusy, not EditIsEnabled, so a read-only record can still be closed.
            // SaveAndClose skips persisting in that case.
            DoneCommand = new DelegateCommand(
                ExecuteDone, CanDoDone)
                .ObservesProperty(() => IsBusy);
            SubmitCommand = new DelegateCommand(
                ExecuteSubmit, CanSubmit)
                .ObservesProperty(() => IsBusy)
                .ObservesProperty(() => EditIsEnabled);

            EditIsEnabled=true;
        }

        public override void Destroy()
        {
        }

        /// <summary>
        /// The order matters here. The contract ID must be set before SetupServiceAndResourcesList,
        /// which loads nothing below 1, and the lists must be filled before the FirstOrDefault
        /// lookups below restore the selections.
        /// </summary>
        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            if (parameters.Keys.Contains(st.JrSx))
            {
                // The parameter must be a JrSx: the `as` cast gives null for anything else, and
                // the ContractID read below would then throw.
                JrSxPerformanceDetails.JrSxHeader = parameters[st.JrSx] as JrSx;
                await JrSxRepository.InitForExistingJrSxPerformanceAsync(JrSxPerformanceDetails);
                _JrSxContractID = JrSxPerformanceDetails.JrSxHeader.ContractID;

                // Editing is allowed only while the local status is open or in process. Every
                // other status disables the commands that observe EditIsEnabled.
                EditIsEnabled = JrSxPerformanceDetails.JrSxHeader.LocalStatusID == _JrSxOpen
                    || JrSxPerformanceDetails.JrSxHeader.LocalStatusID == _JrSxInProcess;
                // The setter's handler calls SetExplanationNotes, writing the loaded notes back
                // into the details.
                Explanation = JrSxPerformanceDetails.JrSxHeader.Notes;
            }
            else if (parameters.Keys.Contains(st.Property))
            {
                // The parameter must be a ContractSite for the same reason the JrSx branch needs a
                // JrSx.
                ContractSite site = parameters[st.Property] as ContractSite;
                _JrSxContractID = site.ContractID;
                JrSxRepository.InitNewJrSxPerformance(JrSxPerformanceDetails, site);
            }
            Site = JrSxPerformanceDetails.JrSxHeader.Site;
            // Awaited so that ServicesList, FacilityList and the crewmember list exist before the
            // lookups below.
            await SetupServiceAndResourcesList();

            if (IsSubcontractor)
            {
                // Subcontractors are shown as performing the work themselves. No crewmember is
                // looked up, and the picker command returns early for them.
                SelectedPerformedByTag = App.AS.UserName;
            }
            else
            {
                Crewmember crewmember =  null;
                // The performed-by lookup runs only when timesheet items exist. Passing null
                // leaves SelectedCrewmember at its initial null, so no change callback runs and
                // only the placeholder tag and accent color are applied.
                if (JrSxPerformanceDetails.TimesheetItems?.Count > 0)
                {
                    crewmember = _AllCrewmembersList.FirstOrDefault(
                        px => px.CrewMemberPxID == JrSxPerformanceDetails.JrSxHeader.PerformedByPxID);
                }
                ExecuteCrewmemberSelected(crewmember);
            }
            // Runs SetSubcontractCrewSize and UpdateExtendedTime. TotalTime is still zero here, so
            // the extended total reads zero until the times are assigned.
            CrewSizeText = JrSxPerformanceDetails.SubcontractCrewSize.ToString();
            // Assigning StartTime before StopTime can give a brief overnight total. For example,
            // start 08:00 against a stop of 00:00 gives -8h + 24h = 16h, which becomes 8h30 once a
            // stop of 16:30 arrives. If a value equals the current one, no handler runs and
            // TotalTimeText stays unset.
            StartTime = JrSxRepository.GetServicePerformedStartTime(JrSxPerformanceDetails);
            StopTime = JrSxRepository.GetServicePerformedStopTime(JrSxPerformanceDetails);
            // Set after the times, so RaiseServiceDateChanged re-applies the start and stop
            // already assigned above.
            ServiceDate = JrSxPerformanceDetails.JrSxHeader.StartDate;
            // The callback reaches no await in SetupResolvedServiceList on success, so the
            // resolved list is already built and a selection already made before the next line
            // runs.
            SelectedService = ServicesList.FirstOrDefault(s => s.ServiceID == JrSxPerformanceDetails.JrSxSvc.ServiceID);
            if (ResolvedServicesList.Count > 0)
            {
                // Picks the entry whose CtxID matches the stored service; FirstOrDefault yields
                // null when nothing matches.
                SelectedResolvedService = ResolvedServicesList.FirstOrDefault(
                    rs=>rs.CtxID==JrSxPerformanceDetails.JrSxSvc.CtxID);
            }
            // The header is restored from the first material item's facility. If that ID is not in
            // FacilityList, the placeholder header stays.
            if (JrSxPerformanceDetails.MaterialItems.Count > 0) {
                IxFacilities facility = FacilityList.FirstOrDefault(
                    f => f.IxFacilityID == JrSxPerformanceDetails.MaterialItems[0].IxFacilityID);
                if (facility != null) {
                    MaterialHeader=$"Material @ {facility.IxFacility}";
                    MaterialHeaderColor=Color.Black;
                }
            }
            // Read last, so the displayed status reflects the header as loaded.
            Status = JrSxPerformanceDetails.JrSxHeader.LocalStatusText;
        }
        #endregion
        #region Commands
        public DelegateCommand DoneCommand { get; set; }
        private async void ExecuteDone()
        {
            await SaveAndClose();
        }
        private bool CanDoDone() { return true; }
        #endregion
        #region Device Action Processing
        public override bool DeviceNavigateBackRequest()
        {
            return true;
        }
        #endregion
        #region Operation Selection
        public DelegateCommand SelectedOperationTappedCommand { get; set; }
        /// <summary>
        /// With exactly one operation, RaiseSelectedResolvedServiceChanged has already selected it,
        /// so the picker opens only for two or more.
        /// </summary>
        void ExecuteSelectedOperationTapped()
        {
            if (OperationList.Count > 1)
            {
                PerformSelectOperation = true;
            }
        }
        bool CanDoSelectedOperation()
        {
            return !IsBusy && EditIsEnabled;
        }

        public DelegateCommand<JrSxOperation> OperationSelectedCommand { get; set; }
        void ExecuteOperationSelected(JrSxOperation op)
        {
            SelectedOperation = op;
        }
        bool CanDoOperationSelected(JrSxOperation op)
        {
            return !IsBusy && EditIsEnabled;
        }
        #endregion
        #region Crewmember Selection
        public DelegateCommand<Crewmember> CrewmemberSelectedCommand { get; set; }
        /// <summary>
        /// Called directly by OnNavigatedTo as well as through the command. A null crewmember shows
        /// the tap-to-select placeholder in the accent color. Setting SelectedCrewmember records
        /// the performer through RaiseSelectedCrewmemberChanged.
        /// </summary>
        void ExecuteCrewmemberSelected(Crewmember crewmember)
        {
            SelectedCrewmember = crewmember;
            if (crewmember == null)
            {
                SelectedPerformedByTag = st.Tap_to_Select;
                SelectedPerformedByColor = ApplicationGlobal._accentColor;
            }
            else
            {
                SelectedPerformedByTag = SelectedCrewmember.Tag;
                SelectedPerformedByColor = Color.Black;
            }

        }
        bool CanDoCrewmemberSelected(Crewmember crewmember)
        {
            return !IsBusy && EditIsEnabled;
        }

        public DelegateCommand ChooseCrewmemberTappedCommand { get; set; }
        async void ExecuteChooseCrewmemberTapped()
        {
            if(IsSubcontractor)
            {
                return;
            }
            // Only the two type tags open the picker. Cancel, or any other result, leaves the list
            // and the selection as they were.
            string selection = await _pageDialogService.DisplayActionSheetAsync("Select Performed By", st.Cancel, null, 
                App.AS.EmployeeXoTypeIDTag, App.AS.CasualLaborXoTypeIDTag);
            if (selection == App.AS.EmployeeXoTypeIDTag)
            {
                // ApplyCrewmemberFilter clears SelectedCrewmember first, which also clears the
                // performed-by on the details through its change handler.
                ApplyCrewmemberFilter(App.AS.EmployeeXoTypeID);
                CrewmemberSelectHeader = App.AS.EmployeeXoTypeIDTag;
                PerformSelectCrewmember = true;
            }
            else if (selection == App.AS.CasualLaborXoTypeIDTag)
            {
                ApplyCrewmemberFilter(App.AS.CasualLaborXoTypeID);
                CrewmemberSelectHeader=App.AS.CasualLaborXoTypeIDTag;
                PerformSelectCrewmember=true;
            }
        }
        private bool CanDoChooseCrewmember() { return !IsBusy && EditIsEnabled; }
        #endregion
        #region Materials

        public DelegateCommand AddMaterialCommand { get; set; }
        private async void ExecuteAddMaterials()
        {   //currently disabled - can modify the command above to have a dropdown list of catalog
            //items to use to populate the list as desired.
        }
        private bool CanExecuteAddMaterials()
        {
            return false;
        }
        private string _AddMaterialCommandText = "\uf067 Add";
        public string AddMaterialCommandText => _AddMaterialCommandText;

        public DelegateCommand<JrSxMaterial> MaterialItemDeletedCommand { get; set; }
        /// <summary>
        /// At least one material item must remain. With two items, one can be removed after
        /// confirming, and the last one is then blocked by the alert below.
        /// </summary>
        private async void ExecuteMaterialItemDeleted(JrSxMaterial item)
        {
            if (JrSxPerformanceDetails.MaterialItems.Count <= 1) {
                await _pageDialogService.DisplayAlertAsync("Materials",
                   $"This service requires material - item cannot be removed", "OK");
                return;
            }
            if (!await _pageDialogService.DisplayAlertAsync("Materials", $"Remove {item.CatalogItem}?", "OK", "Cancel"))
                return;
            JrSxPerformanceDetails.MaterialItems.Remove(item);
            // ShowMaterialEntry is computed from the item count, so it must be raised by hand
            // after a removal.
            RaisePropertyChanged(nameof(this.ShowMaterialEntry));
        }
        private bool CanExecuteMaterialItemDeleted(JrSxMaterial item)
        {
            // The row must supply an item as well as the usual busy and edit checks.
            return item != null && !IsBusy && EditIsEnabled;
        }
        public DelegateCommand<string> MaterialFacilitySelectCommand{ get; set; }
		/// <summary>
		/// The passed facility text is not used; this only opens the facility picker.
		/// </summary>
		private void ExecuteMaterialFacilitySelect(string currentFacility)
        {
            PerformSelectFacility=true;
        }
        private bool CanExecuteMaterialFacilitySelect(string s) {
            return !IsBusy && EditIsEnabled;
        }

        public DelegateCommand<IxFacilities> FacilitySelectedCommand { get; set; }
        void ExecuteFacilitySelected(IxFacilities ixFacility)
        {
            int id = 0;
            string facility = "";
            // A null facility or an ID below 1 resets the header and stores ID 0 with an empty
            // name. Otherwise the facility's own ID and name are stored.
            if (ixFacility==null || ixFacility.IxFacilityID<1)
            {
                MaterialHeader = $"Material @ {st.Tap_to_Select} Facility";
                MaterialHeaderColor=ApplicationGlobal._accentColor;
            }
            else
            {
                MaterialHeader = $"Material @ {ixFacility.IxFacility}";
                MaterialHeaderColor=Color.Black;
                id = ixFacility.IxFacilityID;
                facility = ixFacility.IxFacility;
            }
            JrSxRepository.SetFacility(JrSxPerformanceDetails, id, facility);
        }

        private bool CanDoFacilitySelected(IxFacilities ixFacility)
        {
            return !IsBusy && EditIsEnabled;
        }
        #endregion

        #region submission
        public DelegateCommand SubmitCommand { get; set; }
        /// <summary>
        /// Validation, persistence and submission run in that order, and each step runs only after
        /// the one before it succeeds. A validation failure returns early, and the finally block
        /// still ends the logger context and clears IsBusy.
        /// </summary>
        async void ExecuteSubmit()
        {
            Logger.BeginContext(st.SSPerformancePage);
            IsBusy = true;
            try
            {
                ValidationResult result = JrSxRepository.Validate(JrSxPerformanceDetails);
                if (!result._success)
                {
                    await _pageDialogService.DisplayAlertAsync(st.Probems_were_encountered, result._message, st.Close);
                    return;
                }
                PersistResult pr = new PersistResult();
                await JrSxRepository.PersistAsync(JrSxPerformanceDetails, pr);
                if (!pr._success)
                {
                    // A failed persist is turned into an exception so it reaches the same catch
                    // block and alert as any thrown error.
                    throw new Exception("PersistAsync failed");
                }
                await JrSxRepository.SubmitAsync(JrSxPerformanceDetails);
                // Refreshed from the header after submitting, while the page stays open.
                Status = JrSxPerformanceDetails.JrSxHeader.LocalStatusText;
                // likely don't need to close the page here as the user may want to look at things.
            }
            catch (Exception x)
            {
                Logger.LogError(x);
                await _pageDialogService.DisplayAlertAsync(st.Probems_were_encountered,
                    Logger.FormatContextMessages(st.SSPerformancePage), st.Close);
            }
            finally
            {
                Logger.EndContext(st.SSPerformancePage);
                IsBusy = false;
            }
        }
        bool CanSubmit() { return !IsBusy && EditIsEnabled; }
        #endregion
        #region Property Change Events
        /// <summary>
        /// A null service returns before SetupResolvedServiceList runs, so the previous resolved
        /// list and its selection are left as they were.
        /// </summary>
        async void RaiseSelectedServiceChanged()
        {
            if (SelectedService == null)
            {
                return;
            }
            //NOTE: We now have to obtain and create the CSR collection for specific services
            // because we may have more then one CSR that matches the service.
            await SetupResolvedServiceList();
        }

        void RaiseSelectedResolvedServiceChanged()
        {
            // Clearing the resolved service resets only the two flags. The operation list and the
            // details are not touched.
            if (SelectedResolvedService==null)
            {
                IsPerOccurrence=false;
                IsNonStandardService=false;
                return;
            }
            // The flags and the operation list below are read from the details after SetService,
            // so this call must come first. A flag is true only when its value equals 1.
            JrSxRepository.SetService(JrSxPerformanceDetails, SelectedResolvedService.ResourceList);
            IsPerOccurrence = JrSxPerformanceDetails.JrSxSvc.PerOccurrence == 1;
            IsNonStandardService=JrSxPerformanceDetails.JrSxSvc.Other == 1;
            // The setter's handler parses this text straight back into CtxVisit, so the round trip
            // keeps the same number.
            ApplicationNumberText = JrSxPerformanceDetails.JrSxSvc.CtxVisit.ToString();
            // The bound collection is refilled in place rather than replaced, so views keep
            // observing the same instance.
            OperationList.Clear();
            foreach(JrSxOperation op in JrSxPerformanceDetails.JrSxOperationList)
            {
                OperationList.Add(op);
            }
            // Operation choice: a single operation is taken outright. Otherwise the header's
            // SubResourceCatalogItemID is matched when it is above 0, or else all three of the
            // equipment, labor and misc IDs. When nothing matches, the selection is null and the
            // placeholder is shown.
            if (OperationList.Count==1)
            {
                SelectedOperation=OperationList[0];
            }
            else
            {
                int id=JrSxPerformanceDetails.JrSxHeader.SubResourceCatalogItemID;
                if (id > 0)
                {
                    SelectedOperation = OperationList.FirstOrDefault(o => o.SubCatalogItemID == id);
                }
                else
                {
                    int equipmentid = JrSxPerformanceDetails.JrSxHeader.EquipmentResourceCatalogItemID;
                    int laborid = JrSxPerformanceDetails.JrSxHeader.LaborResourceCatalogItemID;
                    int miscid = JrSxPerformanceDetails.JrSxHeader.MiscResourceCatalogItemID;
                    SelectedOperation = OperationList.FirstOrDefault(o => 
                        o.EquipmentCatalogItemID==equipmentid
                        && o.LaborCatalogItemID==laborid
                        && o.MiscCatalogItemID==miscid
                        );
                }
            }
            // Called explicitly because SetProperty skips the callback when the selection is
            // unchanged. This ensures SetOperation and the tag refresh still run, for example null
            // to null or the same operation again.
            RaiseSelectedOperationChanged();
            RaisePropertyChanged(nameof(this.ShowMaterialEntry));
            // Re-read from the details after SetService, so the crew size shown belongs to the
            // newly set service.
            CrewSizeText = JrSxPerformanceDetails.SubcontractCrewSize.ToString();
        }

        void RaiseSelectedOperationChanged()
        {
            // Reset first so that a null operation always leaves the misc quantity hidden.
            IsMiscQty = false;
            if (SelectedOperation==null)
            {
                SelectedOperationTag = "<Select Operation Performed>";
                SelectedOperationColor = ApplicationGlobal._accentColor;
            }
            else
            {
                SelectedOperationTag=SelectedOperation.DisplayText;
                SelectedOperationColor=Color.Black;
                // A misc quantity is shown only for a non-standard service whose operation has a
                // misc catalog item. IsNonStandardService is set earlier in
                // RaiseSelectedResolvedServiceChanged.
                IsMiscQty = IsNonStandardService && SelectedOperation.MiscCatalogItemID > 0;
            }
            // SetOperation is called even with a null operation.
            JrSxRepository.SetOperation(JrSxPerformanceDetails, SelectedOperation);
            if (IsMiscQty)
            {
                MiscQtyLabelText = SelectedOperation.Units;
                // Setting this text runs RaiseMiscQtyChanged, which parses the formatted value
                // back and stores it with SetMiscQty.
                MiscQtyText = SelectedOperation.FormatJrSxOperationQty(JrSxPerformanceDetails.JrSxMisc.Qty);
            }
        }

        void RaiseApplicationNumberChanged()
        {
            int applicationNumber;
            // Empty or non-numeric text becomes 1, so "abc" gives 1 and "3" gives 3. A typed "0"
            // parses and is stored as 0.
            if (!int.TryParse(ApplicationNumberText, out applicationNumber))
                applicationNumber = 1;
            JrSxPerformanceDetails.JrSxSvc.CtxVisit = applicationNumber;
        }

        void RaiseMiscQtyChanged()
        {
            decimal qty = 0.0M;
            // TryParse leaves qty at 0 on failure, so empty text stores a quantity of 0.
            decimal.TryParse(MiscQtyText, out qty);
            JrSxRepository.SetMiscQty(JrSxPerformanceDetails, qty);
        }

        void RaiseExplanationChanged()
        {
            JrSxRepository.SetExplanationNotes(JrSxPerformanceDetails, Explanation);
        }

        void RaiseSelectedCrewmemberChanged()
        {
            JrSxRepository.SetServicePerformedBy(JrSxPerformanceDetails, SelectedCrewmember);
        }

        void RaiseCrewSizeChanged()
        {
            int crewSize = 0;
            // Unparseable text stores a crew size of 0, which makes the extended time zero.
            int.TryParse(CrewSizeText, out crewSize);
            JrSxRepository.SetSubcontractCrewSize(JrSxPerformanceDetails, crewSize);
            UpdateExtendedTime();
        }

        void RaiseServiceDateChanged()
        {
            //this assigns the date for all places where it is needed

            JrSxRepository.SetServicePerformedDate(JrSxPerformanceDetails, ServiceDate);
            // The values returned by the time setters are ignored here, and TotalTime is not
            // recalculated on a date change.
            JrSxRepository.SetServicePerformedStartTime(JrSxPerformanceDetails, StartTime);
            JrSxRepository.SetServicePerformedStopTime(JrSxPerformanceDetails, StopTime);
        }

        /// <summary>
        /// Guards against re-entry. Writing the adjusted StartTime or StopTime back inside its own
        /// handler would fire the callback again, so the nested call sees the flag and returns. The
        /// flag also stops either handler from running during the other's update.
        /// </summary>
        private bool timeBeingUpdated=false;
        void RaiseStartTimeChanged()
        {
            if (timeBeingUpdated)
            {
                return;
            }
            timeBeingUpdated=true;
            StartTime=JrSxRepository.SetServicePerformedStartTime(JrSxPerformanceDetails, StartTime);
            UpdateTotalTime();
            UpdateExtendedTime();
            timeBeingUpdated = false;
        }

        void RaiseStopTimeChanged()
        {
            if (timeBeingUpdated)
            {
                return;
            }
            timeBeingUpdated = true;
            StopTime = JrSxRepository.SetServicePerformedStopTime(JrSxPerformanceDetails, StopTime);
            UpdateTotalTime();
            UpdateExtendedTime();
            timeBeingUpdated = false;
        }
        void UpdateTotalTime()
        {
            // A stop earlier than the start counts as crossing midnight. For example, 22:00 to
            // 06:00 gives -16h + 24h = 8h.
            if (StartTime > StopTime)
            {
                TotalTime = StopTime.Subtract(StartTime);
                TimeSpan hours24 = new TimeSpan(24, 0, 0);
                TotalTime = TotalTime.Add(hours24);
            }
            else
            {
                TotalTime = StopTime.Subtract(StartTime);
            }
            // Equal start and stop times give zero, shown as dashes instead of a formatted
            // duration.
            if (TotalTime==TimeSpan.Zero)
            {
                TotalTimeText = "------";
            }
            else
            {
                TotalTimeText = DateTimeUtils.TimeSpanHoursMinutesString(TotalTime);
            }

            // The repository receives the onsite hours on every start or stop change.
            JrSxRepository.SetServicePerformedOnsiteHours(JrSxPerformanceDetails, TotalTime);
        }

        void UpdateExtendedTime()
        {
            // Extended time is the total multiplied by crew size through ticks. For example, 2h30
            // with a crew of 3 gives 7h30.
            TimeSpan extendedTime = new TimeSpan(TotalTime.Ticks * JrSxPerformanceDetails.SubcontractCrewSize);
            ExtendedTimeText = $"Total: {DateTimeUtils.TimeSpanHoursMinutesString(extendedTime)}";
        }

        /// <summary>
        /// This will save the data and close the page if persist succeeded or the page was
        /// readonly.  It will not close the page if the persist process failed  (no choice then
        /// but to sit here and beat ones head.
        /// </summary>
        /// <returns></returns>
        private async Task SaveAndClose()
        {
            PersistResult pr = new PersistResult();
            // Only editable records are persisted. A read-only record is marked successful so it
            // closes without saving.
            if (EditIsEnabled)
            {
                IsBusy=true;
                Logger.BeginContext(st.SSPerformancePage);
                try
                {
                    //Note that for a completely blank JrSx record - the service ID is zero
                    // /and nothing else will be persisted.
                    if (JrSxPerformanceDetails.JrSxSvc?.CtxID > 0)
                    {
                        await JrSxRepository.PersistAsync(JrSxPerformanceDetails, pr);
                        if (!pr._success)
                        {
                            throw new Exception("PersistAsync failed");
                        }
                    }
                }
                catch (Exception x)
                {
                    // Errors are shown in an alert, and the page stays open because pr._success
                    // was never set true.
                    IsBusy=false;
                    Logger.LogError(x);
                    await _pageDialogService.DisplayAlertAsync(st.Probems_were_encountered,
                        Logger.FormatContextMessages(st.SSPerformancePage), st.Close);
                }
                finally
                {
                    Logger.EndContext(st.SSPerformancePage);
                    IsBusy = false;
                }
            }
            else
            {
                pr._success = true;
            }

            // If we make it to here the view successfully saved or noting
            // to save and user may want and old item - go ahead and close
            // the page and note how we got here
            if (pr._success)
            {
                // Navigation back is modal, and it happens only when the persist reported success
                // or the record was read-only.
                await _navigationService.GoBackAsync(useModalNavigation:true);
            }
        }


        /// <summary>
        /// For the current contract id - builds the services list
        /// </summary>
        private async Task<int> SetupServiceAndResourcesList()
        {
            // Without a contract no lists are loaded, and the method returns 0.
            if (_JrSxContractID<1)
            {
                return 0;
            }
            IsBusy=true;
            // the services list may or mey not have been setup
            ServicesList.Clear();
            Logger.BeginContext(st.SSPerformancePage);
            try
            {
                // Resources are fetched only while the cache is empty. After that, every call
                // reuses them.
                if (_listAllResources.Count==0)
                {
                    _listAllResources = await ContractServiceResourceRepository.GetContractServiceResourcesAsync(_JrSxContractID);
                }
                //Note: The addition of ChargeToCtxID below is meant only to work around a problem
                // with the service data base - the data base and service have "JOPs" in their records
                // so we need to query on the subcontractor services which is this case is the context.
                // To be clear - we need either a new query, or a manufactured/fabricated table in
                // the service data base to supply some persistent  "SubcontractServices" table
                // so that we don't have to do all this crazy filtering
                IEnumerable<ContractService> services;
                if (IsSubcontractor)
                {
                    // Rows are sorted by description and then grouped by ServiceID. GroupBy keeps
                    // first-occurrence order, so each service appears once, named after its first
                    // row. For example, (5,"B"), (3,"A"), (5,"C") gives "A" for service 3, then
                    // "B" for service 5.
                    services=_listAllResources.Where(csr=>csr.CtxID == csr.ChargeToCtxID)
                        .OrderBy(csr=>csr.CtxDescription).GroupBy(csr=>csr.ServiceID)
                        .Select(groupedCsrByService=>
                            new ContractService(groupedCsrByService.First().ServiceID,
                                                groupedCsrByService.First().CtxDescription));
                }
                else
                {
                    // Non-subcontractors also limit the rows to the Operation category, and this
                    // branch alone loads the crewmembers.
                    services=_listAllResources
                        .Where(csr=>csr.CtxID == csr.ChargeToCtxID
                        &&csr.CatalogItemCategoryID==(int)CatalogItemCategoryEnum.Operation)
                        .OrderBy(csr=>csr.CtxDescription).GroupBy(csr=>csr.ServiceID)
                        .Select(groupedCsrByService=>
                            new ContractService(groupedCsrByService.First().ServiceID,
                                                groupedCsrByService.First().CtxDescription));
                    _AllCrewmembersList.Clear();
                    _AllCrewmembersList = await CrewmemberRepository.GetAllActiveCrewmembersAsync();
                }
                // The query is deferred, so it is evaluated here against the cached resources.
                foreach(ContractService service in services)
                {
                    ServicesList.Add(service);
                }
                // Facilities are loaded without the contract ID and appended to the bound
                // collection.
                IEnumerable<IxFacilities> assocFacilities=await ContractServiceResourceRepository.GetContractServiceResourceFacilitiesAsync();
                foreach(IxFacilities facilityRecord in assocFacilities)
                {
                    FacilityList.Add(facilityRecord);
                }
            }
            catch (Exception x)
            {
                Logger.LogError(x);
                await _pageDialogService.DisplayAlertAsync(st.Probems_were_encountered,
                    Logger.FormatContextMessages(st.SSPerformancePage), st.Close);
            }
            finally
            {
                Logger.EndContext(st.SSPerformancePage);
                IsBusy = false;
            }
            return ServicesList.Count;
        }
        private async Task<int> SetupResolvedServiceList()
        {
            // The list is cleared before the null check, so a null service always leaves it empty.
            ResolvedServicesList.Clear();
            if (SelectedService==null)
            {
                return 0;
            }
            IsBusy=true;
            Logger.BeginContext(st.PropertyListPage);
            try
            {
                // Rows for the selected service are grouped by CtxID. Each entry keeps the group's
                // first row and the whole group as its resource list, and the groups follow
                // description order.
                IEnumerable<CtxServiceAndResources> resolved=
                        _listAllResources.Where(csr => csr.ServiceID == SelectedService.ServiceID)
                        .OrderBy(csr => csr.CtxDescription).GroupBy(csr => csr.CtxID)
                        .Select(groupedCsrBySvc=>
                            new CtxServiceAndResources(groupedCsrBySvc.First(), groupedCsrBySvc));

                foreach(CtxServiceAndResources aSvc in resolved)
                {
                    ResolvedServicesList.Add(aSvc);
                }
                if (ResolvedServicesList.Count>0)
                {
                    // Prefers the CtxID already stored on the service, or else the first entry.
                    // Assigning it runs RaiseSelectedResolvedServiceChanged, which sets the
                    // service on the details.
                    SelectedResolvedService=ResolvedServicesList.FirstOrDefault(
                        rs=>rs.CtxID==JrSxPerformanceDetails.JrSxSvc?.CtxID) ?? ResolvedServicesList[0];
                }
                RaisePropertyChanged(nameof(this.ShowResolvedServiceSelector));
            }
            catch (Exception x)
            {
                Logger.LogError(x);
                await _pageDialogService.DisplayAlertAsync(st.Probems_were_encountered, 
                    Logger.FormatContextMessages(st.PropertyListPage), st.Close);
            }
            finally
            {
                Logger.EndContext(st.PropertyListPage);
                IsBusy=false;
            }
            return ResolvedServicesList.Count;
        }

        private void ApplyCrewmemberFilter(int xotypeid)
        {
            SelectedCrewmember = null;
            CrewmembersList.Clear();
            foreach(Crewmember cm in _AllCrewmembersList)
            {
                // A type ID of -1 or lower lets every crewmember through. Any other value keeps
                // only the exact CrewMemberXoTypeID matches.
                if (xotypeid<=-1 || cm.CrewMemberXoTypeID == xotypeid)
                {
                    CrewmembersList.Add(cm);
                }
            }
        }
        #endregion
    }
}
