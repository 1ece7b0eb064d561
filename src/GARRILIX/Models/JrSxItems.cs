/*
 * Data rows for the services performed on a job report. A service line's CtxSettings bits decide
 * its billing and payment types, and timesheet, subcontract, material, equipment and miscellaneous
 * lines tie to a report through LocalJrID and JrID and to a contract service through CtxID. The
 * rows carry SQLite mapping attributes; their [Ignore] members are derived from other values and
 * are not stored. JrSxPerformanceDetails gathers one service with one current line and a list of
 * lines per kind for editing, JrSxOperation formats quantities by unit, and G_JrSxL holds one
 * shared observable list of report headers.
 */
using Newtonsoft.Json;
using Plugin.Geolocator;
using Cyrotor.Extensions;
using Cyrotor.Models;
using SQLite;
using GARRILIX.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using Xamarin.Forms;

namespace GARRILIX.Models
{
    /// <summary>
    /// One contract service performed on a report. LocalJrID is the primary key, so the table holds
    /// at most one service row per local report.
    /// </summary>
    public class JrSxService : Prism.Mvvm.BindableBase
    {
        string _ServiceUOM;
        string _CtxDescription;
        int _CtxVisit;
        decimal _CtxUnitPrice;
        decimal _ServiceQty;
        decimal _ServiceBillingQty;
        decimal _ServicePoRate;

        /// <summary>
        /// A new row starts at one unit of service, billed at one unit, with one visit.
        /// </summary>
        public JrSxService()
        {
            this.ServiceBillingQty = this.ServiceQty = 1;
            this.CtxVisit = 1;
            if (this.PerOccurrence == 1) // Per Performance
                this.CtxVisit = 0;
        }

        // fields
        [PrimaryKey]
        public long LocalJrID { get; set; }
        public int JrID { get; set; }
        public int ContractID { get; set; }
        public int ServiceID { get; set; }
        public string ServiceUOM
        {
            get { return _ServiceUOM; }
            set { SetProperty(ref _ServiceUOM, value); }
        }

        // from ContractSx
        public int CtxID { get; set; }
        public int CtxSvcVisitIDFor1stVisit { get; set; }

        /// <summary>
        /// This text becomes the second line of JrSxPerformanceDetails.ServiceDescription.
        /// </summary>
        public string CtxDescription
        {
            get { return _CtxDescription; }
            set { SetProperty(ref _CtxDescription, value); }
        }

        public int CtxVisit // for qty == 1
        {
            get { return _CtxVisit; }
            set 
            { 
                SetProperty(ref _CtxVisit, value); 
            }
        }
        public Decimal CtxUnitPrice
        {
            get { return _CtxUnitPrice; }
            set { SetProperty(ref _CtxUnitPrice, value); }
        }
        /// <summary>
        /// The [Ignore] properties below read these bit flags, each returning 1 when its bit is set
        /// and 0 otherwise, and BillingType chooses among them.
        /// </summary>
        public int CtxSettings { get; set; }
        [Ignore]
        public int WhenIf
        { 
            get 
            { 
                // For example, CtxSettings 12 (8 + 4) gives 1 here and also 1 for
                // ConfirmationRequired.
                return ((this.CtxSettings & 8) == 8) ? 1 : 0;
            }
        }
        [Ignore]
        public int PerOccurrence
        {
            get
            {
                // CtxSettings 262144 + 8 gives 1 here, but BillingType still returns
                // AdditionalInch because WhenIf is checked first.
                return ((this.CtxSettings & 262144) == 262144) ? 1 : 0;
            }
        }
        [Ignore]
        public int TM 
        { 
            get 
            { 
                return ((this.CtxSettings & 524288) == 524288 ) ? 1 : 0; 
            } 
        }
        [Ignore]
        public int TMSvcLevel
        {
            get
            {
                // BillingType reads this only when TM is also set; on its own it changes nothing
                // there.
                return ((this.CtxSettings & 0x4000000) == 0x4000000) ? 1 : 0;
            }
        }
        [Ignore]
        public int Other
        { 
            get 
            { 
                return ((this.CtxSettings & 131072 ) == 131072 ) ? 1 : 0; 
            } 
        }
        public int InstallmentImplied
        {
            get
            {
                // This is 1 only when none of the bits 4, 8, 16, 131072, 262144 and 524288 is set;
                // 0xE001C is their sum. InstallmentSet's bit 65536 and TMSvcLevel's bit are not
                // part of the mask, so CtxSettings 0 or 65536 gives 1, while 4 gives 0.
                return ((this.CtxSettings & 0xE001C) == 0 ) ? 1 : 0;
            }
        }
        [Ignore]
        public int InstallmentSet
        {
            get
            {
                return ((this.CtxSettings & 65536) == 65536) ? 1 : 0;
            }
        }
        [Ignore]
        public int ConfirmationRequired
        {
            get
            {
                return ((this.CtxSettings & 4) == 4) ? 1 : 0;
            }
        }
        [Ignore]
        public int EventFlatRate
        {
            get
            {
                return ((this.CtxSettings & 16) == 16) ? 1 : 0;
            }
        }

