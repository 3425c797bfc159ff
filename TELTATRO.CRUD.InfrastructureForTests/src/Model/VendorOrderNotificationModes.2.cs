/*
 * Holds three vendor-order notification settings: off, per vendor order, or per location.
 */
namespace TELTATRO.CRUD.InfrastructureForTests.Model;

public enum VendorOrderNotificationModes
{
    Off,
    ByVendorOrder,
    ByLocation
}
