/*
 * Result codes written to the Kod field by ErrSonuc. Each constant's value is spelled exactly like
 * its own name, so a code received as text matches its identifier. The company move in
 * FirmaTasiRepository uses EksikVeri, HataliIslem and FirmaKayitYok from this set.
 */
namespace SistemKontrol.Core.API.Models;

/// <summary>
/// Members are const strings, so each value is compiled into the code that references it; changing
/// one means rebuilding those callers too.
/// </summary>
public static class SonucKodlari
{
    public const string IslemTamam             = "IslemTamam";
    public const string EksikVeri               = "EksikVeri";
    public const string HataliIslem             = "HataliIslem";
    public const string FirmaKayitYok           = "FirmaKayitYok";
    public const string FirmaKayitHata          = "FirmaKayitHata";
    public const string FirmaPasif              = "FirmaPasif";
    public const string PcKayitYok              = "PcKayitYok";
    public const string PcKayitHata             = "PcKayitHata";
    public const string PcPasif                 = "PcPasif";
    public const string PcHakYok                = "PcHakYok";
    public const string FirmaBlock              = "FirmaBlock";
    public const string PcBlock                 = "PcBlock";
    public const string IpBlock                 = "IpBlock";
    public const string ErrEkKullanici          = "ErrEkKullanici";
    public const string LogKayitHata            = "LogKayitHata";
    public const string ProgramIdHata           = "ProgramIdHata";
    public const string OnlineLisansPasif       = "OnlineLisansPasif";
    public const string LisansSuresiDoldu       = "LisansSuresiDoldu";
    public const string LisansIptal             = "LisansIptal";
    public const string FirmaTasiUygunKayitYok  = "FirmaTasiUygunKayitYok";
}
