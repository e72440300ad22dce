/*
 * Registers a new firm with two inserts inside one transaction. The first is a firma_kart row
 * whose FirmaAdi is the request's PcAdi. The second is a firma_detay row that points at the new id
 * and carries the request's ProgramId and VersiyonNo. The id generated by the first insert feeds
 * the second and is returned in FirmaKartOzetResult.FirmaId. Any exception is logged and returned
 * as HataliIslem with State false.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

/// <summary>Firma_Kart_Ozet_Kayit sonucu.</summary>
public class FirmaKartOzetResult
{
    public bool   Success  { get; set; }
    public bool   State    { get; set; } = true;
    public string Kod      { get; set; } = "";
    public string Mesaj    { get; set; } = "";
    public int    FirmaId  { get; set; }
}

/// <summary>
/// Creates a new firm from a program's first start: a firma_kart row named after the computer and a
/// firma_detay row for the program, the rest taken from the table defaults.
/// </summary>
public static class FirmaKartOzetRepository
{
    private static void ErrSonuc(FirmaKartOzetResult result, string AKod, string AMesaj)
    {
        result.Success = true;
        result.State   = false;
        result.Kod     = AKod;
        result.Mesaj   = AMesaj;
    }

    public static FirmaKartOzetResult FirmaKartOzetKayit(FirmaKartOzetRequest request)
    {
        var result = new FirmaKartOzetResult();

        // Only a null request is refused here; empty PcAdi, ProgramId or VersiyonNo values pass
        // through to the inserts.
        if (request == null)
        {
            ErrSonuc(result, "EksikVeri", "Eksik Veri");
            return result;
        }

        try
        {
            using var AConnect = Helpers.CreateConnectionStatic();
            AConnect.Open();
            // If either insert throws, Commit is never reached and the disposed transaction rolls
            // back. No firma_kart row is then left without its firma_detay row.
            using var ATrans = AConnect.BeginTransaction();

            using var AKart = new MySqlCommand("INSERT INTO firma_kart (FirmaAdi) VALUES (@FirmaAdi)", AConnect, ATrans);
            AKart.Prm("@FirmaAdi", request.PcAdi);
            AKart.ExecuteNonQuery();
            // The auto-increment id of the new firma_kart row is narrowed from long to int and
            // becomes the FirmaId of the firma_detay row.
            int AFirmaId = Convert.ToInt32(AKart.LastInsertedId);

            using var ADetay = new MySqlCommand(
                "INSERT INTO firma_detay (FirmaId, ProgramId, VersiyonNo) VALUES (@FirmaId, @ProgramId, @VersiyonNo)",
                AConnect, ATrans);
            ADetay.Prm("@FirmaId", AFirmaId);
            ADetay.Prm("@ProgramId", request.ProgramId);
            ADetay.Prm("@VersiyonNo", request.VersiyonNo);
            ADetay.ExecuteNonQuery();

            ATrans.Commit();

            result.Success = true;
            result.State   = true;
            result.Kod     = "IslemTamam";
            result.Mesaj   = "Firma Kaydı Oluşturuldu.";
            result.FirmaId = AFirmaId;
            return result;
        }
        catch (Exception ex)
        {
            Helpers.ToolHatalogInsert("", "firma_kart/firma_detay", "", ex.Message, "Firma Kart Ozet Kayit");
            ErrSonuc(result, "HataliIslem", $"Firma Kart Kayıt işlemi esnasında hata oluştu! HATA : {ex.Message}");
            return result;
        }
    }
}
