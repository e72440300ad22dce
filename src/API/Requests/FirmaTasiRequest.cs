/*
 * Carries a single value, EskiFirmaId.
 */
namespace SistemKontrol.Core.API.Requests;

public sealed class FirmaTasiRequest
{
    public int EskiFirmaId { get; set; }
}
