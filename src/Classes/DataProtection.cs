using System.Security.Cryptography;

namespace PDFLight.Classes;

/// <summary>Encryption for the current user (DPAPI on Windows; Mono keeps its own key under ~/.config/.mono).</summary>
internal static class DataProtection
{
    /// <summary>The data encrypted for the current user, or null where that fails.</summary>
    public static byte[]? Protect(byte[] data, byte[] entropy)
        => Try(() => ProtectedData.Protect(data, entropy, DataProtectionScope.CurrentUser));

    /// <summary>The decrypted data, or null where it cannot be decrypted (another user, other entropy, damaged).</summary>
    public static byte[]? Unprotect(byte[] data, byte[] entropy)
        => Try(() => ProtectedData.Unprotect(data, entropy, DataProtectionScope.CurrentUser));

    private static byte[]? Try(Func<byte[]> action)
    {
        try { return action(); }
        catch (Exception ex) when (ex is CryptographicException or IOException or UnauthorizedAccessException or PlatformNotSupportedException) { return null; }
    }
}
