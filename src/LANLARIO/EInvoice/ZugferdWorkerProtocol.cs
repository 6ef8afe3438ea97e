namespace LANLARIO.EInvoice;

/// <summary>
/// Line prefixes of the Java worker's protocol. The client opens with the ready line, answers the
/// worker's permit request with the permit line, then sends the request. The result and error
/// prefixes start the answer's JSON text, so the whole line is deserialized.
/// </summary>
internal static class ZugferdWorkerProtocol
{
    public const string ReadyPrefix = "READY ";
    public const string PermitPrefix = "PERMIT ";
    public const string PermitEnd = " END";
    public const string ResultPrefix = "{\"ok\":true";
    public const string ErrorPrefix = "{\"ok\":false";
}
