/*
 * Input for FirmaDevirKontrol, matched on FirmaId and ProgramId.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaDevirRequest
{
    public int    FirmaId   { get; set; }
    public int    ProgramId { get; set; }
}
