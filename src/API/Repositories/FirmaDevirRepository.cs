/*
 * Decides the Devir status of a FirmaId/ProgramId pair from the SistemAktif and SatisDurum columns
 * of firma_detay. The two values map to a numeric Durum: 1 when Devir is allowed, -2 when
 * SistemAktif is 0, and -1 when SatisDurum is 1; any other combination leaves Durum at 0 and takes
 * the error path. A missing row or an exception returns an error result of the same shape, and
 * exceptions are also logged.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

public class FirmaDevirResult
{
    public bool   Success { get; set; }
    /// <summary>
    /// Stays 0 unless one of the three known cases matches.
    /// </summary>
    public int    Durum   { get; set; }
    public bool   State   { get; set; } = true;
    public string Kod     { get; set; } = "";
    public string Mesaj   { get; set; } = "";
}

public static class FirmaDevirRepository
{
    /// <summary>
    /// Same convention as in FirmaBayiRepository: Success true, State false, with Kod and Mesaj
    /// describing the failure.
    /// </summary>
    private static void ErrSonuc(FirmaDevirResult result, string AKod, string AMesaj)
    {
        result.Success = true;
        result.State   = false;
        result.Kod     = AKod;
        result.Mesaj   = AMesaj;
    }

    public static FirmaDevirResult FirmaDevirKontrol(FirmaDevirRequest request)
    {
        var result = new FirmaDevirResult();

        if (request == null)
        {
            ErrSonuc(result, "EksikVeri", "Eksik Veri");
            return result;
        }

        try
        {
            string ASQLCumle =
                     "SELECT SatisDurum, SistemAktif\r\n" +
                     "                               FROM firma_detay\r\n" +
                     "                               WHERE FirmaId = @FirmaId \r\n" +
                     "                               AND ProgramId = @ProgramId";

            using (MySqlConnection AConnect = Helpers.CreateConnectionStatic())
            using (MySqlCommand ACommand = new MySqlCommand(ASQLCumle, AConnect))
            {
                ACommand.Prm("@FirmaId", request.FirmaId);
                ACommand.Prm("@ProgramId", request.ProgramId);
                AConnect.Open();

                using (var ARdReader = ACommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                {
                    if (!ARdReader.HasRows)
                    {
                        ErrSonuc(result, "FirmaKayitYok", "Firma Kaydı bulunamadı!");
                        return result;
                    }

                    ARdReader.Read();

                    // A NULL SistemAktif reads as empty text and defaults to 1; a NULL SatisDurum
                    // defaults to 0.
                    int ASistemAktif = Helpers.SafeInt(ARdReader["SistemAktif"].ToString(), 1);
                    int ASatisDurum  = Helpers.SafeInt(ARdReader["SatisDurum"].ToString());

                    // Branch order decides overlaps: SistemAktif=0 with SatisDurum=2 gives -2,
                    // SistemAktif=1 with SatisDurum=1 gives -1, and SistemAktif=1 with
                    // SatisDurum=4 falls through to the error branch.
                    if (ASistemAktif == 1 && (ASatisDurum == 2 || ASatisDurum == 3))
                    {
                        result.Durum = 1;
                        result.Mesaj = "Devir Yapılabilir";
                    }
                    else if (ASistemAktif == 0)
                    {
                        result.Durum = -2;
                        result.Mesaj = "-PASİF- Firma Pasif moda alınmış";
                    }
                    else if (ASatisDurum == 1)
                    {
                        result.Durum = -1;
                        result.Mesaj = "-DEMO- Satınlama Gerçekleşmemiş";
                    }
                    else
                    {
                        // Durum stays 0 here, so the block below leaves the error values in State
                        // and Kod untouched.
                        ErrSonuc(result, "HataliIslem", "Beklenmeyen firma durumu: SistemAktif=" + ASistemAktif + ", SatisDurum=" + ASatisDurum);
                    }

                    // Success, State and the IslemTamam code are set only for the three known
                    // outcomes.
                    if (result.Durum != 0)
                    {
                        result.Success = true;
                        result.State   = true;
                        result.Kod     = "IslemTamam";
                    }
                    return result;
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.ToolHatalogInsert("", "firma_devir", "", ex.Message, "Firma Devir Kontrol");
            ErrSonuc(result, "HataliIslem", $"Firma Devir Kontrol işlemi esnasında hata oluştu! HATA : {ex.Message}");
            return result;
        }
    }
}