        [Ignore]
        public BillingType BillingType
        {
            // The first match wins in this order, so a flag lower down is ignored once one above
            // is set. CtxSettings 8 + 524288 gives AdditionalInch, not TM; 524288 + 0x4000000
            // gives TMSvcLevel; 0 gives Seasonal; 4 alone or 131072 alone falls through to
            // NonBillable; 4 + 65536 is Seasonal through InstallmentSet.
            get
            {
                if (this.WhenIf > 0)
                    return BillingType.AdditionalInch;
                if (this.PerOccurrence > 0)
                    return BillingType.PerPerformance;
                if (this.TM > 0)
                    return this.TMSvcLevel > 0? BillingType.TMSvcLevel :BillingType.TM;
                if (this.EventFlatRate > 0)
                    return BillingType.EventFlatRate;
                // This branch is reached only with WhenIf, PerOccurrence, TM and EventFlatRate all
                // clear, so InstallmentImplied here depends just on bits 4 and 131072.
                if (this.InstallmentImplied > 0)
                    return BillingType.Seasonal;
                if (this.InstallmentSet > 0)
                    return BillingType.Seasonal;
                return BillingType.NonBillable;

            }
        }

        [Ignore]
        public PaymentType PaymentType
        {
            get
            {
                // Any ServicePoID above 0 gives ServicePerformancePayment. The default 0, or a
                // negative ID, gives TMPayment.
                if (this.ServicePoID > 0)
                    return PaymentType.ServicePerformancePayment; 
                return PaymentType.TMPayment;
            }
        }

        // JrSxService
        public decimal ServiceQty
        {
            get { return _ServiceQty; }
            set { SetProperty(ref _ServiceQty, value); }
        }
        /// <summary>
        /// This starts equal to ServiceQty and SetJrSxValues sets it to the same value; it can be
        /// changed on its own afterwards.
        /// </summary>
        public decimal ServiceBillingQty
        {
            get { return _ServiceBillingQty; }
            set { SetProperty(ref _ServiceBillingQty, value); }
        }
        /// <summary>
        /// Initialize fills this from the resource's CtxPoID, and it alone decides PaymentType.
        /// </summary>
        public int ServicePoID { get; set; }
        public int ServicePoItemID { get; set; }
        public decimal ServicePoRate
        {
            get { return _ServicePoRate; }
            set { SetProperty(ref _ServicePoRate, value); }
        }

        /// <summary>
        /// Copies the contract, service and settings link from a contract service resource and
        /// takes ServicePoID from CtxPoID, which fixes BillingType and PaymentType. Quantities,
        /// price and description are left as they were.
        /// </summary>
        void Initialize(ContractServiceResource csr)
        {
            this.ContractID = csr.ContractID;
            this.CtxID = csr.CtxID;
            this.CtxSettings = csr.CtxSettings;
            this.ServicePoID = csr.CtxPoID;
        }
    }

    /// <summary>
    /// One labour line on a report. SQLite assigns JrSxTimesheetUniqueID on insert, and LocalJrID
    /// with CtxID tie the line to its report and service.
    /// </summary>
    public class JrSxTimesheet : Prism.Mvvm.BindableBase
    {
        string _CatalogItem;
        decimal _ManHrs;
        decimal _Rate;
        decimal _UnitPrice;
        decimal _BillingQty;

        public JrSxTimesheet()
        {
        }

        [PrimaryKey, AutoIncrement]
        public long JrSxTimesheetUniqueID { get; set; }

        public long LocalJrID { get; set; }
        public int JrID { get; set; }
        public int CtxID { get; set; }

