/*
 * Overloads of one extension method, Prm, that add a named parameter to a MySqlCommand and
 * normalise the value on the way in. Strings are trimmed, DateTime values are sent as text
 * formatted with the invariant culture, and most nullable types map null to DBNull so the column
 * receives SQL NULL. The repositories call it with the same "@Name" placeholders that appear in
 * their SQL text.
 */
using System;
using System.Globalization;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.Common;

namespace SistemKontrol.Core.API;

/// <summary>
/// Projelerde standart MySQL parametre ekleme helper'ı.
/// Artık doğrudan <c>cmd.Parameters.AddWithValue(name, value)</c> yerine bu extension'lar kullanılmalı.
/// </summary>
public static class MySqlParameters
{
    // ---- string ----
    public static void Prm(this MySqlCommand cmd, string name, string? value)
        => cmd.Parameters.AddWithValue(name, StringTrim.Tr(value));

    // ---- int ----
    public static void Prm(this MySqlCommand cmd, string name, int value)
        => cmd.Parameters.AddWithValue(name, value);

    /// <summary>
    /// Unlike the other nullable overloads, a null int is stored as 0, not as NULL.
    /// </summary>
    public static void Prm(this MySqlCommand cmd, string name, int? value)
        => cmd.Parameters.AddWithValue(name, value ?? 0);

    // ---- long ----
    public static void Prm(this MySqlCommand cmd, string name, long value)
        => cmd.Parameters.AddWithValue(name, value);

    /// <summary>
    /// Null becomes DBNull so MySQL stores NULL; the same pattern repeats for short, byte, double,
    /// float and decimal below.
    /// </summary>
    public static void Prm(this MySqlCommand cmd, string name, long? value)
        => cmd.Parameters.AddWithValue(name, value.HasValue ? value.Value : DBNull.Value);

    // ---- short ----
    public static void Prm(this MySqlCommand cmd, string name, short value)
        => cmd.Parameters.AddWithValue(name, value);

    public static void Prm(this MySqlCommand cmd, string name, short? value)
        => cmd.Parameters.AddWithValue(name, value.HasValue ? value.Value : DBNull.Value);

    // ---- byte ----
    public static void Prm(this MySqlCommand cmd, string name, byte value)
        => cmd.Parameters.AddWithValue(name, value);

    public static void Prm(this MySqlCommand cmd, string name, byte? value)
        => cmd.Parameters.AddWithValue(name, value.HasValue ? value.Value : DBNull.Value);

    // ---- double ----
    public static void Prm(this MySqlCommand cmd, string name, double value)
        => cmd.Parameters.AddWithValue(name, value);

    public static void Prm(this MySqlCommand cmd, string name, double? value)
        => cmd.Parameters.AddWithValue(name, value.HasValue ? value.Value : DBNull.Value);

    // ---- float ----
    public static void Prm(this MySqlCommand cmd, string name, float value)
        => cmd.Parameters.AddWithValue(name, value);

    public static void Prm(this MySqlCommand cmd, string name, float? value)
        => cmd.Parameters.AddWithValue(name, value.HasValue ? value.Value : DBNull.Value);

    // ---- decimal ----
    public static void Prm(this MySqlCommand cmd, string name, decimal value)
        => cmd.Parameters.AddWithValue(name, value);

    public static void Prm(this MySqlCommand cmd, string name, decimal? value)
        => cmd.Parameters.AddWithValue(name, value.HasValue ? value.Value : DBNull.Value);

    // ---- bool ----
    public static void Prm(this MySqlCommand cmd, string name, bool value)
        => cmd.Parameters.AddWithValue(name, value);

    // ---- DateTime ----
    /// <param name="saatEkle">true ise saat dahil (yyyy-MM-dd HH:mm:ss)</param>
    public static void Prm(this MySqlCommand cmd, string name, DateTime value, bool saatEkle = true)
    {
        // When saatEkle is false the time is dropped, so a value at 14:30 is sent in yyyy-MM-dd
        // form only.
        var format = saatEkle ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd";
        // InvariantCulture keeps the digits and separators fixed regardless of regional settings;
        // the value travels as a string, and MySQL does the conversion.
        cmd.Parameters.AddWithValue(name, value.ToString(format, CultureInfo.InvariantCulture));
    }

    /// <param name="saatEkle">true ise saat dahil (yyyy-MM-dd HH:mm:ss)</param>
    public static void Prm(this MySqlCommand cmd, string name, DateTime? value, bool saatEkle = true)
    {
        // Checked first so that a null never reaches the formatter.
        if (!value.HasValue) { cmd.Parameters.AddWithValue(name, DBNull.Value); return; }
        var format = saatEkle ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd";
        cmd.Parameters.AddWithValue(name, value.Value.ToString(format, CultureInfo.InvariantCulture));
    }

    /// <summary>Özel format kullan (örn. istisnai durumlar)</summary>
    public static void Prm(this MySqlCommand cmd, string name, DateTime? value, string dateFormat)
    {
        // Any standard or custom format string is accepted; a format that MySQL cannot read as a
        // date is not detected here.
        if (value.HasValue)
            cmd.Parameters.AddWithValue(name, value.Value.ToString(dateFormat, CultureInfo.InvariantCulture));
        else
            cmd.Parameters.AddWithValue(name, DBNull.Value);
    }

    // ---- object (dinamik tip) ----
    public static void Prm(this MySqlCommand cmd, string name, object? value)
        => cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
}
