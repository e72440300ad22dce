/*
 * Request keyed by FirmaId and ProgramId.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaMesajKontrolRequest
{
    public int FirmaId   { get; set; }
    public int ProgramId { get; set; }
}