        public int PerformedByXoID { get; set; }
        public int PerformedByXoTypeID { get; set; }
        public int PerformedByPxID { get; set; }
        public string PerformedBy { get; set; }


        public int CatalogItemID { get; set; }
        public string CatalogItem 
        {
            get { return _CatalogItem; }
            set { SetProperty(ref _CatalogItem, value); }
        }

        public int ResourceClassID { get; set; }
        public decimal ManHrs

        {
            get { return _ManHrs; }
            set { SetProperty(ref _ManHrs, value); }
        }
        public decimal Rate
        {
            get { return _Rate; }
            set { SetProperty(ref _Rate, value); }
        }

        // from Resource or from PerformedBy
        public int TsID { get; set; }

        public Decimal UnitPrice
        {
            get { return _UnitPrice; }
            set { SetProperty(ref _UnitPrice, value); }

        }
        public decimal BillingQty
        {
            get { return _BillingQty; }
            set { SetProperty(ref _BillingQty, value); }
        }

    }

    /// <summary>
    /// One subcontract line. It also serves as a selectable list item showing CatalogItem, and its
    /// IsSelected and Indicator live only in memory because they are [Ignore].
    /// </summary>
    public class JrSxSub : Prism.Mvvm.BindableBase, Cyrotor.Interfaces.ISelectableListItem
    {
        string _CatalogItem;
        string _CatalogItemUnits;
        decimal _Qty;
        int _CostMultiplier;
        decimal _BillingQty;
        decimal _UnitPrice;
        decimal _SubRxRate;

        public JrSxSub()
        {
        }

        // fields
        [PrimaryKey, AutoIncrement]
        public long JrSxSubUniqueID { get; set; }

        public long LocalJrID { get; set; }
        public int JrID { get; set; }
        public int CtxID { get; set; }

        public int PerformedByXoID { get; set; }
        public string PerformedBy { get; set; }

        public int CatalogItemID { get; set; }
        public string CatalogItem
        {
            get { return _CatalogItem; }
            set { SetProperty(ref _CatalogItem, value); }
        }
        public string CatalogItemUnits
        {
            get { return _CatalogItemUnits; }
            set { SetProperty(ref _CatalogItemUnits, value); }
        }

        public decimal Qty
        {
            get { return _Qty; }
            set { SetProperty(ref _Qty, value); }
        }

        [Ignore]
        public bool IsUOMInHours
        {
            get
            {
                // string.Contains is ordinal and case-sensitive here. "Hours" and "Man Hrs" match,
                // and "Per Hr" matches through " Hr", but "hours", or "Hr" with no space before
                // it, do not. CatalogItemUnits must be set before this is read, since Contains is
                // called on it directly.
                if (this.CatalogItemUnits.Contains("Hour") || this.CatalogItemUnits.Contains("Hrs") || this.CatalogItemUnits.Contains(" Hr"))
                    return true;
                return false;            
            }
        }

        public int CostMultiplier
        {
            get { return _CostMultiplier; }
            set { SetProperty(ref _CostMultiplier, value); }
        }

        [Ignore]
        public decimal XQty
        {
            // Quantity scaled by the whole-number CostMultiplier. Qty 2.5 with multiplier 3 gives
            // 7.5, and a multiplier left at 0 gives 0.
            get { return (this.Qty * this.CostMultiplier); }
        }

        public decimal BillingQty
        {
            get { return _BillingQty; }
            set { SetProperty(ref _BillingQty, value); }
        }
        public decimal UnitPrice
        {
            get { return _UnitPrice; }
            set { SetProperty(ref _UnitPrice, value); }
        }

        public int SubRxPoID { get; set; }
        public int SubRxPoItemID { get; set; }
        public decimal SubRxRate
        {
            get { return _SubRxRate; }
            set { SetProperty(ref _SubRxRate, value); }
        }

        [Ignore]
        public string DisplayText { get { return this.CatalogItem; } }
        [Ignore]
        public bool IsSelected { get; set; }
        [Ignore]
        public bool Indicator { get; set; }
    }

    /// <summary>
    /// One material line, with the facility it is issued from. It implements ISetPropertyValue so a
    /// caller can set Qty by name.
    /// </summary>
    public class JrSxMaterial : Prism.Mvvm.BindableBase, Cyrotor.Interfaces.ISetPropertyValue
    {
        string _CatalogItem;
        string _CatalogItemUnits;
        int _IxFacilityID;
        string _IxFacility;
        decimal _Qty;
        decimal _UnitPrice;
        decimal _Rate;

