/*
 * Firm card detail payload holding contact, address and tax fields, the BayiKodu, BayiSatis and
 * three Onay flags.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaKartDetayRequest
{
    public int     FirmaId      { get; set; }
    public string  FirmaAdi     { get; set; } = "";
    public string  YetkiliAdi   { get; set; } = "";
    public string  Telefon1     { get; set; } = "";
    public string  Telefon2     { get; set; } = "";
    public string  EPosta       { get; set; } = "";
    public string  Web          { get; set; } = "";
    public string  Adres        { get; set; } = "";
    public string  Ilce         { get; set; } = "";
    public string  Sehir        { get; set; } = "";
    public string  VergiDaire   { get; set; } = "";
    public string  VergiNo      { get; set; } = "";
    public string  BayiKodu     { get; set; } = "";
    public int     BayiSatis    { get; set; }
    /// <summary>
    /// Nullable, so an omitted Onay value stays distinct from 0; if it goes through the int? Prm
    /// overload, though, null is stored as 0.
    /// </summary>
    public int?    OnayCerez         { get; set; }
    public int?    OnayAcikRiza      { get; set; }
    public int?    OnayKVKK          { get; set; }
}
