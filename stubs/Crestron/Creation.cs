/*
 * Stand-in for the host SDK (Crestron Home): what the host hands a driver it creates. The host
 * gives the driver's instance id; the resources carry nothing the driver reads.
 */
namespace Crestron.DeviceDrivers.SDK
{
    public class DriverControllerCreationArgs
    {
        public string Id { get; set; } = string.Empty;
    }

    public class DriverImplementationResources
    {
    }
}
