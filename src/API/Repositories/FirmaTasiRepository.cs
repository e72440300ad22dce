/*
 * Moves one company from the old firmalar table to the new firma_kart and firma_detay tables, then
 * writes the new id back onto the old row. FirmaTasiKayit is the entry point: it calls
 * EskiFirmaGetir to read and check the old row, and calls EskiFirmaTasi only when that read
 * succeeded and found no earlier move. One FirmaTasiResult is passed through every step and
 * carries State, YeniFirmaId, Kod and Mesaj between them. Reads and the back-link use
 * ExConnectionStatic, while the new rows use CreateConnectionStatic inside one transaction.
 */
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Models;
using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories;

public static class FirmaTasiRepository
{
    /// <summary>
    /// Marks the outcome as failed with the given code and message. Success is set to true even
    /// here, so callers must test State, which is false, to see the failure; a later call replaces
    /// the earlier Kod and Mesaj.
    /// </summary>
    private static void ErrSonuc(FirmaTasiResult result, string AKod, string AMesaj)
    {
        result.Success = true;
        result.State   = false;
        result.Kod     = AKod;
        result.Mesaj   = AMesaj;
    }

    /// <summary>
    /// In-memory copy of one old firmalar row; when no row is loaded, the initialisers (Aktif 1,
    /// EkKullanici 1, everything else empty or zero) are what the caller gets back.
    /// </summary>
    private sealed class EskiFirmaKart
    {
        public int FirmaId;
        public int NFirmaId;
        public string FirmaAdi      = "";
        public string Yetkili       = "";
        public string Tel1          = "";
        public string Cep           = "";
        public string Ilce          = "";
        public string Sehir         = "";
        public string EPosta        = "";
        public string Web           = "";
        public int    Aktif         = 1;
        public int    OnlineSifre   = 0;
        public int    Satis         = 0;
        public int    BayiSatis     = 0;
        public string BayiKodu      = "";
        public int    ProgramTip    = 0;
        public string PcAdi         = "";
        public string VersiyonNo    = "";
        public string ModulList     = "";
        public double Tutar         = 0;
        public int    EkKullanici   = 1;
        public int    HizliSatis    = 0;
        public DateTime? TarihInsert;
    }

