/*
 * ApiFixture boots Program.cs in memory against the test databases, and ApiTest gives each test an
 * HTTP client plus direct SQL helpers. Before each test, ApiTest truncates every table it lists.
 * The test then arranges rows with Insert or Firma, posts with Post, and checks the outcome with
 * Kod, Int, Scalar and Count. Tests run one at a time because they share the databases and the
 * single server of the api collection.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SistemKontrol.Core.Tests;

/// <summary>The service as Program.cs starts it, pointed at the *_test databases of db/setup.sh.</summary>
public sealed class ApiFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// Takip backs the service's Takip_ConnectionString and Eski its Exx_ConnectionString; the
    /// helpers below pick Eski when eski is true.
    /// </summary>
    public const string Takip = "Server=localhost;Port=3306;Database=sistem_takip_test;Uid=takip;Pwd=takip";
    public const string Eski  = "Server=localhost;Port=3306;Database=sistem_eski_test;Uid=takip;Pwd=takip";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Takip_ConnectionString", Takip);
        builder.UseSetting("ConnectionStrings:Exx_ConnectionString", Eski);
        // The test server leaves the caller's address unset; here every call comes from this machine.
        builder.ConfigureServices(s => s.AddSingleton<IStartupFilter, LoopbackCaller>());
    }

    private sealed class LoopbackCaller : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, go) => { context.Connection.RemoteIpAddress = IPAddress.Loopback; return go(); });
            next(app);
        };
    }
}

[CollectionDefinition("api")]
public sealed class ApiCollection : ICollectionFixture<ApiFixture> { }

/// <summary>Each test starts on empty tables and talks to the service over its routes.</summary>
[Collection("api")]
public abstract class ApiTest
{
    private static readonly string[] TakipTablolar =
    [
        "firma_kart", "firma_detay", "firma_pc", "firma_log", "firma_mesaj", "genel_mesaj",
        "firma_oneri", "firma_sifre", "tool_hatalog", "tool_ip_blocklist", "bayi_kart",
    ];

    private readonly HttpClient _client;

    protected ApiTest(ApiFixture api)
    {
        _client = api.CreateClient();
        // xUnit builds a new instance for each test, so every test starts on empty tables.
        // TRUNCATE also restarts auto-increment, which is why tests can expect ids such as 1 and
        // 2.
        foreach (var tablo in TakipTablolar) Exec("TRUNCATE TABLE " + tablo);
        Exec("TRUNCATE TABLE firmalar", eski: true);
    }

    protected async Task<JsonElement> Post(string name, object body)
    {
        var response = await _client.PostAsJsonAsync("/api/" + name, body);
        // A non-2xx status throws here. The result objects arrive with camelCase names, hence
        // lookups such as kod and state.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    protected static string Kod(JsonElement result) => result.GetProperty("kod").GetString()!;

    protected static int Int(JsonElement result, string name) => result.GetProperty(name).GetInt32();

    /// <summary>Inserts the anonymous object's properties as one row, as parameters.</summary>
    protected static void Insert(string table, object row, bool eski = false)
    {
        var names = row.GetType().GetProperties().Select(p => p.Name).ToList();
        // Table and column names are spliced into the SQL text; only the values are parameters,
        // each named after its property.
        Exec($"INSERT INTO {table} ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select(n => "@" + n))})",
             row, eski);
    }

    protected static void Exec(string sql, object? args = null, bool eski = false) => Command(sql, args, eski, c => c.ExecuteNonQuery());

    protected static object? Scalar(string sql, object? args = null, bool eski = false) => Command(sql, args, eski, c => c.ExecuteScalar());

    /// <summary>Rows whose columns equal the object's properties (a null one: IS NULL).</summary>
    protected static long Count(string table, object? where = null, bool eski = false)
    {
        // Prepending 1 = 1 keeps the WHERE clause valid when there is no filter. For example, new
        // { FirmaId = 1, Okundu = (int?)null } gives WHERE 1 = 1 AND FirmaId = @FirmaId AND Okundu
        // IS NULL.
        var conditions = (where?.GetType().GetProperties() ?? [])
            .Select(p => p.GetValue(where) is null ? $"{p.Name} IS NULL" : $"{p.Name} = @{p.Name}")
            .Prepend("1 = 1");
        return Convert.ToInt64(Scalar($"SELECT COUNT(*) FROM {table} WHERE {string.Join(" AND ", conditions)}", where, eski));
    }

    private static T Command<T>(string sql, object? args, bool eski, Func<MySqlCommand, T> run)
    {
        using var conn = new MySqlConnection(eski ? ApiFixture.Eski : ApiFixture.Takip);
        using var cmd = new MySqlCommand(sql, conn);
        // Each call opens its own connection, and null property values are sent as DBNull.
        foreach (var p in args?.GetType().GetProperties() ?? [])
            cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(args) ?? DBNull.Value);
        conn.Open();
        return run(cmd);
    }

    /// <summary>A firm with its firma_detay row for program 701; columns given override the defaults.</summary>
    protected static void Firma(int firmaId, object? detay = null)
    {
        Insert("firma_kart", new { FirmaId = firmaId, FirmaAdi = "Firma " + firmaId });
        Insert("firma_detay", new { FirmaId = firmaId, ProgramId = 701 });
        // Each overridden column is written by its own UPDATE after the insert, so columns not
        // named keep the table defaults.
        foreach (var p in detay?.GetType().GetProperties() ?? [])
            Exec($"UPDATE firma_detay SET {p.Name} = @Deger WHERE FirmaId = @FirmaId",
                 new { Deger = p.GetValue(detay), FirmaId = firmaId });
    }
}
