/*
 * Code-behind for the live match page. It passes scoreboard, substitution, libero, sextet and
 * emergency edits from the page to the shared PartitStateService, and re-renders when that service
 * or the remote session changes. Each modal works on local draft fields: opening it copies the
 * live state into them, and applying it sends them back as one service call whose empty-string
 * result closes the modal. Access depends on the profile: MASTER on the main PC works directly,
 * while every other case needs an authorised session reservation before any capability check can
 * pass. Accepted substitutions also press a button on a Companion host that is read from the
 * central configuration file, and any failure there is ignored.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    public partial class Directe : ComponentBase, IDisposable
    {
        // CONTROL DEL MODAL DE CONFIGURACIÓ
        private bool mostrarModalConfiguracio = false;

        /// <summary>
        /// Fires QuanCanviaEstat every second on a thread-pool thread, not the renderer's, so the
        /// handler must go through InvokeAsync. Dispose stops it and clears the reference.
        /// </summary>
        private System.Threading.Timer? timerDurada;

        /// <summary>
        /// Draft of the whole match state for the emergency (panic) modal. ObrirModalPanic reloads
        /// these fields from PartitService on each opening, so the initial values here only matter
        /// before the first opening.
        /// </summary>
        private bool mostrarModalPanic = false;
        private int panicPuntsLocal = 0;
        private int panicPuntsVisitant = 0;
        private int panicSetsLocal = 0;
        private int panicSetsVisitant = 0;
        private bool panicPartitAcabat = false;
        private int panicTempsMortsLocal = 2;
        private int panicTempsMortsVisitant = 2;
        private int panicCanvisLocal = 0;
        private int panicCanvisVisitant = 0;
        /// <summary>
        /// Service errors are tracked per set and per match as separate counters, and both pairs
        /// are sent back by AplicarPanic.
        /// </summary>
        private int panicErrorsServeiLocalSet = 0;
        private int panicErrorsServeiVisitantSet = 0;
        private int panicErrorsServeiLocalTotal = 0;
        private int panicErrorsServeiVisitantTotal = 0;
        private int panicGrogaLocal = 0;
        private int panicVermellaLocal = 0;
        private int panicExpulsioLocal = 0;
        private int panicDesqualificacioLocal = 0;
        private int panicGrogaVisitant = 0;
        private int panicVermellaVisitant = 0;
        private int panicExpulsioVisitant = 0;
        private int panicDesqualificacioVisitant = 0;
        private bool panicAplicarRotacio = false;

        // MODAL REASSIGNACIÓ DE LLIURE
        private bool mostrarModalReassignacio = false;
        /// <summary>
        /// Both checkboxes are required by PotAplicarReassignacio, and ObrirModalReassignacio
        /// clears them on every opening.
        /// </summary>
        private bool reassignacioAutoritzacioArbitral = false;
        private bool reassignacioSamarretaContrastada = false;
        private bool mostrarModalSextet;
        /// <summary>
        /// When a double flag is set, Deshabilitat also requires the second out/in pair and
        /// EfectuarCanvi receives it. The flag is cleared after every attempt.
        /// </summary>
        private bool dobleLocal, dobleVisitant;
        /// <summary>
        /// Outgoing player numbers; 0 means none is chosen, and Deshabilitat treats 0 as missing.
        /// </summary>
        private int surtLocal1, surtLocal2;
        private int surtVisitant1, surtVisitant2;

        /// <summary>
        /// Set first in Dispose so that a timer tick or event already in flight skips InvokeAsync
        /// on a component that is being torn down.
        /// </summary>
        private bool componentDisposat = false;

        [Inject] private ConfiguracioCentralService ConfiguracioCentral { get; set; } = default!;
        [Inject] private DispositiuClientService DispositiuClient { get; set; } = default!;
        [Inject] private SessioRemotaClientService SessioClient { get; set; } = default!;
        [Inject] private PerfilDorreVelService PerfilService { get; set; } = default!;
        [Inject] private PresentacioPdfService PdfService { get; set; } = default!;
        [Inject] private DadesDorreVelService DadesService { get; set; } = default!;
        [Inject] private PartitStateService PartitService { get; set; } = default!;

        /// <summary>
        /// Shape of the central configuration JSON as read by this page. Members not listed are
        /// ignored, and with default System.Text.Json options the property names must match
        /// case-sensitively.
        /// </summary>
        private sealed class ConfiguracioCompanionDirecte
        {
            public bool CompanionActivat { get; set; } = false;
            public string IpCompanion { get; set; } = "127.0.0.1";
            public int PortCompanion { get; set; } = 8000;
            /// <summary>
            /// The lookup takes the first active entry whose Id matches case-insensitively, so a
            /// later active duplicate never fires.
            /// </summary>
            public List<CompanionActionMappingDirecte> MapaAccionsCompanion { get; set; } = new();
        }

        /// <summary>
        /// One button location on the Companion host: page, row and column.
        /// </summary>
        private sealed class CompanionActionMappingDirecte
        {
            public string Id { get; set; } = "";
            /// <summary>
            /// A non-positive page becomes 1 at use, and a negative row or column becomes 0.
            /// </summary>
            public int Pagina { get; set; } = 1;
            public int Fila { get; set; }
            public int Columna { get; set; }
            /// <summary>
            /// An inactive entry is skipped, so the mapping can stay in the file without firing.
            /// </summary>
            public bool Actiu { get; set; } = true;
        }

        /// <summary>
        /// Uses the same check that disables the button, then sends the change. The Companion press
        /// happens only when the service reports that the change was applied.
        /// </summary>
        private async Task FerCanviLocal()
        {
            if (DeshabilitatLocal())
            {
                return;
            }

            // Captured now because the double flag is cleared below whether or not the change
            // succeeds.
            var eraDobleCanvi = dobleLocal;

            // When the change is single, the second pair goes as 0 and "", so any leftover
            // second-row selection is ignored.
            var fet = PartitService.EfectuarCanvi(true, surtLocal1, entraLocal1, dobleLocal ? surtLocal2 : 0, dobleLocal ? entraLocal2 : "");
            // The form is emptied even after a rejected attempt, so the user starts the next
            // change from scratch.
            surtLocal1 = 0;
            entraLocal1 = "";
            surtLocal2 = 0;
            entraLocal2 = "";
            dobleLocal = false;

            // Runs after the state change, so a Companion failure cannot undo the substitution.
            if (fet)
                await DispararAccioCompanionAsync(eraDobleCanvi ? AccionsCompanionDorreVel.CanviDobleLocal : AccionsCompanionDorreVel.CanviSimpleLocal);
        }

        /// <summary>
        /// Visitor mirror of FerCanviLocal, with the same reset-then-notify order.
        /// </summary>
        private async Task FerCanviVisitant()
        {
            if (DeshabilitatVisitant())
            {
                return;
            }

            // Kept before the reset below, which clears dobleVisitant whatever the outcome.
            var eraDobleCanvi = dobleVisitant;

            var fet = PartitService.EfectuarCanvi(false, surtVisitant1, entraVisitant1, dobleVisitant ? surtVisitant2 : 0, dobleVisitant ? entraVisitant2 : "");
            surtVisitant1 = 0;
            entraVisitant1 = "";
            surtVisitant2 = 0;
            entraVisitant2 = "";
            dobleVisitant = false;

            if (fet)
                await DispararAccioCompanionAsync(eraDobleCanvi ? AccionsCompanionDorreVel.CanviDobleVisitant : AccionsCompanionDorreVel.CanviSimpleVisitant);
        }

        /// <summary>
        /// Re-reads the configuration file on every call, so edits take effect without a restart.
        /// With the default port and a mapping of page 0, row -1 and column 3, the path becomes
        /// /api/location/1/0/3/press on port 8000.
        /// </summary>
        private async Task DispararAccioCompanionAsync(string accioId)
        {
            try
            {
                var rutaConfiguracio = ConfiguracioCentral.RutaFitxerConfiguracio;
                // With no configuration file, nothing is sent.
                if (!File.Exists(rutaConfiguracio))
                {
                    return;
                }

                var json = File.ReadAllText(rutaConfiguracio);
                // A JSON null literal yields null and is handled below. Malformed JSON throws and
                // lands in the silent catch.
                var configuracio = JsonSerializer.Deserialize<ConfiguracioCompanionDirecte>(json);

                if (configuracio == null || !configuracio.CompanionActivat)
                {
                    return;
                }

                // An unknown or inactive action id simply sends nothing.
                var mapping = configuracio.MapaAccionsCompanion.FirstOrDefault(a => string.Equals(a.Id, accioId, StringComparison.OrdinalIgnoreCase) && a.Actiu);
                if (mapping == null)
                {
                    return;
                }

                // A blank host falls back to the default, and surrounding whitespace is trimmed.
                var ip = string.IsNullOrWhiteSpace(configuracio.IpCompanion) ? "127.0.0.1" : configuracio.IpCompanion.Trim();
                var port = configuracio.PortCompanion <= 0 ? 8000 : configuracio.PortCompanion;
                var pagina = mapping.Pagina <= 0 ? 1 : mapping.Pagina;
                var fila = mapping.Fila < 0 ? 0 : mapping.Fila;
                var columna = mapping.Columna < 0 ? 0 : mapping.Columna;
                var url = $"http://{ip}:{port}/api/location/{pagina}/{fila}/{columna}/press";

                // A new client is created per call. The two-second timeout bounds how long the
                // awaiting substitution handler can wait.
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(2);

                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                // The response is disposed unread and its status is not checked, so an error
                // status ends the same way as success.
                using var _ = await client.SendAsync(request);
            }
            catch
            {
                // Silenci: el canvi ja s'ha aplicat i no volem interrompre la operativa.
            }
        }

        /// <summary>
        /// The player in the base rotation at a position, as the service reports it. The sextet
        /// modal treats an empty string as no player.
        /// </summary>
        private string JugadorBaseLocal(int pos) => PartitService.ObtenirJugadorBaseRotacioPanic(true, pos);
        private string JugadorBaseVisitant(int pos) => PartitService.ObtenirJugadorBaseRotacioPanic(false, pos);

        /// <summary>
        /// Adds the libero styling class whenever the service says the player counts visually as a
        /// libero.
        /// </summary>
        private string ClasseCaixaJugador(string jugador)
            => PartitService.EsJugadorLliureVisual(jugador) ? "caixa-jugador lliure-pista" : "caixa-jugador";

        /// <summary>
        /// Drafts for the serve/side configuration modal, loaded from the service on opening.
        /// </summary>
        private bool tempServeiLocal = true;
        private bool tempLocalEsquerra = true;
        private bool panicServeiLocal = true;
        private bool panicLocalEsquerra = true;
        private bool panicPartitIniciat = true;
        /// <summary>
        /// Start times stay as the text read from the service's *Text properties and go back as
        /// text.
        /// </summary>
        private string panicHoraIniciPartitText = "";
        private string panicHoraIniciSetText = "";
        /// <summary>
        /// One string per possible set. ObrirModalPanic fills any set the service has no result for
        /// with "".
        /// </summary>
        private string panicResultatSet1 = "";
        private string panicResultatSet2 = "";
        private string panicResultatSet3 = "";
        private string panicResultatSet4 = "";
        private string panicResultatSet5 = "";
        private string panicObservacions = "";
        /// <summary>
        /// Empty means the last apply succeeded. Any other value is the service's error text.
        /// </summary>
        private string panicMissatge = "";
        /// <summary>
        /// Set to true on each opening of the panic modal and sent as ProcessarLliures.
        /// </summary>
        private bool panicProcessarLliures = true;
        /// <summary>
        /// Position-to-player maps for positions 1 to 6 in the panic modal. Unlike the sextet
        /// drafts, they keep empty positions.
        /// </summary>
        private Dictionary<int, string> panicPistaLocal = new();
        private Dictionary<int, string> panicPistaVisitant = new();
        /// <summary>
        /// Selects the team for both option lists and for ReassignarLliure.
        /// </summary>
        private bool reassignacioEsLocal = true;
        private string reassignacioLliureLesionat = "";
        private string reassignacioNouLliure = "";
        private string reassignacioObservacions = "";
        /// <summary>
        /// Empty after a successful ReassignarLliure, which also closes the modal.
        /// </summary>
        private string missatgeReassignacio = "";
        /// <summary>
        /// Serve and side drafts for the sextet modal, kept apart from the configuration modal's
        /// drafts.
        /// </summary>
        private bool tempSextetServeiLocal = true;
        private bool tempSextetLocalEsquerra = true;
        private string missatgeSextet = "";
        /// <summary>
        /// Holds whatever text ExportarResum returns, shown as it is.
        /// </summary>
        private string missatgeExportPartit = "";

        // PROPIETATS PER MOSTRAR MISSATGES A LA INTERFÍCIE
        private string MissatgePresentacioDirecte { get; set; } = "";
        /// <summary>
        /// Used directly as the CSS class of the message, with the value "ok" or "error".
        /// </summary>
        private string TipusMissatgePresentacioDirecte { get; set; } = "ok"; 
        /// <summary>
        /// Web path of the last generated PDF, under /presentacions/.
        /// </summary>
        private string RutaPdfPresentacioDirecte { get; set; } = "";

        /// <summary>
        /// Sextet drafts. A missing key and an empty value both read as unfilled through
        /// ValorPosicio.
        /// </summary>
        private Dictionary<int, string> sextetLocal = new();
        private Dictionary<int, string> sextetVisitant = new();
        /// <summary>
        /// The fixed order 1 to 6 drives PistaBase, SextetComplet and every per-position lookup.
        /// </summary>
        private readonly List<int> posicionsSextet = new() { 1, 2, 3, 4, 5, 6 };

        /// <summary>
        /// Incoming players are kept as strings, while outgoing ones are ints.
        /// </summary>
        private string entraLocal1 = "", entraLocal2 = "", entraVisitant1 = "", entraVisitant2 = "";

        /// <summary>
        /// Filled from the "perfil" query value, for example ?perfil=control. PerfilActual passes
        /// it to ObtenirPerfil on every read.
        /// </summary>
        [Parameter, SupplyParameterFromQuery(Name = "perfil")]
        public string? Perfil { get; set; }

        /// <summary>
        /// Recomputed on each access, so a change to the query parameter is reflected at once.
        /// </summary>
        private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);

        /// <summary>
        /// MASTER counts on the main PC only; any other profile, and MASTER asked from another
        /// device, goes through a reservation for this browser.
        /// </summary>
        private bool EsPerfilRemot => !(PerfilService.EsMaster(PerfilActual) && DispositiuClient.EsPcPrincipal);

        /// <summary>
        /// All three conditions must hold. A reservation held for a different profile does not
        /// authorise this one.
        /// </summary>
        private bool SessioAutoritzada =>
            SessioClient.Inicialitzada &&
            SessioClient.Autoritzada &&
            SessioClient.PerfilReservat == PerfilActual;

        /// <summary>
        /// A non-remote profile is always active, and a remote one only while authorised. MASTER on
        /// another device with no reservation is therefore inactive, and every capability below is
        /// false.
        /// </summary>
        private bool PerfilActiu => !EsPerfilRemot || SessioAutoritzada;
        /// <summary>
        /// Each capability needs both an active profile and the profile's own permission from
        /// PerfilService.
        /// </summary>
        private bool EsPerfilComplet => PerfilActiu && PerfilService.PotLlancarDirecte(PerfilActual);
        private bool PotControlarMarcador => PerfilActiu && PerfilService.PotControlarMarcador(PerfilActual);
        private bool PotControlarCanvis => PerfilActiu && PerfilService.PotControlarCanvis(PerfilActual);

        private string NomPerfil => SessioRemotaService.NomPerfil(PerfilActual);
        private string ClasseBadgePerfil => PerfilService.ObtenirValorRuta(PerfilActual);
        private string ClassePerfilDashboard => "perfil-" + PerfilService.ObtenirValorRuta(PerfilActual);

        /// <summary>
        /// Falls back to a reserved-elsewhere text when the session gives no message.
        /// </summary>
        private string MissatgeSessio =>
            string.IsNullOrWhiteSpace(SessioClient.Missatge)
                ? $"El perfil {NomPerfil} està reservat per un altre dispositiu."
                : SessioClient.Missatge;

        /// <summary>
        /// Only ControlTotal carries the query string. For it, RutaGestioPartits is
        /// "/partits?perfil=control", and for any other profile it is "/partits".
        /// </summary>
        private string SufixPerfil => PerfilActual == PerfilDorreVel.ControlTotal ? "?perfil=control" : "";
        private string RutaInici => "/" + SufixPerfil;
        private string RutaGestioPartits => "/partits" + SufixPerfil;
        private string RutaPreparacioPresentacio => $"/presentacio/{PartitService.IdPartit}{SufixPerfil}";

        private string ClasseMissatgePresentacioDirecte => TipusMissatgePresentacioDirecte;
        /// <summary>
        /// A PDF needs the full profile and an initial sextet already set on the match.
        /// </summary>
        private bool PotGenerarPresentacioDesDelDirecte => EsPerfilComplet && PartitService.SextetInicialConfigurat;

        /// <summary>
        /// Both subscriptions use the QuanCanviaEstat method group, so the matching -= calls in
        /// Dispose remove them. A remote profile tries to reserve at once.
        /// </summary>
        protected override void OnInitialized()
        {
            SessioClient.OnCanvi += QuanCanviaEstat;
            PartitService.OnStateChanged += QuanCanviaEstat;

            if (EsPerfilRemot)
                TornarAProvarReserva();

            // The clocks on screen move once a second.
            timerDurada = new System.Threading.Timer(_ => QuanCanviaEstat(), null, 1000, 1000);
        }

        /// <summary>
        /// Reserves the current profile under a label that DispositiuClient builds from this
        /// session's id.
        /// </summary>
        private void TornarAProvarReserva()
            => SessioClient.Reservar(PerfilActual, DispositiuClient.CrearEtiqueta(SessioClient.IdSessio));

        /// <summary>
        /// The common handler for session changes, match changes and timer ticks. The render is
        /// queued through InvokeAsync and its task is discarded.
        /// </summary>
        private void QuanCanviaEstat()
        {
            if (!componentDisposat)
                _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The flag goes first, then the timer and the event handlers, so no new render is queued
        /// once teardown starts.
        /// </summary>
        public void Dispose()
        {
            componentDisposat = true;
            timerDurada?.Dispose();
            timerDurada = null;
            SessioClient.OnCanvi -= QuanCanviaEstat;
            PartitService.OnStateChanged -= QuanCanviaEstat;
        }

        // ---- Marcador ----

        /// <summary>Timeouts reach Companion through the match's events, once per timeout granted.</summary>
        private void DemanarTempsMortLocalAmbCompanion() => PartitService.DemanarTempsMort(true);
        /// <summary>
        /// Visitor counterpart: the service handles the timeout request for the visiting team.
        /// </summary>
        private void DemanarTempsMortVisitantAmbCompanion() => PartitService.DemanarTempsMort(false);

        /// <summary>The serve dot is clickable always; it changes the serve only with the match in play.</summary>
        private void CanviarServeiManualSegur()
        {
            // Both the scoreboard permission and the match being in play are required; otherwise
            // the click does nothing.
            if (PotControlarMarcador && PartitService.PotFerAccionsDePartit)
                PartitService.CanviarServeiManual();
        }

        private void ComencarPartitManual() => PartitService.ComencarPartit();

        /// <summary>
        /// Stores the service's returned text for display.
        /// </summary>
        private void ExportarResumPartit() => missatgeExportPartit = PartitService.ExportarResum();

        // ---- Canvis i lliures ----

        private bool DeshabilitatLocal()
            => Deshabilitat(surtLocal1, entraLocal1, dobleLocal, surtLocal2, entraLocal2);

        /// <summary>
        /// Visitor counterpart of DeshabilitatLocal.
        /// </summary>
        private bool DeshabilitatVisitant()
            => Deshabilitat(surtVisitant1, entraVisitant1, dobleVisitant, surtVisitant2, entraVisitant2);

        /// <summary>
        /// True disables the change. For example, with surt1=7, entra1="12", doble=true and
        /// surt2=0, the result is true because the second pair is incomplete.
        /// </summary>
        private bool Deshabilitat(int surt1, string entra1, bool doble, int surt2, string entra2)
            => !PotControlarCanvis || !PartitService.PotFerAccionsDePartit
               || surt1 == 0 || string.IsNullOrWhiteSpace(entra1)
               || (doble && (surt2 == 0 || string.IsNullOrWhiteSpace(entra2)));

        /// <summary>
        /// The select's value becomes a string, and a null value becomes "".
        /// </summary>
        private void CanviarLliureManualLocal(ChangeEventArgs e) => PartitService.TriarLliureManual(true, e.Value?.ToString() ?? "");
        private void CanviarLliureManualVisitant(ChangeEventArgs e) => PartitService.TriarLliureManual(false, e.Value?.ToString() ?? "");

        // ---- Presentació ----

        /// <summary>
        /// Stores the current sixes and liberos on the match, then writes the PDF as the preparation
        /// page does and links it under /presentacions/.
        /// </summary>
        private void GenerarPresentacioDesDelDirecte()
        {
            // Silent return when the profile or the sextet does not allow it.
            if (!PotGenerarPresentacioDesDelDirecte)
                return;

            // An empty string means the lineups were saved. Only then is the stored match looked
            // up.
            var error = PartitService.GuardarAlineacionsPresentacio();
            var partit = error == "" ? DadesService.BuscarPartitPerId(PartitService.IdPartit) : null;
            if (partit == null)
            {
                // Shows the service's error, or a not-found message when the save worked but the
                // match is missing.
                MissatgePresentacioDirecte = error == "" ? "No s'ha trobat el partit desat." : error;
                TipusMissatgePresentacioDirecte = "error";
                return;
            }

            try
            {
                // The timestamp is set before generation, but GuardarPartit persists it only if
                // GenerarPdf returns without throwing.
                partit.PresentacioGeneradaEl = DateTime.Now;
                partit.RutaPresentacioPdf = PdfService.GenerarPdf(partit);
                DadesService.GuardarPartit(partit);
                // Only the file name is kept, joined to the public /presentacions/ path.
                RutaPdfPresentacioDirecte = "/presentacions/" + Path.GetFileName(partit.RutaPresentacioPdf);
                MissatgePresentacioDirecte = "PDF generat amb els sextets del directe.";
                TipusMissatgePresentacioDirecte = "ok";
            }
            catch (Exception ex)
            {
                // Any exception from generation or saving becomes an error message on the page.
                MissatgePresentacioDirecte = "No s'ha pogut generar el PDF: " + ex.Message;
                TipusMissatgePresentacioDirecte = "error";
            }
        }

        // ---- Modals ----

        private static string ValorPosicio(Dictionary<int, string> jugadors, int posicio)
            => jugadors.TryGetValue(posicio, out var jugador) ? jugador : "";

        /// <summary>The players not already chosen at another position.</summary>
        private static List<string> OpcionsPosicio(List<string> jugadors, Dictionary<int, string> triats, int posicio)
            => jugadors.Where(j => !triats.Any(t => t.Key != posicio && t.Value == j)).ToList();

        /// <summary>
        /// Calls the function once per position. A repeated position would make ToDictionary throw,
        /// which posicionsSextet avoids.
        /// </summary>
        private static Dictionary<int, string> PistaBase(Func<int, string> jugador, IEnumerable<int> posicions)
            => posicions.ToDictionary(p => p, jugador);

        private void ObrirModalConfiguracio()
        {
            // The configuration modal works on copies, so closing it without applying leaves the
            // service untouched.
            tempServeiLocal = PartitService.ServeiLocal;
            tempLocalEsquerra = PartitService.LocalALesquerra;
            mostrarModalConfiguracio = true;
        }

        private void TancarModalConfiguracio() => mostrarModalConfiguracio = false;

        private void AplicarConfiguracio()
        {
            // Serve and side reach the service only here, then the modal closes.
            PartitService.ConfigurarServeiICamp(tempServeiLocal, tempLocalEsquerra);
            mostrarModalConfiguracio = false;
        }

        private void ObrirModalSextet()
        {
            // Empty base positions are dropped, so they start as missing keys rather than empty
            // values.
            sextetLocal = PistaBase(JugadorBaseLocal, posicionsSextet).Where(p => p.Value != "").ToDictionary();
            sextetVisitant = PistaBase(JugadorBaseVisitant, posicionsSextet).Where(p => p.Value != "").ToDictionary();
            tempSextetServeiLocal = PartitService.ServeiLocal;
            tempSextetLocalEsquerra = PartitService.LocalALesquerra;
            missatgeSextet = "";
            mostrarModalSextet = true;
        }

        private void TancarModalSextet() => mostrarModalSextet = false;

        /// <summary>
        /// Clears only the drafts; the service changes only through AplicarSextetInicial.
        /// </summary>
        private void NetejarSextet()
        {
            sextetLocal = new();
            sextetVisitant = new();
            missatgeSextet = "";
        }

        private string ValorSextet(Dictionary<int, string> sextet, int posicio) => ValorPosicio(sextet, posicio);
        /// <summary>
        /// Excludes players chosen at other positions but keeps this position's own player. If
        /// player 4 is at position 2, it still appears in position 2's list and in no other.
        /// </summary>
        private List<string> OpcionsSextetLocal(int posicio) => OpcionsPosicio(PartitService.ObtenirOpcionsSextet(true), sextetLocal, posicio);
        private List<string> OpcionsSextetVisitant(int posicio) => OpcionsPosicio(PartitService.ObtenirOpcionsSextet(false), sextetVisitant, posicio);
        /// <summary>
        /// Choosing the blank option stores "", which ValorPosicio treats the same as an absent
        /// key.
        /// </summary>
        private void AssignarSextetLocal(int posicio, ChangeEventArgs e) => sextetLocal[posicio] = e.Value?.ToString() ?? "";
        private void AssignarSextetVisitant(int posicio, ChangeEventArgs e) => sextetVisitant[posicio] = e.Value?.ToString() ?? "";

        /// <summary>
        /// All twelve positions, six per team, must be non-empty.
        /// </summary>
        private bool SextetComplet => posicionsSextet.All(p => ValorPosicio(sextetLocal, p) != "" && ValorPosicio(sextetVisitant, p) != "");

        /// <summary>
        /// The service validates further and returns "" on success. Only then does the modal close.
        /// </summary>
        private void AplicarSextetInicial()
        {
            missatgeSextet = SextetComplet
                ? PartitService.ConfigurarSextetInicial(sextetLocal, sextetVisitant, tempSextetServeiLocal, tempSextetLocalEsquerra)
                : "Cal triar els sis jugadors de cada equip.";
            if (missatgeSextet == "")
                mostrarModalSextet = false;
        }

        /// <summary>
        /// Every draft and both confirmations are reset, so an earlier attempt never carries over.
        /// </summary>
        private void ObrirModalReassignacio(bool local)
        {
            reassignacioEsLocal = local;
            reassignacioLliureLesionat = "";
            reassignacioNouLliure = "";
            reassignacioObservacions = "";
            reassignacioAutoritzacioArbitral = false;
            reassignacioSamarretaContrastada = false;
            missatgeReassignacio = "";
            mostrarModalReassignacio = true;
        }

        private void TancarModalReassignacio() => mostrarModalReassignacio = false;

        private List<string> OpcionsLliuresReassignacio => PartitService.ObtenirOpcionsLliures(reassignacioEsLocal);
        private List<string> OpcionsJugadorsReassignacio => PartitService.ObtenirOpcionsNouLliure(reassignacioEsLocal);

        /// <summary>
        /// Needs both players chosen and both confirmations ticked before AplicarReassignacio calls
        /// the service.
        /// </summary>
        private bool PotAplicarReassignacio =>
            !string.IsNullOrWhiteSpace(reassignacioLliureLesionat) &&
            !string.IsNullOrWhiteSpace(reassignacioNouLliure) &&
            reassignacioAutoritzacioArbitral &&
            reassignacioSamarretaContrastada;

        private void AplicarReassignacio()
        {
            if (!PotAplicarReassignacio)
                return;

            // An empty string means the service accepted the reassignment.
            missatgeReassignacio = PartitService.ReassignarLliure(reassignacioEsLocal, reassignacioLliureLesionat, reassignacioNouLliure, reassignacioObservacions);
            if (missatgeReassignacio == "")
                mostrarModalReassignacio = false;
        }

        /// <summary>The modal opens with the live state, so only what differs needs typing.</summary>
        private void ObrirModalPanic()
        {
            // Copies the live values so that only the differences need typing.
            panicPuntsLocal = PartitService.PuntsLocal;
            panicPuntsVisitant = PartitService.PuntsVisitant;
            panicSetsLocal = PartitService.SetsLocal;
            panicSetsVisitant = PartitService.SetsVisitant;
            panicServeiLocal = PartitService.ServeiLocal;
            panicLocalEsquerra = PartitService.LocalALesquerra;
            panicPartitIniciat = PartitService.PartitIniciat;
            panicPartitAcabat = PartitService.PartitAcabat;
            panicHoraIniciPartitText = PartitService.HoraIniciPartitText;
            panicHoraIniciSetText = PartitService.HoraIniciSetText;
            panicTempsMortsLocal = PartitService.TempsMortsLocal;
            panicTempsMortsVisitant = PartitService.TempsMortsVisitant;
            panicCanvisLocal = PartitService.CanvisLocal;
            panicCanvisVisitant = PartitService.CanvisVisitant;
            panicErrorsServeiLocalSet = PartitService.ErrorsServeiLocal;
            panicErrorsServeiVisitantSet = PartitService.ErrorsServeiVisitant;
            panicErrorsServeiLocalTotal = PartitService.ErrorsServeiLocalTotal;
            panicErrorsServeiVisitantTotal = PartitService.ErrorsServeiVisitantTotal;
            panicGrogaLocal = PartitService.GrogaLocal;
            panicVermellaLocal = PartitService.VermellaLocal;
            panicExpulsioLocal = PartitService.ExpulsioLocal;
            panicDesqualificacioLocal = PartitService.DesqualificacioLocal;
            panicGrogaVisitant = PartitService.GrogaVisitant;
            panicVermellaVisitant = PartitService.VermellaVisitant;
            panicExpulsioVisitant = PartitService.ExpulsioVisitant;
            panicDesqualificacioVisitant = PartitService.DesqualificacioVisitant;
            var resultats = PartitService.ResultatsSets;
            // With three stored results, sets 4 and 5 become "".
            string Resultat(int index) => resultats.Count > index ? resultats[index] : "";
            panicResultatSet1 = Resultat(0);
            panicResultatSet2 = Resultat(1);
            panicResultatSet3 = Resultat(2);
            panicResultatSet4 = Resultat(3);
            panicResultatSet5 = Resultat(4);
            panicObservacions = PartitService.Observacions;
            // Rotation is off at each opening, so it is applied only when ticked explicitly.
            panicAplicarRotacio = false;
            panicProcessarLliures = true;
            // Positions without a base player keep a key with an empty value here.
            panicPistaLocal = PistaBase(JugadorBaseLocal, posicionsSextet);
            panicPistaVisitant = PistaBase(JugadorBaseVisitant, posicionsSextet);
            panicMissatge = "";
            mostrarModalPanic = true;
        }

        private void TancarModalPanic() => mostrarModalPanic = false;

        private string ValorPanicPista(Dictionary<int, string> pista, int posicio) => ValorPosicio(pista, posicio);
        /// <summary>
        /// Same exclusion rule as the sextet options, applied to the panic drafts.
        /// </summary>
        private List<string> OpcionsPanicPistaLocal(int posicio) => OpcionsPosicio(PartitService.ObtenirOpcionsSextet(true), panicPistaLocal, posicio);
        private List<string> OpcionsPanicPistaVisitant(int posicio) => OpcionsPosicio(PartitService.ObtenirOpcionsSextet(false), panicPistaVisitant, posicio);
        private void AssignarPanicPistaLocal(int posicio, ChangeEventArgs e) => panicPistaLocal[posicio] = e.Value?.ToString() ?? "";
        private void AssignarPanicPistaVisitant(int posicio, ChangeEventArgs e) => panicPistaVisitant[posicio] = e.Value?.ToString() ?? "";

        /// <summary>
        /// Sends every draft field in a single DadesPanicPartit. ResultatsSets always holds five
        /// strings, including the empty ones.
        /// </summary>
        private void AplicarPanic()
        {
            panicMissatge = PartitService.AplicarPanic(new DadesPanicPartit
            {
                PuntsLocal = panicPuntsLocal,
                PuntsVisitant = panicPuntsVisitant,
                SetsLocal = panicSetsLocal,
                SetsVisitant = panicSetsVisitant,
                ServeiLocal = panicServeiLocal,
                LocalALesquerra = panicLocalEsquerra,
                PartitIniciat = panicPartitIniciat,
                PartitAcabat = panicPartitAcabat,
                HoraIniciPartit = panicHoraIniciPartitText,
                HoraIniciSet = panicHoraIniciSetText,
                TempsMortsLocal = panicTempsMortsLocal,
                TempsMortsVisitant = panicTempsMortsVisitant,
                CanvisLocal = panicCanvisLocal,
                CanvisVisitant = panicCanvisVisitant,
                ErrorsServeiLocalSet = panicErrorsServeiLocalSet,
                ErrorsServeiVisitantSet = panicErrorsServeiVisitantSet,
                ErrorsServeiLocalTotal = panicErrorsServeiLocalTotal,
                ErrorsServeiVisitantTotal = panicErrorsServeiVisitantTotal,
                GrogaLocal = panicGrogaLocal,
                VermellaLocal = panicVermellaLocal,
                ExpulsioLocal = panicExpulsioLocal,
                DesqualificacioLocal = panicDesqualificacioLocal,
                GrogaVisitant = panicGrogaVisitant,
                VermellaVisitant = panicVermellaVisitant,
                ExpulsioVisitant = panicExpulsioVisitant,
                DesqualificacioVisitant = panicDesqualificacioVisitant,
                ResultatsSets = [panicResultatSet1, panicResultatSet2, panicResultatSet3, panicResultatSet4, panicResultatSet5],
                Observacions = panicObservacions,
                AplicarRotacio = panicAplicarRotacio,
                ProcessarLliures = panicProcessarLliures,
                PistaLocal = panicPistaLocal,
                PistaVisitant = panicPistaVisitant,
            });
            // The modal closes only when the service returns an empty message.
            if (panicMissatge == "")
                mostrarModalPanic = false;
        }
    }
}
