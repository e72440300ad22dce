/*
 * Updates one firma_kart row from the request in a single UPDATE keyed by FirmaId and reports the
 * outcome as a FirmaKartDetayResult. The request is checked first. Then the statement is built,
 * every field is bound, the connection is opened and the statement is run. Any exception after the
 * check is caught, logged through Helpers.ToolHatalogInsert and returned as HataliIslem. Success
 * is true on every returned path, so callers tell a failure from State being false and from Kod.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

/// <summary>
/// Writes a firm's card details and consent flags to firma_kart; a consent flag left out of the
/// request keeps its stored value.
/// </summary>
public static class FirmaKartDetayRepository
{
    /// <summary>
    /// Shared by all three failure paths. It fills the status fields only, so FirmaId keeps its
    /// default of 0 on failure.
    /// </summary>
    private static void ErrSonuc(FirmaKartDetayResult result, string AKod, string AMesaj)
    {
        result.Success = true;
        result.State   = false;
        result.Kod     = AKod;
        result.Mesaj   = AMesaj;
    }

    public static FirmaKartDetayResult FirmaKartDetayKayit(FirmaKartDetayRequest request)
    {
        var result = new FirmaKartDetayResult();

        // A null request or a FirmaId of 0 or below ends here as EksikVeri, without touching the
        // database.
        if (request == null || request.FirmaId <= 0)
        {
            ErrSonuc(result, "EksikVeri", "Eksik Veri");
            return result;
        }

        try
        {
            // The thirteen card columns are overwritten with whatever the request carries, while
            // the three consent columns go through COALESCE.
            string ASQLCumle =
                  @"UPDATE firma_kart SET
                        FirmaAdi     = @FirmaAdi,
                        YetkiliAdi   = @YetkiliAdi,
                        Telefon1     = @Telefon1,
                        Telefon2     = @Telefon2,
                        EPosta       = @EPosta,
                        Web          = @Web,
                        Adres        = @Adres,
                        Ilce         = @Ilce,
                        Sehir        = @Sehir,
                        VergiDaire   = @VergiDaire,
                        VergiNo      = @VergiNo,
                        BayiKodu     = @BayiKodu,
                        BayiSatis    = @BayiSatis,
                        OnayCerez    = COALESCE(@OnayCerez,    OnayCerez),
                        OnayAcikRiza = COALESCE(@OnayAcikRiza, OnayAcikRiza),
                        OnayKVKK     = COALESCE(@OnayKVKK,     OnayKVKK)
                    WHERE FirmaId = @FirmaId";

            using var AConnect = Helpers.CreateConnectionStatic();
            using var ACommand = new MySqlCommand(ASQLCumle, AConnect);
            ACommand.Prm("@FirmaId", request.FirmaId);
            ACommand.Prm("@FirmaAdi", request.FirmaAdi);
            ACommand.Prm("@YetkiliAdi", request.YetkiliAdi);
            ACommand.Prm("@Telefon1", request.Telefon1);
            ACommand.Prm("@Telefon2", request.Telefon2);
            ACommand.Prm("@EPosta", request.EPosta);
            ACommand.Prm("@Web", request.Web);
            ACommand.Prm("@Adres", request.Adres);
            ACommand.Prm("@Ilce", request.Ilce);
            ACommand.Prm("@Sehir", request.Sehir);
            ACommand.Prm("@VergiDaire", request.VergiDaire);
            ACommand.Prm("@VergiNo", request.VergiNo);
            ACommand.Prm("@BayiKodu", request.BayiKodu);
            ACommand.Prm("@BayiSatis", request.BayiSatis);
            // Bound as object so that a missing flag goes as NULL and COALESCE keeps the stored one.
            ACommand.Prm("@OnayCerez", (object?)request.OnayCerez);
            ACommand.Prm("@OnayAcikRiza", (object?)request.OnayAcikRiza);
            ACommand.Prm("@OnayKVKK", (object?)request.OnayKVKK);
            // Opened only after all parameters are bound. Both the connection and the command are
            // disposed when the method leaves the try block, whether it succeeds or throws.
            AConnect.Open();

            // The affected count is the number of matched rows (the connector's default), so 0
            // means there is no such firm.
            if (ACommand.ExecuteNonQuery() == 0)
            {
                ErrSonuc(result, "FirmaKayitYok", "Firma Kaydı bulunamadı!");
                return result;
            }

            // Success path: the row matched, so the request's FirmaId is returned alongside
            // IslemTamam.
            result.Success = true;
            result.State   = true;
            result.Kod     = "IslemTamam";
            result.Mesaj   = "Firma Kart Bilgileri Kaydedildi.";
            result.FirmaId = request.FirmaId;
            return result;
        }
        catch (Exception ex)
        {
            // The exception text goes both to the log, tagged with the firma_kart table, and into
            // the returned message.
            Helpers.ToolHatalogInsert("", "firma_kart", "", ex.Message, "Firma Kart Detay Kayit");
            ErrSonuc(result, "HataliIslem", $"Firma Kart Detay Kayıt işlemi esnasında hata oluştu! HATA : {ex.Message}");
            return result;
        }
    }
}
