namespace SistemKontrol.Core.Common;

/// <summary>
/// Null-güvenli trim.
/// </summary>
public static class StringTrim
{
    /// <summary>
    /// Never returns null; null input becomes an empty string.
    /// </summary>
    public static string Tr(string? s) => (s ?? string.Empty).Trim();
}
