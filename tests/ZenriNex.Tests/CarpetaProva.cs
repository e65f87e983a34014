using System.Net;
using System.Text.Json;
using Bunit;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Services;

namespace ZenriNex.Tests;

/// <summary>
/// A temporary root folder with a settings file whose folders and addresses all point inside it
/// and at this machine.
/// </summary>
public sealed class CarpetaProva : IDisposable
{
    public string Arrel { get; } = Directory.CreateTempSubdirectory("dorrevel-").FullName;

    public CarpetaProva(Dictionary<string, object>? extra = null)
    {
        var configuracio = new Dictionary<string, object>
        {
            ["CarpetaDades"] = Path.Combine(Arrel, "Dades"),
            ["CarpetaObs"] = Path.Combine(Arrel, "OBS"),
            ["CarpetaLogos"] = Path.Combine(Arrel, "Logos"),
            ["CarpetaExports"] = Path.Combine(Arrel, "Exports"),
            ["CarpetaTemporades"] = Path.Combine(Arrel, "Temporades"),
            ["IpPcPrincipal"] = "127.0.0.1",
            ["IpCompanion"] = "127.0.0.1",
        };
        foreach (var (clau, valor) in extra ?? [])
            configuracio[clau] = valor;
        File.WriteAllText(Path.Combine(Arrel, ConfiguracioCentralService.NomFitxerConfiguracio), JsonSerializer.Serialize(configuracio));
    }

    public ConfiguracioCentralService Configuracio() => new(Arrel);

    /// <summary>
    /// bUnit's renderer with the services Program registers, over this folder, for one device
    /// connecting from ip; devices that share sessions share the remote profiles.
    /// </summary>
    public BunitContext Dispositiu(IPAddress ip, SessioRemotaService? sessions = null)
    {
        var context = new BunitContext();
        context.Services.AddSingleton(Configuracio()).AddSingleton(sessions ?? new SessioRemotaService()).AddHttpClient()
            .AddSingleton<PerfilDorreVelService>().AddSingleton<CompanionService>().AddSingleton<EsdevenimentsDorreVelService>()
            .AddSingleton<ObsService>().AddSingleton<DadesDorreVelService>().AddSingleton<PresentacioPdfService>().AddSingleton<PartitStateService>()
            .AddScoped<DispositiuClientService>().AddScoped<SessioRemotaClientService>()
            .AddSingleton<IHttpContextAccessor>(new ConnexioFixa(new DefaultHttpContext { Connection = { RemoteIpAddress = ip } }));
        return context;
    }

    /// <summary>
    /// Each device keeps its own connection: HttpContextAccessor keeps one in an AsyncLocal, so the
    /// last device made would give its address to all of them.
    /// </summary>
    private sealed class ConnexioFixa(HttpContext connexio) : IHttpContextAccessor
    {
        public HttpContext? HttpContext { get => connexio; set { } }
    }

    public void Dispose() => Directory.Delete(Arrel, true);
}
