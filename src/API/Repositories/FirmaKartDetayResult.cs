/*
 * Result shape using the Success, State, Kod and Mesaj convention, plus a FirmaId.
 */
namespace SistemKontrol.Core.API.Repositories;

public class FirmaKartDetayResult
{
    public bool   Success   { get; set; }
    public bool   State     { get; set; }
    public string Kod       { get; set; } = "";
    public string Mesaj     { get; set; } = "";
    public int    FirmaId   { get; set; }
}
