/*
 * Billing modes with explicit numeric codes; 4 is skipped, so the codes are not contiguous.
 */
namespace GARRILIX.Models
{
    public enum BillingType
    {
        TM = 1,
        EventFlatRate = 2,
        PerPerformance = 3,
        AdditionalInch = 5,
        Seasonal = 6,
        TMSvcLevel = 7,
        NonBillable = 8
    }
}
