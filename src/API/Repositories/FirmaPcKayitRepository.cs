/*
 * Registers a PC for a firm and program, or refreshes it if it is already registered. FirmaPcEkle
 * runs three steps on one shared result. PcKontrol looks the PC up by PcId, FirmaId, ProgramId and
 * MainId, and on a match updates it and finishes. Otherwise PcKullaniciSayi compares the firm's PC
 * count with its allowed user count. Only if that passes does PcEkle insert a new firma_pc row,
 * naming it PC-N when no PcTanim was given. State false signals failure, and Success true after
 * PcKontrol signals a finished refresh.
 */
using System;
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

/// <summary>Firma_PC_Ekle sonucu.</summary>
public class FirmaPcKayitResult
{
    /// <summary>
    /// Starts false. FirmaPcEkle relies on this, since a true value after PcKontrol means an
    /// existing PC was found.
    /// </summary>
    public bool Success { get; set; }
    public bool State { get; set; } = true;
    public string Kod { get; set; } = "";
    public string Mesaj { get; set; } = "";
    public int PcId { get; set; }
    public string PcTanim { get; set; } = "";
}

/// <summary>Firma_PC_Ekle.</summary>
public static class FirmaPcKayitRepository
{
    /// <summary>
    /// A failure sets State false but Success true, so Success alone does not mean the PC was
    /// registered.
    /// </summary>
    private static void ErrSonuc(FirmaPcKayitResult result, string AKod, string AMesaj)
    {
        result.Success = true;
        result.State = false;
        result.Kod = AKod;
        result.Mesaj = AMesaj;
    }

