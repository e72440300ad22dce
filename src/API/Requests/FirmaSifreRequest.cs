/*
 * Carries firm, program and machine ids, VersiyonNo, PcAdi, MainId, MacId and KorumaNo.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaSifreRequest
{
    public int    FirmaId    { get; set; }
    public int    ProgramId  { get; set; }
    public int    PcId       { get; set; }
    public string VersiyonNo { get; set; } = "";
    public string PcAdi      { get; set; } = "";
    public string MainId     { get; set; } = "";
    public string MacId      { get; set; } = "";
    public string KorumaNo   { get; set; } = "";
}
