/*
 * Holds a replaceable delegate that supplies the client IP: the host installs it with SetProvider,
 * and Helpers.GetModemIP reads it through GetClientIp.
 */
using System;

namespace SistemKontrol.Core;

/// <summary>İstemci IP'sini sağlayan, dışarıdan set edilebilen kaynak.</summary>
public static class ClientIpProvider
{
    private static Func<string> _provider = static () => string.Empty;

    public static void SetProvider(Func<string>? provider)
    {
        _provider = provider ?? (static () => string.Empty);
    }

    public static string GetClientIp()
    {
        try { return _provider.Invoke() ?? string.Empty; }
        catch { return string.Empty; }
    }
}
