namespace SistemKontrol.Core.API.Repositories;

/// <summary>Firma_Log_Kayit sonucu.</summary>
public class FirmaLogResult
{
    public bool Success { get; set; }
    /// <summary>
    /// State starts true; each step of the log flow sets it false to stop the flow.
    /// </summary>
    public bool State { get; set; } = true;
    public string Kod { get; set; } = "";
    public string Mesaj { get; set; } = "";
    public int Kontrol { get; set; }
    public int FirmaId { get; set; }
    public int PcId { get; set; }
    public string PcTanim { get; set; } = "";
    public int SistemAktif { get; set; }
    public int LisansAktif { get; set; }
    public int LisansIptal { get; set; }
    public string ModulList { get; set; } = "";
    public int VUpdate { get; set; }
    public int MesajSayi { get; set; }
}