        public JrSxMaterial()
        {
            // IxFacility starts as an empty string rather than null.
            IxFacility = "";
        }

        // fields
        [PrimaryKey, AutoIncrement]
        public long JrSxMaterialUniqueID { get; set; }

        public long LocalJrID { get; set; }
        public int JrID { get; set; }
        public int CtxID { get; set; }
        public int CatalogItemID { get; set; }
        public string CatalogItem 
        {
            get { return _CatalogItem; }
            set { SetProperty(ref _CatalogItem, value); }
        }

        public string CatalogItemUnits
        {
            get { return _CatalogItemUnits; }
            set { SetProperty(ref _CatalogItemUnits, value); }
        }

        public int IxFacilityID
        {
            get
            {
                return this._IxFacilityID;
            }
            set { SetProperty(ref _IxFacilityID, value); }
        }
        public string IxFacility
        {
            get { return _IxFacility; }
            set { SetProperty(ref _IxFacility, value); }
        }

        public decimal Qty
        {
            get { return _Qty; }
            set { SetProperty(ref _Qty, value); }
        }
        public decimal UnitPrice
        {
            get { return _UnitPrice; }
            set { SetProperty(ref _UnitPrice, value); }
        }
        public int PoID { get; set; }
        public int PoItemID { get; set; }

        public decimal Rate
        {
            get { return _Rate; }
            set { SetProperty(ref _Rate, value); }
        }

        // ISetPropertyValue implementation
        public void SetPropertyValue(string propertyName, object value)
        {

            // Only "Qty" is handled; any other name is ignored. Convert.ToDecimal turns null into
            // 0, parses strings by the current culture and throws on text that is not a number.
            if (propertyName == "Qty")
            {
                this.Qty = Convert.ToDecimal(value);
            }
        }
    }

    /// <summary>
    /// One equipment line. CeID and CeDescription are separate from the catalog item.
    /// </summary>
    public class JrSxEquipment : Prism.Mvvm.BindableBase
    {
        string _CatalogItem;
        string _CatalogItemUnits;
        string _CeDescription;
        decimal _Qty;
        decimal _Rate;
        decimal _UnitPrice;

        public JrSxEquipment()
        {
            // A new line shows the text "<Not assigned>" until CeDescription is set.
            this.CeDescription = "<Not assigned>";
        }

        // fields
        [PrimaryKey, AutoIncrement]
        public long JrSxEquipmentUniqueID { get; set; }

        public long LocalJrID { get; set; }
        public int JrID { get; set; }
        public int CtxID { get; set; }

        // from catalog
        public int CatalogItemID { get; set; }
        public string CatalogItem 
        {
            get { return _CatalogItem; }
            set { SetProperty(ref _CatalogItem, value); }
        }
        public string CatalogItemUnits
        {
            get { return _CatalogItemUnits; }
            set { SetProperty(ref _CatalogItemUnits, value); }
        }

        [Ignore]
        public bool IsUOMInHours
        {
            get
            {
                // This is the same case-sensitive unit test as JrSxSub.IsUOMInHours, with the same
                // need for CatalogItemUnits to be set.
                if (this.CatalogItemUnits.Contains("Hour") || this.CatalogItemUnits.Contains("Hrs") || this.CatalogItemUnits.Contains(" Hr"))
                    return true;
                return false;
            }
        }

        public int CeID { get; set; }

        public string CeDescription
        {
            get { return _CeDescription; }
            set { SetProperty(ref _CeDescription, value); }
        }

        public decimal Qty
        {
            get { return _Qty; }
            set { SetProperty(ref _Qty, value); }
        }
        public decimal Rate
        {
            get { return _Rate; }
            set { SetProperty(ref _Rate, value); }
        }
        public decimal UnitPrice
        {
            get { return _UnitPrice; }
            set { SetProperty(ref _UnitPrice, value); }
        }
    }

    /// <summary>
    /// One miscellaneous line with quantity, rate and unit price, keyed by an ID that SQLite
    /// assigns.
    /// </summary>
    public class JrSxMisc : Prism.Mvvm.BindableBase
    {
        string _CatalogItem;
        string _CatalogItemUnits;
        decimal _Qty;
        decimal _Rate;
        decimal _UnitPrice;

