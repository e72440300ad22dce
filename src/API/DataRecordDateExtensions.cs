using System;
using System.Data;
using System.Globalization;

namespace SistemKontrol.Core.API;
public static class DataRecordDateExtensions
{
    /// <summary>
    /// Nullable DateTime alan — DBNull kontrolü + InvariantCulture parse.
    /// Kullanım: XX_DATE = dr.GetDateTimeOrNull("date");
    /// </summary>
    public static DateTime? GetDateTimeOrNull(this IDataRecord r, string name)
    {
        // Throws if the record has no column with this name.
        var v = r[name];
        if (v == null || v == DBNull.Value) return null;
        if (v is DateTime dt) return dt;
        // Unparseable text yields null instead of throwing.
        return DateTime.TryParse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : null;
    }
}
