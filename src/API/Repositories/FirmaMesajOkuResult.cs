/*
 * Result type with the same Success, State, Kod and Mesaj fields as the other results, plus a firm
 * id, a message id and a Durum flag.
 */
namespace SistemKontrol.Core.API.Repositories
{
    public class FirmaMesajOkuResult
    {
        public bool Success { get; set; }
        public bool State { get; set; } = true;
        public string Kod { get; set; } = "";
        public string Mesaj { get; set; } = "";
        public int FirmaId { get; set; }
        public long MesajId { get; set; }
        public bool Durum { get; set; }
    }
}