        public JrSxMisc()
        {
        }

        [PrimaryKey, AutoIncrement]
        public long JrSxMiscUniqueID { get; set; }

        public long LocalJrID { get; set; }
        public int JrID { get; set; }
        public int CtxID { get; set; }

        // from catalog
        public int CatalogItemID { get; set; }
        public string CatalogItem 
        {
            get { return _CatalogItem; }
            set { SetProperty(ref _CatalogItem, value); }
        }
        public string CatalogItemUnits
        {
            get { return _CatalogItemUnits; }
            set { SetProperty(ref _CatalogItemUnits, value); }
        }

        public decimal Qty

        {
            get { return _Qty; }
            set { SetProperty(ref _Qty, value); }
        }
        public decimal Rate
        {
            get { return _Rate; }
            set { SetProperty(ref _Rate, value); }
        }
        public decimal UnitPrice
        {
            get { return _UnitPrice; }
            set { SetProperty(ref _UnitPrice, value); }
        }
    }

    /// <summary>
    /// Working set for one service performance: the report header, the site and service, one
    /// current line of each kind, and lists of lines per kind. Only MaterialItems is observable, so
    /// adding to it updates bound views; the other lists notify only when the whole list is
    /// replaced.
    /// </summary>
    public class JrSxPerformanceDetails : Prism.Mvvm.BindableBase
    {
        public ContractSite ContractSite { get; set; }

        public JrSx JrSxHeader { get; set; }
        JrSxService _JrSxSvc;
        public JrSxService JrSxSvc 
        {
            get { return _JrSxSvc; }
            set { SetProperty(ref _JrSxSvc, value); }
        }

        JrSxSub _JrSxSubcontract;
        public JrSxSub JrSxSubcontract
        {
            get { return _JrSxSubcontract; }
            set { SetProperty(ref _JrSxSubcontract, value); }
        }

        JrSxTimesheet _JrSxTimesheet;
        public JrSxTimesheet JrSxTimesheet
        {
            get { return _JrSxTimesheet; }
            set { SetProperty(ref _JrSxTimesheet, value); }
        }

        JrSxEquipment _JrSxEquipment;
        public JrSxEquipment JrSxEquipment
        {
            get { return _JrSxEquipment; }
            set { SetProperty(ref _JrSxEquipment, value); }
        }

        JrSxMisc _JrSxMisc;
        public JrSxMisc JrSxMisc
        {
            get { return _JrSxMisc; }
            set { SetProperty(ref _JrSxMisc, value); }
        }

        public string ServiceDescription
        {
            get
            {
                // Built from whichever parts are present. With all three, it reads performer, " on
                // " and the start date as abbreviated weekday, month and day in the current
                // culture, then " at " and the site, then a new line and the service description.
                // With no header it starts with " at ", and with no parts it is empty.
                string text = "";
                if (this.JrSxHeader != null)
                    text = this.JrSxHeader.PerformedBy + " on " + this.JrSxHeader.StartDate.ToString("ddd, MMM d");
                if (this.ContractSite != null)
                    text  = text + " at " + this.ContractSite.Site;
                if (this.JrSxSvc != null)
                    text = text + "\r\n" + this.JrSxSvc.CtxDescription;
                return text;
            }
        }

        
        ObservableCollection<JrSxMaterial> _MaterialItems = new ObservableCollection<JrSxMaterial>();
        public ObservableCollection<JrSxMaterial> MaterialItems
        {
            get { return _MaterialItems; }
            set { SetProperty(ref _MaterialItems, value); }
        }
        List<JrSxTimesheet> _TimesheetItems = new List<JrSxTimesheet>();
        public List<JrSxTimesheet> TimesheetItems
        {
            get { return _TimesheetItems; }
            set { SetProperty(ref _TimesheetItems, value); }
        }
        List<JrSxSub> _SubItems = new List<JrSxSub>();
        public List<JrSxSub> SubItems
        {
            get { return _SubItems; }
            set { SetProperty(ref _SubItems, value); }
        }
        List<JrSxEquipment> _EquipmentItems = new List<JrSxEquipment>();
        public List<JrSxEquipment> EquipmentItems
        {
            get { return _EquipmentItems; }
            set { SetProperty(ref _EquipmentItems, value); }
        }
        List<JrSxMisc> _MiscItems = new List<JrSxMisc>();
        public List<JrSxMisc> MiscItems
        {
            get { return _MiscItems; }
            set { SetProperty(ref _MiscItems, value); }
        }

