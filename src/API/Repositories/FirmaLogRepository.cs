/*
 * Validates a firm and one of its PCs against MySQL and records the check in firma_log.
 * FirmaLogKayit is the only public entry; it calls private steps in a fixed order: firm lookup,
 * detail and limit read, PC lookup, detail update, log insert, unread message count, then the IP,
 * firm and seat-limit checks. Each step opens its own connection and writes into one shared
 * FirmaLogResult or a private FirmaLogLocal. Failures go through ErrSonuc, which sets State false,
 * and most steps also send the exception to Helpers.ToolHatalogInsert. The entry point tests State
 * only at certain points, so some failures still let later writes run.
 */
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;
using System;

namespace SistemKontrol.Core.API.Repositories
{
    public static class FirmaLogRepository
    {
        /// <summary>
        /// Shared text for the PC, IP and firm blocks, so the client sees one message for all
        /// three; only Kod tells those cases apart.
        /// </summary>
        private const string GenelHataMesaj = "Program Açılışında Bir Sorun Oluştu! Program Satıcınız İle İrtibata Geçiniz.";

        /// <summary>
        /// Marks a failure by setting State false while also setting Success true, so callers must
        /// test State to detect errors. Kontrol defaults to 0, and the block checks in
        /// FirmaLogKayit pass -1. A later call overwrites Kod and Mesaj, so the last failure
        /// recorded is the one returned.
        /// </summary>
        private static void ErrSonuc(FirmaLogResult result, string Kod, string Mesaj, int Kontrol = 0)
        {
            result.Success = true;
            result.State   = false;
            result.Kod     = Kod;
            result.Mesaj   = Mesaj;
            result.Kontrol = Kontrol;
        }

