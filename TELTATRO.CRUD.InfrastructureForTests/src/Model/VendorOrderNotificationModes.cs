/*
 * Three notification modes; Off is 0, so it is also the enum's default value.
 */
namespace TELTATRO.CRUD.InfrastructureForTests.Model;

public enum VendorOrderNotificationModes
{
    Off = 0,
    ByVendorOrder = 1,
    ByLocation = 2
}
