/*
 * Static data-access helpers over MySQL: two connection factories built from configured connection
 * strings, a max-value lookup, a statement runner that reports only true or false, an error-log
 * writer built on that runner, the client IP lookup, and DBNull-tolerant converters used when
 * reading rows. The connection strings are read once, when the type is first touched, so a host
 * configuration passed to ConfigHelper.UseConfiguration must be registered before that. Each
 * method opens its own connection and disposes it before returning.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.Common;
using SistemKontrol.Core.Config;

namespace SistemKontrol.Core.API;
public class Helpers
{
    //Web.config (IIS) or appsettings.json / Generic Host fallback
    private static readonly string ConnectionString = ConfigHelper.GetConnectionString("Takip_ConnectionString");
    /// <summary>
    /// Only ExConnectionStatic uses this one; either field holds "" when no configuration source
    /// defines the name.
    /// </summary>
    private static readonly string ExConnectionString = ConfigHelper.GetConnectionString("Exx_ConnectionString");

    //Statık SqlConnection
    public static MySqlConnection CreateConnectionStatic() => new MySqlConnection(ConnectionString);
    //Statık Exx_ConnectionString
    public static MySqlConnection ExConnectionStatic() => new MySqlConnection(ExConnectionString);
    //Son ID alma...
    public static int GetLastId(string tableName, string fieldName)
    {
        int ALastId = 0;
        // Names are concatenated into the SQL text rather than bound as parameters, so anything
        // failing IsSafeIdentifier returns 0 without touching the database.
        if (!IsSafeIdentifier(tableName) || !IsSafeIdentifier(fieldName))
            return ALastId;

        // Descending order with LIMIT 1 yields the largest value in the column; an empty table
        // leaves 0.
        string ASql = " SELECT " + fieldName + " FROM   " + tableName
                    + " ORDER BY " + fieldName + " DESC  LIMIT 1";

        using (MySqlConnection AConnection = new MySqlConnection(ConnectionString))
        using (MySqlCommand ACommand = new MySqlCommand(ASql, AConnection))
        {
            AConnection.Open();
            using (MySqlDataReader ADataReader = ACommand.ExecuteReader(CommandBehavior.CloseConnection))
            {
                if (ADataReader.HasRows)
                {
                    // A NULL or non-numeric value also comes back as 0 through SafeInt; connection
                    // or query exceptions are not caught here and reach the caller.
                    if (ADataReader.Read())
                        ALastId = SafeInt(ADataReader[fieldName]);
                }
                return ALastId;
            }
        }
    }

    /// <summary>
    /// Allows letters, digits, underscore and dollar, with at most one dot for a schema-qualified
    /// name: "db.tbl" passes, while "a.b.c" or "tbl x" fails.
    /// </summary>
    private static bool IsSafeIdentifier(string name)
        => !string.IsNullOrEmpty(name)
           && Regex.IsMatch(name, @"^[A-Za-z0-9_$]+(\.[A-Za-z0-9_$]+)?$");

    //Statik SqlExecute
    public static bool SqlExecute(string sql, params MySqlParameter[]? parameters)
    {
        // false means an empty statement or any exception; the affected row count is discarded, so
        // an UPDATE that matches no rows still returns true.
        if (string.IsNullOrEmpty(sql)) return false;
        try
        {
            using MySqlConnection con = new MySqlConnection(ConnectionString);
            using MySqlCommand cmd = new MySqlCommand(sql, con);
            cmd.CommandType = CommandType.Text;
            if (parameters?.Length > 0)
                cmd.Parameters.AddRange(parameters);
            con.Open();
            cmd.ExecuteNonQuery();
            return true;
        }
        catch
        {
            return false;
        }
    }

    //Statik Hata Log
    public static void ToolHatalogInsert(string url, string tablo, string sorgu, string hata, string islem)
    {
        try
        {
            // SqlExecute already swallows its own failures, so a failed log write is silent; null
            // arguments are stored as empty strings.
            SqlExecute(
                "INSERT INTO tool_hatalog(url, tablo, sorgu, hata, islem) VALUES(@Url, @Tablo, @Sorgu, @Hata, @Islem)",
                new MySqlParameter("@Url", url ?? string.Empty),
                new MySqlParameter("@Tablo", tablo ?? string.Empty),
                new MySqlParameter("@Sorgu", sorgu ?? string.Empty),
                new MySqlParameter("@Hata", hata ?? string.Empty),
                new MySqlParameter("@Islem", islem ?? string.Empty));
        }
        catch { /* içi log ile uğraşmasın */ }
    }

    //Get IP Address
    /// <summary>
    /// Current client IP from <see cref="ClientIpProvider"/>. Port removed if present.
    /// </summary>
    public static string GetModemIP()
    {
        try
        {
            var raw = ClientIpProvider.GetClientIp();
            var canon = ModemIpClientResolver.ToCanonicalOrEmpty(raw);
            return canon.Length == 0 ? string.Empty : StringTrim.Tr(canon);
        }
        catch { return string.Empty; }
    }

    // Get Date and time 
    public static string GetNow()
    {
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm");
    }

    #region Güvenli Dönüşüm Metodları

    /// <summary>DBNull/null kontrolü ile güvenli string dönüşüm</summary>
    public static string SafeStr(object? value, string defaultVal = "")
    {
        if (value == null || value == DBNull.Value) return defaultVal ?? string.Empty;
        var s = value.ToString();
        return string.IsNullOrEmpty(s) ? defaultVal ?? string.Empty : s;
    }

    /// <summary>DBNull/null veya parse hatasında defaultVal döner.</summary>
    public static int SafeInt(object? value, int defaultVal = 0)
    {
        if (value == null || value == DBNull.Value) return defaultVal;
        // Parsing uses the current culture and accepts integer syntax only, so "12.5" falls back
        // to defaultVal.
        return int.TryParse(value.ToString(), out var v) ? v : defaultVal;
    }

    /// <summary>DBNull/null veya parse hatasında defaultVal döner.</summary>
    public static double SafeDouble(object? value, double defaultVal = 0)
    {
        if (value == null || value == DBNull.Value) return defaultVal;
        // A boxed double is returned as is; any other type goes through ToString and a
        // culture-dependent parse.
        if (value is double d) return d;
        return double.TryParse(value.ToString(), out var v) ? v : defaultVal;
    }

    #endregion

}
