/*
 * Pairs firm, machine and program ids with the MainId and MacId identifiers.
 */
namespace SistemKontrol.Core.API.Requests;

public sealed class FirmaPcKontrolRequest
{
    public int    FirmaId   { get; set; }
    public int    PcId      { get; set; }
    public int    ProgramId { get; set; }
    public string MainId    { get; set; } = "";
    public string MacId     { get; set; } = "";
}