    /// <summary>
    /// Possible outcomes: an id of 0 or below gives EksikVeri; no matching row gives FirmaKayitYok;
    /// a row already linked sets State and result.YeniFirmaId but leaves the card at its defaults;
    /// an unlinked row fills the card and sets State; any exception is logged and gives
    /// HataliIslem.
    /// </summary>
    private static EskiFirmaKart EskiFirmaGetir(FirmaTasiRequest request, FirmaTasiResult result)
    {
        var f = new EskiFirmaKart();
        // Rejected before any database access, so the returned card keeps its defaults and State
        // stays false.
        if (request.EskiFirmaId <= 0)
        {
            ErrSonuc(result, SonucKodlari.EksikVeri, "Geçersiz Firma Id");
            return f;
        }

        try
        {
            const string sql =
                @"SELECT  FirmaId, YeniFirmaId, 
                                    FirmaAdi, Yetkili, Tel1, Cep, Ilce, Sehir, EPosta, Web,
                                    Aktif, OnlineSifre, Satis, BayiSatis, BayiKodu, 
                                    ProgramTip, PcAdi, VNo, ModulList, Tutar, EkKullanici, 
                                    HizliSatisAktif, TarihInsert
                                FROM  firmalar
                                WHERE FirmaId      = @FirmaId
                                AND   Aktif        = 1
                                AND   OnlineSifre  = 1
                                AND   Satis        > 1";

            using var conn = Helpers.ExConnectionStatic();
            using var cmd  = new MySqlCommand(sql, conn);
            MySqlParameters.Prm(cmd, "@FirmaId", request.EskiFirmaId);

            conn.Open();
            // CloseConnection makes disposing the reader close conn as well.
            using var rd = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

            if (rd.HasRows)
            {
                // Only the first matching row is read; the WHERE clause already limits rows to
                // active ones with OnlineSifre 1 and Satis above 1.
                rd.Read();
                // A zero YeniFirmaId means the company has not been moved yet. For example,
                // YeniFirmaId 345 skips the copy and puts 345 into result.YeniFirmaId, which later
                // stops FirmaTasiKayit from moving it again.
                if (Helpers.SafeInt(rd["YeniFirmaId"].ToString(), 0) == 0)
                {
                    f.FirmaId      = Helpers.SafeInt(rd["FirmaId"].ToString(), 0);
                    f.NFirmaId     = Helpers.SafeInt(rd["YeniFirmaId"].ToString(), 0);
                    f.FirmaAdi     = Helpers.SafeStr(rd["FirmaAdi"].ToString(), "");
                    f.Yetkili      = Helpers.SafeStr(rd["Yetkili"].ToString(), "");
                    f.Tel1         = Helpers.SafeStr(rd["Tel1"].ToString(), "");
                    f.Cep          = Helpers.SafeStr(rd["Cep"].ToString(), "");
                    f.Ilce         = Helpers.SafeStr(rd["Ilce"].ToString(), "");
                    f.Sehir        = Helpers.SafeStr(rd["Sehir"].ToString(), "");
                    f.EPosta       = Helpers.SafeStr(rd["EPosta"].ToString(), "");
                    f.Web          = Helpers.SafeStr(rd["Web"].ToString(), "");
                    f.Aktif        = Helpers.SafeInt(rd["Aktif"].ToString(), 0);
                    f.OnlineSifre  = Helpers.SafeInt(rd["OnlineSifre"].ToString(), 0);
                    f.Satis        = Helpers.SafeInt(rd["Satis"].ToString(), 0);
                    f.BayiSatis    = Helpers.SafeInt(rd["BayiSatis"].ToString(), 0);
                    f.BayiKodu     = Helpers.SafeStr(rd["BayiKodu"].ToString(), "");
                    f.ProgramTip   = Helpers.SafeInt(rd["ProgramTip"].ToString(), 0);
                    f.PcAdi        = Helpers.SafeStr(rd["PcAdi"].ToString(), "");
                    f.VersiyonNo   = Helpers.SafeStr(rd["VNo"].ToString(), "");
                    f.ModulList    = Helpers.SafeStr(rd["ModulList"].ToString(), "");
                    f.Tutar        = Helpers.SafeDouble(rd["Tutar"].ToString(), 0);
                    // EkKullanici falls back to 1 rather than 0 when the column cannot be read as
                    // a number.
                    f.EkKullanici  = Helpers.SafeInt(rd["EkKullanici"].ToString(), 1);
                    f.HizliSatis   = Helpers.SafeInt(rd["HizliSatisAktif"].ToString(), 0);
                    // A NULL TarihInsert stays null and is written as NULL.
                    f.TarihInsert  = rd.GetDateTimeOrNull("TarihInsert");
                }
                else
                {
                    result.YeniFirmaId = Helpers.SafeInt(rd["YeniFirmaId"].ToString(), 0);
                }

                // Set in both branches, so State alone does not say whether the card was filled;
                // result.YeniFirmaId tells the two cases apart.
                result.State = true;
                rd.Close();
            }
            else
            {
                ErrSonuc(result, SonucKodlari.FirmaKayitYok, "Eski Firma Kaydı Bulunamadı!");
            }
        }
        catch (Exception ex)
        {
            // The error is logged first and then reported; the message text is appended to the
            // Mesaj returned to the caller.
            Helpers.ToolHatalogInsert("", "firmalar", "", ex.Message, "FirmaTasiKayit");
            ErrSonuc(result, SonucKodlari.HataliIslem,
                "Eski Firma Bilgileri Okuma işlemi esnasında hata oluştu! HATA : " + ex.Message);
        }

        return f;
    }

