using System.Text.Json;

namespace PDFLight.Classes;

/// <summary>
/// Gespeicherte Unterschriften liegen verschlüsselt in einer Datei neben den Einstellungen.
/// </summary>
internal static class SignatureStore
{
  public const int Limit = 5;

  public static string FilePath
  {
    get { return Path.Combine(Path.GetDirectoryName(AppSettings.SettingsPath)!, "signatures.dat"); }
  }

  private static ReadResult Read(out List<Signature> signatures)
  {
    signatures = new List<Signature>();
    try
    {
      if (!File.Exists(FilePath))
        return ReadResult.Ok;
      byte[]? json = Unprotect(File.ReadAllBytes(FilePath));
      if (json == null)
        return ReadResult.Unreadable;
      signatures = JsonSerializer.Deserialize(json, SignatureJsonContext.Default.ListSignature) ?? new List<Signature>();
      return ReadResult.Ok;
    }
    catch (JsonException)
    {
      // A file that cannot be parsed any more (a future format, a damaged copy).
      return ReadResult.Unreadable;
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
      return ReadResult.Busy;
    }
  }

  /// <summary>
  /// Read side of the store. A file that cannot be read yields an empty list.
  /// </summary>
  public static List<Signature> Load()
  {
    Read(out List<Signature> signatures);
    return signatures;
  }

  /// <summary>
  /// A signature is added, replaced or deleted on the basis of exactly what is on file. A file
  /// that could really not be read is moved aside first, so nothing stored in it is overwritten.
  /// A file that is merely locked right now makes this fail instead.
  /// </summary>
  public static bool TryLoadForChange(out List<Signature> signatures)
  {
    ReadResult result = Read(out signatures);
    if (result != ReadResult.Unreadable)
      return result == ReadResult.Ok;
    try
    {
      File.Move(FilePath, Path.ChangeExtension(FilePath, ".unreadable.dat"), true);
      return true;
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
      return false;
    }
  }

  public static void Save(List<Signature> signatures)
  {
    Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
    if (signatures.Count == 0)
    {
      File.Delete(FilePath);
      return;
    }
    byte[] data = Protect(JsonSerializer.SerializeToUtf8Bytes(signatures, SignatureJsonContext.Default.ListSignature));
    string temp = FilePath + ".tmp";
    File.WriteAllBytes(temp, data);
    File.Move(temp, FilePath, true);
  }

  private static byte[] Protect(byte[] plain)
  {
    return DataProtection.Protect(plain, Entropy) ?? throw new IOException("Die Unterschriften konnten nicht verschlüsselt werden.");
  }

  private static byte[]? Unprotect(byte[] encrypted)
  {
    return DataProtection.Unprotect(encrypted, Entropy);
  }

  private static readonly byte[] Entropy = "PDFlight.Signatures"u8.ToArray();

  /// <summary>
  /// What came back from reading the store file.
  /// </summary>
  private enum ReadResult
  {
    Ok,
    /// <summary>A file in use by another process, a file that cannot be read right now.</summary>
    Busy,
    /// <summary>A file that can not be decrypted or parsed any more.</summary>
    Unreadable
  }
}
