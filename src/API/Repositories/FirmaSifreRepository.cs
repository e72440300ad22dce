/*
 * Issues license codes for a company's PC. SifreVer normalizes the ids in the request and creates
 * a company or PC record through other repositories when an id is missing. YeniSifreUret then
 * decodes the protection code, compares it with the request, and checks the company and PC rows
 * before it builds the license string. Failures are written onto the shared FirmaSifreResult
 * through ErrSonuc, which sets State to false, and the generation and logging steps check State
 * before they run. On success SifreLogEkle updates the PC row and records the issued code in
 * firma_sifre.
 */
using MySql.Data.MySqlClient;
using System;
using System.Globalization;
using System.Text;

using SistemKontrol.Core.API.Requests;

namespace SistemKontrol.Core.API.Repositories
{
    public static class FirmaSifreRepository
    {
        /// <summary>
        /// Per-call state shared by the checks and the generator: SifreVer fills the two ids,
        /// SifreFirmaIdKontrol fills ModulList and TarihKapanis, and YeniSifreUret reads all four.
        /// </summary>
        private sealed class FirmaSifreLocal
        {
            public int FirmaId { get; set; }
            public int PcId { get; set; }
            public string ModulList { get; set; } = "";
            public string TarihKapanis { get; set; } = "";
        }

        /// <summary>
        /// Marks a failure by setting State to false, so callers must test State rather than
        /// Success, which stays true here. Kontrol defaults to 0; the inactive-system,
        /// expired-license and no-PC-allowance paths pass -1.
        /// </summary>
        private static void ErrSonuc(FirmaSifreResult result, string AKod, string AMesaj, int AKontrol = 0)
        {
            result.Success = true;
            result.State = false;
            result.Kod = AKod;
            result.Mesaj = AMesaj;
            result.Kontrol = AKontrol;
        }

        /// <summary>
        /// Creates or looks up the company summary record and writes its id back into
        /// request.FirmaId, so later steps use the new id.
        /// </summary>
        private static void SifreFirmaEkle(FirmaSifreResult result, FirmaSifreRequest request)
        {
            try
            {
                var firma = FirmaKartOzetRepository.FirmaKartOzetKayit(new FirmaKartOzetRequest
                {
                    ProgramId = request.ProgramId,
                    VersiyonNo = request.VersiyonNo,
                    PcAdi = request.PcAdi
                });

                // ErrSonuc does not return here, so execution continues and request.FirmaId is
                // still assigned below.
                if (!firma.Success)
                    ErrSonuc(result, "FirmaKayitHata", "Yeni firma oluşturulamadı! HATA KODU : 10001 HATA MESAJ : " + firma.Mesaj);

                if (firma.FirmaId <= 0)
                    ErrSonuc(result, "FirmaKayitYok", "Kayıtlı Firma Bulunamadı!");

                request.FirmaId = firma.FirmaId;
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the firma_kart table name and turned into a
                // FirmaKayitHata result instead of being rethrown.
                Helpers.ToolHatalogInsert("", "firma_kart", "", ex.Message, "SifreFirmaEkle");
                ErrSonuc(result, "FirmaKayitHata", "Firma Kaydı Oluşturulamadı! HATA : " + ex.Message);
            }
        }

