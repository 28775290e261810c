/*
 * Stand-in for the host SDK (Crestron Home): namespaces the driver imports of which it uses no type; an
 * empty namespace is not seen across assemblies, so each holds an internal marker.
 */
namespace Crestron.DeviceDrivers.EntityModel { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.EntityModel.Exceptions { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.EntityModel.Attributes { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.EntityModel.Attributes.DeviceDrivers { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.Attributes { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.DeviceApis { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.Modules { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.Extensions { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Attributes { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Lighting { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Shades { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Core { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Customization { internal static class Namespace { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.GenericContainer { internal static class Namespace { } }
namespace SimplSharpHelperInterface { internal static class Namespace { } }
