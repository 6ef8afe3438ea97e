using System.Diagnostics;

namespace LANLARIO.EInvoice;

/// <summary>
/// Environment of an isolated Java worker launch.
/// </summary>
internal static class JavaWorkerEnvironment
{
    /// <summary>
    /// Removes the variables through which the JVM picks up options from outside the launch, so
    /// only the client's own arguments reach the worker.
    /// </summary>
    public static void Configure(ProcessStartInfo info)
    {
        info.Environment.Remove("JAVA_TOOL_OPTIONS");
        info.Environment.Remove("JDK_JAVA_OPTIONS");
        info.Environment.Remove("_JAVA_OPTIONS");
    }
}
