/*
 * Reduces a provider-supplied client address to a bare IP string or "", trying endpoint parsing,
 * then plain address parsing, and finally a manual IPv4:port split.
 */
using System;
using System.Globalization;
using System.Net;

namespace SistemKontrol.Core.Common;

/// <summary>
/// İstemci adresini (port ekli olabilir) sade IP biçimine indirger.
/// </summary>
public static class ModemIpClientResolver
{
    /// <summary>
    /// Port'lu IPv4 temizlenir. Boş veya "unknown" ise boş döner.
    /// </summary>
    public static string ToCanonicalOrEmpty(string? rawFromProvider)
    {
        var s = StringTrim.Tr(rawFromProvider);
        if (s.Length == 0)
            return string.Empty;
        if (s.Equals("unknown", StringComparison.OrdinalIgnoreCase))
            return string.Empty;
        if (IPEndPoint.TryParse(s, out var ep))
            return StringTrim.Tr(ep.Address.ToString());
        if (IPAddress.TryParse(s, out var ip))
            return StringTrim.Tr(ip.ToString());
        // IPv4:port biçimi
        var colon = s.LastIndexOf(':');
        // This fallback needs exactly one colon and a dot, so IPv6 text never reaches it; the port
        // must be digits only and lie between 1 and 65535.
        if (colon > 0 && s.IndexOf(':') == colon && s.Contains('.', StringComparison.Ordinal))
        {
            var hostPart = s.Substring(0, colon);
            var portPart = s[(colon + 1)..];
            if (int.TryParse(portPart, NumberStyles.None, CultureInfo.InvariantCulture, out var p)
                && p is > 0 and <= 65535
                && IPAddress.TryParse(hostPart, out var ipv4))
                return StringTrim.Tr(ipv4.ToString());
        }
        return string.Empty;
    }
}
