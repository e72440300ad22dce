/*
 * Result model with the shared Success, State, Kod and Mesaj fields plus KorumaNo, LisansNo and
 * Kontrol; State starts true and the strings start empty.
 */
namespace SistemKontrol.Core.API.Repositories;


/// <summary>Firma_Sifre_Oku sonucu.</summary>
public class FirmaSifreResult
{
    public bool Success { get; set; }
    public bool State { get; set; } = true;
    public string Kod { get; set; } = "";
    public string Mesaj { get; set; } = "";
    public string KorumaNo { get; set; } = "";
    public string LisansNo { get; set; } = "";
    public int Kontrol { get; set; }
}
