using Microsoft.Extensions.FileProviders;
using ZenriNex.Components;
using ZenriNex.Services;

var builder = WebApplication.CreateBuilder(args);

// Settings, data and exports live under one root folder, given at start as CarpetaDorreVel
// (command line or environment), so each run can keep everything in a folder of its own.
var carpetaDorreVel = builder.Configuration["CarpetaDorreVel"];
if (!string.IsNullOrWhiteSpace(carpetaDorreVel))
    ConfiguracioCentralService.CarpetaArrel = carpetaDorreVel = Path.GetFullPath(carpetaDorreVel);

// Serves the framework's and the build's static files when run from the build output, in any environment.
builder.WebHost.UseStaticWebAssets();

var configuracioCentral = new ConfiguracioCentralService(carpetaDorreVel);

// Remote devices open http://IpPcPrincipal:PortServidorDorreVel, so without --urls the server
// listens on every interface at that port.
if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
    builder.WebHost.UseUrls($"http://0.0.0.0:{configuracioCentral.PortServidorDorreVel}");

builder.Services.AddSingleton(configuracioCentral);
builder.Services.AddSingleton<PerfilDorreVelService>();
builder.Services.AddSingleton<SessioRemotaService>();
builder.Services.AddSingleton<CompanionService>();
builder.Services.AddSingleton<EsdevenimentsDorreVelService>();
builder.Services.AddSingleton<ObsService>();
builder.Services.AddSingleton<DadesDorreVelService>();
builder.Services.AddSingleton<DadesPlatjaService>();
builder.Services.AddSingleton<ImportacioEquipEsVoleyService>();
builder.Services.AddSingleton<PresentacioPdfService>();
builder.Services.AddSingleton<PartitStateService>();
builder.Services.AddSingleton<PartitPlatjaStateService>();
builder.Services.AddScoped<DispositiuClientService>();
builder.Services.AddScoped<SessioRemotaClientService>();
builder.Services.AddHttpContextAccessor();
builder.Services.AddHttpClient();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();

app.UseExceptionHandler("/Error", createScopeForErrors: true);
app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);
app.UseAntiforgery();

app.MapStaticAssets();
ServirCarpeta(configuracioCentral.Actual.CarpetaLogos, "/logos");
ServirCarpeta(app.Services.GetRequiredService<PresentacioPdfService>().CarpetaPresentacions, "/presentacions");
app.MapGet("/health", () => "DorreVel OK");
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

// Serves a folder of the settings (crests, generated files) at a fixed address.
void ServirCarpeta(string carpeta, string ruta)
{
    Directory.CreateDirectory(carpeta);
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(carpeta), RequestPath = ruta });
}
