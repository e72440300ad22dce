/*
 * Summary request keyed by ProgramId, PcAdi and VersiyonNo.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaKartOzetRequest
{
    public int    ProgramId  { get; set; }
    public string PcAdi      { get; set; } = "";
    public string VersiyonNo { get; set; } = "";
}
