/*
 * Identifies one message by MesajId and MesajTipi within a firm and program.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaMesajOkuRequest
{
    public int    FirmaId   { get; set; }
    public int    ProgramId { get; set; }
    public int    MesajId   { get; set; }
    public string MesajTipi { get; set; } = "";
}
