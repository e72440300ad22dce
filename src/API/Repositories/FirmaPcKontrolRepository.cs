/*
 * Checks whether a PC is registered for a firm, program and MainId. It returns the PC's PcId and
 * PcTanim when found and the PcKayitYok code when not. Unlike the registration path, it never
 * writes to firma_pc.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

/// <summary>Firma_PC_Kontrol sonucu.</summary>
public class FirmaPcKontrolResult
{
    public bool Success { get; set; }
    public bool State { get; set; } = true;
    public string Kod { get; set; } = "";
    public string Mesaj { get; set; } = "";
    public int PcId { get; set; }
    public string PcTanim { get; set; } = "";
}

/// <summary>Firma_PC_IdKontrol.</summary>
public static class FirmaPcKontrolRepository
{
    private static void ErrSonuc(FirmaPcKontrolResult result, string AKod, string AMesaj)
    {
        // As in the other repositories, failures keep Success true and set State false, so callers
        // must check State.
        result.Success = true;
        result.State = false;
        result.Kod = AKod;
        result.Mesaj = AMesaj;
    }

    /// <summary>Firma_PC_IdKontrol.</summary>
    public static FirmaPcKontrolResult FirmaPcIdKontrol(FirmaPcKontrolRequest request)
    {
        var rs = new FirmaPcKontrolResult();
        if (request == null)
        {
            ErrSonuc(rs, "EksikVeri", "Eksik Veri");
            return rs;
        }

        try
        {
            // PcId is not part of the filter, so any PC with the same FirmaId, ProgramId and
            // MainId matches.
            const string sql =
                @"SELECT PcId, PcTanim 
                                FROM  firma_pc 
                                WHERE FirmaId   = @FirmaId
                                AND   ProgramId = @ProgramId 
                                AND   MainId = @MainId ";

            using (var conn = Helpers.CreateConnectionStatic())
            using (var cmd = new MySqlCommand(sql, conn))
            {
                MySqlParameters.Prm(cmd, "@FirmaId", request.FirmaId);
                MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                MySqlParameters.Prm(cmd, "@MainId", request.MainId);

                conn.Open();

                // CloseConnection makes disposing the reader also close conn.
                using var reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                if (reader.HasRows)
                {
                    // Only the first row is read. With several matches and no ORDER BY, which row
                    // comes back is up to the server.
                    reader.Read();
                    rs.Success = true;
                    rs.State = true;
                    rs.Kod = "IslemTamam";
                    rs.Mesaj = "PC Bilgileri Mevcut";
                    rs.PcId = Helpers.SafeInt(reader["PcId"].ToString(), 0);
                    rs.PcTanim = Helpers.SafeStr(reader["PcTanim"].ToString(), "");
                    return rs;
                }
                else
                {
                    // A missing PC is a normal outcome here, reported as State false with Kod
                    // PcKayitYok rather than as an exception.
                    ErrSonuc(rs, "PcKayitYok", "Firma Pc Kaydı Bulunamadı!");

                    return rs;
                }
            }
        }
        catch (Exception ex)
        {
            // Database failures are logged and returned as HataliIslem with the exception text.
            Helpers.ToolHatalogInsert("", "firma_pc", "", ex.Message, "Firma PC Kontrol");
            ErrSonuc(rs, "HataliIslem",
                "Firma Pc Kontrol işlemi esnasında hata oluştu! HATA : " + ex.Message);
            return rs;
        }
    }
}
