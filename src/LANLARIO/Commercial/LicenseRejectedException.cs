/*
 * Message-only exception that reports a refused license or an unusable provider response.
 */
namespace LANLARIO.Commercial;

public sealed class LicenseRejectedException : LicenseProviderException { public LicenseRejectedException(string message) : base(message) {} }
