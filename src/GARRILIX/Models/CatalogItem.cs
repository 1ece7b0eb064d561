/*
 * Two enums: catalog item categories numbered from 1, and payment kinds numbered from 0.
 */
namespace GARRILIX.Models
{
    public enum CatalogItemCategoryEnum
    {
        Material = 1,
        Labor = 2,
        Equipment = 3,
        Rental = 4,
        Sub = 5,
        MiscFee = 6,
        Operation = 7
    }

    public enum PaymentType
    {
        TMPayment = 0,
        ServicePerformancePayment = 1
    }

}
