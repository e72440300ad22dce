/*
 * Input for FirmaBayiKart, whose query filters on BayiKodu only.
 */
namespace SistemKontrol.Core.API.Requests;

public class FirmaBayiRequest
{
    public int     FirmaId  { get; set; }
    public string BayiKodu { get; set; } = "";
}
