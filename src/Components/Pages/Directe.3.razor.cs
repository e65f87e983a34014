using System.Text.Json;
using Microsoft.AspNetCore.Components;
using ZenriNex.Data;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages;

public partial class Directe : ComponentBase, IDisposable
{
    [Inject] private ConfiguracioCentralService ConfiguracioCentral { get; set; } = default!;
    [Inject] private DispositiuClientService DispositiuClient { get; set; } = default!;
    [Inject] private SessioRemotaClientService SessioClient { get; set; } = default!;
    [Inject] private PerfilDorreVelService PerfilService { get; set; } = default!;
    [Inject] private PresentacioPdfService PdfService { get; set; } = default!;
    [Inject] private DadesDorreVelService DadesService { get; set; } = default!;
    [Inject] private PartitStateService PartitService { get; set; } = default!;

    /// <summary>
    /// Holds only the controller settings of the shared configuration file; other JSON properties
    /// are ignored, and missing ones keep these defaults.
    /// </summary>
    private sealed class ConfiguracioCompanionDirecte
    {
        public bool CompanionActivat { get; set; } = false;
        public string IpCompanion { get; set; } = "127.0.0.1";
        public int PortCompanion { get; set; } = 8000;
        public List<CompanionActionMappingDirecte> MapaAccionsCompanion { get; set; } = new();
    }

    private sealed class CompanionActionMappingDirecte
    {
        public string Id { get; set; } = "";
        public int Pagina { get; set; } = 1;
        public int Fila { get; set; }
        public int Columna { get; set; }
        public bool Actiu { get; set; } = true;
    }

    private async Task FerCanviLocal()
    {
        if (DeshabilitatLocal())
        {
            return;
        }

        // Captured before the reset below, so the button press matches the change just applied and
        // not the cleared form.
        var eraDobleCanvi = dobleLocal;

        // For a single change the second pair is sent as 0 and empty, whatever was left in those
        // fields.
        PartitService.EfectuarCanvi(true, surtLocal1, entraLocal1, dobleLocal ? surtLocal2 : 0, dobleLocal ? entraLocal2 : "");
        surtLocal1 = 0;
        entraLocal1 = "";
        surtLocal2 = 0;
        entraLocal2 = "";
        dobleLocal = false;

        // The press happens only after the change is recorded, so a controller failure can never
        // undo or block the substitution.
        await DispararAccioCompanionAsync(eraDobleCanvi ? "canvi_doble_local" : "canvi_simple_local");
    }

    private async Task FerCanviVisitant()
    {
        if (DeshabilitatVisitant())
        {
            return;
        }

        var eraDobleCanvi = dobleVisitant;

        PartitService.EfectuarCanvi(false, surtVisitant1, entraVisitant1, dobleVisitant ? surtVisitant2 : 0, dobleVisitant ? entraVisitant2 : "");
        surtVisitant1 = 0;
        entraVisitant1 = "";
        surtVisitant2 = 0;
        entraVisitant2 = "";
        dobleVisitant = false;

        await DispararAccioCompanionAsync(eraDobleCanvi ? "canvi_doble_visitant" : "canvi_simple_visitant");
    }

    private async Task DispararAccioCompanionAsync(string accioId)
    {
        try
        {
            // The file is reread on every change, so edits take effect without a restart; if the
            // file is missing, nothing is pressed.
            var rutaConfiguracio = ConfiguracioCentral.RutaFitxerConfiguracio;
            if (!File.Exists(rutaConfiguracio))
            {
                return;
            }

            var json = File.ReadAllText(rutaConfiguracio);
            var configuracio = JsonSerializer.Deserialize<ConfiguracioCompanionDirecte>(json);

            if (configuracio == null || !configuracio.CompanionActivat)
            {
                return;
            }

            // Matching ignores case, inactive entries are skipped, and with duplicate ids the
            // first active one wins.
            var mapping = configuracio.MapaAccionsCompanion.FirstOrDefault(a => string.Equals(a.Id, accioId, StringComparison.OrdinalIgnoreCase) && a.Actiu);
            if (mapping == null)
            {
                return;
            }

            var ip = string.IsNullOrWhiteSpace(configuracio.IpCompanion) ? "127.0.0.1" : configuracio.IpCompanion.Trim();
            var port = configuracio.PortCompanion <= 0 ? 8000 : configuracio.PortCompanion;
            var pagina = mapping.Pagina <= 0 ? 1 : mapping.Pagina;
            var fila = mapping.Fila < 0 ? 0 : mapping.Fila;
            var columna = mapping.Columna < 0 ? 0 : mapping.Columna;
            var url = $"http://{ip}:{port}/api/location/{pagina}/{fila}/{columna}/press";

            using var client = new HttpClient();
            // Caps the wait at two seconds so a dead controller cannot stall the page for long.
            client.Timeout = TimeSpan.FromSeconds(2);

            using var request = new HttpRequestMessage(HttpMethod.Post, url);
            // The response status is not checked; any result counts as done.
            using var _ = await client.SendAsync(request);
        }
        catch
        {
            // Silenci: el canvi ja s'ha aplicat i no volem interrompre la operativa.
        }
    }

    private string rw(int pos) => PartitService.ObtenirJugadorBaseRotacioPanic(true, pos);
    private string rx(int pos) => PartitService.ObtenirJugadorBaseRotacioPanic(false, pos);

    private string ClasseCaixaJugador(string jugador)
        => PartitService.EsJugadorLliureVisual(jugador) ? "caixa-jugador lliure-pista" : "caixa-jugador";

    private bool tempServeiLocal = true;
    private bool tempLocalEsquerra = true;
    private bool panicServeiLocal = true;
    private bool panicLocalEsquerra = true;
    private bool panicPartitIniciat = true;
    private string panicHoraIniciPartitText = "";
    private string panicHoraIniciSetText = "";
    private string panicResultatSet1 = "";
    private string panicResultatSet2 = "";
    private string panicResultatSet3 = "";
    private string panicResultatSet4 = "";
    private string panicResultatSet5 = "";
    private string panicObservacions = "";
    private string panicMissatge = "";
    private bool panicProcessarLliures = true;
    private Dictionary<int, string> panicPistaLocal = new();
    private Dictionary<int, string> panicPistaVisitant = new();
    private bool reassignacioEsLocal = true;
    private string reassignacioLliureLesionat = "";
    private string reassignacioNouLliure = "";
    private string reassignacioObservacions = "";
    private string missatgeReassignacio = "";
    private bool tempSextetServeiLocal = true;
    private bool tempSextetLocalEsquerra = true;
    private string missatgeSextet = "";
    private string missatgeExportPartit = "";
    
    // PROPIETATS PER MOSTRAR MISSATGES A LA INTERFÍCIE
    private string MissatgePresentacioDirecte { get; set; } = "";
    private string TipusMissatgePresentacioDirecte { get; set; } = "ok"; 
    private string RutaPdfPresentacioDirecte { get; set; } = "";

    private Dictionary<int, string> sextetLocal = new();
    private Dictionary<int, string> sextetVisitant = new();
    private readonly List<int> posicionsSextet = new() { 1, 2, 3, 4, 5, 6 };

    private string entraLocal1 = "", entraLocal2 = "", entraVisitant1 = "", entraVisitant2 = "";
}
