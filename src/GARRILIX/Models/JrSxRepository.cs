/*
 * Manages locally stored job reports and their resource line items (timesheets, subcontract,
 * material, equipment, misc fees and service), covering loading, editing, validating, saving and
 * submitting them. A cached list singleton holds the loaded headers; it is filled from the local
 * database on first access, and later adds and removes update both the database and that list.
 * Editing works on a JrSxPerformanceDetails object: an Init method prepares it, SetService
 * rebuilds its line items from contract resources, and SetOperation and the other Set methods keep
 * header catalog IDs, times and quantities in step. Validate checks it, PersistAsync saves it
 * locally, and SubmitAsync posts the header and then its line items to the API.
 */
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Cyrotor.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace GARRILIX.Models
{
    /// <summary>
    /// Every member is static, so all callers share one cached report list and one set of rules.
    /// </summary>
    public static class JrSxRepository
    {
        /// <summary>
        /// Assigned lazily inside GetJrSxListAsync; AddJrAsync, RemoveJrSxAsync and the purge use
        /// it without a null check, so one of the list-loading calls must run first.
        /// </summary>
        private static G_JrSxL _gJrSxL;

        /// <summary>
        /// Returns the shared collection; the database is read only while that collection is empty,
        /// so if the table has no rows every call queries again.
        /// </summary>
        public static async Task<ObservableCollection<JrSx>> GetJrSxListAsync()
        {
            if (_gJrSxL == null)
                _gJrSxL = G_JrSxL.Instance;
            if (_gJrSxL.JrSxList.Count == 0)
            {
                // Loading comes before the purge because the purge scans the in-memory list, not
                // the database.
                List<JrSx> jrSxList = await JrSxDB.SelectJrSxAsync();
                _gJrSxL.SetJrSxList(jrSxList);
                await PurgeStaleJrSxAsync();
            }
            return _gJrSxL.JrSxList;
        }

        /// <summary>
        /// Deletes reports whose StartDate is more than three days before now and whose local
        /// status is Submitted or Accepted; for example a submitted report started four days ago is
        /// removed, one started two days ago stays, and an open report of any age stays.
        /// </summary>
        private static async Task PurgeStaleJrSxAsync()
        {
            TimeSpan staleInterval = new TimeSpan(3, 0, 0, 0);  // 3 days
            DateTime staleDate = DateTime.Now - staleInterval;
            // Matches are collected first and removed in a second loop, so the deletions, which
            // also remove entries from JrSxList, do not happen while that list is being
            // enumerated.
            List<JrSx> purgeItems = new List<JrSx>();
            foreach (JrSx jrSx in _gJrSxL.JrSxList)
            {
                // Only reports the API already has are purged; unsubmitted work stays.
                if (jrSx.StartDate < staleDate
                    && (jrSx.LocalStatusID == AppSettings._JrSxSubmitted || jrSx.LocalStatusID == AppSettings._JrSxAccepted))
                {
                    purgeItems.Add(jrSx);
                }
            }
            foreach (JrSx jrSx in purgeItems)
            {
                await RemoveJrSxAsync(jrSx);
            }
        }

        /// <summary>
        /// Shortcut for RemoveJobReports with the Submitted status.
        /// </summary>
        public static async Task RemoveSubmittedJobReports()
        {
            await RemoveJobReports(AppSettings._JrSxSubmitted);
        }

        /// <summary>
        /// Deletes every report whose local status equals statusID, or every report when statusID
        /// is the ALL value, removing the database rows and the list entries.
        /// </summary>
        public static async Task RemoveJobReports(int statusID)
        {
            // Ensures the list is loaded and the cached singleton is assigned before it is
            // scanned.
            await GetJrSxListAsync();
            List<JrSx> removeItems = new List<JrSx>();
            foreach (JrSx jrSx in _gJrSxL.JrSxList)
            {
                if (statusID == AppSettings._JrSxALL || jrSx.LocalStatusID == statusID)
                {
                    removeItems.Add(jrSx);
                }
            }
            foreach (JrSx jrSx in removeItems)
            {
                await RemoveJrSxAsync(jrSx);
            }
        }

        /// <summary>
        /// Posts the header first because the API-assigned JrID must be stamped on every child item
        /// before the children are posted; when the response is not Accepted or the JrID is not
        /// positive, nothing else is sent and the local status stays unchanged.
        /// </summary>
        public static async Task SubmitAsync(JrSxPerformanceDetails pd)
        {
            // An exception thrown by any API call propagates, leaving items already posted in
            // place and the local status unchanged.
            JrSxSubmitResponse submitResponse = await JrSxAPI.SubmitJrSxAsync(pd.JrSxHeader);
            if (submitResponse.Status == "Accepted" && submitResponse.JrID > 0)
            {
                pd.JrSxSvc.JrID = submitResponse.JrID;
                List<JrSxService> listJrService = new List<JrSxService>();
                // Subcontractors submit one subcontract item; other users submit a labor item, a
                // misc item, or both, each chosen by the catalog ID stored on the header.
                if (App.AS.UserIsSubcontractor)
                {
                    var subItem = pd.SubItems.FirstOrDefault(s => s.CatalogItemID == pd.JrSxHeader.SubResourceCatalogItemID);
                    if (subItem == null)
                    {
                        // The lookup uses the header's SubResourceCatalogItemID, which
                        // SetSubResource keeps in step with the selected item.
                        throw new Exception($"Subcontract resource was not correctly specified - catalog id is {pd.JrSxHeader.SubResourceCatalogItemID}");
                    }
                    List<JrSxSub> listJrSub = new List<JrSxSub>();
                    subItem.JrID = submitResponse.JrID;
                    listJrSub.Add(subItem);
                    await JrSxAPI.SubmitJrSxSubAsync(listJrSub);
                    if (pd.JrSxSvc.BillingType == BillingType.TMSvcLevel)
                    {
                        // For T&M service-level billing the service quantity is the subcontract
                        // quantity times the crew size, e.g. Qty 8 hours with CostMultiplier 3
                        // gives ServiceQty 24.
                        pd.JrSxSvc.ServiceQty = subItem.Qty * subItem.CostMultiplier;
                        pd.JrSxSvc.ServiceBillingQty = pd.JrSxSvc.ServiceQty;
                    }
                }
                else
                {
                    var laborItem = pd.TimesheetItems.FirstOrDefault(s => s.CatalogItemID == pd.JrSxHeader.LaborResourceCatalogItemID);
                    JrSxMisc miscItem = null;
                    // A misc resource is optional, but once a positive ID is set the matching item
                    // must exist.
                    if (pd.JrSxHeader.MiscResourceCatalogItemID > 0)
                    {
                        miscItem = pd.MiscItems.FirstOrDefault(s => s.CatalogItemID == pd.JrSxHeader.MiscResourceCatalogItemID);
                        if (miscItem == null)
                        {
                            throw new Exception($"Misc resource was not correctly specified - catalog id is {pd.JrSxHeader.MiscResourceCatalogItemID}");
                        }
                    }
                    // At least one of labor or misc must resolve; with only misc present,
                    // submission continues without a timesheet.
                    if (laborItem == null && miscItem == null)
                    {
                        throw new Exception($"Labor resource was not correctly specified - catalog id is {pd.JrSxHeader.LaborResourceCatalogItemID}");
                    }
                    if (laborItem != null)
                    {
                        List<JrSxTimesheet> listTimesheet = new List<JrSxTimesheet>();
                        laborItem.JrID = submitResponse.JrID;
                        listTimesheet.Add(laborItem);
                        await JrSxAPI.SubmitJrSxTimesheetAsync(listTimesheet);
                        if (pd.JrSxSvc.BillingType == BillingType.TMSvcLevel)
                        {
                            // For T&M service-level billing the service quantity becomes the labor
                            // man-hours.
                            pd.JrSxSvc.ServiceQty = laborItem.ManHrs;
                            pd.JrSxSvc.ServiceBillingQty = pd.JrSxSvc.ServiceQty;
                        }
                    }
                    if (miscItem != null)
                    {
                        List<JrSxMisc> listMisc = new List<JrSxMisc>();
                        miscItem.JrID = submitResponse.JrID;
                        listMisc.Add(miscItem);
                        await JrSxAPI.SubmitJrSxMiscAsync(listMisc);
                    }
                }
                if (pd.MaterialItems.Count > 0)
                {
                    // Accumulates the total quantity across all materials for the service-quantity
                    // override below.
                    Decimal serviceIxQty = 0.0M;
                    foreach (JrSxMaterial ix in pd.MaterialItems)
                    {
                        ix.JrID = submitResponse.JrID;
                        // May append an extra service entry to listJrService for a material
                        // charged to a different CtxID; JrID is assigned just before so the new
                        // entry inherits it.
                        JrSxRepository.VerifyJrSxServiceAvailableForMaterialResource(pd, ix, listJrService);
                        serviceIxQty += ix.Qty;
                    }
                    await JrSxAPI.SubmitJrSxMaterialAsync(pd.MaterialItems.ToList());
                    // The material total replaces the service quantity set by labor or subcontract
                    // only when no extra services were created and billing is T&M service-level.
                    if (listJrService.Count == 0 && pd.JrSxSvc.BillingType == BillingType.TMSvcLevel)
                    {
                        pd.JrSxSvc.ServiceQty = serviceIxQty;
                        pd.JrSxSvc.ServiceBillingQty = pd.JrSxSvc.ServiceQty;
                    }
                }
                // Equipment is sent only when items exist and a positive equipment catalog ID is
                // selected on the header.
                if (pd.EquipmentItems.Count > 0 && pd.JrSxHeader.EquipmentResourceCatalogItemID > 0)
                {
                    var jrSxEquip = pd.EquipmentItems.FirstOrDefault(s => s.CatalogItemID == pd.JrSxHeader.EquipmentResourceCatalogItemID);
                    if (jrSxEquip == null)
                    {
                        throw new Exception($"Equipment resource was not specified - catalog id is {pd.JrSxHeader.EquipmentResourceCatalogItemID}");
                    }
                    List<JrSxEquipment> listEquip = new List<JrSxEquipment>();
                    jrSxEquip.JrID = submitResponse.JrID;
                    listEquip.Add(jrSxEquip);
                    await JrSxAPI.SubmitJrSxEquipmentAsync(listEquip);
                }
                // The main service goes last, after any extra services created for materials, so
                // all services are posted in one call.
                listJrService.Add(pd.JrSxSvc);
                await JrSxAPI.SubmitJrSxServiceAsync(listJrService);
                // Marks the report Submitted locally only after every API call has completed,
                // which makes it eligible for the three-day purge.
                pd.JrSxHeader.LocalStatusID = AppSettings._JrSxSubmitted;
                await JrSxDB.UpdateJrSxLocalStatusAsync(pd.JrSxHeader);
            }
        }

        /// <summary>
        /// Materials charged to the main service's CtxID need nothing; for any other CtxID an extra
        /// service is created once, from the first material seen with that CtxID, and later
        /// materials sharing it add no quantity to that service.
        /// </summary>
        public static void VerifyJrSxServiceAvailableForMaterialResource(JrSxPerformanceDetails pd, JrSxMaterial ix, List<JrSxService> listJrService)
        {
            if (ix.CtxID == pd.JrSxSvc.CtxID)
            {   // A service already exists for this JobReport
                return;
            }
            JrSxService service = listJrService.FirstOrDefault(s => ix.CtxID == s.CtxID);
            if (service == null)
            {
                service = new JrSxService();
                service.ContractID = pd.JrSxHeader.ContractID;
                service.JrID = ix.JrID;
                service.CtxID = ix.CtxID;
                // The visit number is copied from the main service so the extra service records
                // the same visit.
                service.CtxVisit = pd.JrSxSvc.CtxVisit;
                service.CtxDescription = "<.JrSxService>";
                service.CtxSettings = ix.CatalogItemID;
                service.ServiceQty = ix.Qty;
                service.ServiceBillingQty = ix.Qty;
                listJrService.Add(service);
            }
        }

        /// <summary>
        /// Only fills the details when no header exists; with an existing header just ContractSite
        /// is replaced and everything else is left as is.
        /// </summary>
        public static void InitNewJrSxPerformance(JrSxPerformanceDetails pd, ContractSite cs)
        {
            pd.ContractSite = cs;
            if (pd.JrSxHeader == null)
            {
                pd.JrSxHeader = new JrSx()
                {
                    LocalJrID = 0,
                    JrID = 0,
                    EventID = 0,
                    ContractID = cs.ContractID,
                    Site = cs.Site,
                    PerformedByXoID = 0,
                    PerformedByXoTypeID = 0,
                    PerformedByXo = "",
                    PerformedByCrewID = 0,
                    StartDate = DateTime.Now,
                    EndDate = DateTime.Now,
                    OnsiteHours = 0M,
                    Notes = "",
                };
                // Creates empty item lists so SetService, Validate and the other Set methods can
                // work on them without null checks.
                pd.SubcontractCrewSize = 1;
                pd.JrSxSvc = new JrSxService();
                pd.TimesheetItems = new List<JrSxTimesheet>();
                pd.MaterialItems = new ObservableCollection<JrSxMaterial>();
                pd.SubItems = new List<JrSxSub>();
                pd.EquipmentItems = new List<JrSxEquipment>();
                pd.MiscItems = new List<JrSxMisc>();
                // set identity defaults
                pd.JrSxHeader.PerformedByXoID = App.AS.UserXoID;
                pd.JrSxHeader.PerformedByXoTypeID = App.AS.UserXoTypeID;
                if (App.AS.UserIsSubcontractor)
                {   // crewmembers are employees of subcontractor
                    pd.JrSxHeader.PerformedByXo = App.AS.UserName;
                    pd.JrSxHeader.PerformedBy = App.AS.UserName;
                    pd.JrSxHeader.PerformedByPxID = App.AS.UserID;
                }
                else
                {   // prime must select crew members from dropdown
                    pd.JrSxHeader.PerformedByXo = "Your Comapny";
                }
            }
        }

        /// <summary>
        /// Rebuilds the editing state of a saved report by loading every child table keyed by the
        /// header's LocalJrID; the header must already be set.
        /// </summary>
        public static async Task InitForExistingJrSxPerformanceAsync(JrSxPerformanceDetails pd)
        {
            pd.ContractSite = new ContractSite() { Site = pd.JrSxHeader.Site, ContractID = pd.JrSxHeader.ContractID };
            Int64 localJrID = pd.JrSxHeader.LocalJrID;
            pd.JrSxSvc = await JrSxDB.SelectJrSxServiceAsync(localJrID);
            pd.TimesheetItems = await JrSxDB.SelectJrSxTimesheetAsync(localJrID);
            List<JrSxMaterial> listIx = await JrSxDB.SelectJrSxMaterialAsync(localJrID);
            pd.MaterialItems = new ObservableCollection<JrSxMaterial>(listIx);
            pd.SubItems = await JrSxDB.SelectJrSxSubAsync(localJrID);
            pd.EquipmentItems = await JrSxDB.SelectJrSxEquipmentAsync(localJrID);
            pd.MiscItems = await JrSxDB.SelectJrSxMiscAsync(localJrID);
            // Crew size is taken from the first subcontract item's CostMultiplier; with no
            // subcontract items the existing value is kept.
            if (pd.SubItems.Count > 0)
            {
                pd.SubcontractCrewSize = pd.SubItems[0].CostMultiplier;
            }
        }

        /// <summary>
        /// Rebuilds the operation choices from resourceList and, when the selected service differs
        /// from the current one, resets the service and regenerates every line item;
        /// resourceList[0] supplies the service-level fields.
        /// </summary>
        public static void SetService(JrSxPerformanceDetails pd, List<ContractServiceResource> resourceList)
        {
            // With an empty list nothing changes, including the operation list.
            if (resourceList.Count == 0)    // there is no record of resources/rates available for this CtxID (bad sync)
            {   //  therefore we should report a bug, retry service sync, and/or report to the company office.
                return;
            }
            ContractServiceResource resource = resourceList[0];
            // Operations are rebuilt on every call, even when the service itself turns out
            // unchanged.
            pd.JrSxOperationList.Clear();
            foreach (ContractServiceResource r in resourceList)
            {
                // Subcontractor users get one operation per SUBCONTRACT resource; other users get
                // one per resource that names a labor or misc operation, and resources with
                // neither are skipped.
                if (App.AS.UserIsSubcontractor)
                {
                    if (r.CatalogItemCategoryID == ContractServiceResource.SUBCONTRACT)
                    {
                        JrSxOperation op = new JrSxOperation()
                        {
                            Name = r.CatalogItem,
                            Units = r.CatalogItemUnits,
                            EquipmentCatalogItemID = 0,
                            LaborCatalogItemID = 0,
                            MiscCatalogItemID = 0,
                            SubCatalogItemID = r.CatalogItemID,
                        };
                        pd.JrSxOperationList.Add(op);
                    }
                }
                else if (r.JrSxOpsLaborID > 0 || r.JrSxOpsMiscID > 0)
                { // check for empty list for JrSxOps and assign Labor and/or Misc
                    JrSxOperation op = new JrSxOperation()
                    {
                        Name = r.JrSxOps,
                        Units = r.CatalogItemUnits,
                        EquipmentCatalogItemID = r.JrSxOpsEquipmentID,
                        LaborCatalogItemID = r.JrSxOpsLaborID,
                        MiscCatalogItemID = r.JrSxOpsMiscID,
                        SubCatalogItemID = 0,
                    };
                    pd.JrSxOperationList.Add(op);
                }
            }
            // Comparison uses the first resource's CtxID; a match keeps the user's existing line
            // items and quantities.
            if (resource.CtxID == pd.JrSxSvc.CtxID)
            { // no need to do anything - nothing has changed with regard to the service
                return;
            }
            // otherwise the service has changed and all CtxResources will be reset.
            Int64 localJrID = pd.JrSxHeader.LocalJrID;
            // These lists must be non-null, which InitNewJrSxPerformance or
            // InitForExistingJrSxPerformanceAsync ensures.
            pd.TimesheetItems.Clear();
            pd.SubItems.Clear();
            pd.MaterialItems.Clear();
            pd.EquipmentItems.Clear();
            pd.MiscItems.Clear();
            // PO / Rate / Cost details for Material ...
            int subRxPoID = 0;
            int subRxPoItemID = 0;
            Decimal subRxPoUnitCost = 0M;
            // PO fields on the service are filled only when the performer's organization type is
            // the subcontract type; otherwise they stay 0.
            if (pd.JrSxHeader.PerformedByXoTypeID == App.AS.SubcontractXoTypeID)
            {
                subRxPoID = resource.CtxPoID;
                subRxPoItemID = resource.CtxPoItemID;
                subRxPoUnitCost = resource.CtxPoUnitcost;
            }
            // set the service based on the selected resource chargeTo ctx
            pd.JrSxSvc.LocalJrID = localJrID;
            pd.JrSxSvc.CtxID = resource.CtxID;
            pd.JrSxSvc.ContractID = resource.ContractID;
            pd.JrSxSvc.ServiceID = resource.ServiceID;
            pd.JrSxSvc.ServiceUOM = resource.ServiceUOM;
            pd.JrSxSvc.CtxSvcVisitIDFor1stVisit = resource.CtxSvcVisitIDFor1stVisit;
            pd.JrSxSvc.CtxDescription = resource.CtxDescription;
            pd.JrSxSvc.CtxVisit = 1;
            pd.JrSxSvc.CtxSettings = resource.CtxSettings;
            pd.JrSxSvc.CtxUnitPrice = resource.CtxUnitPrice;
            // Quantities start at 1 and SubmitAsync may later replace them for T&M service-level
            // billing.
            pd.JrSxSvc.ServiceQty = 1M;
            pd.JrSxSvc.ServiceBillingQty = 1M;
            pd.JrSxSvc.ServicePoID = subRxPoID;
            pd.JrSxSvc.ServicePoItemID = subRxPoItemID;
            pd.JrSxSvc.ServicePoRate = subRxPoUnitCost;

            // PerOccurrence is read as it stands on the service object; when it is 1 the visit
            // number becomes 0, and Validate then rejects the report until it is at least 1.
            if (pd.JrSxSvc.PerOccurrence == 1)
            {
                pd.JrSxSvc.CtxVisit = 0;
            }
            pd.JrSxHeader.PrimaryServicePerformed = pd.JrSxSvc.CtxDescription;
            // update quantity and operation in accordance with the change in the selected resource chargeTo ctx
            foreach (ContractServiceResource r in resourceList)
            {
                // Subcontract items are generated only for subcontractor users and labor items
                // only for other users; material, equipment and misc items are generated for
                // everyone.
                if (r.CatalogItemCategoryID == ContractServiceResource.SUBCONTRACT && App.AS.UserIsSubcontractor)
                {
                    JrSxSub jrSxSub = new JrSxSub()
                    {
                        LocalJrID = localJrID,
                        CtxID = r.ChargeToCtxID,
                        CatalogItem = r.CatalogItem,
                        CatalogItemID = r.CatalogItemID,
                        CatalogItemUnits = r.CatalogItemUnits,
                        UnitPrice = r.TMUnitPrice,
                        PerformedByXoID = pd.JrSxHeader.PerformedByXoID,
                        PerformedBy = pd.JrSxHeader.PerformedBy,
                        CostMultiplier = pd.SubcontractCrewSize == 0 ? 1 : pd.SubcontractCrewSize
                    };
                    // Hour-based subcontract items start at the current onsite hours;
                    // SetServicePerformedOnsiteHours keeps them in step later.
                    if (jrSxSub.IsUOMInHours)
                    {
                        jrSxSub.Qty = pd.JrSxHeader.OnsiteHours;
                        jrSxSub.BillingQty = pd.JrSxHeader.OnsiteHours;
                    }
                    // PO pricing is attached only when the resource's PO belongs to the
                    // organization performing the work.
                    if (r.RxPoXoID == pd.JrSxHeader.PerformedByXoID)
                    {
                        jrSxSub.SubRxPoID = r.RxPoID;
                        jrSxSub.SubRxPoItemID = r.RxPoItemID;
                        jrSxSub.SubRxRate = r.RxPoUnitCost;
                    }
                    pd.SubItems.Add(jrSxSub);
                }
                if (r.CatalogItemCategoryID == ContractServiceResource.LABOR && !App.AS.UserIsSubcontractor)
                {
                    JrSxTimesheet jrSxTimesheet = new JrSxTimesheet()
                    {
                        LocalJrID = localJrID,
                        CtxID = r.ChargeToCtxID,
                        CatalogItem = r.CatalogItem,
                        CatalogItemID = r.CatalogItemID,
                        ResourceClassID = r.ResourceClassID,
                        UnitPrice = r.TMUnitPrice,
                        PerformedByXoID = pd.JrSxHeader.PerformedByXoID,
                        PerformedByXoTypeID = pd.JrSxHeader.PerformedByXoTypeID,
                        PerformedByPxID = pd.JrSxHeader.PerformedByPxID,
                        PerformedBy = pd.JrSxHeader.PerformedBy,
                        ManHrs = pd.JrSxHeader.OnsiteHours,
                        BillingQty = pd.JrSxHeader.OnsiteHours,
                        Rate = 0M,
                    };
                    pd.TimesheetItems.Add(jrSxTimesheet);
                }
                if (r.CatalogItemCategoryID == ContractServiceResource.MATERIAL)
                {
                    JrSxMaterial mx = new JrSxMaterial()
                    {
                        LocalJrID = localJrID,
                        CtxID = r.ChargeToCtxID,
                        CatalogItemID = r.CatalogItemID,
                        CatalogItem = r.CatalogItem,
                        CatalogItemUnits = r.CatalogItemUnits,
                        UnitPrice = r.TMUnitPrice,
                        PoID = r.RxPoID,
                        PoItemID = r.RxPoItemID,
                        Rate = r.RxPoUnitCost,
                    };
                    pd.MaterialItems.Add(mx);
                }
                if (r.CatalogItemCategoryID == ContractServiceResource.EQUIPMENT)
                {
                    JrSxEquipment jrSxEquipment = new JrSxEquipment()
                    {
                        LocalJrID = localJrID,
                        CtxID = r.ChargeToCtxID,
                        CatalogItem = r.CatalogItem,
                        CatalogItemID = r.CatalogItemID,
                        CatalogItemUnits = r.CatalogItemUnits,
                        Rate = r.CatalogItemUnitCost,
                    };
                    // Only hour-based equipment gets the onsite hours as its quantity; other units
                    // keep their default.
                    if (jrSxEquipment.IsUOMInHours)
                    {
                        jrSxEquipment.Qty = pd.JrSxHeader.OnsiteHours;
                    }
                    pd.EquipmentItems.Add(jrSxEquipment);
                }
                if (r.CatalogItemCategoryID == ContractServiceResource.MISC_FEE)
                {
                    JrSxMisc jrSxMisc = new JrSxMisc()
                    {
                        LocalJrID = localJrID,
                        CtxID = r.ChargeToCtxID,
                        CatalogItem = r.CatalogItem,
                        CatalogItemID = r.CatalogItemID,
                        CatalogItemUnits = r.CatalogItemUnits,
                        UnitPrice = 0.0M,
                        Rate = r.CatalogItemUnitCost,
                    };
                    pd.MiscItems.Add(jrSxMisc);
                }
            }
        }

        /// <summary>
        /// Collects every failed rule into one message joined by " AND ", e.g. "'Service' must be
        /// selected AND 'Performed By' must be selected"; a nonzero LocalJrID marks the result as
        /// an update.
        /// </summary>
        public static ValidationResult Validate(JrSxPerformanceDetails pd)
        {
            string joinvalidation = "";
            ValidationResult vr = new ValidationResult();
            if (pd.JrSxHeader.LocalJrID != 0)
            {
                vr._state = ValidationResultState.Update;
            }
            if (pd.JrSxSvc == null)
            {
                vr._success = false;
                vr._message = vr._message + joinvalidation + "'Service' must be selected";
                joinvalidation = " AND ";
            }
            if (pd.JrSxSvc != null && pd.JrSxSvc.PerOccurrence == 1 && pd.JrSxSvc.CtxVisit < 1)
            {
                vr._success = false;
                vr._message = vr._message + joinvalidation + "'Application #' must be > 0";
                joinvalidation = " AND ";
            }
            // When the service's Other flag is 1 the notes need at least five characters;
            // SetExplanationNotes writes them.
            if (pd.JrSxSvc != null && pd.JrSxSvc.Other == 1 && pd.JrSxHeader.Notes.Length < 5)
            {
                vr._success = false;
                vr._message = vr._message + joinvalidation + "'Explanation' must be provided";
                joinvalidation = " AND ";
            }
            if (!App.AS.UserIsSubcontractor && pd.JrSxHeader.PerformedByPxID < 1)
            {
                vr._success = false;
                vr._message = vr._message + joinvalidation + "'Performed By' must be selected";
                joinvalidation = " AND ";
            }
            if (pd.MaterialItems.Count > 0)
            {
                // Only the total is checked, so a zero-quantity material passes when another
                // material has a positive quantity.
                Decimal mxqty = pd.MaterialItems.Sum(x => x.Qty);
                if (mxqty.Equals(0.0M))
                {
                    vr._success = false;
                    vr._message = vr._message + joinvalidation + "'Materials Used Qty' must be greater than 0";
                    joinvalidation = " AND ";
                }

                // Fails when any material lacks a positive facility ID; SetFacility assigns one
                // facility to all materials.
                if (pd.MaterialItems.Count(x => x.IxFacilityID > 0) < pd.MaterialItems.Count)
                {
                    vr._success = false;
                    vr._message = vr._message + joinvalidation + "'Facility' MUST be selected";
                    joinvalidation = " AND ";
                }
            }
            if (App.AS.UserIsSubcontractor)
            {
                // Uses the same header catalog-ID lookups as SubmitAsync, so a report that passes
                // here resolves the same items there.
                var subItem = pd.SubItems.FirstOrDefault(s => s.CatalogItemID == pd.JrSxHeader.SubResourceCatalogItemID);
                if (subItem == null)
                {
                    vr._success = false;
                    vr._message += joinvalidation + "'Subcontract Resource' MUST be selected";
                }
            }
            else
            {
                var laborItem = pd.TimesheetItems.FirstOrDefault(s => s.CatalogItemID == pd.JrSxHeader.LaborResourceCatalogItemID);
                JrSxMisc miscItem = pd.MiscItems.FirstOrDefault(s => s.CatalogItemID == pd.JrSxHeader.MiscResourceCatalogItemID);
                if (laborItem == null && miscItem == null)
                {
                    vr._success = false;
                    vr._message += joinvalidation + "'Labor Resource' MUST be selected";
                }
                else if (laborItem == null)
                {
                    if (miscItem.Qty.Equals(0.0M))
                    {
                        vr._success = false;
                        vr._message += joinvalidation + "'" + miscItem.CatalogItem + "' Qty MUST be non-zero";
                    }
                }
            }
            return vr;
        }

        /// <summary>
        /// A positive LocalJrID means the report was already saved locally and is updated;
        /// otherwise it is added; _success is set true only after the awaited save finishes, and an
        /// exception propagates without returning pr.
        /// </summary>
        public static async Task<PersistResult> PersistAsync(JrSxPerformanceDetails pd, PersistResult pr)
        {
            Int64 localJrID = pd.JrSxHeader.LocalJrID;
            pr._success = false;
            if (localJrID > 0)
            {
                pr._message = "Updating ";
                await UpdateJrAsync(pd);
                pr._success = true;
            }
            else
            {
                pr._message = "Adding ";
                await AddJrAsync(pd);
                pr._success = true;
            }
            return pr;
        }

        /// <summary>
        /// Writes a new report: every child row is stamped with the new local ID before insertion,
        /// and the header is inserted last and then added to the cached list.
        /// </summary>
        public static async Task AddJrAsync(JrSxPerformanceDetails pd)
        {
            // get next local id
            Int64 localJrID = DateTime.Now.Ticks;
            pd.JrSxHeader.LocalJrID = localJrID;
            pd.JrSxSvc.LocalJrID = localJrID;
            foreach (JrSxSub sub in pd.SubItems)
            {
                sub.LocalJrID = localJrID;
            }
            await JrSxDB.InsertJrSxSubAsync(pd.SubItems);
            foreach (JrSxMaterial ix in pd.MaterialItems)
            {
                ix.LocalJrID = localJrID;
            }
            await JrSxDB.InsertJrSxMaterialAsync(pd.MaterialItems);
            foreach (JrSxTimesheet timesheet in pd.TimesheetItems)
            {
                timesheet.LocalJrID = localJrID;
            }
            await JrSxDB.InsertJrSxTimesheetAsync(pd.TimesheetItems);
            foreach (JrSxEquipment equip in pd.EquipmentItems)
            {
                equip.LocalJrID = localJrID;
            }
            await JrSxDB.InsertJrSxEquipmentAsync(pd.EquipmentItems);
            foreach (JrSxMisc misc in pd.MiscItems)
            {
                misc.LocalJrID = localJrID;
            }
            await JrSxDB.InsertJrSxMiscAsync(pd.MiscItems);
            await JrSxDB.InsertJrSxServiceAsync(pd.JrSxSvc);
            // The submission key combines user ID, the current tick count and user name.
            pd.JrSxHeader.SubmissionKey = $"{App.AS.UserID} {DateTime.Now.Ticks} {App.AS.UserName}";
            await JrSxDB.InsertJrSxAsync(pd.JrSxHeader);
            _gJrSxL.AddJrSxEntry(pd.JrSxHeader);
        }

        /// <summary>
        /// Child rows are replaced wholesale, deleted by local ID and reinserted from the in-memory
        /// lists, while the header and service rows are updated in place.
        /// </summary>
        public static async Task UpdateJrAsync(JrSxPerformanceDetails pd)
        {
            Int64 localJrID = pd.JrSxHeader.LocalJrID;
            await JrSxDB.DeleteJrSxTimesheetAsync(localJrID);
            await JrSxDB.DeleteJrSxSubAsync(localJrID);
            await JrSxDB.DeleteJrSxMaterialAsync(localJrID);
            await JrSxDB.DeleteJrSxEquipmentAsync(localJrID);
            await JrSxDB.DeleteJrSxMiscAsync(localJrID);
            // A report counts as started when a person is assigned, or for subcontractors when an
            // organization is assigned; an Open report then moves to InProcess, and other statuses
            // are left alone.
            Boolean wasInProcess = pd.JrSxHeader.PerformedByPxID > 0;
            if (App.AS.UserIsSubcontractor)
            {
                wasInProcess |= pd.JrSxHeader.PerformedByXoID > 0;
            }
            if (wasInProcess && pd.JrSxHeader.LocalStatusID == AppSettings._JrSxOpen)
            {
                pd.JrSxHeader.LocalStatusID = AppSettings._JrSxInProcess;
            }
            await JrSxDB.UpdateJrSxAsync(pd.JrSxHeader);
            await JrSxDB.UpdateJrSxServiceAsync(pd.JrSxSvc);
            await JrSxDB.InsertJrSxSubAsync(pd.SubItems);
            await JrSxDB.InsertJrSxMaterialAsync(pd.MaterialItems);
            await JrSxDB.InsertJrSxTimesheetAsync(pd.TimesheetItems);
            await JrSxDB.InsertJrSxEquipmentAsync(pd.EquipmentItems);
            await JrSxDB.InsertJrSxMiscAsync(pd.MiscItems);
        }

        /// <summary>
        /// Deletes all child rows and the service before the header, then removes the report from
        /// the cached list.
        /// </summary>
        public static async Task RemoveJrSxAsync(JrSx jrSx)
        {
            Int64 localJrID = jrSx.LocalJrID;
            await JrSxDB.DeleteJrSxTimesheetAsync(localJrID);
            await JrSxDB.DeleteJrSxSubAsync(localJrID);
            await JrSxDB.DeleteJrSxMaterialAsync(localJrID);
            await JrSxDB.DeleteJrSxEquipmentAsync(localJrID);
            await JrSxDB.DeleteJrSxMiscAsync(localJrID);
            await JrSxDB.DeleteJrSxServiceAsync(localJrID);
            await JrSxDB.DeleteJrSxAsync(localJrID);
            _gJrSxL.RemoveJrSxEntry(jrSx);
        }

        /// <summary>
        /// Clears all four resource selections first so no earlier choice survives; a subcontract
        /// operation then selects only the subcontract item, while other operations may select
        /// equipment, labor and misc together.
        /// </summary>
        public static void SetOperation(JrSxPerformanceDetails pd, JrSxOperation op)
        {
            SetEquipmentResource(pd, null);
            SetLaborResource(pd, null);
            SetSubResource(pd, null);
            SetMiscResource(pd, null);
            if (op != null)
            {
                if (op.SubCatalogItemID > 0)
                {
                    // When no item matches the catalog ID the setter receives null, and the header
                    // ID is reset to 0.
                    SetSubResource(pd, pd.SubItems.FirstOrDefault(e => e.CatalogItemID == op.SubCatalogItemID));
                    return;
                }
                if (op.EquipmentCatalogItemID > 0)
                {
                    SetEquipmentResource(pd, pd.EquipmentItems.FirstOrDefault(e => e.CatalogItemID == op.EquipmentCatalogItemID));
                }
                if (op.LaborCatalogItemID > 0)
                {
                    SetLaborResource(pd, pd.TimesheetItems.FirstOrDefault(e => e.CatalogItemID == op.LaborCatalogItemID));
                }
                if (op.MiscCatalogItemID > 0)
                {
                    SetMiscResource(pd, pd.MiscItems.FirstOrDefault(e => e.CatalogItemID == op.MiscCatalogItemID));
                }
            }
        }

        /// <summary>
        /// This and the next three setters keep a header catalog ID and the matching selected item
        /// together; SubmitAsync and Validate find items through the header ID, so passing null
        /// clears both to 0 and null.
        /// </summary>
        public static void SetSubResource(JrSxPerformanceDetails pd, JrSxSub jrSxSub)
        {
            if (jrSxSub == null)
            {
                pd.JrSxHeader.SubResourceCatalogItemID = 0;
            }
            else 
            {
                pd.JrSxHeader.SubResourceCatalogItemID = jrSxSub.CatalogItemID;
            }
            pd.JrSxSubcontract = jrSxSub;
        }

        public static void SetLaborResource(JrSxPerformanceDetails pd, JrSxTimesheet jrSxTimesheet)
        {
            if (jrSxTimesheet == null)
            {
                pd.JrSxHeader.LaborResourceCatalogItemID = 0;
            }
            else 
            {
                pd.JrSxHeader.LaborResourceCatalogItemID = jrSxTimesheet.CatalogItemID;
            }
            pd.JrSxTimesheet = jrSxTimesheet;
        }

        public static void SetEquipmentResource(JrSxPerformanceDetails pd, JrSxEquipment jrSxEquipment)
        {
            if (jrSxEquipment == null)
            {
                pd.JrSxHeader.EquipmentResourceCatalogItemID = 0;
            }
            else 
            {
                pd.JrSxHeader.EquipmentResourceCatalogItemID = jrSxEquipment.CatalogItemID;
            }
            pd.JrSxEquipment = jrSxEquipment;
        }

        public static void SetMiscResource(JrSxPerformanceDetails pd, JrSxMisc jrSxMisc)
        {
            if (jrSxMisc == null)
            {
                pd.JrSxHeader.MiscResourceCatalogItemID = 0;
            }
            else 
            {
                pd.JrSxHeader.MiscResourceCatalogItemID = jrSxMisc.CatalogItemID;
            }
            pd.JrSxMisc = jrSxMisc;
        }

        /// <summary>
        /// Sets the performer on the header and copies it to every timesheet; casual-labor crew
        /// members show their own name as the organization, and other types show a fixed company
        /// label.
        /// </summary>
        public static void SetServicePerformedBy(JrSxPerformanceDetails pd, Crewmember SelectedCrewmember)
        {
            if (SelectedCrewmember == null)
            {
                pd.JrSxHeader.PerformedByXoID = 0;
                pd.JrSxHeader.PerformedByXoTypeID = 0;
                pd.JrSxHeader.PerformedByXo = "";
                pd.JrSxHeader.PerformedBy = "";
                pd.JrSxHeader.PerformedByPxID = 0;
            }
            else 
            {
                pd.JrSxHeader.PerformedByXoID = SelectedCrewmember.CrewMemberXoID;
                pd.JrSxHeader.PerformedByXoTypeID = SelectedCrewmember.CrewMemberXoTypeID;
                if (SelectedCrewmember.CrewMemberXoTypeID == App.AS.CasualLaborXoTypeID)
                {
                    pd.JrSxHeader.PerformedByXo = SelectedCrewmember.CrewMember;
                }
                else
                {
                    pd.JrSxHeader.PerformedByXo = "Your Comapny";
                }
                pd.JrSxHeader.PerformedBy = SelectedCrewmember.CrewMember;
                pd.JrSxHeader.PerformedByPxID = SelectedCrewmember.CrewMemberPxID;
            }
            foreach (JrSxTimesheet timesheet in pd.TimesheetItems)
            {
                timesheet.PerformedByXoID = pd.JrSxHeader.PerformedByXoID;
                timesheet.PerformedByXoTypeID = pd.JrSxHeader.PerformedByXoTypeID;
                timesheet.PerformedByPxID = pd.JrSxHeader.PerformedByPxID;
                timesheet.PerformedBy = pd.JrSxHeader.PerformedBy;
                // Rates follow the resource class: labor-class timesheets take RateLabor, others
                // RateOperator, and clearing the crew member sets every rate to 0.
                if (SelectedCrewmember == null)
                {
                    timesheet.Rate = 0M;
                }
                else if (timesheet.ResourceClassID == App.AS.ResourceClassLabor)
                {
                    timesheet.Rate = SelectedCrewmember.RateLabor;
                }
                else
                {
                    timesheet.Rate = SelectedCrewmember.RateOperator;
                }
            }
        }

        /// <summary>
        /// Sets both start and end to the given value including its time of day; the time setters
        /// below then replace the time of day.
        /// </summary>
        public static void SetServicePerformedDate(JrSxPerformanceDetails pd, DateTime ServiceDate)
        {
            if (pd == null || pd.JrSxHeader == null)
            {
                return;
            }
            pd.JrSxHeader.StartDate = ServiceDate;
            pd.JrSxHeader.EndDate = ServiceDate;
        }

        /// <summary>
        /// Rounds to the nearest quarter hour and keeps the start date's calendar day; the rounded
        /// time is returned so the caller can show it.
        /// </summary>
        public static TimeSpan SetServicePerformedStartTime(JrSxPerformanceDetails pd, TimeSpan startTime)
        {
            if (pd == null || pd.JrSxHeader == null)
            {
                return startTime;
            }
            TimeSpan newStartTime = PerformTimeclockRounding15(startTime);
            pd.JrSxHeader.StartDate = pd.JrSxHeader.StartDate.Date + newStartTime;
            return newStartTime;
        }

        /// <summary>
        /// Returns the time-of-day part of the start.
        /// </summary>
        public static TimeSpan GetServicePerformedStartTime(JrSxPerformanceDetails pd)
        {
            return pd.JrSxHeader.StartDate - pd.JrSxHeader.StartDate.Date;
        }

        /// <summary>
        /// The stop time is placed on the start's calendar day and moved one day later when it is
        /// earlier than the start time, e.g. start 22:00 and stop 02:00 gives an end at 02:00 the
        /// next day; equal times stay on the same day.
        /// </summary>
        public static TimeSpan SetServicePerformedStopTime(JrSxPerformanceDetails pd, TimeSpan stopTime)
        {
            if (pd == null || pd.JrSxHeader == null)
            {
                return stopTime;
            }
            TimeSpan newStopTime = PerformTimeclockRounding15(stopTime);
            pd.JrSxHeader.EndDate = pd.JrSxHeader.StartDate.Date + newStopTime;
            if (pd.JrSxHeader.StartDate.TimeOfDay > newStopTime)
            {   
                pd.JrSxHeader.EndDate = pd.JrSxHeader.EndDate.Add(TimeSpan.FromHours(24));
            }
            return newStopTime;
        }

        /// <summary>
        /// Returns the time-of-day part of the end, without the day offset.
        /// </summary>
        public static TimeSpan GetServicePerformedStopTime(JrSxPerformanceDetails pd)
        {
            return pd.JrSxHeader.EndDate - pd.JrSxHeader.EndDate.Date;
        }

        /// <summary>
        /// Stores the caller's total duration as decimal hours, e.g. 2 h 30 min becomes 2.5, then
        /// copies it to every timesheet and to hour-based subcontract and equipment items.
        /// </summary>
        public static void SetServicePerformedOnsiteHours(JrSxPerformanceDetails pd, TimeSpan totalTime)
        {
            if (pd == null || pd.JrSxHeader == null)
            {
                return;
            }
            pd.JrSxHeader.OnsiteHours = (Decimal)totalTime.TotalHours;
            foreach (JrSxSub subItem in pd.SubItems)
            {
                if (subItem.IsUOMInHours)
                {
                    subItem.Qty = pd.JrSxHeader.OnsiteHours;
                    subItem.BillingQty = pd.JrSxHeader.OnsiteHours;
                }
            }
            foreach (JrSxTimesheet timesheet in pd.TimesheetItems)
            {
                timesheet.ManHrs = pd.JrSxHeader.OnsiteHours;
                timesheet.BillingQty = pd.JrSxHeader.OnsiteHours;
            }
            foreach (JrSxEquipment eqpt in pd.EquipmentItems)
            {
                if (eqpt.IsUOMInHours)
                {
                    eqpt.Qty = pd.JrSxHeader.OnsiteHours;
                }
            }
        }

        /// <summary>
        /// Sets the crew size and each subcontract item's CostMultiplier, which SubmitAsync
        /// multiplies by Qty for T&amp;M service-level billing.
        /// </summary>
        public static void SetSubcontractCrewSize(JrSxPerformanceDetails pd, int crewSize)
        {
            pd.SubcontractCrewSize = crewSize;
            if (pd?.SubItems?.Count > 0)
            {
                foreach (JrSxSub subItem in pd.SubItems)
                {
                    subItem.CostMultiplier = crewSize;
                }
            }
        }

        /// <summary>
        /// Applies one facility to every material item.
        /// </summary>
        public static void SetFacility(JrSxPerformanceDetails pd, int facilityID, string facility)
        {
            if (pd?.MaterialItems?.Count > 0)
            {
                foreach (JrSxMaterial item in pd.MaterialItems)
                {
                    item.IxFacilityID = facilityID;
                    item.IxFacility = facility;
                }
            }
        }
        /// <summary>
        /// Applies one quantity to every misc item; Validate requires it to be nonzero when misc is
        /// the only selected resource.
        /// </summary>
        public static void SetMiscQty(JrSxPerformanceDetails pd, Decimal qty)
        {
            if (pd?.MiscItems?.Count > 0)
            {
                foreach (JrSxMisc item in pd.MiscItems)
                {
                    item.Qty = qty;
                }
            }
        }


        /// <summary>
        /// Stores the explanation that Validate requires when the service's Other flag is 1.
        /// </summary>
        public static void SetExplanationNotes(JrSxPerformanceDetails pd, string explanation)
        {
            pd.JrSxHeader.Notes = explanation;
        }

        /// <summary>
        /// Rounds to the nearest quarter hour using only the hour and minute parts, dropping
        /// seconds: 9:07 becomes 9:00, 9:08 becomes 9:15, 9:38 becomes 9:45 and 9:53 becomes 10:00;
        /// 23:53 becomes 24:00, which lands on midnight of the next day when added to a date.
        /// </summary>
        private static TimeSpan PerformTimeclockRounding15(TimeSpan ts)
        {
            TimeSpan rounded = ts;
            // Hours converted to whole minutes form the base; the quarter offset is added per
            // branch.
            float minutesHours = ts.Hours * 60;
            if (ts.Minutes <= 7)
            {
                rounded = TimeSpan.FromMinutes(minutesHours);
            }
            else if (ts.Minutes <= 22)
            {
                rounded = TimeSpan.FromMinutes(minutesHours + 15);
            }
            else if (ts.Minutes <= 37)
            {
                rounded = TimeSpan.FromMinutes(minutesHours + 30);
            }
            else if (ts.Minutes <= 52)
            {
                rounded = TimeSpan.FromMinutes(minutesHours + 45);
            }
            else
            {
                rounded = TimeSpan.FromMinutes(minutesHours + 60);
            }
            return rounded;
        }

    }
}
