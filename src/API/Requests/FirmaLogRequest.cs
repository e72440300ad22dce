/*
 * Log payload identifying the firm, program and machine by id, name and the MainId and MacId
 * identifiers, plus SirketSayi and SirketAdi.
 */
namespace SistemKontrol.Core.API.Requests;

public sealed class FirmaLogRequest
{
    public int    FirmaId     { get; set; }
    public int    ProgramId   { get; set; }
    public int    PcId        { get; set; }
    public int    SirketSayi  { get; set; }
    public string VersiyonNo  { get; set; } = "";
    public string PcTanim     { get; set; } = "";
    public string PcAdi       { get; set; } = "";
    public string MainId      { get; set; } = "";
    public string MacId       { get; set; } = "";
    public string SirketAdi   { get; set; } = "";
}
