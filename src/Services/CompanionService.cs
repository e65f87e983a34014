/*
 * Turns an action id used by the app into a button press on a Companion instance over HTTP. Each
 * call rereads and parses the configuration file at the path given by the central configuration
 * service. It then finds the first active mapping with a matching id and posts to that mapping's
 * page, row and column. Any failure becomes false rather than an exception, and the
 * fire-and-forget entry point adds one more catch so nothing escapes an unawaited task.
 */
using System.Text.Json;

namespace ZenriNex.Services;

/// <summary>
/// Envia ordres HTTP al Bitfocus Companion.
/// L'aplicació parla amb identificadors de botó,
/// mentre Companion parla amb pàgina, fila i columna.
/// </summary>
public sealed class CompanionService(ConfiguracioCentralService configuracioCentral, IHttpClientFactory httpClientFactory)
{
    private static readonly JsonSerializerOptions OpcionsJson = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Returns true only when Companion answers with a success status. A blank id, a missing or
    /// disabled configuration, no active mapping, a timeout or any exception all give false.
    /// </summary>
    public async Task<bool> ExecutarAccioAsync(string accioId, CancellationToken cancellationToken = default)
    {
        var id = (accioId ?? "").Trim();

        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        try
        {
            var configuracio = LlegirConfiguracioCompanion();

            if (configuracio is null || !configuracio.CompanionActivat)
            {
                return false;
            }

            var accio = configuracio.MapaAccionsCompanion.FirstOrDefault(a =>
                a.Actiu && string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase));

            if (accio is null)
            {
                return false;
            }

            // Out-of-range values fall back to defaults instead of failing. An empty IP uses the
            // default address, a port outside 1..65535 uses 8000, a page below 1 becomes 1, and a
            // negative row or column becomes 0. Example: page 0, row -1, column 3 with port 70000
            // posts to port 8000 at /api/location/1/0/3/press.
            var ip = string.IsNullOrWhiteSpace(configuracio.IpCompanion) ? "192.168.1.36" : configuracio.IpCompanion.Trim();
            var port = configuracio.PortCompanion is > 0 and <= 65535 ? configuracio.PortCompanion : 8000;
            var pagina = accio.Pagina > 0 ? accio.Pagina : 1;
            var fila = accio.Fila >= 0 ? accio.Fila : 0;
            var columna = accio.Columna >= 0 ? accio.Columna : 0;

            var url = $"http://{ip}:{port}/api/location/{pagina}/{fila}/{columna}/press";

            var client = httpClientFactory.CreateClient("CompanionService");
            // The two-second limit stops a silent Companion from holding up the caller; the
            // resulting cancellation is caught below.
            client.Timeout = TimeSpan.FromSeconds(2);

            using var peticio = new HttpRequestMessage(HttpMethod.Post, url);
            using var resposta = await client.SendAsync(peticio, cancellationToken);
            return resposta.IsSuccessStatusCode;
        }
        catch
        {
            // Si Companion no està obert o no respon, no ha d'aturar la pràctica.
            return false;
        }
    }

    public void ExecutarAccioSenseEsperar(string accioId)
    {
        // The task is discarded, so the caller continues at once and never sees the result.
        _ = ExecutarAccioProtegidaAsync(accioId);
    }

    private async Task ExecutarAccioProtegidaAsync(string accioId)
    {
        try
        {
            await ExecutarAccioAsync(accioId);
        }
        catch
        {
            // Mai pot tombar l'aplicació.
        }
    }

    /// <summary>
    /// Uses the same case-insensitive lookup as the press but only checks the configuration and
    /// sends nothing.
    /// </summary>
    public bool AccioActiva(string accioId)
    {
        var id = (accioId ?? "").Trim();

        if (string.IsNullOrWhiteSpace(id))
        {
            return false;
        }

        try
        {
            var configuracio = LlegirConfiguracioCompanion();
            return configuracio?.CompanionActivat == true
                   && configuracio.MapaAccionsCompanion.Any(a =>
                       a.Actiu && string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase));
        }
        catch
        {
            return false;
        }
    }


    private ConfiguracioCompanion? LlegirConfiguracioCompanion()
    {
        var rutaFitxer = configuracioCentral.RutaFitxerConfiguracio;

        if (string.IsNullOrWhiteSpace(rutaFitxer) || !File.Exists(rutaFitxer))
        {
            return null;
        }

        var json = File.ReadAllText(rutaFitxer);
        // A file that is not valid JSON throws here, and each caller's catch turns that into
        // false.
        var configuracio = JsonSerializer.Deserialize<ConfiguracioCompanion>(json, OpcionsJson);

        if (configuracio is null)
        {
            return null;
        }

        // Without this, a file with an explicit null action list would leave null here and break
        // both lookups.
        configuracio.MapaAccionsCompanion ??= [];
        return configuracio;
    }

    private sealed class ConfiguracioCompanion
    {
        public bool CompanionActivat { get; set; }
        public string IpCompanion { get; set; } = "192.168.1.36";
        public int PortCompanion { get; set; } = 8000;
        public List<AccioCompanion> MapaAccionsCompanion { get; set; } = [];
    }

    private sealed class AccioCompanion
    {
        public string Id { get; set; } = "";
        public string Nom { get; set; } = "";
        public string Disciplina { get; set; } = "Comuna";
        public int Pagina { get; set; } = 1;
        public int Fila { get; set; }
        public int Columna { get; set; }
        public bool Actiu { get; set; }
    }
}