    /// <summary>
    /// Passing the check leaves the result untouched; only a failure writes to it, through
    /// ErrSonuc.
    /// </summary>
    private static void PcKullaniciSayi(FirmaPcKayitResult result, int firmaId, int programId)
    {
        // Both values come from scalar subqueries, so the query yields a single row. COALESCE
        // turns a missing firma_detay row into an allowance of 0.
        const string sql =
            @"SELECT 
                            (   SELECT COUNT(*) 
                                FROM firma_pc 
                                WHERE FirmaId = @FirmaId 
                                AND ProgramId = @ProgramId
                            ) AS PcSayi,
                            
                            COALESCE( ( SELECT PCKullanici 
                                        FROM firma_detay 
                                        WHERE FirmaId = @FirmaId 
                                        AND ProgramId = @ProgramId ), 0 
                            ) AS PcKullanici ";
        try
        {
            using (var conn = Helpers.CreateConnectionStatic())
            using (var cmd = new MySqlCommand(sql, conn))
            {
                MySqlParameters.Prm(cmd, "@FirmaId", firmaId);
                MySqlParameters.Prm(cmd, "@ProgramId", programId);

                conn.Open();
                using var reader = cmd.ExecuteReader();

                if (!reader.HasRows)
                {
                    ErrSonuc(result, "HataliIslem", "PC Kullanıcı Sayısı Okunamadı!");
                    return;
                }

                reader.Read();

                int pcSayi = Helpers.SafeInt(reader["PcSayi"], 0);
                int pcKullanici = Helpers.SafeInt(reader["PcKullanici"], 0);

                // The new PC must fit under the allowance. With 3 PCs already and PCKullanici 3,
                // the test 3 >= 3 refuses with ErrEkKullanici; with PCKullanici 4 it passes. A
                // firm with no firma_detay row has an allowance of 0 and is always refused.
                if (pcSayi >= pcKullanici)
                {
                    ErrSonuc(result, "ErrEkKullanici", "Ek Kullanıcı Hakkınız Bulunmamaktadır.!");
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.ToolHatalogInsert(
                "", "firma_pc/firma_detay", "", ex.Message, "PcKullaniciSayi");
            ErrSonuc(result, "HataliIslem",
                "PC Kullanıcı Sayısı okuma işlemi esnasında hata oluştu! HATA : " + ex.Message);
        }
    }

    /// <summary>
    /// A match on all four ids refreshes the PC's name, version and update date and sets Success
    /// and State true, which ends the registration; no match leaves the result unchanged, so
    /// registration continues.
    /// </summary>
    private static void PcKontrol(FirmaPcKayitResult rs, FirmaPcKayitRequest request)
    {
        try
        {
            const string sql = @"SELECT PcId, PcTanim 
                                FROM  firma_pc 
                                WHERE PcId    = @PcId 
                                AND FirmaId   = @FirmaId
                                AND ProgramId = @ProgramId 
                                AND MainId = @MainId ";

            using (var conn = Helpers.CreateConnectionStatic())
            using (var cmd = new MySqlCommand(sql, conn))
            {
                MySqlParameters.Prm(cmd, "@PcId", request.PcId);
                MySqlParameters.Prm(cmd, "@FirmaId", request.FirmaId);
                MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                MySqlParameters.Prm(cmd, "@MainId", request.MainId);

                conn.Open();
                using var reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                if (reader.HasRows)
                {
                    reader.Read();
                    rs.Success = true;
                    rs.State = true;
                    rs.Kod = "IslemTamam";
                    rs.Mesaj = "PC Bilgileri Mevcut";
                    // These values come from the stored row, so rs.PcTanim reports the name as it
                    // was before the update below, not request.PcTanim.
                    rs.PcId = Helpers.SafeInt(reader["PcId"].ToString(), 0);
                    rs.PcTanim = Helpers.SafeStr(reader["PcTanim"].ToString(), "");
                    reader.Close();

                    // The update matches on PcId alone; the select above has already tied that
                    // PcId to this firm, program and MainId.
                    const string sqlUpdate = "UPDATE firma_pc SET " +
                                             "   PcTanim     = @PcTanim," +
                                             "        PcAdi       = @PcAdi," +
                                             "          VersiyonNo  = @VersiyonNo," +
                                             "     TarihUpdate = @TarihUpdate" +
                                             "   WHERE PcId = @PcId";
                    // Closing the reader closed the connection (CloseConnection), so it is opened
                    // again for the update.
                    using (var cmdUp = new MySqlCommand(sqlUpdate, conn))
                    {
                        MySqlParameters.Prm(cmdUp, "@PcId", request.PcId);
                        MySqlParameters.Prm(cmdUp, "@PcTanim", request.PcTanim);
                        MySqlParameters.Prm(cmdUp, "@PcAdi", request.PcAdi);
                        MySqlParameters.Prm(cmdUp, "@VersiyonNo", request.VersiyonNo);
                        MySqlParameters.Prm(cmdUp, "@TarihUpdate", Helpers.GetNow());
                        conn.Open();

                        cmdUp.ExecuteNonQuery();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.ToolHatalogInsert("", "firma_pc", "", ex.Message, "Firma PC Kontrol");
            ErrSonuc(rs, "HataliIslem",
                "Firma Pc Kontrol işlemi esnasında hata oluştu! HATA : " + ex.Message);
        }
    }

    /// <summary>
    /// PcTanim boşsa aynı firma+program için kullanılmayan ilk <c>PC-N</c> değerini atar (N, en yüksek + 1'den başlar).
    /// </summary>
    private static void GetPcTanim(
        MySqlConnection conn, FirmaPcKayitRequest request)
    {
        // A supplied name is kept as is; only a null, empty or whitespace PcTanim gets a generated
        // one.
        if (!string.IsNullOrWhiteSpace(request.PcTanim))
            return;

        // The connection must already be open, because MaxPcSayi and PcTanimKontrol run on it
        // without opening it.
        var sayi = MaxPcSayi(conn, request.FirmaId, request.ProgramId);
        const int maxDeneme = 999999;
        // The search starts one past the highest existing number. With PC-1, PC-2 and PC-12
        // stored, the first candidate is PC-13; with none stored, it is PC-1. Each candidate is
        // checked with its own query. The first free one is written into request.PcTanim, which
        // PcEkle then inserts and returns.
        for (var k = sayi + 1; k <= maxDeneme; k++)
        {
            var aday = "PC-" + k;
            if (!PcTanimKontrol(conn, request.FirmaId, request.ProgramId, aday))
            {
                request.PcTanim = aday;
                return;
            }
        }

        // This is reached only when every candidate up to maxDeneme is taken. PcEkle catches the
        // exception and turns it into HataliIslem.
        throw new InvalidOperationException("Benzersiz PcTanim üretilemedi (üst sınır).");
    }

    /// <summary>
    /// Tutarlı <c>PC-12</c> biçimindeki kayıtlar arasında en yüksek sayı (0 = yok).
    /// </summary>
    private static int MaxPcSayi(
        MySqlConnection conn, int firmaId, int programId)
    {
        // SUBSTRING is 1-based in MySQL, so position 4 skips the "PC-" prefix: " PC-12 " trims to
        // "PC-12" and yields 12. The REGEXP keeps only names of exactly that shape, in either
        // letter case, so "PC-12a" or "Ofis" are ignored. With no match, MAX is NULL and COALESCE
        // returns 0.
        const string sql =
            @"SELECT COALESCE(MAX(CAST(SUBSTRING(TRIM(PcTanim), 4) AS UNSIGNED)), 0)
                                 FROM firma_pc
                                 WHERE FirmaId = @FirmaId AND ProgramId = @ProgramId
                                   AND TRIM(PcTanim) REGEXP '^[Pp][Cc]-[0-9]+$'";
        using var cmd = new MySqlCommand(sql, conn);
        MySqlParameters.Prm(cmd, "@FirmaId", firmaId);
        MySqlParameters.Prm(cmd, "@ProgramId", programId);
        var o = cmd.ExecuteScalar();
        // A stored number above the int range makes Convert.ToInt32 throw OverflowException, which
        // PcEkle's catch reports.
        return o is null or DBNull ? 0 : Convert.ToInt32(o);
    }

    private static bool PcTanimKontrol(
        MySqlConnection conn, int firmaId, int programId, string pcTanim)
    {
        const string sql =
            @" SELECT COUNT(*) 
                            FROM firma_pc
                            WHERE FirmaId = @FirmaId 
                            AND ProgramId = @ProgramId 
                            AND PcTanim   = @PcTanim";
        using var cmd = new MySqlCommand(sql, conn);
        MySqlParameters.Prm(cmd, "@FirmaId", firmaId);
        MySqlParameters.Prm(cmd, "@ProgramId", programId);
        MySqlParameters.Prm(cmd, "@PcTanim", pcTanim);
        // True means at least one PC of this firm and program already uses the name.
        return Convert.ToInt64(cmd.ExecuteScalar() ?? 0) > 0;
    }

    private static void PcEkle(
        FirmaPcKayitResult result,
        FirmaPcKayitRequest request)
    {
        try
        {
            const string sql =
                " INSERT INTO firma_pc(" +
                "    FirmaId, ProgramId, MainId, MacId, PcAktif," +
                "    PcTanim, PcAdi, VersiyonNo, TarihInsert, TarihUpdate )" +
                "  VALUES(" +
                "   @FirmaId, @ProgramId, @MainId, @MacId, @PcAktif," +
                "    @PcTanim, @PcAdi, @VersiyonNo, @TarihInsert, @TarihUpdate)";

            using (var conn = Helpers.CreateConnectionStatic())
            {
                // The connection is opened before GetPcTanim because its lookups reuse this
                // connection and do not open it themselves.
                conn.Open();
                // PcTanim boşsa PC-N üretilip request.PcTanim alanına yazılır
                GetPcTanim(conn, request);

                using var cmd = new MySqlCommand(sql, conn);
                MySqlParameters.Prm(cmd, "@FirmaId", request.FirmaId);
                MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                MySqlParameters.Prm(cmd, "@MainId", request.MainId);
                MySqlParameters.Prm(cmd, "@MacId", request.MacId);
                MySqlParameters.Prm(cmd, "@PcAktif", request.PcAktif);
                MySqlParameters.Prm(cmd, "@PcTanim", request.PcTanim);
                MySqlParameters.Prm(cmd, "@PcAdi", request.PcAdi);
                MySqlParameters.Prm(cmd, "@VersiyonNo", request.VersiyonNo);
                // TarihInsert and TarihUpdate each get their own GetNow call, so both start out as
                // the insert time.
                MySqlParameters.Prm(cmd, "@TarihInsert", Helpers.GetNow());
                MySqlParameters.Prm(cmd, "@TarihUpdate", Helpers.GetNow());


                cmd.ExecuteNonQuery();

                // The new id is read with GetLastId after the insert. A value of 0 or less is
                // reported as HataliIslem, even though the row has already been written.
                var pcId = Helpers.GetLastId("firma_pc", "PcId");

                if (pcId <= 0)
                {
                    ErrSonuc(result, "HataliIslem", "Pc Id alınamadı");
                    return;
                }

                result.Success = true;
                result.State = true;
                result.PcId = pcId;
                result.PcTanim = request.PcTanim;
                result.Kod = "IslemTamam";
                result.Mesaj = "Firma Pc Eklendi";
            }
        }
        catch (Exception ex)
        {
            ErrSonuc(result, "HataliIslem", "Firma Pc Ekleme işlemi esnasında hata oluştu! HATA : " + ex.Message);
            Helpers.ToolHatalogInsert("", "firma_pc", "", ex.Message, "Firma PC Ekle");
        }
    }

    /// <summary>Firma_PC_Ekle.</summary>
    public static FirmaPcKayitResult FirmaPcEkle(FirmaPcKayitRequest request)
    {
        var rs = new FirmaPcKayitResult();
        if (request == null)
        {
            ErrSonuc(rs, "EksikVeri", "Eksik Veri");
            return rs;
        }

        try
        {
            PcKontrol(rs, request);
            // This stops when PcKontrol failed (State false) or already refreshed an existing PC
            // (Success true). Only a not-found result, still Success false and State true, moves
            // on.
            if (!rs.State || rs.Success)
                return rs;


            PcKullaniciSayi(rs, request.FirmaId, request.ProgramId);
            // Passing the quota check leaves State true, so PcEkle runs and sets Success itself.
            if (!rs.State)
                return rs;

            PcEkle(rs, request);
            return rs;
        }
        catch (Exception ex)
        {
            // Each step catches its own errors, so this handler covers anything thrown outside
            // them.
            Helpers.ToolHatalogInsert("", "firma_pc", "", ex.Message, "Firma Pc Ekle");
            ErrSonuc(rs, "HataliIslem", "Pc Kayıt Esnasında Hata Oluştu! HATA " + ex.Message);
            return rs;
        }
    }
}