        int _SubcontractCrewSize;
        public int SubcontractCrewSize
        {
            get { return _SubcontractCrewSize; }
            set { SetProperty(ref _SubcontractCrewSize, value); }
        }

        /// <summary>
        /// This is a public field, not a property, so replacing it raises no change notification.
        /// </summary>
        public List<JrSxOperation> JrSxOperationList = new List<JrSxOperation>();
        
        public JrSxPerformanceDetails()
        {
        }


        /// <summary>
        /// Does nothing until JrSxSvc is set. Otherwise it gives service and billing quantity the
        /// same value, overwriting any billing quantity entered separately; (2.5, 1) leaves both at
        /// 2.5 with one visit.
        /// </summary>
        public void SetJrSxValues(Decimal serviceQty, int ctxVisit)
        {
            if (this.JrSxSvc == null)
                return;
            this.JrSxSvc.ServiceQty = serviceQty;
            this.JrSxSvc.ServiceBillingQty = serviceQty;
            this.JrSxSvc.CtxVisit = ctxVisit;
        }
    }

    /// <summary>
    /// A named operation with a catalog item for each line kind and a unit name. As a selectable
    /// list item it shows Name.
    /// </summary>
    public class JrSxOperation : Cyrotor.Interfaces.ISelectableListItem
    {
        public string Name { get; set; }
        public int LaborCatalogItemID { get; set; }
        public int EquipmentCatalogItemID { get; set; }
        public int SubCatalogItemID { get; set; }
        public int MiscCatalogItemID { get; set; }
        public string Units { get; set; }

        public string DisplayText { get { return this.Name; } }
        public bool IsSelected { get; set; }
        public bool Indicator { get; set; }

        /// <summary>
        /// Units containing "each" or "day", in any case, give a whole number truncated toward zero
        /// by decimal.ToInt32, so 2.7 gives "2". Other units use the invariant "N" format with two
        /// decimals and comma grouping, so 1234.5 gives "1,234.50". Units must be set, and a qty
        /// beyond the int range throws OverflowException in the whole-number branch.
        /// </summary>
        public string FormatJrSxOperationQty(decimal qty)
        {
            string text = "0";
            // operation is only the minimum qty needed by the larger jrSx being created
            if (this.Units.Contains("each",StringComparison.OrdinalIgnoreCase) || this.Units.Contains("day", StringComparison.OrdinalIgnoreCase))
                text = decimal.ToInt32(qty).ToString();
            else
                text = qty.ToString("N", System.Globalization.CultureInfo.InvariantCulture);
            return text;
        }
    }

    /// <summary>
    /// One shared observable list of report headers, reached through Instance. SetJrSxList refills
    /// the existing collection in place, so views bound to JrSxList stay attached to it.
    /// </summary>
    public class G_JrSxL : INotifyPropertyChanged
    {
        static G_JrSxL _Instance;
        public static G_JrSxL Instance
        {
            get
            {
                // The instance is created on first read, and the private constructor makes this
                // the only way to get one.
                if (_Instance == null)
                    _Instance = new G_JrSxL();
                return _Instance;
            }
        }

        ObservableCollection<JrSx> _JrSxList = new ObservableCollection<JrSx>();

        G_JrSxL () {}

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the current one by the type's
        /// default equality. For a collection that is reference equality, so assigning the same
        /// instance does nothing.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public ObservableCollection<JrSx> JrSxList
        {
            get { return _JrSxList; }
            set { SetProperty(ref _JrSxList, value); }
        }

        /// <summary>
        /// Bound views get a Reset and then one Add per item, in the list's order. An empty list
        /// leaves JrSxList empty.
        /// </summary>
        public void SetJrSxList(List<JrSx> list)
        {
            this.JrSxList.Clear();
            foreach (JrSx jrSx in list)
                this.JrSxList.Add(jrSx);
        }

        public void AddJrSxEntry(JrSx jrSx)
        {
            // The entry goes first, so the newest addition is at the top.
            this.JrSxList.Insert(0, jrSx);
        }
        public void RemoveJrSxEntry(JrSx jrSx)
        {
            // Removes the first item equal to jrSx and does nothing if it is not in the list.
            this.JrSxList.Remove(jrSx);
        }
    }
}
