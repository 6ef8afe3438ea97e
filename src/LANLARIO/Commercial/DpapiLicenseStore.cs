/*
 * Keeps one license session in a single file on Windows, encrypting its JSON form with the current
 * user's data protection key plus a fixed entropy value. Loading returns null when the file is
 * absent, rejects files over 64 KiB, then decrypts, deserializes into a LicenseRecord, checks
 * lengths and enum values, and converts the record to a session. Saving writes to a uniquely named
 * temporary file beside the target and then moves it over the target. Both paths zero their
 * plaintext buffers afterward.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;
using LicenseRecords;

namespace LANLARIO.Commercial;

[SupportedOSPlatform("windows")]
public sealed class DpapiLicenseStore : ILicenseStore
{
	/// <summary>
	/// Passed to both Protect and Unprotect, so changing it makes previously saved files fail to
	/// decrypt, and LoadAsync then reports InvalidDataException.
	/// </summary>
	private static readonly byte[] entropy = "LANLARIO-License-v1"u8.ToArray();

	private readonly string filePath;

	public DpapiLicenseStore(string path)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			throw new ArgumentException(ResourceStrings.CD(), ResourceStrings.aH());
		}
		// Resolved once here, so later calls keep using this absolute path even if the current
		// directory changes.
		filePath = Path.GetFullPath(path);
	}

	public async Task<LicenseSession?> LoadAsync(CancellationToken cancellationToken = default(CancellationToken))
	{
		if (!File.Exists(filePath))
		{
			return null;
		}
		// The size is checked before reading, so a file larger than 65536 bytes is never loaded
		// into memory.
		if (new FileInfo(filePath).Length > 65536)
		{
			throw new InvalidDataException(ResourceStrings.cv());
		}
		byte[] protectedBytes = await File.ReadAllBytesAsync(filePath, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		byte[] jsonBytes = null;
		try
		{
			jsonBytes = ProtectedData.Unprotect(protectedBytes, entropy, DataProtectionScope.CurrentUser);
			LicenseRecord licenseRecord = JsonSerializer.Deserialize<LicenseRecord>(jsonBytes, LicenseJsonContext2.Default.LicenseInfo) ?? throw new InvalidDataException(ResourceStrings.cW());
			// Each string must be non-blank and at most 512 characters, Features must be non-null
			// with at most 32 entries, and every enum must be a defined value, so an out-of-range
			// number in the JSON, such as State 99, is rejected.
			if (string.IsNullOrWhiteSpace(licenseRecord.LicenseKey) || licenseRecord.LicenseKey.Length > 512 || string.IsNullOrWhiteSpace(licenseRecord.InstanceId) || licenseRecord.InstanceId.Length > 512 || !Enum.IsDefined(licenseRecord.Edition) || !Enum.IsDefined(licenseRecord.Type) || !Enum.IsDefined(licenseRecord.State) || !Enum.IsDefined(licenseRecord.BillingInterval) || licenseRecord.Features == null || licenseRecord.Features.Length > 32 || licenseRecord.Features.Any((ProductFeature feature) => !Enum.IsDefined(feature)))
			{
				throw new InvalidDataException(ResourceStrings.cW());
			}
			return licenseRecord.ToSession();
		}
		catch (CryptographicException innerException)
		{
			// A CryptographicException from Unprotect, for example on a file protected under
			// another Windows user, is rewrapped as InvalidDataException.
			throw new InvalidDataException(ResourceStrings.cw(), innerException);
		}
		finally
		{
			if (jsonBytes != null)
			{
				// Clears the decrypted JSON, which contains the license key, whether validation
				// succeeded or threw.
				CryptographicOperations.ZeroMemory(jsonBytes);
			}
		}
	}

	public async Task SaveAsync(LicenseSession session, CancellationToken cancellationToken = default(CancellationToken))
	{
		ArgumentNullException.ThrowIfNull(session, ResourceStrings.cX());
		Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? throw new InvalidOperationException(ResourceStrings.cx()));
		byte[] jsonUtf = JsonSerializer.SerializeToUtf8Bytes(LicenseRecord.FromSession(session), LicenseJsonContext2.Default.LicenseInfo);
		byte[] encrypted = null;
		try
		{
			encrypted = ProtectedData.Protect(jsonUtf, entropy, DataProtectionScope.CurrentUser);
			// A fresh GUID per save keeps concurrent saves from writing to the same temporary
			// file.
			string tempPath = filePath + ResourceStrings.Ct() + Guid.NewGuid().ToString(ResourceStrings.CU()) + ResourceStrings.Cu();
			try
			{
				await File.WriteAllBytesAsync(tempPath, encrypted, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
				// Replacing the target only after the full write means a cancelled or failed write
				// leaves the previous file intact.
				File.Move(tempPath, filePath, overwrite: true);
			}
			finally
			{
				// Removes the temporary file when the write or move failed; after a successful
				// move it is gone and this does nothing.
				TryDeleteFile(tempPath);
				CryptographicOperations.ZeroMemory(encrypted);
			}
			encrypted = null;
		}
		finally
		{
			// Zeroes the serialized plaintext even when Protect throws.
			CryptographicOperations.ZeroMemory(jsonUtf);
		}
	}

	public Task ClearAsync(CancellationToken cancellationToken = default(CancellationToken))
	{
		cancellationToken.ThrowIfCancellationRequested();
		File.Delete(filePath);
		return Task.CompletedTask;
	}

	private static void TryDeleteFile(string path)
	{
		try
		{
			// Errors are swallowed so that cleanup cannot replace the exception from the write or
			// move.
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}
}
