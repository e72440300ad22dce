/*
 * Marks a message as read for a firm in one of two ways, chosen by the request's MesajTipi.
 * "firma" updates an existing firma_mesaj row. "genel" copies a genel_mesaj row into firma_mesaj
 * as an already-read message for that firm. FirmaMesajlarOku creates the result and rejects a null
 * request, then MesajOku fills that same object in place. Every failure goes through ErrSonuc, so
 * callers must read State and Kod to tell success from failure.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

/// <summary>Firma_MesajOku.</summary>
public static class FirmaMesajOkuRepository
{
    /// <summary>
    /// Error results keep Success true. State false is what marks the failure, with AKod as the
    /// code and AMesaj as the user-facing text.
    /// </summary>
    private static void ErrSonuc(FirmaMesajOkuResult result, string AKod, string AMesaj)
    {
        result.Success = true;
        result.State = false;
        result.Kod = AKod;
        result.Mesaj = AMesaj;
    }

    private static void MesajOku(FirmaMesajOkuResult result, FirmaMesajOkuRequest rq)
    {
        try
        {
            // The string comparison is ordinal and case-sensitive, so "Firma" or "GENEL" falls
            // through to the EksikVeri branch.
            if (rq.MesajTipi == "firma")
            {
                // MesajId -> Okundu + OkumaTarih
                Helpers.SqlExecute(
                    @"UPDATE firma_mesaj SET 
                                        Okundu = 1, 
                                        OkumaTarih = @OkumaTarih
                                    WHERE MesajId = @MesajId
                                    AND FirmaId = @FirmaId",
                    new[]
                    {
                        new MySqlParameter("@OkumaTarih", Helpers.GetNow()),
                        new MySqlParameter("@MesajId",    rq.MesajId),
                        new MySqlParameter("@FirmaId",    rq.FirmaId),
                    });

                // Success here depends only on SqlExecute returning without throwing; the number
                // of rows it changed is not consulted.
                result.Success = true;
                result.State = true;
                result.Kod = "IslemTamam";
                result.Mesaj = "Firma Gelen Mesajlar Okundu";
                result.FirmaId = rq.FirmaId;
                result.MesajId = rq.MesajId;
                result.Durum = true;
            }
            else if (rq.MesajTipi == "genel")
            {

                const string sqlOku =
                    @"SELECT MesajId, Mesaj, Tarih, Konu,
                                            UrlAdi, UrlAdres, ProgramId 
                                        FROM genel_mesaj 
                                        WHERE MesajId = @MesajId";

                const string sqlInsert =
                    @"INSERT INTO firma_mesaj(
                                            FirmaId, ProgramId, GenelMesajId,
                                            MesajTarih, Konu, Mesaj, Okundu, OkumaTarih, UrlAdi, UrlAdres )
                                        VALUES (
                                            @FirmaId, @ProgramId, @GenelMesajId,
                                            @MesajTarih, @Konu, @Mesaj, @Okundu, @OkumaTarih, @UrlAdi, @UrlAdres ) ";

                using (var conn = Helpers.CreateConnectionStatic())
                using (var cmdOku = new MySqlCommand(sqlOku, conn))
                {
                    MySqlParameters.Prm(cmdOku, "@MesajId", rq.MesajId);
                    conn.Open();

                    // CloseConnection ties the connection to the reader, so disposing the reader
                    // at the end of the block also closes conn.
                    using var reader = cmdOku.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    // When no genel_mesaj row has this MesajId, the call ends with HataliIslem
                    // before anything is inserted.
                    if (!reader.Read())
                    {
                        ErrSonuc(result, "HataliIslem", "Genel mesaj kaydı bulunamadı.");
                        return;
                    }

                    // The copy is stored already read, with Okundu 1 and the current time as
                    // OkumaTarih. FirmaId and ProgramId come from the request, and the other
                    // fields come from the current reader row. GenelMesajId keeps the link to the
                    // source message.
                    Helpers.SqlExecute(sqlInsert, new[]
                    {
                        new MySqlParameter("@FirmaId",      rq.FirmaId),
                        new MySqlParameter("@ProgramId",    rq.ProgramId),
                        new MySqlParameter("@GenelMesajId", Helpers.SafeStr(reader["MesajId"],  "")),
                        new MySqlParameter("@MesajTarih",   Helpers.SafeStr(reader["Tarih"],    "")),
                        new MySqlParameter("@Konu",         Helpers.SafeStr(reader["Konu"],     "")),
                        new MySqlParameter("@Mesaj",        Helpers.SafeStr(reader["Mesaj"],    "")),
                        new MySqlParameter("@Okundu",       1),
                        new MySqlParameter("@OkumaTarih",   Helpers.GetNow()),
                        new MySqlParameter("@UrlAdi",       Helpers.SafeStr(reader["UrlAdi"],   "")),
                        new MySqlParameter("@UrlAdres",     Helpers.SafeStr(reader["UrlAdres"], "")),
                    });

                    result.Success = true;
                    result.State = true;
                    result.Kod = "IslemTamam";
                    result.Mesaj = "Firma Gelen Mesajlar Okundu";
                    result.FirmaId = rq.FirmaId;
                    // Unlike the "firma" branch, MesajId here is the id of the newly inserted
                    // firma_mesaj row, read with GetLastId. A request with MesajId 7 gets back the
                    // new row's id, not 7.
                    result.MesajId = Helpers.GetLastId("firma_mesaj", "MesajId");
                    result.Durum = true;
                }
            }
            else
            {
                // Any other MesajTipi, including null, is rejected without touching the database.
                ErrSonuc(result, "EksikVeri", "mesajTipi firma veya genel olmalıdır.");
            }
        }
        catch (Exception ex)
        {
            // The error is logged through ToolHatalogInsert, and the exception text is appended to
            // the message returned to the caller.
            Helpers.ToolHatalogInsert("FirmaMesajOkuRepository", "firma_mesaj", "", ex.Message, "FirmaMesajOkundu");
            ErrSonuc(result, "HataliIslem", "Firma Mesaj Okuma İşlemine Hata Oluştu! HATA : " + ex.Message);
        }
    }

    /// <summary>Firma_MesajOku.</summary>
    public static FirmaMesajOkuResult FirmaMesajlarOku(FirmaMesajOkuRequest request)
    {
        var result = new FirmaMesajOkuResult();
        // A null request never reaches MesajOku; the result carries EksikVeri with State false.
        if (request == null)
        {
            ErrSonuc(result, "EksikVeri", "Eksik Veri");
            return result;
        }
        MesajOku(result, request);
        return result;
    }
}
