/*
 * Happy-path tests, one per route. Each test arranges rows in the test databases, posts one
 * request, and checks both the returned fields and what landed in the tables. KorumaNo builds the
 * protection number that FirmaSifre receives, and RuleTests reuses it.
 */
using Xunit;

namespace SistemKontrol.Core.Tests;

/// <summary>One call a job, through its route as Program.cs maps it.</summary>
public class JobTests(ApiFixture api) : ApiTest(api)
{
    [Fact]
    public async Task FirmaBayi_reads_the_dealer_card_by_code()
    {
        Insert("bayi_kart", new { BayiKodu = "B01", BayiAdi = "Merkez Bayi", Yetkili = "Ali", Telefon = "555", Sehir = "Ankara" });

        // The dealer code is padded with spaces yet is still expected to find the B01 card.
        var r = await Post("FirmaBayi", new { FirmaId = 1, BayiKodu = " B01 " });

        Assert.Equal("IslemTamam", Kod(r));
        Assert.Equal("Merkez Bayi", r.GetProperty("bayiAdi").GetString());
        Assert.Equal("Ankara", r.GetProperty("sehir").GetString());
    }

    [Fact]
    public async Task FirmaDevir_allows_a_sold_active_program()
    {
        // SatisDurum 2 on an active firm is the case expected to yield durum 1; RuleTests covers
        // other values.
        Firma(1, new { SatisDurum = 2 });

        var r = await Post("FirmaDevir", new { FirmaId = 1, ProgramId = 701 });

        Assert.Equal("IslemTamam", Kod(r));
        Assert.Equal(1, Int(r, "durum"));
    }

    [Fact]
    public async Task FirmaKartOzet_creates_a_demo_firm_named_after_the_pc()
    {
        // The request carries no FirmaId. The new id is read from the result and used in the
        // checks below.
        var r = await Post("FirmaKartOzet", new { ProgramId = 701, PcAdi = "KASA-1", VersiyonNo = "2.4" });

        Assert.Equal("IslemTamam", Kod(r));
        var firmaId = Int(r, "firmaId");
        Assert.Equal("KASA-1", Scalar("SELECT FirmaAdi FROM firma_kart WHERE FirmaId = @firmaId", new { firmaId }));
        // Only PcAdi, ProgramId and VersiyonNo are sent, so SistemAktif 1, SatisDurum 1,
        // PCKullanici 1 and LisansAktif 0 come from firma_detay's column defaults.
        Assert.Equal(1, Count("firma_detay",
            new { FirmaId = firmaId, ProgramId = 701, VersiyonNo = "2.4", SistemAktif = 1, SatisDurum = 1, PCKullanici = 1, LisansAktif = 0 }));
    }

    [Fact]
    public async Task FirmaKartDetay_writes_the_card_and_consents()
    {
        Firma(1);

        // Every card field and all three consent flags are sent, so no COALESCE keeps an old
        // value.
        var r = await Post("FirmaKartDetay", new
        {
            FirmaId = 1, FirmaAdi = "Deniz Ltd", YetkiliAdi = "Ayşe", Telefon1 = "111", Telefon2 = "222", EPosta = "a@b.c",
            Web = "w", Adres = "Cad. 1", Ilce = "Konak", Sehir = "İzmir", VergiDaire = "VD", VergiNo = "123", BayiKodu = "B01",
            BayiSatis = 1, OnayCerez = 1, OnayAcikRiza = 1, OnayKVKK = 1,
        });

        Assert.Equal("IslemTamam", Kod(r));
        Assert.Equal(1, Count("firma_kart",
            new { FirmaId = 1, FirmaAdi = "Deniz Ltd", Sehir = "İzmir", VergiNo = "123", BayiSatis = 1, OnayCerez = 1, OnayAcikRiza = 1, OnayKVKK = 1 }));
    }

