/*
 * Holds the settings read from configuracio_dorrevel.json under a root folder, read at
 * construction and again on Recarregar. ConfiguracioCentralDorreVel carries the values with their
 * defaults, and its default folders are built from the static CarpetaArrel, which Program sets
 * before constructing the service. The service's paths are derived from Actual on each access, so
 * they follow a reload; a missing file, one that isn't valid JSON or one holding null yields a
 * fresh object with every default.
 */
using System.Text.Json;

namespace ZenriNex.Services;

/// <summary>
/// Values read from configuracio_dorrevel.json; what the file leaves out keeps its default.
/// </summary>
public sealed class ConfiguracioCentralDorreVel
{
    /// <summary>
    /// These defaults read the static CarpetaArrel when the object is created, not the root passed
    /// to the service's constructor.
    /// </summary>
    public string CarpetaDades { get; set; } = ConfiguracioCentralService.CarpetaDadesPerDefecte;
    public string CarpetaObs { get; set; } = ConfiguracioCentralService.CarpetaObsPerDefecte;
    public string CarpetaLogos { get; set; } = ConfiguracioCentralService.CarpetaLogosPerDefecte;
    public string CarpetaExports { get; set; } = ConfiguracioCentralService.CarpetaExportsPerDefecte;
    public string CarpetaTemporades { get; set; } = ConfiguracioCentralService.CarpetaTemporadesPerDefecte;
    public string IpPcPrincipal { get; set; } = "192.168.88.10";
    public int PortServidorDorreVel { get; set; } = 5116;
    public bool CompanionActivat { get; set; }
    public string IpCompanion { get; set; } = "192.168.1.36";
    public int PortCompanion { get; set; } = 8000;
    public string TemporadaActiva { get; set; } = "2026-2027";
}

/// <summary>
/// The one reader of the settings file. The file and the default folders hang from a root folder
/// that Program sets at start (setting CarpetaDorreVel), so a run keeps everything where it is told.
/// </summary>
public sealed class ConfiguracioCentralService
{
    public const string NomFitxerConfiguracio = "configuracio_dorrevel.json";

    /// <summary>
    /// Property names in the file match whatever their case.
    /// </summary>
    private static readonly JsonSerializerOptions OpcionsJson = new() { PropertyNameCaseInsensitive = true };

    public static string CarpetaArrel { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DorreVel");

    public static string CarpetaDadesPerDefecte => Path.Combine(CarpetaArrel, "Dades");
    public static string CarpetaObsPerDefecte => Path.Combine(CarpetaArrel, "OBS");
    public static string CarpetaLogosPerDefecte => Path.Combine(CarpetaArrel, "Logos");
    public static string CarpetaExportsPerDefecte => Path.Combine(CarpetaArrel, "Exports");
    public static string CarpetaTemporadesPerDefecte => Path.Combine(CarpetaArrel, "Temporades");

    private readonly string arrel;

    public ConfiguracioCentralService(string? carpetaArrel = null)
    {
        // A blank argument falls back to the static root.
        arrel = string.IsNullOrWhiteSpace(carpetaArrel) ? CarpetaArrel : carpetaArrel;
        Actual = Llegir();
    }

    /// <summary>
    /// Replaced whole on each read; a caller holding an older object keeps that object's values.
    /// </summary>
    public ConfiguracioCentralDorreVel Actual { get; private set; }

    public string RutaFitxerConfiguracio => Path.Combine(arrel, NomFitxerConfiguracio);
    public string CarpetaDades => Actual.CarpetaDades;
    /// <summary>
    /// Both OBS folders sit under CarpetaObs, as OBS/Pista and OBS/Platja.
    /// </summary>
    public string CarpetaObsPista => Path.Combine(Actual.CarpetaObs, "Pista");
    public string CarpetaObsPlatja => Path.Combine(Actual.CarpetaObs, "Platja");
    public string IpPcPrincipal => Actual.IpPcPrincipal;
    public int PortServidorDorreVel => Actual.PortServidorDorreVel;
    public string RutaDispositius => Path.Combine(CarpetaDades, "dispositius_dorrevel.json");

    /// <summary>
    /// A null ip counts as empty; both sides are trimmed and compared ignoring case, so surrounding
    /// spaces don't stop a match.
    /// </summary>
    public bool EsPcPrincipal(string ip)
        => string.Equals((ip ?? "").Trim(), IpPcPrincipal.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Folders Program already serves keep the paths read at start.
    /// </summary>
    public void Recarregar() => Actual = Llegir();

    private ConfiguracioCentralDorreVel Llegir()
    {
        ConfiguracioCentralDorreVel? llegida = null;
        try
        {
            // Only a JsonException is absorbed; a failure reading the file itself passes to the
            // caller.
            if (File.Exists(RutaFitxerConfiguracio))
                llegida = JsonSerializer.Deserialize<ConfiguracioCentralDorreVel>(File.ReadAllText(RutaFitxerConfiguracio), OpcionsJson);
        }
        catch (JsonException)
        {
            // An unreadable file gives the defaults; the diagnostic page reports the file itself.
        }

        // A file holding JSON null also gives the defaults.
        return llegida ?? new ConfiguracioCentralDorreVel();
    }
}
