/*
 * Looks up one bayi_kart row by BayiKodu and copies its columns into a flat FirmaBayiResult. Every
 * outcome uses that one type: callers read State and Kod to tell a found record from a missing one
 * or an exception, because Success is true on every return path. Exceptions are written to
 * tool_hatalog and returned as an error result instead of being thrown.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

public class FirmaBayiResult
{
    public bool   Success  { get; set; }
    public bool   State    { get; set; } = true;
    public string Kod      { get; set; } = "";
    public string Mesaj    { get; set; } = "";
    public int     BayiId    { get; set; }
    public string  BayiKodu  { get; set; } = "";
    public string  BayiAdi   { get; set; } = "";
    public string  Yetkili   { get; set; } = "";
    public string  Telefon   { get; set; } = "";
    public string  Sehir     { get; set; } = "";
}

public sealed class FirmaBayiRepository
{
    /// <summary>
    /// Success stays true, State becomes false, and Kod carries a short code such as
    /// "FirmaKayitYok" that callers can branch on.
    /// </summary>
    private static void ErrSonuc(FirmaBayiResult result, string AKod, string AMesaj)
    {
        result.Success = true;
        result.State   = false;
        result.Kod     = AKod;
        result.Mesaj   = AMesaj;
    }

    public static FirmaBayiResult FirmaBayiKart(FirmaBayiRequest request)
    {
        var result = new FirmaBayiResult();

        if (request == null)
        {
            ErrSonuc(result, "EksikVeri", "Eksik Veri");
            return result;
        }

        try
        {
            string ASQLCumle =
                  "SELECT BayiId, BayiKodu, BayiAdi,  \r\n" +
                  "                                    Yetkili, Telefon, Sehir\r\n" +
                  "                               FROM bayi_kart\r\n" +
                  "                               WHERE BayiKodu = @BayiKodu";

            using var AConnect = Helpers.CreateConnectionStatic();
            using var ACommand = new MySqlCommand(ASQLCumle, AConnect);
            // Only BayiKodu filters the query; the request's FirmaId is not used here.
            ACommand.Prm("@BayiKodu", request.BayiKodu);
            AConnect.Open();

            using var ARdReader = ACommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

            if (!ARdReader.HasRows)
            {
                ErrSonuc(result, "FirmaKayitYok", "Bayi Kaydı bulunamadı!");
                return result;
            }

            // Only the first row is read, so further rows with the same BayiKodu are ignored.
            ARdReader.Read();

            result.Success   = true;
            result.State     = true;
            result.Kod       = "IslemTamam";
            result.Mesaj     = "Bayi Bilgileri Okundu.";
            // A NULL column becomes "" through DBNull.ToString, which SafeInt then maps to 0 and
            // SafeStr to "".
            result.BayiId      = Helpers.SafeInt(ARdReader["BayiId"].ToString());
            result.BayiKodu    = Helpers.SafeStr(ARdReader["BayiKodu"].ToString());
            result.BayiAdi     = Helpers.SafeStr(ARdReader["BayiAdi"].ToString());
            result.Yetkili     = Helpers.SafeStr(ARdReader["Yetkili"].ToString());
            result.Telefon     = Helpers.SafeStr(ARdReader["Telefon"].ToString());
            result.Sehir       = Helpers.SafeStr(ARdReader["Sehir"].ToString());
            return result;
        }
        catch (Exception ex)
        {
            // The exception message goes to tool_hatalog here and is also returned inside Mesaj.
            Helpers.ToolHatalogInsert("", "Bayi Kart", "", ex.Message, "Bayi Kart Getir");
            ErrSonuc(result, "HataliIslem", $"Bayi Kart Okuma işlemi esnasında hata oluştu! HATA : {ex.Message}");
            return result;
        }
    }
}
