/*
 * Stores a firm's suggestion in firma_oneri after checking three things: the request exists,
 * FirmaId is positive and MesajIcerik has non-blank text. The row is written with SatisDurum 1,
 * the current time and an empty MesajYanit. The id of the inserted row is then read back into
 * OneriId. Validation and database failures both return State false with a Kod, since ErrSonuc
 * leaves Success true.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

/// <summary>Firma_OneriKayit sonucu.</summary>
public sealed class FirmaOneriKayitResult
{
    public bool Success { get; set; }
    /// <summary>
    /// State starts true and only ErrSonuc sets it false. Success starts false until one of the
    /// paths sets it.
    /// </summary>
    public bool State { get; set; } = true;
    public string Kod { get; set; } = "";
    public string Mesaj { get; set; } = "";
    public int FirmaId { get; set; }
    public int OneriId { get; set; }
}

/// <summary>Firma_OneriKayit.</summary>
public static class FirmaOneriKayitRepository
{
    private static void ErrSonuc(FirmaOneriKayitResult result, string aKod, string aMesaj)
    {
        result.Success = true;
        result.State = false;
        result.Kod = aKod;
        result.Mesaj = aMesaj;
    }

    public static FirmaOneriKayitResult FirmaOneriKaydet(FirmaOneriKayitRequest request)
    {
        var result = new FirmaOneriKayitResult();
        if (request == null)
        {
            ErrSonuc(result, "EksikVeri", "Eksik Veri");
            return result;
        }

        // Zero or negative ids are refused; for example, FirmaId 0 returns EksikVeri with "FirmaId
        // zorunludur.".
        if (request.FirmaId <= 0)
        {
            ErrSonuc(result, "EksikVeri", "FirmaId zorunludur.");
            return result;
        }

        // Null, empty or whitespace-only text such as "   " is refused before any connection is
        // made.
        if (string.IsNullOrWhiteSpace(request.MesajIcerik))
        {
            ErrSonuc(result, "EksikVeri", "MesajIcerik zorunludur.");
            return result;
        }

        try
        {
            using (var conn = Helpers.CreateConnectionStatic())
            using (var cmd = new MySqlCommand(@"INSERT INTO firma_oneri (
                    FirmaId, PcId, ProgramId, VersiyonNo, SatisDurum, MesajTarih, MesajIcerik, MesajYanit)
                VALUES (
                    @FirmaId, @PcId, @ProgramId, @VersiyonNo, @SatisDurum, @MesajTarih, @MesajIcerik, @MesajYanit)", conn))
            {
                MySqlParameters.Prm(cmd, "@FirmaId", request.FirmaId);
                MySqlParameters.Prm(cmd, "@PcId", request.PcId);
                MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                MySqlParameters.Prm(cmd, "@VersiyonNo", request.VersiyonNo);
                MySqlParameters.Prm(cmd, "@SatisDurum", 1);
                MySqlParameters.Prm(cmd, "@MesajTarih", Helpers.GetNow());
                // The content is trimmed before storing, so " öneri " is saved as "öneri". The
                // blank check above guarantees Trim is never called on null.
                MySqlParameters.Prm(cmd, "@MesajIcerik", request.MesajIcerik.Trim());
                MySqlParameters.Prm(cmd, "@MesajYanit", "");

                conn.Open();
                cmd.ExecuteNonQuery();

                result.Success = true;
                result.State = true;
                result.Kod = "IslemTamam";
                result.Mesaj = "Öneri kaydedildi.";
                result.FirmaId = request.FirmaId;
                // OneriId comes from a separate GetLastId call after the insert, not from the
                // insert command itself.
                result.OneriId = Helpers.GetLastId("firma_oneri", "OneriId");
            }
        }
        catch (Exception ex)
        {
            // The log entry records the insert statement text alongside the exception message.
            Helpers.ToolHatalogInsert(
                "FirmaOneriKayitRepository",
                "firma_oneri",
                "INSERT INTO firma_oneri (\n                    FirmaId, PcId, ProgramId, VersiyonNo, SatisDurum, MesajTarih, MesajIcerik, MesajYanit)\n                VALUES (\n                    @FirmaId, @PcId, @ProgramId, @VersiyonNo, @SatisDurum, @MesajTarih, @MesajIcerik, @MesajYanit)",
                ex.Message,
                "FirmaOneriKaydet");
            ErrSonuc(result, "HataliIslem", "Öneri kaydı sırasında hata oluştu! HATA : " + ex.Message);
        }

        return result;
    }
}
