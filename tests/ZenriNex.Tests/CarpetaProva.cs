using System.Text.Json;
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

    public void Dispose() => Directory.Delete(Arrel, true);
}
