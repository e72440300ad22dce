/*
 * Request keyed by FirmaId and ProgramId.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaMesajGetirRequest
{
    public int FirmaId   { get; set; }
    public int ProgramId { get; set; }
}