        /// <summary>
        /// Requires a firma_kart row for result.FirmaId, which FirmaLogKayit copies from the
        /// request before this runs; no row gives FirmaKayitYok.
        /// </summary>
        private static void LogFirmaKontrol(FirmaLogResult result, FirmaLogRequest request)
        {
            try
            {
                string SQL = @"SELECT FirmaId 
                                FROM firma_kart 
                                WHERE FirmaId = @FirmaId";
                using (MySqlConnection con = Helpers.CreateConnectionStatic())
                using (MySqlCommand cmd = new MySqlCommand(SQL, con))
                {
                    MySqlParameters.Prm(cmd, "@FirmaId", result.FirmaId);
                    con.Open();
                    // CloseConnection ties the connection to the reader, so disposing the reader
                    // also closes the connection.
                    using (MySqlDataReader dtr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                    {
                        if (!dtr.HasRows)
                        {
                            ErrSonuc(result, "FirmaKayitYok", "Kayıtlı Firma Bulunamadı!");
                            return;
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                // Any query or connection error is written to the error log and becomes
                // HataliIslem, with the exception text appended to the message.
                Helpers.ToolHatalogInsert("", "firma_kart", "", Err.Message, "Log Firma Ekle");
                ErrSonuc(result, "HataliIslem", "Firma Kontrol işleminde Hata Oluştu! HATA : " + Err.Message);
            }
        }

        /// <summary>
        /// Matches on both firm and PC id, so a PC id registered under another firm counts as
        /// missing (PcKayitYok). On a match, it replaces PcId and PcTanim in the result with the
        /// stored values, overwriting what FirmaLogKayit copied from the request.
        /// </summary>
        private static void LogPcKontrol(FirmaLogResult result, FirmaLogRequest request)
        {
            try
            {
                string SQL = @"SELECT PcId, PcTanim, PcAktif   
                                FROM firma_pc                  
                                WHERE FirmaId = @FirmaId       
                                AND   PcId    = @PcId ";
                using (MySqlConnection con = Helpers.CreateConnectionStatic())
                using (MySqlCommand cmd = new MySqlCommand(SQL, con))
                {
                    MySqlParameters.Prm(cmd, "@FirmaId", result.FirmaId);
                    MySqlParameters.Prm(cmd, "@PcId", result.PcId);
                    con.Open();
                    using (MySqlDataReader dtr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                    {
                        if (!dtr.HasRows)
                        {
                            ErrSonuc(result, "PcKayitYok", "Kayıtlı PC Bulunamadı!");
                            return;
                        }

                        dtr.Read();

                        result.PcId     = Helpers.SafeInt(dtr["PcId"], 0);
                        result.PcTanim  = Helpers.SafeStr(dtr["PcTanim"], "");

                        // PcAktif is read as text with a default of 1; a stored value other than
                        // 1, such as 0, gives PcBlock with the shared message.
                        if (Helpers.SafeInt(dtr["PcAktif"]?.ToString(), 1) != 1)
                        {
                            ErrSonuc(result, "PcBlock", GenelHataMesaj);
                            return;
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Helpers.ToolHatalogInsert("", "firma_pc", "", Err.Message, "Log Pc Kontrol");
                ErrSonuc(result, "HataliIslem", "PC Kontrolü esnasında hata oluştu! HATA : " + Err.Message);
            }
        }

        /// <summary>
        /// Reads the firm's settings for request.ProgramId, together with two limits, in one query.
        /// The LEFT JOIN keeps the firma_kart row when no firma_detay row exists for that program,
        /// and COALESCE then supplies defaults: system active 1, VUpdate 1, both licence flags 0,
        /// an empty module list, SatisDurum 0 and one allowed PC user.
        /// </summary>
        private static void LogDetayGetir(FirmaLogResult result, FirmaLogRequest request, FirmaLogLocal local)
        {
            try
            {
                // The modem IP is fetched here to look it up in tool_ip_blocklist;
                // LogDetayGenelUpdate and LogKayitEkle each fetch it again with their own calls.
                string IpAdres    = Helpers.GetModemIP();
            
                // PcCount counts every firma_pc row of the firm, active or not, and is 0 when
                // there are none. IpDurum becomes 1 when the IP has no blocklist row, so only a
                // stored 0 blocks it later.
                string SQL = @"SELECT 
                                    COALESCE(fd.SistemAktif, 1) AS SistemAktif, 
                                    COALESCE(fd.VUpdate,     1) AS VUpdate,
                                    COALESCE(fd.LisansAktif, 0) AS LisansAktif, 
                                    COALESCE(fd.LisansIptal, 0) AS LisansIptal,
                                    COALESCE(fd.ModulList,  '') AS ModulList, 
                                    COALESCE(fd.SatisDurum,  0) AS SatisDurum,
                                    COALESCE(fd.PCKullanici, 1) AS PCKullanici, 
                                    COALESCE( ( SELECT COUNT(PcId) FROM firma_pc      WHERE FirmaId = @FirmaId ), 1) AS PcCount,
                                    COALESCE( ( SELECT IpDurum FROM tool_ip_blocklist WHERE ModemIp = @ModemIp ), 1) AS IpDurum
                                FROM firma_kart fk
                                LEFT JOIN firma_detay fd ON fd.FirmaId = fk.FirmaId AND fd.programId = @ProgramId
                                WHERE fk.FirmaId = @FirmaId";
                using (MySqlConnection con = Helpers.CreateConnectionStatic())
                using (MySqlCommand cmd = new MySqlCommand(SQL, con))
                {
                    MySqlParameters.Prm(cmd, "@FirmaId", result.FirmaId);
                    MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                    MySqlParameters.Prm(cmd, "@ModemIp", IpAdres);

                    con.Open();
                    using (MySqlDataReader dtr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                    {
                        // With no row, nothing is copied and result and local keep their earlier
                        // values; FirmaLogKayit has already stopped if LogFirmaKontrol found no
                        // firm.
                        if (dtr.HasRows)
                        {
                            dtr.Read();

                            result.SistemAktif  = Helpers.SafeInt(dtr["SistemAktif"], 1);
                            result.LisansAktif  = Helpers.SafeInt(dtr["LisansAktif"], 0);
                            result.LisansIptal  = Helpers.SafeInt(dtr["LisansIptal"], 0);
                            result.ModulList    = Helpers.SafeStr(dtr["ModulList"], "");
                            result.VUpdate      = Helpers.SafeInt(dtr["VUpdate"],     1);

                            // These values stay in local because they only feed the final checks
                            // in FirmaLogKayit; for example, PCKullanici 3 with PcCount 4 later
                            // gives ErrEkKullanici.
                            local.PcKullanici   = Helpers.SafeInt(dtr["PCKullanici"], 1);
                            local.PcCount       = Helpers.SafeInt(dtr["PcCount"],       1);
                            local.IpDurum       = Helpers.SafeInt(dtr["IpDurum"],   1);
                            local.SatisDurum    = Helpers.SafeInt(dtr["SatisDurum"],    0);
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                Helpers.ToolHatalogInsert("" ,"firma_kart/firma_detay","", Err.Message, "Log Detay Kontrol");
                ErrSonuc(result, "HataliIslem", "Firma Detay bilgilieri okunurken hata oluştu! HATA : " + Err.Message);
            }
        }

        /// <summary>
        /// Counts unread messages for the firm across all programs: its firma_mesaj rows with
        /// Okundu 0, plus genel_mesaj rows that have no copy in its firma_mesaj through
        /// GenelMesajId. For example, 2 unread firm rows and 3 general messages, one of them
        /// already copied, give 2 + 2 = 4.
        /// </summary>
        private static void LogMesajSayi(FirmaLogResult result)
        {
            try
            {
                // The GenelMesajId > 0 filter also keeps NULLs out of the NOT IN list, where a
                // single NULL would make NOT IN match no general message.
                string SQL = @"SELECT Count(*) AS Say 
                            FROM ( 
                                  SELECT MesajId 
                                  FROM firma_mesaj 
                                  WHERE FirmaId = @FirmaId 
                                  AND Okundu = 0 
                                  
                                  UNION ALL 
                                  
                                  SELECT MesajId 
                                  FROM genel_mesaj 
                                  WHERE MesajId NOT IN ( 
                                                        SELECT GenelMesajId 
                                                        FROM firma_mesaj 
                                                        WHERE FirmaId = @FirmaId 
                                                        AND GenelMesajId > 0
                                                        )
                            ) AS msg";
                using (MySqlConnection con = Helpers.CreateConnectionStatic())
                using (MySqlCommand cmd = new MySqlCommand(SQL, con))
                {
                    MySqlParameters.Prm(cmd, "@FirmaId", result.FirmaId);
                    con.Open();
                    object sonuc = cmd.ExecuteScalar();

                    // If ExecuteScalar returns null or DBNull, or text that is not an integer,
                    // MesajSayi keeps its current value.
                    if (sonuc != null && sonuc != DBNull.Value && int.TryParse(sonuc.ToString(), out int say))
                    {
                        result.MesajSayi = say;
                    }
                }
            }
            catch (Exception Err)
            {
                // Errors here are only logged and State is not touched, so a failed count never
                // stops FirmaLogKayit.
                Helpers.ToolHatalogInsert("","firma_mesaj/genel_mesaj","", Err.Message, "Log Mesaj Sayi");
            }
        }

        /// <summary>
        /// Writes the client's version, company count, company name, modem IP and current time onto
        /// the firma_detay row for this firm and program. When no such row exists, the UPDATE
        /// changes nothing and no row is created. Errors are only logged and never reported through
        /// the result.
        /// </summary>
        private static void LogDetayGenelUpdate(FirmaLogResult result, FirmaLogRequest request)
        {
            string SQL = @"UPDATE firma_detay SET
                                VersiyonNo  = @VersiyonNo,
                                SirketSayi  = @SirketSayi,
                                SirketAdi   = @SirketAdi,
                                ModemIp     = @ModemIp,
                                TarihUpdate = @TarihUpdate
                            WHERE FirmaId = @FirmaId
                            AND ProgramId = @ProgramId";
            try
            {
                using (MySqlConnection con = Helpers.CreateConnectionStatic())
                {
                    con.Open();
                    using (MySqlCommand cmd = new MySqlCommand(SQL, con))
                    {
                        MySqlParameters.Prm(cmd, "@FirmaId", result.FirmaId);
                        MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                        MySqlParameters.Prm(cmd, "@VersiyonNo", request.VersiyonNo);
                        MySqlParameters.Prm(cmd, "@SirketSayi", request.SirketSayi);
                        MySqlParameters.Prm(cmd, "@SirketAdi", request.SirketAdi);
                        MySqlParameters.Prm(cmd, "@ModemIp", Helpers.GetModemIP());
                        MySqlParameters.Prm(cmd, "@TarihUpdate", Helpers.GetNow());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception Err)
            {
                Helpers.ToolHatalogInsert("", "firma_detay", "", Err.Message, "Log Detay Genel Update");
            }
        }

        /// <summary>
        /// Stores a reason text, such as IP BLOCK or FİRMA BLOCK, in the firm's firma_detay row for
        /// the program; like the general update, it creates no row when none matches.
        /// </summary>
        private static void LogDetayAciklamaUpdate(int firmaId, int programId, string aciklama)
        {
            Helpers.SqlExecute(@" UPDATE firma_detay SET
                                Aciklama = @Aciklama
                            WHERE FirmaId = @FirmaId
                            AND ProgramId = @ProgramId ",
            [
                new MySqlParameter("@FirmaId",   firmaId),
                new MySqlParameter("@ProgramId", programId),
                new MySqlParameter("@Aciklama",  aciklama),
            ]);
        }

        /// <summary>
        /// Inserts one firma_log row built from the request, the PcId and PcTanim held in the
        /// result (the stored values when LogPcKontrol found the PC), and the SatisDurum and
        /// SistemAktif read by LogDetayGetir, so it must run after both. An id of 0 or less from
        /// Helpers.GetLastId is logged but leaves the result unchanged, while an exception sets
        /// LogKayitHata.
        /// </summary>
        private static void LogKayitEkle(FirmaLogResult result, FirmaLogRequest request, FirmaLogLocal local)
        {
            try
            {
                string SQL = @" INSERT INTO firma_log(
                                    FirmaId, ProgramId, Tarih, SatisDurum, SistemAktif, 
                                    VersiyonNo, PcId, PcTanim, PcAdi, MainId, MacId, ModemIp, 
                                    SirketSayi, SirketAdi) 
                               VALUES(
                                    @FirmaId, @ProgramId, @Tarih, @SatisDurum, @SistemAktif, 
                                    @VersiyonNo, @PcId, @PcTanim, @PcAdi, @MainId, @MacId, @ModemIp, 
                                    @SirketSayi, @SirketAdi )";
                using (MySqlConnection con = Helpers.CreateConnectionStatic())
                using (MySqlCommand cmd = new MySqlCommand(SQL, con))
                {
                    MySqlParameters.Prm(cmd, "@FirmaId", result.FirmaId);
                    MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                    MySqlParameters.Prm(cmd, "@Tarih", Helpers.GetNow());
                    MySqlParameters.Prm(cmd, "@SatisDurum", local.SatisDurum);
                    MySqlParameters.Prm(cmd, "@SistemAktif", result.SistemAktif);
                    MySqlParameters.Prm(cmd, "@VersiyonNo", request.VersiyonNo);
                    MySqlParameters.Prm(cmd, "@PcId", result.PcId);
                    MySqlParameters.Prm(cmd, "@PcTanim", result.PcTanim);
                    MySqlParameters.Prm(cmd, "@PcAdi", request.PcAdi);
                    MySqlParameters.Prm(cmd, "@MainId", request.MainId);
                    MySqlParameters.Prm(cmd, "@MacId", request.MacId);
                    MySqlParameters.Prm(cmd, "@ModemIp", Helpers.GetModemIP());
                    MySqlParameters.Prm(cmd, "@SirketSayi", request.SirketSayi);
                    MySqlParameters.Prm(cmd, "@SirketAdi", request.SirketAdi);
                    con.Open();
                    cmd.ExecuteNonQuery();

                    local.LogId = Helpers.GetLastId("firma_log", "LogId");
                    if (local.LogId <= 0)
                    {
                        Helpers.ToolHatalogInsert("", "firma_log", "", "Log Kaydı Yapılamadı!", "Log Kayit Ekle");
                        return;
                    }
                }
            }
            catch (Exception Err)
            {
                Helpers.ToolHatalogInsert("" ,"firma_log","", Err.Message, "Log Kayit Ekle");
                ErrSonuc(result, "LogKayitHata", "Log Kaydı Yapılamadı! HATA : " + Err.Message);
            }
        }
        
        /// <summary>
        /// Runs the whole check for one request and returns the filled result; a null request
        /// throws InvalidOperationException instead of returning a result.
        /// </summary>
        public static FirmaLogResult FirmaLogKayit(FirmaLogRequest? request)
        {
            FirmaLogLocal   local   = new FirmaLogLocal();
            FirmaLogResult  result  = new FirmaLogResult();

            if (request == null)
            {
                ErrSonuc(result, "EksikVeri", "Eksik Veri");
                throw new InvalidOperationException("Eksik Veri");
            }

            // The steps read FirmaId, PcId and PcTanim from the result, not from the request, so
            // these are copied first.
            result.FirmaId = request.FirmaId;
            result.PcId    = request.PcId;
            result.PcTanim = request.PcTanim;

            // A missing firm or a failed detail read ends the call before anything is written.
            LogFirmaKontrol(result, request);
            if (!result.State) return result;

            LogDetayGetir(result, request, local);
            if (!result.State) return result;

            // A PC failure does not return here. The detail update and log insert still run, and
            // the failure is returned at the State check after the message count.
            LogPcKontrol(result, request);

            // A ProgramId of 0 or below skips the detail update.
            if (request.ProgramId > 0)
                LogDetayGenelUpdate(result, request);

            // Only odd positive program ids are logged: ProgramId 3 updates firma_detay and
            // inserts a firma_log row, 4 only updates, and 0 does neither.
            if (request.ProgramId > 0 && request.ProgramId % 2 == 1)
                LogKayitEkle(result, request, local);

            LogMesajSayi(result);
            // Returns a PC or log-insert failure, if one happened; LogMesajSayi itself never sets
            // State false.
            if (!result.State) return result;

            // The block checks come after the update and the log insert, so a blocked IP or firm
            // is still recorded. The IP block is tested first, then the firm block, then the seat
            // limit; each one sets Kontrol to -1 and stops the call.
            if (local.IpDurum == 0)
            {
                LogDetayAciklamaUpdate(result.FirmaId, request.ProgramId, "IP BLOCK");
                ErrSonuc(result, "IpBlock", GenelHataMesaj, -1);
                return result;
            }

            // Only a stored SistemAktif of 0 blocks the firm; a missing detail row gives 1.
            if (result.SistemAktif == 0)
            {
                LogDetayAciklamaUpdate(result.FirmaId, request.ProgramId, "FİRMA BLOCK");
                ErrSonuc(result, "FirmaBlock", GenelHataMesaj, -1);
                return result;
            }

            // Allows as many registered PCs as PCKullanici: 3 PCs with PCKullanici 3 pass, while 4
            // fail.
            if (local.PcCount > local.PcKullanici)
            {
                ErrSonuc(result, "ErrEkKullanici", "Ek Kullanıcı Hakkınız Bulunmamaktadır.", -1);
                return result;
            }

            // Reaching this line means no step recorded a failure, so State is left as it is.
            result.Success = true;

            return result;
        }

        /// <summary>
        /// Holds per-call values that drive the final checks in FirmaLogKayit but are not returned.
        /// IpDurum starts at 1, so an IP counts as unblocked unless LogDetayGetir reads a 0.
        /// </summary>
        private class FirmaLogLocal

        {
            public int PcKullanici  { get; set; }
            public int PcCount      { get; set; }
            public int PcAktif      { get; set; } = 1;
            public int IpDurum      { get; set; } = 1;
            public int SatisDurum   { get; set; }
            /// <summary>
            /// Filled by LogKayitEkle from Helpers.GetLastId; stays 0 when no log row is inserted.
            /// </summary>
            public long LogId       { get; set; }
        }
    }
}
