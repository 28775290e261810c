/*
 * Namespaces of the framework that the driver's files import without using a type of them, and
 * the console type one of them imports statically.
 */
namespace SOLNOTEC.Constants { }
namespace SOLNOTEC.SDK.Session { }
namespace SOLNOTEC.SDK.Object { }
namespace SOLNOTEC.SDK.Platform.Interfaces.UC { }

namespace SOLNOTEC
{
    public static class Console { }
}
