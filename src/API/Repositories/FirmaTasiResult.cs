/*
 * Result of moving a company: success and state flags, code, message, and the new company id.
 */
namespace SistemKontrol.Core.API.Repositories
{
    public sealed class FirmaTasiResult
    {
        public bool Success { get; set; } = true;
        public bool State { get; set; } = true;
        public string Kod { get; set; } = "";
        public string Mesaj { get; set; } = "";
        public int YeniFirmaId { get; set; }
    }
}
