/*
 * Carries firm, machine, program and version values with the MesajIcerik text; here ProgramId is a
 * string.
 */
namespace SistemKontrol.Core.API.Requests;

public sealed class FirmaOneriKayitRequest
{
    public int    FirmaId     { get; set; }
    public int    PcId        { get; set; }
    public string ProgramId   { get; set; } = "";
    public string VersiyonNo  { get; set; } = "";
    public string MesajIcerik { get; set; } = "";
}
