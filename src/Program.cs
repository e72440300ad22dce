/*
 * Starts the web service. Configuration is handed to ConfigHelper, the caller's IP address is made
 * available to the repositories through ClientIpProvider, and thirteen POST routes are mapped
 * under /api. Each route binds the JSON body to its request type, calls one static repository
 * method synchronously and returns that method's result object as JSON.
 */
using SistemKontrol.Core;
using SistemKontrol.Core.API.Repositories;
using SistemKontrol.Core.API.Requests;
using SistemKontrol.Core.Config;

var builder = WebApplication.CreateBuilder(args);
// Before anything touches Helpers, whose connection strings are read once.
ConfigHelper.UseConfiguration(builder.Configuration);
// Registers IHttpContextAccessor, which is resolved once from the built app for the IP provider
// below.
builder.Services.AddHttpContextAccessor();

var app = builder.Build();

var httpContext = app.Services.GetRequiredService<IHttpContextAccessor>();
// The lambda runs on each call and reads the current request's remote address. Outside a request,
// or when no address is set, it yields an empty string.
ClientIpProvider.SetProvider(() => httpContext.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? "");

app.MapPost("/api/FirmaBayi", (FirmaBayiRequest request) => FirmaBayiRepository.FirmaBayiKart(request));
app.MapPost("/api/FirmaDevir", (FirmaDevirRequest request) => FirmaDevirRepository.FirmaDevirKontrol(request));
app.MapPost("/api/FirmaKartOzet", (FirmaKartOzetRequest request) => FirmaKartOzetRepository.FirmaKartOzetKayit(request));
app.MapPost("/api/FirmaKartDetay", (FirmaKartDetayRequest request) => FirmaKartDetayRepository.FirmaKartDetayKayit(request));
app.MapPost("/api/FirmaLog", (FirmaLogRequest request) => FirmaLogRepository.FirmaLogKayit(request));
app.MapPost("/api/FirmaMesajGetir", (FirmaMesajGetirRequest request) => FirmaMesajGetirRepository.FirmaMesajlar(request));
app.MapPost("/api/FirmaMesajKontrol", (FirmaMesajKontrolRequest request) => FirmaMesajKontrolRepository.MesajKontrol(request));
app.MapPost("/api/FirmaMesajOku", (FirmaMesajOkuRequest request) => FirmaMesajOkuRepository.FirmaMesajlarOku(request));
app.MapPost("/api/FirmaOneriKayit", (FirmaOneriKayitRequest request) => FirmaOneriKayitRepository.FirmaOneriKaydet(request));
app.MapPost("/api/FirmaPcKayit", (FirmaPcKayitRequest request) => FirmaPcKayitRepository.FirmaPcEkle(request));
app.MapPost("/api/FirmaPcKontrol", (FirmaPcKontrolRequest request) => FirmaPcKontrolRepository.FirmaPcIdKontrol(request));
app.MapPost("/api/FirmaSifre", (FirmaSifreRequest request) => FirmaSifreRepository.SifreVer(request));
app.MapPost("/api/FirmaTasi", (FirmaTasiRequest request) => FirmaTasiRepository.FirmaTasiKayit(request));

app.Run();