        /// <summary>
        /// Registers the PC for request.FirmaId and writes the returned PcId back into
        /// request.PcId; it is also called from SifrePcIdKontrol when a new PC fits within the
        /// allowance.
        /// </summary>
        private static void SifrePcEkle(FirmaSifreResult result, FirmaSifreRequest request)
        {
            try
            {
                var pc = FirmaPcKayitRepository.FirmaPcEkle(new FirmaPcKayitRequest
                {
                    FirmaId = request.FirmaId,
                    ProgramId = request.ProgramId,
                    VersiyonNo = request.VersiyonNo,
                    PcAdi = request.PcAdi,
                    MainId = request.MainId,
                    MacId = request.MacId
                });

                if (!pc.Success)
                    ErrSonuc(result, "PcKayitHata", "PC Kaydı Oluşturulamadı! HATA : " + pc.Mesaj);

                if (pc.PcId <= 0)
                    ErrSonuc(result, "PcKayitYok", "Kayıtlı PC Bulunamadı!");

                request.PcId = pc.PcId;
            }
            catch (Exception ex)
            {
                Helpers.ToolHatalogInsert("", "firma_pc", "", ex.Message, "SifrePcEkle");
                ErrSonuc(result, "PcKayitHata", "PC Kaydı Oluşturulamadı! HATA : " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the firma_detay row for the company and program and checks, in this order, that
        /// the row exists, SistemAktif is 1, LisansIptal is 0, LisansAktif is 1 and the closing
        /// date has not passed. The first failing check sets the error and returns. If every check
        /// passes, ModulList and TarihKapanis are copied into local for the generator.
        /// </summary>
        private static void SifreFirmaIdKontrol(FirmaSifreResult result, FirmaSifreRequest request, FirmaSifreLocal local)
        {
            try
            {
                using var cn = Helpers.CreateConnectionStatic();
                cn.Open();

                using var m = new MySqlCommand(@"SELECT SistemAktif, LisansAktif, LisansIptal, 
                                        ModulList, TarihLisans, TarihKapanis 
                                FROM firma_detay
                                WHERE FirmaId   = @FirmaId
                                AND   ProgramId = @ProgramId ", cn);

                MySqlParameters.Prm(m, "@FirmaId", request.FirmaId);
                MySqlParameters.Prm(m, "@ProgramId", request.ProgramId);

                using var r = m.ExecuteReader();
                if (!r.HasRows)
                {
                    ErrSonuc(result, "FirmaKayitYok", "Firma Kayıtlı Değil!");
                    return;
                }

                // Only the first matching row is read; any further rows for the same company and
                // program are ignored.
                r.Read();

                if (Helpers.SafeInt(r["SistemAktif"]) != 1)
                {
                    ErrSonuc(result, "FirmaPasif", "Sistem Aktif Değil!", -1);
                    return;
                }

                if (Helpers.SafeInt(r["LisansIptal"]) != 0)
                {
                    ErrSonuc(result, "LisansIptal", "Lisans İptal Edildi!");
                    return;
                }

                if (Helpers.SafeInt(r["LisansAktif"]) != 1)
                {
                    ErrSonuc(result, "OnlineLisansPasif", "Online Lisans Pasif!");
                    return;
                }

                local.ModulList = r["ModulList"]?.ToString() ?? "";
                local.TarihKapanis = r["TarihKapanis"].ToString() ?? "";

                // An empty TarihKapanis counts as 2050-12-31, so a company without a closing date
                // is not treated as expired.
                DateTime tarihKapanis = new DateTime(2050, 12, 31);
                if (r["TarihKapanis"].ToString() != "")
                    tarihKapanis = Convert.ToDateTime(r["TarihKapanis"].ToString());

                if (tarihKapanis < DateTime.Now)
                {
                    ErrSonuc(result, "LisansSuresiDoldu", "Lisans Süresi Doldu!", -1);
                    return;
                }
            }
            catch (Exception ex)
            {
                Helpers.ToolHatalogInsert("", "firma_detay", "", ex.Message, "SifreFirmaIdKontrol");
                ErrSonuc(result, "HataliIslem", " HATA : " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts a PC that already exists only if PcAktif is "1". A PC with no row matching
        /// FirmaId, PcId and MainId is added only while the company's PC count is within
        /// PCKullanici. For example, with PCKullanici 3 and three existing PCs, 3 &lt;= 3 holds and
        /// SifrePcEkle runs.
        /// </summary>
        private static void SifrePcIdKontrol(FirmaSifreResult result, FirmaSifreRequest request, FirmaSifreLocal local)
        {
            try
            {
                using (var cn = Helpers.CreateConnectionStatic())
                {
                    cn.Open();

                    using (var m = new MySqlCommand(
                        @" SELECT PcId, FirmaId, ProgramId, PcAktif
  FROM firma_pc
  WHERE FirmaId = @FirmaId
   AND   PcId    = @PcId
   AND   MainId  = @MainId
   ", cn))
                    {
                        MySqlParameters.Prm(m, "@FirmaId", request.FirmaId);
                        MySqlParameters.Prm(m, "@PcId", request.PcId);
                        MySqlParameters.Prm(m, "@MainId", request.MainId);

                        var bEkle = true;
                        using (var r = m.ExecuteReader())
                        {
                            if (r.HasRows)
                            {
                                r.Read();
                                bEkle = false;

                                if (r["PcAktif"].ToString() != "1")
                                {
                                    ErrSonuc(result, "PcPasif", "PC Aktif Değil!", -1);
                                    return;
                                }
                            }
                        }

                        // A matched and active PC needs no allowance check and no new record.
                        if (!bEkle) return;

                        // The LEFT JOIN with COUNT(pc.FirmaId) counts only matched PC rows, so a
                        // company with no PCs gives PCSayi 0 instead of 1.
                        using (var m2 = new MySqlCommand(
                       @"SELECT fd.PCKullanici, COUNT(pc.FirmaId) AS PCSayi 
                                    FROM  firma_detay fd
                                    LEFT JOIN firma_pc pc ON pc.FirmaId = fd.FirmaId
                                    WHERE fd.FirmaId = @FirmaId
                                    GROUP BY fd.PCKullanici ", cn))
                        {
                            MySqlParameters.Prm(m2, "@FirmaId", local.FirmaId);

                            using (var r2 = m2.ExecuteReader())
                            {
                                // If the company has no firma_detay row, nothing is added and no
                                // error is set.
                                if (r2.HasRows)
                                {
                                    r2.Read();

                                    if (Helpers.SafeInt(r2["PCSayi"]) <= Helpers.SafeInt(r2["PCKullanici"]))
                                    {
                                        SifrePcEkle(result, request);
                                    }
                                    else
                                    {
                                        ErrSonuc(result, "PcHakYok", "Ek Kullanıcı Hakkınız Bulunmamaktadır!", -1);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.ToolHatalogInsert("", "firma_pc/firma_kart", "", ex.Message, "SifrePcIdKontrol");
                ErrSonuc(result, "HataliIslem", " HATA : " + ex.Message);
            }
        }

        /// <summary>
        /// Must run after YeniSifreUret has filled result.LisansNo, because that value is written
        /// into the log row. It stamps the PC's update time and version, then inserts the
        /// firma_sifre record. Exceptions are only logged and leave the result unchanged.
        /// </summary>
        private static void SifreLogEkle(FirmaSifreResult result, FirmaSifreRequest request)
        {
            try
            {
                var sql = @"UPDATE firma_pc SET
                                       TarihUpdate = @TarihUpdate,
                                       VersiyonNo  = @VersiyonNo
                                    WHERE FirmaId  = @FirmaId
                                    AND   PcId     = @PcId";

                using (var cn = Helpers.CreateConnectionStatic())
                {
                    cn.Open();

                    using var upd = new MySqlCommand(sql, cn);
                    MySqlParameters.Prm(upd, "@TarihUpdate", Helpers.GetNow());
                    MySqlParameters.Prm(upd, "@VersiyonNo", request.VersiyonNo);
                    MySqlParameters.Prm(upd, "@FirmaId", request.FirmaId);
                    MySqlParameters.Prm(upd, "@PcId", request.PcId);
                    upd.ExecuteNonQuery();

                    using var cmd = new MySqlCommand(
                        @"INSERT INTO firma_sifre
                                        (Tarih, FirmaId, PcId, ProgramId, PcAdi, MainId, MacId, ModemIp, LisansNo, KorumaNo)
                                    VALUES
                                        (@Tarih, @FirmaId, @PcId, @ProgramId, @PcAdi, @MainId, @MacId, @ModemIp, @LisansNo, @KorumaNo)", cn);

                    MySqlParameters.Prm(cmd, "@Tarih", DateTime.Now, true);
                    MySqlParameters.Prm(cmd, "@FirmaId", request.FirmaId);
                    MySqlParameters.Prm(cmd, "@PcId", request.PcId);
                    MySqlParameters.Prm(cmd, "@ProgramId", request.ProgramId);
                    MySqlParameters.Prm(cmd, "@PcAdi", request.PcAdi);
                    MySqlParameters.Prm(cmd, "@MainId", request.MainId);
                    MySqlParameters.Prm(cmd, "@MacId", request.MacId);
                    MySqlParameters.Prm(cmd, "@ModemIp", Helpers.GetModemIP());
                    MySqlParameters.Prm(cmd, "@LisansNo", result.LisansNo);
                    MySqlParameters.Prm(cmd, "@KorumaNo", result.KorumaNo);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Helpers.ToolHatalogInsert("", "firma_sifre", "", ex.Message, "SifreLogEkle");
            }
        }

        /// <summary>
        /// The protection code starts with three two-digit lengths for the firm, program and PC
        /// parts, followed by the PC, firm and program hex fields in that order. For example,
        /// "040204001FC8000A" gives PC "001F" = 31, firm field "C800" and program "0A" = 10. The
        /// firm id is read from the first two characters of the firm field, because that is the
        /// program field's length, so "C8" = 200. Parsing errors are not caught here and are
        /// handled by SifreVer's catch.
        /// </summary>
        private static void YeniSifreUret(FirmaSifreResult result, FirmaSifreRequest request, FirmaSifreLocal local)
        {
            string kFLen = request.KorumaNo.Substring(0, 2);
            string kPLen = request.KorumaNo.Substring(2, 2);
            string kBLen = request.KorumaNo.Substring(4, 2);

            string kPKey = request.KorumaNo.Substring(6, Convert.ToInt32(kBLen));

            int i = 6 + Convert.ToInt32(kBLen);
            string wfid = (request.KorumaNo.Substring(i, Convert.ToInt32(kFLen)));
            i = i + Convert.ToInt32(kFLen);
            string wmid = request.KorumaNo.Substring(i, Convert.ToInt32(kPLen));

            // Only as many characters of the firm field are used as the program field has.
            string fid = wfid.Substring(0, wmid.Length);
            fid = HexToInt(fid).ToString();
            kPKey = HexToInt(kPKey).ToString();
            wmid = HexToInt(wmid).ToString();

            // Each mismatch calls ErrSonuc without returning, so a later mismatch overwrites the
            // earlier Kod and Mesaj.
            if (fid != request.FirmaId.ToString()) ErrSonuc(result, "FirmaKayitHata", "Hatalı Firma ID!");
            if (kPKey != request.PcId.ToString()) ErrSonuc(result, "PcKayitHata", "Hatalı PC ID!");
            if (wmid != request.ProgramId.ToString()) ErrSonuc(result, "ProgramIdHata", "Hatalı Program ID!");

            if (result.State)
            {
                SifreFirmaIdKontrol(result, request, local);
                if (result.State) SifrePcIdKontrol(result, request, local);

                if (result.State)
                {
                    string kBit = "42";

                    // A leading "1" is added so that leading zeros in the module bit string are
                    // kept. For example, ModulList "01" becomes "101", which BinToDec turns into
                    // 6.
                    string kMod = BinToDec("1" + local.ModulList).ToString();
                    string kMLen = LenStr(kMod);

                    string kKapanis = GetKapanisTarih(local.TarihKapanis);

                    // X8 always gives eight hex digits, so rfLen, rpLen and rmLen are always "08".
                    string wFirmaId = Convert.ToInt32(fid).ToString("X8");
                    string rfLen = LenStr(wFirmaId);

                    string wPcId = Convert.ToInt32(kPKey).ToString("X8");
                    string rpLen = LenStr(wPcId);

                    string wProgId = Convert.ToInt32(wmid).ToString("X8");
                    string rmLen = LenStr(wProgId);

                    // The layout is "42", the PC, module, firm and program field lengths, the
                    // five-digit closing day, the PC, firm and program hex ids, and finally the
                    // module number.
                    string tmpUret = kBit + rpLen + kMLen + rfLen + rmLen + kKapanis + wPcId + wFirmaId + wProgId + kMod;

                    StringBuilder sbData = new StringBuilder();
                    // Splits the string into six-character groups. A dash is added only when more
                    // than four characters remain, so a short tail joins the previous group. For
                    // example, 14 characters give "ABCDEF-GHIJKLMN".
                    while (tmpUret != "")
                    {
                        int Ln = 0;
                        if (tmpUret.Length >= 6)
                            Ln = 6;
                        else Ln = tmpUret.Length;

                        sbData.Append(tmpUret.Substring(0, Ln));
                        tmpUret = tmpUret.Remove(0, Ln);
                        if (tmpUret.Length > 4) sbData.Append("-");
                    }

                    result.LisansNo = sbData.ToString();
                    result.Success = true;
                    // Random.Next(1, 99999) excludes its upper bound, so Kontrol falls in
                    // 1..99998.
                    result.Kontrol = new Random().Next(1, 99999);
                    result.Kod = "IslemTamam";
                    result.Mesaj = "İşlem Tamam";
                }
            }
        }

        /// <summary>
        /// Convert.ToInt32 in base 16 accepts the "0x" prefix. For example, "C8" gives 200. Invalid
        /// or overflowing hex throws.
        /// </summary>
        private static int HexToInt(string AValue)
        {
            AValue = "0x" + AValue;
            return Convert.ToInt32(AValue, 16);
        }

        /// <summary>
        /// Reads a string of '0' and '1' as a binary number and returns 0 for empty input or any
        /// other character. When the last bit is '1', one more is added: "10" gives 2, but "101"
        /// gives 6.
        /// </summary>
        private static long BinToDec(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            long val = 0;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c != '0' && c != '1') return 0;
                val = (val << 1) + (c - '0');
            }
            if (str[str.Length - 1] == '1') val++;
            return val;
        }

        /// <summary>
        /// Gives the length as two digits, for example 8 becomes "08". A null string counts as
        /// length 0.
        /// </summary>
        private static string LenStr(string str)
        {
            if (str == null) str = string.Empty;
            return str.Length.ToString("D2");
        }

        /// <summary>
        /// Accepts only yyyy-MM-dd in the invariant culture. A blank or unparsable value becomes
        /// 2050-12-31.
        /// </summary>
        private static DateTime TarihKapanis(string tarihKapanisIso)
        {
            if (string.IsNullOrWhiteSpace(tarihKapanisIso))
                return new DateTime(2050, 12, 31, 0, 0, 0, DateTimeKind.Unspecified);

            if (!DateTime.TryParseExact(
                    tarihKapanisIso.Trim(),
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var t))
                return new DateTime(2050, 12, 31, 0, 0, 0, DateTimeKind.Unspecified);

            return DateTime.SpecifyKind(t.Date, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Drops the time part and returns the whole number of days from ToOADate. An
        /// ArgumentException is logged and gives 0.
        /// </summary>
        private static long TruncDate(DateTime tarihGun)
        {
            var dt = tarihGun;
            if (dt.TimeOfDay != TimeSpan.Zero || dt.Kind != DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt.Date, DateTimeKind.Unspecified);

            try
            {
                var oa = dt.ToOADate();
                return Convert.ToInt64(Math.Truncate(oa));
            }
            catch (ArgumentException ex)
            {
                Helpers.ToolHatalogInsert("","","", ex.Message,"TruncDate");
                return 0;
            }
        }

        /// <summary>
        /// Turns the closing date into a day number, clamped to 0..99999 and padded to five digits.
        /// </summary>
        private static string GetKapanisTarih(string tarihKapanisIso)
        {
            long val = TruncDate(TarihKapanis(tarihKapanisIso));
            if (val < 0) val = 0;
            if (val > 99999) val = 99999;

            return val.ToString("D5", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Values of 0 or less and the value 99999999 both count as a missing id, and the matching
        /// record is created first. A new license is built only when both local ids are positive. A
        /// null request returns EksikVeri straight away.
        /// </summary>
        public static FirmaSifreResult SifreVer(FirmaSifreRequest request)
        {
            var local = new FirmaSifreLocal();
            var result = new FirmaSifreResult();

            if (request == null)
            {
                ErrSonuc(result, "EksikVeri", "Eksik Veri");
                return result;
            }

            // The incoming protection code is echoed back and later written to the firma_sifre
            // log.
            result.KorumaNo = request.KorumaNo;

            try
            {
                local.FirmaId = request.FirmaId <= 0 || request.FirmaId == 99999999 ? 0 : request.FirmaId;
                local.PcId = request.PcId <= 0 || request.PcId == 99999999 ? 0 : request.PcId;

                int oldPcId = 0;

                // Only request.FirmaId and request.PcId are updated by the create helpers; local
                // keeps the values normalized above.
                if (local.FirmaId == 0)
                    SifreFirmaEkle(result, request);

                if (local.PcId == 0)
                    SifrePcEkle(result, request);

                if (local.FirmaId > 0 && local.PcId > 0)
                {
                    YeniSifreUret(result, request, local);

                    // On success, Kod and Mesaj set by YeniSifreUret are replaced after logging.
                    if (result.State)
                    {
                        SifreLogEkle(result, request);
                        result.Kod = "IslemTamam";
                        result.Mesaj = "İşlem Başarılı.";
                    }
                    else
                    {
                        // oldPcId is set to 0 above and is never changed in this method.
                        if (oldPcId > 0)
                        {
                            Helpers.SqlExecute(
                                "DELETE FROM firma_pc WHERE PcId = @PcId",
                                new MySqlParameter("@PcId", oldPcId));
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Helpers.ToolHatalogInsert("", "firma_kart/firma_pc/firma_sifre", "", ex.Message, "SifreVer");
                ErrSonuc(result, "HataliIslem", "Lisans İşleminde Hata Oluştu! HATA : " + ex.Message);
                return result;
            }
        }
    }
}
