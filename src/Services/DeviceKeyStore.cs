/*
 * Keeps a persistent P-256 signing key for this device in the per-user software key storage
 * provider under a fixed name. It also stores the server-assigned device ID in a JSON file in the
 * app data directory. The public key is exported as PEM, and SignPayload signs request
 * descriptions with the same key. Both paths create the key on first use.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace EvroVan.Services;

public sealed class DeviceKeyStore
{
    private const string KeyName = "EvroVan.DeviceSigningKey";
    private readonly string statePath;

    public DeviceKeyStore(string appDataDirectory)
    {
        Directory.CreateDirectory(appDataDirectory);
        statePath = Path.Combine(appDataDirectory, "device.json");
    }

    public string DeviceName => Environment.MachineName;
    public string Platform => $"windows-{Environment.OSVersion.Version}";

    /// <summary>
    /// Also creates the key if it does not exist yet, so the first call can generate it.
    /// </summary>
    public string EnsurePublicKeyPem()
    {
        using var key = OpenOrCreateKey();
        using var signingKey = new ECDsaCng(key);
        return signingKey.ExportSubjectPublicKeyInfoPem();
    }

    /// <summary>
    /// Returns null when the file is missing, unreadable or malformed.
    /// </summary>
    public string? LoadDeviceId()
    {
        if (!File.Exists(statePath))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<DeviceState>(File.ReadAllText(statePath))?.DeviceId;
        }
        catch
        {
            return null;
        }
    }

    public void SaveDeviceId(string deviceId)
    {
        File.WriteAllText(statePath, JsonSerializer.Serialize(new DeviceState(deviceId), new JsonSerializerOptions { WriteIndented = true }));
    }

    public string SignPayload(string timestamp, string method, string path, string bodyHash)
    {
        // Timestamp, uppercased method, path and body hash are joined with newlines. Any change to
        // this layout or its order changes every signature produced.
        var payload = $"{timestamp}\n{method.ToUpperInvariant()}\n{path}\n{bodyHash}";
        using var key = OpenOrCreateKey();
        using var signingKey = new ECDsaCng(key);
        // The signature is DER-encoded over the SHA-256 hash of the UTF-8 payload and returned as
        // Base64.
        var signature = signingKey.SignData(Encoding.UTF8.GetBytes(payload), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
        return Convert.ToBase64String(signature);
    }

    private static CngKey OpenOrCreateKey()
    {
        if (CngKey.Exists(KeyName, CngProvider.MicrosoftSoftwareKeyStorageProvider))
        {
            return CngKey.Open(KeyName, CngProvider.MicrosoftSoftwareKeyStorageProvider);
        }

        var parameters = new CngKeyCreationParameters
        {
            Provider = CngProvider.MicrosoftSoftwareKeyStorageProvider,
            KeyCreationOptions = CngKeyCreationOptions.OverwriteExistingKey,
            KeyUsage = CngKeyUsages.Signing,
        };
        return CngKey.Create(CngAlgorithm.ECDsaP256, KeyName, parameters);
    }

    private sealed record DeviceState(string DeviceId);
}
