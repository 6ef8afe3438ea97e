/*
 * Forwards every call to RuntimeSealVerifier. The installed-runtime check is given this assembly,
 * and strict and quiet default to false unless the caller sets them.
 */
using SealVerifier = LANLARIO.Commercial.RuntimeSealVerifier;

namespace App.Updates;

internal static class RuntimeSealGuard
{
    internal static void VerifyInstalledRuntime(bool strict = false) => SealVerifier.VerifyInstalledRuntime(typeof(RuntimeSealGuard).Assembly, strict);

    internal static IDisposable BeginVerification(string name, Stream content, bool strict = false, bool quiet = false) =>
        SealVerifier.Verify(name, content, strict, quiet);

    internal static bool IsValidCode(string value) => SealVerifier.IsCode(value);
}