    [Fact]
    public async Task FirmaLog_refreshes_the_firm_and_writes_the_log()
    {
        Firma(1, new { LisansAktif = 1, ModulList = "101" });
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, PcTanim = "PC-1", MainId = "M1" });
        Insert("firma_mesaj", new { FirmaId = 1, Konu = "k", Okundu = 0 });
        Insert("genel_mesaj", new { Konu = "g" });

        // The stored PcTanim PC-1 is expected back, not the sent PcAdi KASA.
        var r = await Post("FirmaLog", new { FirmaId = 1, ProgramId = 701, PcId = 1, SirketSayi = 3, VersiyonNo = "2.5", PcAdi = "KASA", MainId = "M1" });

        Assert.True(r.GetProperty("success").GetBoolean());
        Assert.True(r.GetProperty("state").GetBoolean());
        Assert.Equal("PC-1", r.GetProperty("pcTanim").GetString());
        Assert.Equal("101", r.GetProperty("modulList").GetString());
        // The count of 2 matches the firm's one unread message plus the one general message
        // arranged above.
        Assert.Equal(2, Int(r, "mesajSayi"));
        Assert.Equal(1, Count("firma_detay", new { FirmaId = 1, VersiyonNo = "2.5", SirketSayi = 3, ModemIp = "127.0.0.1" }));
        Assert.Equal(1, Count("firma_log", new { FirmaId = 1, PcId = 1, PcTanim = "PC-1", VersiyonNo = "2.5", ModemIp = "127.0.0.1" }));
    }

    [Fact]
    public async Task FirmaMesajGetir_lists_own_and_general_messages()
    {
        Insert("firma_mesaj", new { FirmaId = 1, ProgramId = 701, MesajTarih = "2026-01-02 10:00", Konu = "Özel", Mesaj = "m1" });
        Insert("firma_mesaj", new { FirmaId = 2, ProgramId = 701, MesajTarih = "2026-01-03 10:00", Konu = "Başka" });
        Insert("genel_mesaj", new { ProgramId = 701, Tarih = "2026-01-05 10:00", Konu = "Genel", Mesaj = "m2" });

        var r = await Post("FirmaMesajGetir", new { FirmaId = 1, ProgramId = 701 });

        Assert.Equal("IslemTamam", Kod(r));
        var list = r.GetProperty("mesajList").EnumerateArray()
                    .Select(m => m.GetProperty("mesajTipi").GetString() + ":" + m.GetProperty("mesajKonu").GetString());
        // Firm 2's message is left out, and the later-dated general message is expected before the
        // firm's own one.
        Assert.Equal(["genel:Genel", "firma:Özel"], list);
    }

    [Fact]
    public async Task FirmaMesajKontrol_counts_new_and_all_messages()
    {
        Insert("firma_mesaj", new { FirmaId = 1, ProgramId = 701, Okundu = 0 });
        Insert("firma_mesaj", new { FirmaId = 1, ProgramId = 701, Okundu = 1 });
        Insert("genel_mesaj", new { ProgramId = 701 });
        Insert("genel_mesaj", new { ProgramId = 702 });

        var r = await Post("FirmaMesajKontrol", new { FirmaId = 1, ProgramId = 701 });

        Assert.Equal("IslemTamam", Kod(r));
        // The expected 2 fits the unread firm message plus the program 701 general message. The
        // expected 3 adds the read firm message. The program 702 general message appears in
        // neither.
        Assert.Equal(2, Int(r, "yeniMesaj"));
        Assert.Equal(3, Int(r, "toplamMesaj"));
    }

    [Fact]
    public async Task FirmaMesajOku_marks_the_firms_message_read()
    {
        Insert("firma_mesaj", new { FirmaId = 1, ProgramId = 701, Okundu = 0 });

        var r = await Post("FirmaMesajOku", new { FirmaId = 1, ProgramId = 701, MesajId = 1, MesajTipi = "firma" });

        Assert.Equal("IslemTamam", Kod(r));
        Assert.Equal(1, Count("firma_mesaj", new { MesajId = 1, Okundu = 1 }));
        // Scalar must return a non-null string, so the call has to set OkumaTarih.
        Assert.NotNull(Scalar("SELECT OkumaTarih FROM firma_mesaj WHERE MesajId = @MesajId", new { MesajId = 1 }) as string);
    }

    [Fact]
    public async Task FirmaOneriKayit_stores_the_suggestion()
    {
        var r = await Post("FirmaOneriKayit", new { FirmaId = 1, PcId = 2, ProgramId = "701", VersiyonNo = "2.4", MesajIcerik = "  Rapor ekleyin " });

        Assert.Equal("IslemTamam", Kod(r));
        // OneriId 1 follows from the truncated table. The stored text is expected trimmed of its
        // surrounding spaces, with SatisDurum set to 1.
        Assert.Equal(1, Int(r, "oneriId"));
        Assert.Equal(1, Count("firma_oneri", new { OneriId = 1, FirmaId = 1, ProgramId = "701", MesajIcerik = "Rapor ekleyin", SatisDurum = 1 }));
    }

    [Fact]
    public async Task FirmaPcKayit_registers_a_new_pc()
    {
        Firma(1);

        var r = await Post("FirmaPcKayit", new { FirmaId = 1, ProgramId = 701, VersiyonNo = "2.4", PcAdi = "KASA", MainId = "M1", MacId = "AA" });

        Assert.Equal("IslemTamam", Kod(r));
        // The firm's first PC is expected to be named PC-1, whatever PcAdi is sent.
        Assert.Equal("PC-1", r.GetProperty("pcTanim").GetString());
        Assert.Equal(1, Count("firma_pc", new { PcId = Int(r, "pcId"), FirmaId = 1, MainId = "M1", PcTanim = "PC-1", PcAktif = 1 }));
    }

    [Fact]
    public async Task FirmaPcKontrol_finds_the_pc_by_main_id()
    {
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, PcTanim = "PC-1", MainId = "M1" });
        Insert("firma_pc", new { FirmaId = 1, ProgramId = 701, PcTanim = "PC-2", MainId = "M2" });

        var r = await Post("FirmaPcKontrol", new { FirmaId = 1, ProgramId = 701, MainId = "M2" });

        Assert.Equal("IslemTamam", Kod(r));
        // After truncation the second inserted row has PcId 2, so this result shows the lookup
        // went by MainId rather than taking the first row.
        Assert.Equal(2, Int(r, "pcId"));
        Assert.Equal("PC-2", r.GetProperty("pcTanim").GetString());
    }

    [Fact]
    public async Task FirmaSifre_issues_the_licence_number_and_logs_it()
    {
        Firma(3, new { LisansAktif = 1, ModulList = "101", TarihKapanis = "2030-06-30" });
        Insert("firma_pc", new { FirmaId = 3, ProgramId = 701, PcTanim = "PC-1", MainId = "M1" });
        // With firm 3, PC 1 and program 701, the number is 080808 followed by 00000001, 00000003
        // and 000002BD.
        var korumaNo = KorumaNo(firmaId: 3, pcId: 1, programId: 701);

        var r = await Post("FirmaSifre", new { FirmaId = 3, ProgramId = 701, PcId = 1, VersiyonNo = "2.6", PcAdi = "KASA", MainId = "M1", KorumaNo = korumaNo });

        Assert.Equal("IslemTamam", Kod(r));
        Assert.Equal(korumaNo, r.GetProperty("korumaNo").GetString());
        // 42, the lengths, the closing day (2030-06-30 is day 47664), PC, firm and program in hex, the modules.
        Assert.Equal("420802-080847-664000-000010-000000-300000-2BD14", r.GetProperty("lisansNo").GetString());
        // The issued pair is logged in firma_sifre, and the PC row takes the version sent with the
        // call.
        Assert.Equal(1, Count("firma_sifre", new { FirmaId = 3, PcId = 1, KorumaNo = korumaNo, LisansNo = r.GetProperty("lisansNo").GetString() }));
        Assert.Equal(1, Count("firma_pc", new { PcId = 1, VersiyonNo = "2.6" }));
    }

    [Fact]
    public async Task FirmaTasi_moves_an_eligible_firm_and_links_it_back()
    {
        // The source row sits in the old database's firmalar table. TarihInsert is a DateTime
        // there and is expected back as text in TarihInstall.
        Insert("firmalar", new
        {
            FirmaAdi = "Eski Firma", Yetkili = "Veli", Sehir = "Bursa", Aktif = 1, OnlineSifre = 1, Satis = 2,
            ProgramTip = 501, ModulList = "11", Tutar = 150.5, EkKullanici = 3, TarihInsert = new DateTime(2019, 4, 1, 9, 30, 0),
        }, eski: true);

        var r = await Post("FirmaTasi", new { EskiFirmaId = 1 });

        Assert.True(r.GetProperty("state").GetBoolean());
        var yeni = Int(r, "yeniFirmaId");
        Assert.Equal(1, Count("firma_kart", new { FirmaId = yeni, FirmaAdi = "Eski Firma", YetkiliAdi = "Veli", Sehir = "Bursa" }));
        // The pairs checked here are ProgramTip to ProgramId, Satis to SatisDurum, and EkKullanici
        // to PCKullanici.
        Assert.Equal(1, Count("firma_detay",
            new { FirmaId = yeni, ProgramId = 501, SatisDurum = 2, PCKullanici = 3, LisansAktif = 1, TarihInstall = "2019-04-01 09:30:00" }));
        // The old row is linked back through YeniFirmaId, which RuleTests relies on when it
        // expects a second move to be refused.
        Assert.Equal(yeni, Convert.ToInt32(Scalar("SELECT YeniFirmaId FROM firmalar WHERE FirmaId = @FirmaId", new { FirmaId = 1 }, eski: true)));
    }

    /// <summary>The client's protection number: three lengths, then PC, firm and program ids in hex.</summary>
    internal static string KorumaNo(int firmaId, int pcId, int programId)
        => "080808" + pcId.ToString("X8") + firmaId.ToString("X8") + programId.ToString("X8");
}
