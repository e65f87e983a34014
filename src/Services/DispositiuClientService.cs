/*
 * Works out the remote client's IP once, when the service is built, from the current HTTP request,
 * and looks it up in a JSON map of IP to device name. The map lives at the path given by the
 * central configuration and is created with default entries if it is missing. Loopback connections
 * are reported as the main PC's configured IP, so the machine running the server matches its own
 * entry. CrearEtiqueta then joins the registered name, the IP and a short session code into a
 * display label.
 */
using System.Net;
using System.Text.Json;

namespace ZenriNex.Services;

/// <summary>
/// Identifica el dispositiu que es connecta des de la IP local.
///
/// Aquest servei serveix per etiquetar sessions remotes al servidor.
/// </summary>
public sealed class DispositiuClientService
{
    /// <summary>
    /// This lock is static, so every instance across all requests takes turns to create and read
    /// the shared device file.
    /// </summary>
    private static readonly object BloqueigFitxer = new();

    private readonly ConfiguracioCentralService configuracioCentral;
    private readonly string rutaDispositius;

    public string AdrecaIp { get; }

    public string NomRegistrat { get; }

    public bool EsDispositiuRegistrat => !string.IsNullOrWhiteSpace(NomRegistrat);

    public bool EsPcPrincipal => configuracioCentral.EsPcPrincipal(AdrecaIp);

    public DispositiuClientService(
        IHttpContextAccessor httpContextAccessor,
        ConfiguracioCentralService configuracioCentral
    )
    {
        this.configuracioCentral = configuracioCentral;
        rutaDispositius = configuracioCentral.RutaDispositius;

        var httpContext = httpContextAccessor.HttpContext;

        // With no HttpContext or no remote address, AdrecaIp is "" and the lookup below simply
        // misses.
        AdrecaIp = ObtenirAdrecaIp(httpContext?.Connection.RemoteIpAddress);

        var dispositius = CarregarDispositiusRegistrats();

        // The lookup ignores case because the map uses OrdinalIgnoreCase, and a null name becomes
        // "".
        NomRegistrat = dispositius.TryGetValue(AdrecaIp, out var nom) ? (nom ?? "").Trim() : "";
    }

    /// <summary>
    /// Blank parts are skipped. For example, a name, an IP and session id "ab-12cd" give "name · IP
    /// · Sessió AB12". If all three parts are blank, the result is "Dispositiu remot".
    /// </summary>
    public string CrearEtiqueta(string idSessio)
    {
        List<string> parts = [];

        if (EsDispositiuRegistrat)
            parts.Add(NomRegistrat);

        if (!string.IsNullOrWhiteSpace(AdrecaIp))
            parts.Add(AdrecaIp);

        string idCurt = CrearIdCurt(idSessio);

        if (!string.IsNullOrWhiteSpace(idCurt))
            parts.Add("Sessió " + idCurt);

        if (parts.Count == 0)
            return "Dispositiu remot";

        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Any failure gives an empty map: an unreadable file, malformed JSON, a write error while
    /// seeding, or keys that differ only by case (which throw when copied into the case-insensitive
    /// dictionary). In that case the service still builds, just with no registered name.
    /// </summary>
    private Dictionary<string, string> CarregarDispositiusRegistrats()
    {
        lock (BloqueigFitxer)
        {
            try
            {
                CrearFitxerInicialSiNoExisteix();

                string json = File.ReadAllText(rutaDispositius);

                var dispositius = JsonSerializer.Deserialize<Dictionary<string, string>>(json);

                if (dispositius == null)
                    return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                return new Dictionary<string, string>(dispositius, StringComparer.OrdinalIgnoreCase);
            }
            catch
            {
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// Writes the seed file only when it is missing, so an existing file is never overwritten. The
    /// main PC entry takes its key from the configuration.
    /// </summary>
    private void CrearFitxerInicialSiNoExisteix()
    {
        if (File.Exists(rutaDispositius))
            return;

        string? carpeta = Path.GetDirectoryName(rutaDispositius);

        if (!string.IsNullOrWhiteSpace(carpeta))
            Directory.CreateDirectory(carpeta);

        var dispositius = new Dictionary<string, string>
        {
            [configuracioCentral.IpPcPrincipal] = "PC principal",
            ["192.168.88.50"] = "iPad Air",
            ["192.168.88.51"] = "iPad Pro",
        };

        var opcions = new JsonSerializerOptions { WriteIndented = true };

        File.WriteAllText(rutaDispositius, JsonSerializer.Serialize(dispositius, opcions));
    }

    private string ObtenirAdrecaIp(IPAddress? adreca)
    {
        if (adreca == null)
            return "";

        // IPv4-mapped IPv6 addresses are converted to plain IPv4 so that they match the IPv4 keys
        // in the file.
        if (adreca.IsIPv4MappedToIPv6)
            adreca = adreca.MapToIPv4();

        // Both IPv4 and IPv6 loopback count as the main PC.
        if (IPAddress.IsLoopback(adreca))
            return configuracioCentral.IpPcPrincipal;

        return adreca.ToString().Trim();
    }

    private static string CrearIdCurt(string idSessio)
    {
        // Only hyphens are removed. For example, "ab-12cd-…" becomes "ab12cd…", and its first four
        // characters, upper-cased, give "AB12". An id shorter than four characters is kept whole.
        string nomesLletresINumeros = (idSessio ?? "").Trim().Replace("-", "", StringComparison.Ordinal);

        if (string.IsNullOrWhiteSpace(nomesLletresINumeros))
            return "";

        int longitud = Math.Min(4, nomesLletresINumeros.Length);

        return nomesLletresINumeros[..longitud].ToUpperInvariant();
    }
}
