// Stand-in for Microsoft.VisualBasic.dll, absent from Debian's Mono: only the types the service names.
// Built as an assembly named Microsoft.VisualBasic, it lands beside the exe and is loaded in the framework's place.
namespace Microsoft.VisualBasic.ApplicationServices {
    /// <summary>
    /// Empty here, unlike the real class, which exposes CommandLineArgs.
    /// </summary>
    public class ConsoleApplicationBase {
    }
}

namespace Microsoft.VisualBasic.Devices {
    public class Computer {
    }
}

namespace Microsoft.VisualBasic.CompilerServices {
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class DesignerGeneratedAttribute : System.Attribute {
    }
}
