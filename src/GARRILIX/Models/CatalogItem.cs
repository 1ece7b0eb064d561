namespace GARRILIX.Models
{
    public enum CatalogCategory
    {
        Material = 1,
        Labor = 2,
        Equipment = 3,
        Rental = 4,
        Sub = 5,
        MiscFee = 6
    }

    public enum PaymentType
    {
        TMPayment = 0,
        ServicePerformancePayment = 1
    }

}
