namespace SistemKontrol.Core.API.Requests;

/// <summary>
/// Machine payload with ids, version, PcTanim, PcAdi, and the MainId and MacId identifiers.
/// </summary>
public sealed class FirmaPcKayitRequest
{
    public int    PcId       { get; set; }
    public int    FirmaId    { get; set; }
    public int    ProgramId  { get; set; }
    public string VersiyonNo { get; set; } = "";
    /// <summary>
    /// Defaults to 1 when the caller leaves it unset.
    /// </summary>
    public int    PcAktif    { get; set; } = 1;
    public string PcTanim    { get; set; } = "";
    public string PcAdi      { get; set; } = "";
    public string MainId     { get; set; } = "";
    public string MacId      { get; set; } = "";
}
