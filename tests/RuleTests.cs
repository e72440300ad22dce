/*
 * Failure paths and edge cases, mostly as theories whose data rows each vary one condition. They
 * cover blocked starts in FirmaLog, firm states in FirmaDevir, licence refusals and the first call
 * in FirmaSifre, and PC naming and seat limits in FirmaPcKayit. They also cover message types,
 * empty suggestions, kept consent flags and the move rules of FirmaTasi.
 */
using Xunit;

namespace SistemKontrol.Core.Tests;

/// <summary>The rules and error paths the jobs rest on, related cases grouped.</summary>
public class RuleTests(ApiFixture api) : ApiTest(api)
{
    [Theory]
    [InlineData("firma yok", "FirmaKayitYok", "")]
    [InlineData("ip engelli", "IpBlock", "IP BLOCK")]
    [InlineData("firma pasif", "FirmaBlock", "FİRMA BLOCK")]
    [InlineData("ek kullanıcı", "ErrEkKullanici", "")]
    public async Task FirmaLog_stops_a_blocked_start(string durum, string kod, string aciklama)
    {
        // Without a firm only the firma_pc row exists. Every other case has an active firm, except
        // firma pasif, which sets SistemAktif 0.
        if (durum != "firma yok") Firma(1, new { SistemAktif = durum == "firma pasif" ? 0 : 1 });
        if (durum == "ip engelli") Insert("tool_ip_blocklist", new { ModemIp = "127.0.0.1", IpDurum = 0 });
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, MainId = "M1" });
        // A second PC exceeds the single seat that firma_detay gives by default.
        if (durum == "ek kullanıcı") Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, MainId = "M2" });

        var r = await Post("FirmaLog", new { FirmaId = 1, ProgramId = 701, PcId = 1, MainId = "M1" });

        Assert.Equal(kod, Kod(r));
        Assert.False(r.GetProperty("state").GetBoolean());
        Assert.Equal(durum == "firma yok" ? 0 : -1, Int(r, "kontrol"));
        // The IP and passive-firm cases also expect a reason written into firma_detay.Aciklama.
        if (aciklama != "") Assert.Equal(aciklama, Scalar("SELECT Aciklama FROM firma_detay WHERE FirmaId = @FirmaId", new { FirmaId = 1 }));
    }

    [Theory]
    [InlineData(1, 1, -1)]
    [InlineData(0, 2, -2)]
    public async Task FirmaDevir_tells_demo_and_passive_firms(int sistemAktif, int satisDurum, int durum)
    {
        // Row (1,1) has an active firm with SatisDurum 1 and expects -1. Row (0,2) has an inactive
        // firm with SatisDurum 2 and expects -2.
        Firma(1, new { SistemAktif = sistemAktif, SatisDurum = satisDurum });

        var r = await Post("FirmaDevir", new { FirmaId = 1, ProgramId = 701 });

        Assert.Equal(durum, Int(r, "durum"));
    }

    [Fact]
    public async Task FirmaSifre_first_call_creates_the_firm_and_its_pc()
    {
        // With FirmaId and PcId 0 and an empty KorumaNo, the call is expected to create three
        // things. They are firm 1 named after PcAdi, its firma_detay row, and its first PC, PC-1.
        await Post("FirmaSifre", new { FirmaId = 0, ProgramId = 701, PcId = 0, VersiyonNo = "2.4", PcAdi = "YENI-PC", MainId = "M9", KorumaNo = "" });

        Assert.Equal(1, Count("firma_kart", new { FirmaAdi = "YENI-PC" }));
        Assert.Equal(1, Count("firma_detay", new { ProgramId = 701, VersiyonNo = "2.4" }));
        Assert.Equal(1, Count("firma_pc", new { FirmaId = 1, ProgramId = 701, MainId = "M9", PcTanim = "PC-1" }));
    }

    [Theory]
    [InlineData("SistemAktif", "0", 3, "FirmaPasif")]
    [InlineData("LisansIptal", "1", 3, "LisansIptal")]
    [InlineData("LisansAktif", "0", 3, "OnlineLisansPasif")]
    [InlineData("TarihKapanis", "2020-01-01", 3, "LisansSuresiDoldu")]
    [InlineData("TarihKapanis", "", 4, "FirmaKayitHata")]
    public async Task FirmaSifre_refuses_without_a_valid_licence(string kolon, string deger, int korumaFirmaId, string kod)
    {
        Firma(3, new { LisansAktif = 1 });
        // No WHERE is needed, since Firma made the only firma_detay row. Each data row breaks one
        // licence condition.
        Exec($"UPDATE firma_detay SET {kolon} = @deger", new { deger });
        Insert("firma_pc", new { FirmaId = 3, ProgramId = 701, MainId = "M1" });

        var r = await Post("FirmaSifre", new
        {
            FirmaId = 3, ProgramId = 701, PcId = 1, MainId = "M1", KorumaNo = JobTests.KorumaNo(korumaFirmaId, 1, 701),
        });

        Assert.Equal(kod, Kod(r));
        // Every refusal is expected to return an empty lisansNo and to log nothing to firma_sifre.
        Assert.Equal("", r.GetProperty("lisansNo").GetString());
        Assert.Equal(0, Count("firma_sifre"));
    }

    [Fact]
    public async Task FirmaPcKayit_names_the_next_free_pc_number_and_keeps_a_given_name()
    {
        // Five seats leave room, and with the existing PC-2 and the custom-named Kasa the next PC
        // is expected to be PC-3.
        Firma(1, new { PCKullanici = 5 });
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, PcTanim = "PC-2", MainId = "M1" });
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, PcTanim = "Kasa", MainId = "M2" });

        var yeni = await Post("FirmaPcKayit", new { FirmaId = 1, ProgramId = 701, MainId = "M3" });
        // A PcTanim sent with the request is kept as the name instead of a generated one.
        var adli = await Post("FirmaPcKayit", new { FirmaId = 1, ProgramId = 701, MainId = "M4", PcTanim = "Depo" });

        Assert.Equal("PC-3", yeni.GetProperty("pcTanim").GetString());
        Assert.Equal("Depo", adli.GetProperty("pcTanim").GetString());
        Assert.Equal(1, Count("firma_pc", new { MainId = "M4", PcTanim = "Depo" }));
    }

    [Fact]
    public async Task FirmaPcKayit_refuses_a_new_pc_past_the_seat_count()
    {
        // Firma leaves PCKullanici at its default of one seat, which PC-1 already takes.
        Firma(1);
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, PcTanim = "PC-1", MainId = "M1" });

        var r = await Post("FirmaPcKayit", new { FirmaId = 1, ProgramId = 701, MainId = "M2" });

        Assert.Equal("ErrEkKullanici", Kod(r));
        Assert.Equal(1, Count("firma_pc"));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public async Task FirmaPcKayit_refreshes_a_known_pc_without_a_second_row(int pcKullanici)
    {
        // With one seat or two, a PC sent with its known PcId and MainId is expected to be updated
        // in place, so the seat check does not block it.
        Firma(1, new { PCKullanici = pcKullanici });
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, PcTanim = "PC-1", MainId = "M1", VersiyonNo = "1.0" });

        var r = await Post("FirmaPcKayit", new { PcId = 1, FirmaId = 1, ProgramId = 701, MainId = "M1", PcTanim = "PC-1", PcAdi = "KASA", VersiyonNo = "2.0" });

        Assert.Equal("IslemTamam", Kod(r));
        Assert.Equal(1, Int(r, "pcId"));
        Assert.Equal("PC-1", r.GetProperty("pcTanim").GetString());
        Assert.Equal(1, Count("firma_pc"));
        Assert.Equal(1, Count("firma_pc", new { PcId = 1, PcAdi = "KASA", VersiyonNo = "2.0" }));
    }

    [Fact]
    public async Task FirmaMesajOku_copies_a_general_message_as_read_and_refuses_other_types()
    {
        Insert("genel_mesaj", new { ProgramId = 701, Tarih = "2026-02-12 10:00", Konu = "Duyuru", Mesaj = "Yeni sürüm", UrlAdi = "u", UrlAdres = "a" });

        var genel = await Post("FirmaMesajOku", new { FirmaId = 1, ProgramId = 701, MesajId = 1, MesajTipi = "genel" });
        // This is the same message id, but a type other than firma or genel is expected to be
        // refused.
        var diger = await Post("FirmaMesajOku", new { FirmaId = 1, ProgramId = 701, MesajId = 1, MesajTipi = "ozel" });

        Assert.Equal("IslemTamam", Kod(genel));
        // The general message is expected to be copied into firma_mesaj with its date and subject,
        // already marked read and linked by GenelMesajId.
        Assert.Equal(1, Count("firma_mesaj",
            new { MesajId = Int(genel, "mesajId"), FirmaId = 1, GenelMesajId = 1, MesajTarih = "2026-02-12 10:00", Konu = "Duyuru", Okundu = 1 }));
        Assert.Equal("EksikVeri", Kod(diger));
        Assert.Equal(1, Count("firma_mesaj"));
    }

    [Fact]
    public async Task FirmaOneriKayit_refuses_empty_text()
    {
        // Whitespace-only text counts as empty, matching the trimming seen in JobTests.
        var r = await Post("FirmaOneriKayit", new { FirmaId = 1, ProgramId = "701", MesajIcerik = "   " });

        Assert.Equal("EksikVeri", Kod(r));
        Assert.Equal(0, Count("firma_oneri"));
    }

    [Fact]
    public async Task FirmaKartDetay_keeps_a_consent_flag_left_out()
    {
        Firma(1);
        // Both flags start at 1. The request leaves out OnayCerez and sends OnayKVKK 0, so only
        // OnayKVKK is expected to change.
        Exec("UPDATE firma_kart SET OnayCerez = @Onay, OnayKVKK = @Onay", new { Onay = 1 });

        var r = await Post("FirmaKartDetay", new { FirmaId = 1, FirmaAdi = "Yeni Ad", OnayKVKK = 0 });

        Assert.Equal("IslemTamam", Kod(r));
        Assert.Equal(1, Count("firma_kart", new { FirmaId = 1, FirmaAdi = "Yeni Ad", OnayCerez = 1, OnayKVKK = 0 }));
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public async Task FirmaTasi_moves_quick_sale_and_undated_firms(int hizliSatis, bool tarihli)
    {
        // Satis 3 with HizliSatisAktif 1 is expected to give firm 1 a second firma_detay row for
        // program 701. tarihli decides whether TarihInsert is set.
        Insert("firmalar", new
        {
            FirmaAdi = "Eski", Aktif = 1, OnlineSifre = 1, Satis = 3, ProgramTip = 501, HizliSatisAktif = hizliSatis,
            TarihInsert = tarihli ? new DateTime(2020, 1, 2) : (DateTime?)null,
        }, eski: true);

        var r = await Post("FirmaTasi", new { EskiFirmaId = 1 });

        Assert.True(r.GetProperty("state").GetBoolean());
        Assert.Equal(1 + hizliSatis, Count("firma_detay", new { FirmaId = 1, SatisDurum = 3 }));
        Assert.Equal(hizliSatis, Count("firma_detay", new { FirmaId = 1, ProgramId = 701 }));
        // The cast gives the anonymous property a type, and Count turns its null into IS NULL.
        Assert.Equal(tarihli ? 0 : 1, Count("firma_detay", new { FirmaId = 1, TarihInstall = (string?)null }));
    }

    [Theory]
    [InlineData(7, 2, "")]
    [InlineData(0, 1, "FirmaKayitYok")]
    public async Task FirmaTasi_moves_nothing_for_a_moved_or_ineligible_firm(int yeniFirmaId, int satis, string kod)
    {
        // Row (7,2) is a firm already moved to 7, which is returned as is with an empty code. Row
        // (0,1) is not yet moved, and its Satis 1 is expected to be refused as FirmaKayitYok.
        Insert("firmalar", new { YeniFirmaId = yeniFirmaId, FirmaAdi = "Eski", Aktif = 1, OnlineSifre = 1, Satis = satis }, eski: true);

        var r = await Post("FirmaTasi", new { EskiFirmaId = 1 });

        Assert.Equal(yeniFirmaId, Int(r, "yeniFirmaId"));
        Assert.Equal(kod, Kod(r));
        Assert.Equal(0, Count("firma_kart"));
    }
}