    /// <summary>
    /// Both inserts share one transaction on the new database; the link back to the old row runs on
    /// a different connection before the commit, so a failed link rolls the new rows back.
    /// </summary>
    private static void EskiFirmaTasi(FirmaTasiResult result, EskiFirmaKart eskiFirmaKart)
    {
        // Connection to the new tables; every statement on it is bound to tr, so nothing is kept
        // unless Commit is reached.
        using var conn = Helpers.CreateConnectionStatic();
        conn.Open();
        using var tr = conn.BeginTransaction();
        using var cmd = conn.CreateCommand();
        cmd.Transaction = tr;
        cmd.CommandType = System.Data.CommandType.Text;

        try
        {
            const string insertFirmaKart = @"INSERT INTO firma_kart (
                                    FirmaAdi, YetkiliAdi, Telefon1, Telefon2, Adres, 
                                    Ilce, Sehir, VergiDaire, VergiNo, EPosta, Web, 
                                    BayiSatis, BayiKodu ) 
                                VALUES ( 
                                    @FirmaAdi, @YetkiliAdi, @Telefon1, @Telefon2, @Adres, 
                                    @Ilce, @Sehir, @VergiDaire, @VergiNo, @EPosta, @Web, 
                                    @BayiSatis, @BayiKodu )";

            cmd.CommandText = insertFirmaKart;
            MySqlParameters.Prm(cmd, "@FirmaAdi", eskiFirmaKart.FirmaAdi);
            MySqlParameters.Prm(cmd, "@YetkiliAdi", eskiFirmaKart.Yetkili);
            MySqlParameters.Prm(cmd, "@Telefon1", eskiFirmaKart.Tel1);
            MySqlParameters.Prm(cmd, "@Telefon2", eskiFirmaKart.Cep);
            // The old row has no address or tax columns, so Adres, VergiDaire and VergiNo are
            // written as empty strings.
            MySqlParameters.Prm(cmd, "@Adres", "");
            MySqlParameters.Prm(cmd, "@Ilce", eskiFirmaKart.Ilce);
            MySqlParameters.Prm(cmd, "@Sehir", eskiFirmaKart.Sehir);
            MySqlParameters.Prm(cmd, "@VergiDaire", "");
            MySqlParameters.Prm(cmd, "@VergiNo", "");
            MySqlParameters.Prm(cmd, "@EPosta", eskiFirmaKart.EPosta);
            MySqlParameters.Prm(cmd, "@Web", eskiFirmaKart.Web);
            MySqlParameters.Prm(cmd, "@BayiSatis", eskiFirmaKart.BayiSatis);
            MySqlParameters.Prm(cmd, "@BayiKodu", eskiFirmaKart.BayiKodu);

            cmd.ExecuteNonQuery();

            // Son eklenen FirmaId
            using var cmdId = new MySqlCommand("SELECT LAST_INSERT_ID();", conn, tr);
            // LAST_INSERT_ID is tracked per connection in MySQL, so running it on conn right after
            // the firma_kart insert returns that row's generated id.
            result.YeniFirmaId = Convert.ToInt32(cmdId.ExecuteScalar());

            if (result.YeniFirmaId > 0)
            {
                const string insertFirmaDetay = @"INSERT INTO firma_detay (
                                                FirmaId, ProgramId, ModulList, SistemAktif, SatisDurum, 
                                                SatisFiyat, PCKullanici, LisansAktif, LisansIptal, 
                                                VUpdate, TarihInstall, TarihLisans )
                                        VALUES ( 
                                                @FirmaId, @ProgramId, @ModulList, @SistemAktif, @SatisDurum, 
                                                @SatisFiyat, @PCKullanici, @LisansAktif, @LisansIptal,
                                                @VUpdate, @TarihInstall, @TarihInstall );";

                // TarihLisans reuses the @TarihInstall parameter, so both dates get the old
                // TarihInsert value.
                cmd.CommandText = insertFirmaDetay;
                MySqlParameters.Prm(cmd, "@FirmaId", result.YeniFirmaId);
                MySqlParameters.Prm(cmd, "@ProgramId", eskiFirmaKart.ProgramTip);
                MySqlParameters.Prm(cmd, "@ModulList", eskiFirmaKart.ModulList);
                MySqlParameters.Prm(cmd, "@SistemAktif", eskiFirmaKart.Aktif);
                MySqlParameters.Prm(cmd, "@SatisDurum", eskiFirmaKart.Satis);
                MySqlParameters.Prm(cmd, "@SatisFiyat", eskiFirmaKart.Tutar);
                MySqlParameters.Prm(cmd, "@PCKullanici", eskiFirmaKart.EkKullanici);
                MySqlParameters.Prm(cmd, "@LisansAktif", eskiFirmaKart.OnlineSifre);
                // Every moved row starts with LisansIptal 0 and VUpdate 1, whatever the old row
                // held.
                MySqlParameters.Prm(cmd, "@LisansIptal", 0);
                MySqlParameters.Prm(cmd, "@VUpdate", 1);
                MySqlParameters.Prm(cmd, "@TarihInstall", eskiFirmaKart.TarihInsert, true);

                cmd.ExecuteNonQuery();

                // Adds a second detail row for program 701 when quick sale is on. With ProgramTip
                // 300, two rows are written (ProgramId 300 and 701); with ProgramTip 701, only the
                // main row is written, so 701 never appears twice.
                if (eskiFirmaKart.HizliSatis == 1 && eskiFirmaKart.ProgramTip != 701)
                {
                    // CommandText is still insertFirmaDetay; the parameters are cleared and bound
                    // again, so this row copies the main row except for ProgramId.
                    cmd.Parameters.Clear();
                    MySqlParameters.Prm(cmd, "@FirmaId", result.YeniFirmaId);
                    MySqlParameters.Prm(cmd, "@ProgramId", 701);
                    MySqlParameters.Prm(cmd, "@ModulList", eskiFirmaKart.ModulList);
                    MySqlParameters.Prm(cmd, "@SistemAktif", eskiFirmaKart.Aktif);
                    MySqlParameters.Prm(cmd, "@SatisDurum", eskiFirmaKart.Satis);
                    MySqlParameters.Prm(cmd, "@SatisFiyat", eskiFirmaKart.Tutar);
                    MySqlParameters.Prm(cmd, "@PCKullanici", eskiFirmaKart.EkKullanici);
                    MySqlParameters.Prm(cmd, "@LisansAktif", eskiFirmaKart.OnlineSifre);
                    MySqlParameters.Prm(cmd, "@LisansIptal", 0);
                    MySqlParameters.Prm(cmd, "@VUpdate", 1);
                    MySqlParameters.Prm(cmd, "@TarihInstall", eskiFirmaKart.TarihInsert, true);

                    cmd.ExecuteNonQuery();
                }

                // Eski firmaya yeni Id'yi işaretle (ayrı bağlantı)
                using var conn2 = Helpers.ExConnectionStatic();
                // This update runs on its own connection with no transaction, so tr.Rollback does
                // not undo it. Running it before Commit means an exception here still rolls back
                // the new rows.
                conn2.Open();
                using var cmdEskiFirma = new MySqlCommand();
                cmdEskiFirma.Connection  = conn2;
                cmdEskiFirma.CommandText = @"UPDATE firmalar SET
                                            YeniFirmaId = @YeniFirmaId
                                        WHERE FirmaId = @FirmaId ";
                // Writing the new id into the old row makes a later EskiFirmaGetir for the same
                // FirmaId take its already-moved branch.
                MySqlParameters.Prm(cmdEskiFirma, "@YeniFirmaId", result.YeniFirmaId);
                MySqlParameters.Prm(cmdEskiFirma, "@FirmaId", eskiFirmaKart.FirmaId);
                cmdEskiFirma.ExecuteNonQuery();

                // Reached only after both firma_kart and firma_detay inserts and the back-link
                // have succeeded.
                tr.Commit();
            }
            else
            {
                // No error code is set here, so State stays true from EskiFirmaGetir and
                // YeniFirmaId stays 0.
                tr.Rollback();
            }
        }
        catch (Exception ex)
        {
            // A failing Rollback's message is overwritten by the line below.
            try { tr.Rollback(); }
            catch (Exception exr) { ErrSonuc(result, "FirmaTasiHata", "Rollback esnasında hata oluştu : " + exr.Message); }

            // result.YeniFirmaId may still hold the id read before the failure, even though its
            // rows were rolled back; State false is what marks the failure.
            ErrSonuc(result, "FirmaTasiHata", "Firma Taşıma Yapılamadı!" + ex.Message);
        }
    }

    /// <summary>
    /// Returns a result in every case; the caller reads State, Kod, Mesaj and YeniFirmaId, and no
    /// exception leaves this method through the shown paths.
    /// </summary>
    public static FirmaTasiResult FirmaTasiKayit(FirmaTasiRequest request)
    {
        var result = new FirmaTasiResult();
        // A null request stops here with EksikVeri before any database work.
        if (request == null)
        {
            ErrSonuc(result, SonucKodlari.EksikVeri, "Eksik Veri");
            return result;
        }

        var eskiFirmaKart = EskiFirmaGetir(request, result);
        // The move runs only when the old row was read and not yet linked. A row already linked to
        // id 345 returns State true with YeniFirmaId 345 and writes nothing.
        if (result.State && result.YeniFirmaId == 0)
            EskiFirmaTasi(result, eskiFirmaKart);

        return result;
    }
}
