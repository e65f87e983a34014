/*
 * Renders a match presentation-preparation page that only a master profile on the main PC or an
 * authorised full-control session can see or change. OnParametersSet sends the scoreboard and
 * substitution profiles elsewhere, reserves the full-control session when needed, and then either
 * clears the page state or calls Carregar, which loads the match, the referee catalogue and both
 * teams and pre-fills any empty fields. BuildRenderTree builds the denied card or the editing form
 * by hand and binds each input straight into PartitActual. The save and PDF actions validate the
 * referee assignments, and the PDF action also requires two six-player lineups, before writing
 * through the data and PDF services.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    /// <summary>
    /// Routable component with a hand-written render tree. The int constraint means a path segment
    /// that is not an integer never reaches this page, so IdPartit is always a parsed number here;
    /// it can still name a match that does not exist, which PintarPreparacio handles.
    /// </summary>
    [Route("/presentacio/{IdPartit:int}")]
    public class PresentacioPartit : ComponentBase, IDisposable
    {
        /// <summary>
        /// Fixed option list for every courtesy-title select. OmplirEquip's automatic titles ("Na",
        /// "En", "En/Na") all appear in it. "Sense tractament" is also the literal that Persona
        /// tests to leave the title out of the spoken sentence.
        /// </summary>
        private static readonly string[] Tractaments = { "En", "Na", "En/Na", "Sense tractament" };

        [Inject] private NavigationManager Navegacio { get; set; } = null!;
        [Inject] private DispositiuClientService DispositiuClient { get; set; } = null!;
        [Inject] private SessioRemotaClientService SessioClient { get; set; } = null!;
        [Inject] private PerfilDorreVelService PerfilService { get; set; } = null!;
        [Inject] private PresentacioPdfService PdfService { get; set; } = null!;
        [Inject] private DadesDorreVelService DadesService { get; set; } = null!;
        /// <summary>
        /// Match id taken from the route; Carregar and the reading-mode link both use it.
        /// </summary>
        [Parameter] public int IdPartit { get; set; }
        /// <summary>
        /// Raw profile text read from the "perfil" query-string key. Every profile check passes it
        /// through PerfilService on each read, so a change in the query string changes access on
        /// the next render without any stored copy.
        /// </summary>
        [Parameter][SupplyParameterFromQuery(Name = "perfil")] public string? Perfil { get; set; }
        /// <summary>
        /// The editable match. Every input binder writes into this object, so it holds unsaved
        /// edits until GuardarPreparacio or GenerarPdf persists it. It is null before loading,
        /// after NetejarPantalla, or when the id is not found.
        /// </summary>
        private Partit? PartitActual { get; set; }
        /// <summary>
        /// Team records cached by Carregar; the refill button reads these cached objects rather
        /// than querying the service again.
        /// </summary>
        private Equip? EquipLocal { get; set; }
        private Equip? EquipVisitant { get; set; }
        /// <summary>
        /// Referee catalogue loaded in Carregar. It feeds the three selects and AplicarArbitre's
        /// id-to-name lookup.
        /// </summary>
        private List<Arbitre> Arbitres { get; set; } = new();
        /// <summary>
        /// Feedback text shown above the form. An empty or whitespace value hides the banner.
        /// </summary>
        private string Missatge { get; set; } = "";
        /// <summary>
        /// Used as a CSS class suffix; the stylesheet only styles "ok" and "error", which are the
        /// only values this class assigns.
        /// </summary>
        private string TipusMissatge { get; set; } = "ok";
        /// <summary>
        /// Resolved again on every access, as are the profile flags below, so they always follow
        /// the current Perfil value.
        /// </summary>
        private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);
        private bool PerfilEsMaster => PerfilService.EsMaster(PerfilActual);
        private bool PerfilEsControlTotal => PerfilService.EsControlTotal(PerfilActual);
        private bool EsPcPrincipal => DispositiuClient.EsPcPrincipal;

        /// <summary>
        /// A full-control profile counts only if this browser's remote session is initialised,
        /// authorised and reserved for the ControlTotal profile; any one of these missing denies
        /// access.
        /// </summary>
        private bool SessioControlAutoritzada =>
            PerfilEsControlTotal &&
            SessioClient.Inicialitzada &&
            SessioClient.Autoritzada &&
            SessioClient.PerfilReservat == PerfilDorreVel.ControlTotal;

        // MASTER només és vàlid des del PC principal.
        private bool EsMaster => PerfilEsMaster && EsPcPrincipal;

        /// <summary>
        /// Together with EsMaster, the only path to access; the "?perfil=control" links and the
        /// retry button depend on it.
        /// </summary>
        private bool EsControlTotal => PerfilEsControlTotal && SessioControlAutoritzada;

        /// <summary>
        /// Single gate checked by rendering, loading and both persisting actions. It is
        /// re-evaluated each time, so it can flip between renders when the session or device state
        /// changes.
        /// </summary>
        private bool AccesPresentacioAutoritzat =>
            EsMaster ||
            EsControlTotal;

        /// <summary>
        /// Device label built from the current session id. It is both shown on the denied card and
        /// passed to Reservar as the reserving device.
        /// </summary>
        private string IdentificacioDispositiu =>
            DispositiuClient.CrearEtiqueta(SessioClient.IdSessio);

        /// <summary>
        /// Falls back to a fixed explanation when the session service has no message, so the denied
        /// card never shows an empty paragraph.
        /// </summary>
        private string MissatgeSessioControl =>
            string.IsNullOrWhiteSpace(SessioClient.Missatge)
                ? "No hi ha cap sessió CONTROL TOTAL autoritzada en aquest navegador."
                : SessioClient.Missatge;

        /// <summary>
        /// Navigation targets keep the "perfil=control" query for full-control sessions, so the
        /// target page receives the same profile text this page read. Master access uses the bare
        /// path.
        /// </summary>
        private string RutaPartits =>
            EsControlTotal
                ? "/partits?perfil=control"
                : "/partits";

        private string RutaArbitres =>
            EsControlTotal
                ? "/arbitres?perfil=control"
                : "/arbitres";

        /// <summary>
        /// Same query-preserving rule as the other routes, applied to this match's reading-mode
        /// page.
        /// </summary>
        private string RutaLectura =>
            EsControlTotal
                ? $"/presentacio/{IdPartit}/lectura?perfil=control"
                : $"/presentacio/{IdPartit}/lectura";

        /// <summary>
        /// Public link to the generated PDF, built only from the file name of the stored path. For
        /// example, a stored "out/p7.pdf" becomes "/presentacions/p7.pdf". It is empty when access
        /// is denied, no match is loaded or no PDF exists, and PintarAccions uses that empty value
        /// to hide the link.
        /// </summary>
        private string RutaPdfPublica =>
            AccesPresentacioAutoritzat &&
            PartitActual != null &&
            !string.IsNullOrWhiteSpace(PartitActual.RutaPresentacioPdf)
                ? "/presentacions/" + Path.GetFileName(PartitActual.RutaPresentacioPdf)
                : "";

        /// <summary>
        /// Ready means exactly six players on each side. A lineup of 5 or 7 counts as pending,
        /// which disables the PDF button and makes Validar(true) fail.
        /// </summary>
        private bool TeSextetsPreparats =>
            PartitActual != null &&
            PartitActual.SextetPresentacioLocal.Count == 6 &&
            PartitActual.SextetPresentacioVisitant.Count == 6;

        /// <summary>
        /// Chooses between the two views on every render. Separate regions 0 and 1 keep each
        /// branch's sequence numbers in their own scope, so both helpers can start at 0. The page
        /// stylesheet is appended after either branch, so it is present in both views.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!AccesPresentacioAutoritzat)
            {
                builder.OpenRegion(0);
                PintarAccesDenegat(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(1);
                PintarPreparacio(builder);
                builder.CloseRegion();
            }

            builder.AddMarkupContent(2, EstilsPagina);
        }

        /// <summary>
        /// Denied card. Full-control profiles get the session message, a retry button and a way
        /// back; every other profile gets a fixed instruction. Both branches show the detected
        /// device.
        /// </summary>
        private void PintarAccesDenegat(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "route-denied-wrapper");
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "route-denied-card");
            builder.AddMarkupContent(4, "<img src=\"/Imatges/vr-simbol-web.png\" alt=\"DorreVel\">");
            builder.AddMarkupContent(5, "<div class=\"route-denied-kicker\">ACCÉS RESTRINGIT</div>");
            builder.AddMarkupContent(6, "<h1>Preparació de la presentació no disponible</h1>");

            // This checks the raw profile, not the authorised session, so a full-control user
            // whose session was refused still sees the retry controls.
            if (PerfilEsControlTotal)
            {
                builder.OpenElement(7, "p");
                builder.AddContent(8, MissatgeSessioControl);
                builder.CloseElement();
                // PintarDispositiu consumes sequence numbers seq to seq+4, here 9 to 13, which is
                // why the button continues at 14.
                PintarDispositiu(builder, 9);
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                // The EventCallback is bound to this component, so after TornarAProvarControl runs
                // the component re-renders and shows either the form or the refreshed session
                // message.
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TornarAProvarControl));
                builder.AddContent(17, "TORNAR-HO A PROVAR");
                builder.CloseElement();
                builder.AddMarkupContent(18, "<a class=\"route-denied-secondary\" href=\"/?perfil=control\">Tornar a Control Total</a>");
            }
            else
            {
                builder.AddMarkupContent(19, "<p>Aquesta pàgina només es pot obrir des del PC principal amb el perfil MASTER o des d’una sessió CONTROL TOTAL autoritzada.</p>");
                // Uses 20 to 24, leaving 25 free for the note below.
                PintarDispositiu(builder, 20);
                builder.AddMarkupContent(25, "<div class=\"route-denied-note\">Tanca aquesta pestanya i entra mitjançant el QR del perfil que t’han assignat.</div>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shared device box that uses five consecutive sequence numbers from seq. Callers must
        /// leave seq to seq+4 free.
        /// </summary>
        private void PintarDispositiu(RenderTreeBuilder builder, int seq)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "route-denied-info");
            builder.AddMarkupContent(seq + 2, "<strong>Dispositiu detectat</strong>");
            builder.OpenElement(seq + 3, "span");
            builder.AddContent(seq + 4, IdentificacioDispositiu);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Editing view. When the id matched no match it shows only an error. Otherwise it shows
        /// the header, the optional message banner and a grid of five cards, each inside its own
        /// region so every card helper can number from 0.
        /// </summary>
        private void PintarPreparacio(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pres-wrapper");

            var partit = PartitActual;
            // Null covers both "not found" and "not loaded yet". Carregar returns early with
            // PartitActual null when the service finds nothing.
            if (partit == null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "pres-error");
                builder.AddContent(4, $"No s'ha trobat el partit {IdPartit}.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenRegion(10);
                PintarCapcalera(builder, partit);
                builder.CloseRegion();

                // Missatge is set by the action handlers and by the team-data refill, and is
                // cleared by NetejarPantalla.
                if (!string.IsNullOrWhiteSpace(Missatge))
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "pres-message " + TipusMissatge);
                    builder.AddContent(13, Missatge);
                    builder.CloseElement();
                }

                builder.OpenElement(20, "main");
                builder.AddAttribute(21, "class", "pres-grid");

                builder.OpenRegion(30);
                PintarDadesEquips(builder, partit);
                builder.CloseRegion();

                builder.OpenRegion(31);
                PintarEquipArbitral(builder, partit);
                builder.CloseRegion();

                builder.OpenRegion(32);
                PintarSextets(builder, partit);
                builder.CloseRegion();

                builder.OpenRegion(33);
                PintarProtocol(builder, partit);
                builder.CloseRegion();

                builder.OpenRegion(34);
                PintarAccions(builder, partit);
                builder.CloseRegion();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Header with the match title and links back to the match list and the referee catalogue.
        /// The links use the profile-aware routes.
        /// </summary>
        private void PintarCapcalera(RenderTreeBuilder builder, Partit partit)
        {
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "class", "pres-header");
            builder.OpenElement(2, "div");
            builder.AddMarkupContent(3, "<div class=\"pres-kicker\">DORREVEL NEXTGEN</div>");
            builder.AddMarkupContent(4, "<h1>Preparació de la presentació</h1>");
            builder.OpenElement(5, "p");
            // The :000 format zero-pads the id to three digits, for example 7 becomes "007" and
            // 1234 stays "1234".
            builder.AddContent(6, $"{partit.EquipLocal} - {partit.EquipVisitant} · ID {partit.Id:000}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "pres-top-actions");
            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "href", RutaPartits);
            builder.AddContent(11, "Tornar a partits");
            builder.CloseElement();
            builder.OpenElement(12, "a");
            builder.AddAttribute(13, "href", RutaArbitres);
            builder.AddContent(14, "Catàleg d'àrbitres");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Card with both teams' editable captain and responsible-person fields, plus a button that
        /// overwrites them from the cached team records.
        /// </summary>
        private void PintarDadesEquips(RenderTreeBuilder builder, Partit partit)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pres-card wide");
            builder.AddMarkupContent(2, "<h2>Dades automàtiques dels equips</h2>");
            builder.AddMarkupContent(3, "<p class=\"muted\">DorreVel proposa la persona capitana i la persona responsable de cada equip a partir de les fitxes. Pots corregir qualsevol camp abans de generar el document.</p>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "teams-grid");
            builder.OpenRegion(6);
            PintarEquip(builder, partit, false);
            builder.CloseRegion();
            builder.OpenRegion(7);
            PintarEquip(builder, partit, true);
            builder.CloseRegion();
            builder.CloseElement();

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "secondary");
            // Goes to the parameterless overload, which forces overwriting and reports a message.
            // Load time uses the fill-only-empty overload instead.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecuperarDadesEquips));
            builder.AddContent(11, "Tornar a recuperar dades dels equips");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one team's five fields. Each call passes a setter lambda that writes into
        /// PartitActual, and the local and visiting branches use disjoint sequence blocks (10 to 50
        /// and 60 to 100), each at least 10 apart.
        /// </summary>
        private void PintarEquip(RenderTreeBuilder builder, Partit partit, bool local)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", local ? "team-box local" : "team-box visitant");
            builder.OpenElement(2, "h3");
            builder.AddContent(3, local ? "EQUIP LOCAL · " : "EQUIP VISITANT · ");
            builder.AddContent(4, local ? partit.EquipLocal : partit.EquipVisitant);
            builder.CloseElement();

            if (local)
            {
                // The lambdas dereference PartitActual with "!" because they only run from an
                // input that is rendered when a match is loaded.
                PintarSelectTractament(builder, 10, "Tractament de la persona capitana", partit.TractamentCapitaLocal, v => PartitActual!.TractamentCapitaLocal = v);
                PintarCampText(builder, 20, "Nom de la persona capitana", partit.CapitaLocalNom, v => PartitActual!.CapitaLocalNom = v);
                PintarCampText(builder, 30, "Número", partit.CapitaLocalDorsal, v => PartitActual!.CapitaLocalDorsal = v);
                PintarSelectTractament(builder, 40, "Tractament de la persona responsable", partit.TractamentEntrenadorLocal, v => PartitActual!.TractamentEntrenadorLocal = v);
                PintarCampText(builder, 50, "Persona responsable de l'equip", partit.EntrenadorLocalNom, v => PartitActual!.EntrenadorLocalNom = v);
            }
            else
            {
                PintarSelectTractament(builder, 60, "Tractament de la persona capitana", partit.TractamentCapitaVisitant, v => PartitActual!.TractamentCapitaVisitant = v);
                PintarCampText(builder, 70, "Nom de la persona capitana", partit.CapitaVisitantNom, v => PartitActual!.CapitaVisitantNom = v);
                PintarCampText(builder, 80, "Número", partit.CapitaVisitantDorsal, v => PartitActual!.CapitaVisitantDorsal = v);
                PintarSelectTractament(builder, 90, "Tractament de la persona responsable", partit.TractamentEntrenadorVisitant, v => PartitActual!.TractamentEntrenadorVisitant = v);
                PintarCampText(builder, 100, "Persona responsable de l'equip", partit.EntrenadorVisitantNom, v => PartitActual!.EntrenadorVisitantNom = v);
            }

            builder.CloseElement();
        }

        private void PintarSelectTractament(RenderTreeBuilder builder, int seq, string etiqueta, string valor, Action<string> assignar)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "field");
            builder.AddMarkupContent(seq + 2, $"<label>{etiqueta}</label>");
            builder.OpenElement(seq + 3, "select");
            builder.AddAttribute(seq + 4, "value", BindConverter.FormatValue(valor));
            builder.AddAttribute(seq + 5, "onchange", EventCallback.Factory.CreateBinder(this, assignar, valor));
            builder.SetUpdatesAttributeName("value");
            // Every option reuses the same sequence numbers. That is the normal pattern for loop
            // bodies, because the renderer tells the siblings apart by position.
            foreach (var tractament in Tractaments)
            {
                builder.OpenElement(seq + 6, "option");
                builder.AddAttribute(seq + 7, "value", tractament);
                builder.AddContent(seq + 8, tractament);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Text-input variant of the same manual binding. It writes on change (blur or Enter), not
        /// on every keystroke.
        /// </summary>
        private void PintarCampText(RenderTreeBuilder builder, int seq, string etiqueta, string valor, Action<string> assignar)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "field");
            builder.AddMarkupContent(seq + 2, $"<label>{etiqueta}</label>");
            builder.OpenElement(seq + 3, "input");
            builder.AddAttribute(seq + 4, "value", BindConverter.FormatValue(valor));
            builder.AddAttribute(seq + 5, "onchange", EventCallback.Factory.CreateBinder(this, assignar, valor));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Three referee-role selects. Changing one only updates the id, and the names used by the
        /// protocol preview are refreshed from the ids by Carregar and Validar.
        /// </summary>
        private void PintarEquipArbitral(RenderTreeBuilder builder, Partit partit)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pres-card wide");
            builder.AddMarkupContent(2, "<h2>Equip arbitral del partit</h2>");
            builder.AddMarkupContent(3, "<p class=\"muted\">La persona queda guardada al catàleg. El rol s'assigna per aquest partit.</p>");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "officials-grid");
            // PintarSelectArbitre uses seq to seq+11, so a spacing of 20 keeps the three blocks
            // apart.
            PintarSelectArbitre(builder, 10, "Primer àrbitre", partit.ArbitrePrincipalId, v => PartitActual!.ArbitrePrincipalId = v);
            PintarSelectArbitre(builder, 30, "Segon àrbitre", partit.ArbitreSecundariId, v => PartitActual!.ArbitreSecundariId = v);
            PintarSelectArbitre(builder, 50, "Anotador/a", partit.AnotadorId, v => PartitActual!.AnotadorId = v);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Referee select bound to an int id. CreateBinder&lt;int&gt; parses the chosen option's
        /// value, so "0" from the placeholder maps back to 0.
        /// </summary>
        private void PintarSelectArbitre(RenderTreeBuilder builder, int seq, string etiqueta, int idActual, Action<int> assignar)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "field");
            builder.AddMarkupContent(seq + 2, $"<label>{etiqueta}</label>");
            builder.OpenElement(seq + 3, "select");
            builder.AddAttribute(seq + 4, "value", BindConverter.FormatValue(idActual));
            builder.AddAttribute(seq + 5, "onchange", EventCallback.Factory.CreateBinder(this, assignar, idActual));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(seq + 6, "option");
            // Zero stands for "nobody". Validar rejects any id of 0 or below, so leaving a role on
            // this option blocks saving.
            builder.AddAttribute(seq + 7, "value", "0");
            builder.AddContent(seq + 8, "-- Selecciona --");
            builder.CloseElement();
            // Inactive referees are left out unless one is the current choice. That keeps an
            // already assigned, now inactive person visible and selected instead of silently
            // showing the placeholder.
            foreach (var arbitre in Arbitres.Where(x => x.Actiu || x.Id == idActual))
            {
                builder.OpenElement(seq + 9, "option");
                builder.AddAttribute(seq + 10, "value", arbitre.Id);
                builder.AddContent(seq + 11, $"{arbitre.Tractament} {arbitre.NomComplet}");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Read-only lineup card. The six-player lineups are only shown here; the status pill and
        /// the body both depend on TeSextetsPreparats.
        /// </summary>
        private void PintarSextets(RenderTreeBuilder builder, Partit partit)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pres-card wide sextets-card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "section-heading-row");
            builder.AddMarkupContent(4, "<div><h2>Sextets que sortiran al PDF</h2><p class=\"muted\">Ordenats automàticament pel número. El capità o capitana queda marcat amb (C) i els lliures apareixen al final.</p></div>");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "status-pill " + (TeSextetsPreparats ? "ready" : "pending"));
            builder.AddContent(7, TeSextetsPreparats ? "SEXTETS PREPARATS" : "PENDENT DE CONFIGURAR AL DIRECTE");
            builder.CloseElement();
            builder.CloseElement();

            if (!TeSextetsPreparats)
            {
                builder.AddMarkupContent(8, "<div class=\"sextet-warning\">Carrega el partit al Directe, configura els dos sextets i utilitza el botó <strong>GENERAR PRESENTACIÓ</strong> que hi ha sota la pista.</div>");
            }
            else
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "lineups-grid");
                // The visiting team is listed before the local one, in the same order the protocol
                // preview introduces them.
                PintarAlineacio(builder, 20, partit.EquipVisitant, partit.SextetPresentacioVisitant, partit.LliuresPresentacioVisitant);
                PintarAlineacio(builder, 40, partit.EquipLocal, partit.SextetPresentacioLocal, partit.LliuresPresentacioLocal);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// One team's lineup, with the starting six first and then the liberos, each sorted by
        /// Ordenar. An empty libero list shows a placeholder line instead of rows.
        /// </summary>
        private void PintarAlineacio(RenderTreeBuilder builder, int seq, string nomEquip, IEnumerable<JugadorPresentacio> sextet, IEnumerable<JugadorPresentacio> lliures)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "lineup-box");
            builder.OpenElement(seq + 2, "h3");
            builder.AddContent(seq + 3, "- Per Part del: " + nomEquip);
            builder.CloseElement();
            builder.AddMarkupContent(seq + 4, "<div class=\"lineup-subtitle\">SEXTET INICIAL</div>");
            PintarJugadors(builder, seq + 5, Ordenar(sextet));
            builder.AddMarkupContent(seq + 11, "<div class=\"lineup-subtitle\">LLIURES</div>");

            // The sorted list is materialised once so its Count can decide between the placeholder
            // and the rows.
            var lliuresOrdenats = Ordenar(lliures);
            if (lliuresOrdenats.Count == 0)
            {
                builder.AddMarkupContent(seq + 12, "<div class=\"muted\">Sense lliure declarat</div>");
            }
            else
            {
                PintarJugadors(builder, seq + 13, lliuresOrdenats);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// One row per player, all sharing the same sequence block, as in any loop. A missing
        /// number shows "-", a missing name shows "Jugador pendent", and captains get a "(C)" mark.
        /// </summary>
        private static void PintarJugadors(RenderTreeBuilder builder, int seq, IEnumerable<JugadorPresentacio> jugadors)
        {
            foreach (var jugador in jugadors)
            {
                builder.OpenElement(seq, "div");
                builder.AddAttribute(seq + 1, "class", "player-row");
                builder.OpenElement(seq + 2, "span");
                builder.AddAttribute(seq + 3, "class", "player-number");
                builder.AddContent(seq + 4, Text(jugador.Numero, "-"));
                builder.CloseElement();
                builder.OpenElement(seq + 5, "span");
                builder.AddContent(seq + 6, Text(jugador.Nom, "Jugador pendent"));
                if (jugador.EsCapita)
                {
                    builder.AddMarkupContent(seq + 7, "<span class=\"captain-mark\"> (C)</span>");
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Live preview of the spoken protocol, filled from the current PartitActual values. Blank
        /// venue or round values are replaced by visible gap placeholders so the gaps stand out.
        /// </summary>
        private void PintarProtocol(RenderTreeBuilder builder, Partit partit)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pres-card preview-card");
            builder.AddMarkupContent(2, "<h2>Vista del protocol</h2>");
            builder.AddMarkupContent(3, "<div class=\"protocol-step\"><strong>3 MINUTS ABANS</strong></div>");

            builder.OpenElement(4, "p");
            builder.AddContent(5, "Benvinguts al pavelló de ");
            // PintarNegreta consumes seq and seq+1, so every call here skips two numbers, for
            // example 6 then the next text at 8.
            PintarNegreta(builder, 6, Text(partit.Pavello, "..........................."));
            builder.AddContent(8, ". Esperem que gaudiu del partit de la ");
            PintarNegreta(builder, 9, Text(partit.Jornada, "___"));
            builder.AddContent(11, " jornada que està a punt de començar entre ");
            PintarNegreta(builder, 12, partit.EquipLocal);
            builder.AddContent(14, " i ");
            PintarNegreta(builder, 15, partit.EquipVisitant);
            builder.AddContent(17, ".");
            builder.CloseElement();

            builder.OpenRegion(18);
            // Each team paragraph numbers from 0 inside its own region; the visiting team is again
            // presented first.
            PintarPresentacioEquip(builder, partit.EquipVisitant, partit.CapitaVisitantDorsal, partit.CapitaVisitantNom, partit.EntrenadorVisitantNom);
            builder.CloseRegion();
            builder.OpenRegion(19);
            PintarPresentacioEquip(builder, partit.EquipLocal, partit.CapitaLocalDorsal, partit.CapitaLocalNom, partit.EntrenadorLocalNom);
            builder.CloseRegion();

            builder.AddMarkupContent(20, "<div class=\"protocol-step second\"><strong>QUAN LA PERSONA RESPONSABLE DE L'ARBITRATGE VA AL CENTRE</strong></div>");
            builder.OpenElement(21, "p");
            builder.AddContent(22, "L'equip arbitral del partit està format per: arbitratge principal, ");
            // Referee names come from the stored name and title fields, not from the catalogue, so
            // a changed select is reflected only after ActualitzarNomsArbitres runs.
            builder.AddContent(23, Persona(partit.ArbitrePrincipalTractament, partit.ArbitrePrincipalNom));
            builder.AddContent(24, "; segon arbitratge, ");
            builder.AddContent(25, Persona(partit.ArbitreSecundariTractament, partit.ArbitreSecundariNom));
            builder.AddContent(26, "; i anotació, ");
            builder.AddContent(27, Persona(partit.AnotadorTractament, partit.AnotadorNom));
            builder.AddContent(28, ".");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One team's introduction sentence. A missing number falls back to "-", and a missing
        /// captain or coach falls back to "PENDENT".
        /// </summary>
        private static void PintarPresentacioEquip(RenderTreeBuilder builder, string nomEquip, string? dorsal, string? capita, string? entrenador)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, "- Per Part del: ");
            PintarNegreta(builder, 2, nomEquip);
            builder.AddContent(4, ". Amb el número ");
            PintarNegreta(builder, 5, Text(dorsal, "-"));
            builder.AddContent(7, ", ");
            PintarNegreta(builder, 8, Text(capita, "PENDENT"));
            builder.AddContent(10, ", que exerceix la capitania de l'equip. L'equip està dirigit per ");
            PintarNegreta(builder, 11, Text(entrenador, "PENDENT"));
            builder.AddContent(13, ".");
            builder.CloseElement();
        }

        /// <summary>
        /// Bold run occupying two sequence numbers. AddContent encodes the text, and a null text
        /// renders as an empty bold element.
        /// </summary>
        private static void PintarNegreta(RenderTreeBuilder builder, int seq, string? text)
        {
            builder.OpenElement(seq, "b");
            builder.AddContent(seq + 1, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Action card with save, generate PDF, reading-mode link, the optional public PDF link,
        /// and the stored PDF path or a "not generated yet" note.
        /// </summary>
        private void PintarAccions(RenderTreeBuilder builder, Partit partit)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pres-card actions-card");
            builder.AddMarkupContent(2, "<h2>Desar i obrir</h2>");

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "primary");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarPreparacio));
            builder.AddContent(6, "DESAR PRESENTACIÓ");
            builder.CloseElement();

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "primary");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerarPdf));
            // Disabled unless both lineups have six players. GenerarPdf also checks this through
            // Validar(true), so the rule holds even if the click still arrives.
            builder.AddAttribute(10, "disabled", !TeSextetsPreparats);
            builder.AddContent(11, "GENERAR PRESENTACIÓ PDF");
            builder.CloseElement();

            builder.OpenElement(12, "a");
            builder.AddAttribute(13, "class", "secondary link");
            builder.AddAttribute(14, "href", RutaLectura);
            builder.AddContent(15, "OBRIR MODE LECTURA");
            builder.CloseElement();

            // RutaPdfPublica is already empty without access or without a stored path, so this
            // single check covers both cases.
            if (!string.IsNullOrWhiteSpace(RutaPdfPublica))
            {
                builder.OpenElement(16, "a");
                builder.AddAttribute(17, "class", "primary link");
                builder.AddAttribute(18, "href", RutaPdfPublica);
                builder.AddAttribute(19, "target", "_blank");
                builder.AddAttribute(20, "rel", "noopener");
                builder.AddContent(21, "OBRIR PDF A L'IPAD");
                builder.CloseElement();
            }

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "pdf-state");
            builder.AddMarkupContent(24, "<strong>PDF:</strong> ");
            builder.AddContent(25, string.IsNullOrWhiteSpace(partit.RutaPresentacioPdf) ? "Encara no generat" : partit.RutaPresentacioPdf);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Subscribes once for the component's lifetime; Dispose removes the same handler.
        /// </summary>
        protected override void OnInitialized()
        {
            SessioClient.OnCanvi += QuanCanviaSessio;
        }

        /// <summary>
        /// Runs on first load and again whenever the route id or the query string changes, so each
        /// parameter change re-reads the match from the data service.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Els perfils de marcador i de canvis van al directe, conservant el perfil a la query-string.
            if (PerfilActual == PerfilDorreVel.Marcador)
            {
                Navegacio.NavigateTo("/directe?perfil=marcador", forceLoad: false, replace: false);
                return;
            }

            if (PerfilActual == PerfilDorreVel.Canvis)
            {
                Navegacio.NavigateTo("/directe?perfil=canvis", forceLoad: false, replace: false);
                return;
            }

            // Reservation happens before the access check, because SessioControlAutoritzada reads
            // the session state that this call may change.
            if (PerfilEsControlTotal)
            {
                SessioClient.Reservar(
                    PerfilDorreVel.ControlTotal,
                    IdentificacioDispositiu);
            }
            
            // Clearing, rather than leaving old data, means a previously loaded match does not
            // survive into an unauthorised parameter set.
            if (!AccesPresentacioAutoritzat)
            {
                NetejarPantalla();
                return;
            }
            
            Carregar();
        }
        /// <summary>
        /// Retry handler on the denied card. It asks for the full-control reservation again and
        /// loads the match only if access is now granted; otherwise the re-render shows the
        /// session's current message.
        /// </summary>
        private void TornarAProvarControl()
        {
            SessioClient.Reservar(
                PerfilDorreVel.ControlTotal,
                IdentificacioDispositiu);

            if (AccesPresentacioAutoritzat)
            {
                Carregar();
            }
        }
        /// <summary>
        /// Handler for the session service's change event. When access has been lost, any loaded
        /// data stays in memory, but BuildRenderTree re-checks access and draws the denied card
        /// instead.
        /// </summary>
        private void QuanCanviaSessio()
        {
            // Session changes can arrive outside the render thread, so the re-render is dispatched
            // through InvokeAsync. Access granted since the page was cleared loads the match;
            // edits in a loaded match are kept.
            _ = InvokeAsync(() =>
            {
                if (AccesPresentacioAutoritzat && PartitActual == null)
                    Carregar();

                StateHasChanged();
            });
        }
        /// <summary>
        /// Drops everything loaded for the match and the feedback text. TipusMissatge is left as is
        /// because it only matters while a message is shown.
        /// </summary>
        private void NetejarPantalla()
        {
            PartitActual = null;
            EquipLocal = null;
            EquipVisitant = null;
            Arbitres.Clear();
            Missatge = "";
        }

        /// <summary>
        /// Loading sequence. The match and the catalogue are fetched, the two teams are resolved by
        /// code and name, empty captain and coach fields are filled from the teams, and the referee
        /// names are refreshed from the stored ids. The fill must come after the teams are
        /// assigned, because OmplirEquip reads those fields.
        /// </summary>
        private void Carregar()
        {
            if (!AccesPresentacioAutoritzat)
            {
                NetejarPantalla();
                return;
            }

            // The catalogue is loaded even when the match is missing, so Arbitres is replaced on
            // every successful access.
            PartitActual = DadesService.BuscarPartitPerId(IdPartit);
            Arbitres = DadesService.CarregarArbitres();

            // With no match, EquipLocal and EquipVisitant keep whatever they held before; the view
            // shows only the not-found message.
            if (PartitActual == null)
            {
                return;
            }

            EquipLocal = DadesService.BuscarEquip(PartitActual.EquipLocalCodi, PartitActual.EquipLocal);
            EquipVisitant = DadesService.BuscarEquip(PartitActual.EquipVisitantCodi, PartitActual.EquipVisitant);

            // Passing true keeps values already saved or edited on the match and fills only empty
            // ones.
            RecuperarDadesEquips(true);
            ActualitzarNomsArbitres();
        }

        /// <summary>
        /// Sort key: the numeric value of the digits in the number, then the raw number text, then
        /// the name. For example "3", "10" and "-" sort as 3, 10, then "-", because a number
        /// without digits sorts last.
        /// </summary>
        private static IReadOnlyList<JugadorPresentacio> Ordenar(IEnumerable<JugadorPresentacio> jugadors) =>
            jugadors.OrderBy(j => OrdreNumero(j.Numero)).ThenBy(j => j.Numero).ThenBy(j => j.Nom).ToList();

        /// <summary>
        /// Keeps only digit characters before parsing. "L7" gives 7 and "" gives int.MaxValue. A
        /// digit string too long for int also fails TryParse and sorts last.
        /// </summary>
        private static int OrdreNumero(string numero)
        {
            var neteja = new string((numero ?? "").Where(char.IsDigit).ToArray());
            return int.TryParse(neteja, out var valor) ? valor : int.MaxValue;
        }

        /// <summary>
        /// Button handler. It does nothing without access; otherwise it overwrites all team-derived
        /// fields and confirms with an "ok" message.
        /// </summary>
        private void RecuperarDadesEquips()
        {
            if (!AccesPresentacioAutoritzat)
            {
                return;
            }

            RecuperarDadesEquips(false);
            Missatge = "Dades dels equips recuperades.";
            TipusMissatge = "ok";
        }

        /// <summary>
        /// Shared fill for both teams. The nomésSiBuit flag decides between overwriting (button)
        /// and filling gaps (load). It does nothing when no match is loaded.
        /// </summary>
        private void RecuperarDadesEquips(bool nomésSiBuit)
        {
            if (PartitActual == null) return;
            OmplirEquip(EquipLocal, true, nomésSiBuit);
            OmplirEquip(EquipVisitant, false, nomésSiBuit);
        }

        /// <summary>
        /// Derives the captain's name and number, the responsible person's name and the captain's
        /// title from one team record, then writes them into the local or visiting fields of
        /// PartitActual. A null team, for example one not found by Carregar, leaves the match
        /// untouched.
        /// </summary>
        private void OmplirEquip(Equip? equip, bool local, bool nomésSiBuit)
        {
            if (PartitActual == null || equip == null) return;

            // The first active player flagged as captain wins; with no such player every captain
            // value becomes empty.
            var capita = equip.Jugadors.FirstOrDefault(j => j.Actiu && j.EsCapita);
            // Prefers the first active staff member whose role contains "principal", then falls
            // back to the first active one containing "Entrenador". Both matches ignore case.
            var responsable = equip.StaffTecnic.FirstOrDefault(s => s.Actiu && s.Carrec.Contains("principal", StringComparison.OrdinalIgnoreCase))
                           ?? equip.StaffTecnic.FirstOrDefault(s => s.Actiu && s.Carrec.Contains("Entrenador", StringComparison.OrdinalIgnoreCase));

            // Trim removes the separator space when a surname or first name is empty.
            var capitaNom = capita == null ? "" : $"{capita.Nom} {capita.Cognoms}".Trim();
            // A positive numeric number wins. Otherwise the digits are taken from the text number,
            // so "#09" gives "09", and a missing captain gives "".
            var capitaDorsal = capita != null && capita.Numero > 0 ? capita.Numero.ToString() : ExtreureNumero(capita?.Dorsal);
            var responsableNom = responsable == null ? "" : $"{responsable.Nom} {responsable.Cognoms}".Trim();

            // The title comes from the match category, with "Femení" checked first: a category
            // containing it gives "Na", one containing "Masculí" gives "En", and anything else
            // gives "En/Na".
            var tractament = PartitActual.Categoria.Contains("Femení", StringComparison.OrdinalIgnoreCase)
                ? "Na" : PartitActual.Categoria.Contains("Masculí", StringComparison.OrdinalIgnoreCase)
                ? "En" : "En/Na";

            if (local)
            {
                // When forced, a missing captain also overwrites existing values with empty
                // strings.
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.CapitaLocalNom)) PartitActual.CapitaLocalNom = capitaNom;
                // In fill mode the number is also replaced when it holds no digit, so a
                // placeholder such as "-" is overwritten while "12" is kept.
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.CapitaLocalDorsal) || !TeNumero(PartitActual.CapitaLocalDorsal)) PartitActual.CapitaLocalDorsal = capitaDorsal;
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.EntrenadorLocalNom)) PartitActual.EntrenadorLocalNom = responsableNom;
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.TractamentCapitaLocal)) PartitActual.TractamentCapitaLocal = tractament;
            }
            else
            {
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.CapitaVisitantNom)) PartitActual.CapitaVisitantNom = capitaNom;
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.CapitaVisitantDorsal) || !TeNumero(PartitActual.CapitaVisitantDorsal)) PartitActual.CapitaVisitantDorsal = capitaDorsal;
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.EntrenadorVisitantNom)) PartitActual.EntrenadorVisitantNom = responsableNom;
                if (!nomésSiBuit || string.IsNullOrWhiteSpace(PartitActual.TractamentCapitaVisitant)) PartitActual.TractamentCapitaVisitant = tractament;
            }
        }

        /// <summary>
        /// True when at least one character is a digit; used to treat non-numeric numbers as empty.
        /// </summary>
        private static bool TeNumero(string valor) => !string.IsNullOrWhiteSpace(valor) && valor.Any(char.IsDigit);
        /// <summary>
        /// Digit-only extraction, so "A-12" becomes "12" and null becomes "".
        /// </summary>
        private static string ExtreureNumero(string? valor) => new string((valor ?? "").Where(char.IsDigit).ToArray());

        /// <summary>
        /// Copies each role's name and title from the catalogue entry with the stored id. An id
        /// with no match in the catalogue, including 0, leaves the previous name unchanged.
        /// </summary>
        private void ActualitzarNomsArbitres()
        {
            if (PartitActual == null) return;
            AplicarArbitre(PartitActual.ArbitrePrincipalId, (n, t) => { PartitActual.ArbitrePrincipalNom = n; PartitActual.ArbitrePrincipalTractament = t; });
            AplicarArbitre(PartitActual.ArbitreSecundariId, (n, t) => { PartitActual.ArbitreSecundariNom = n; PartitActual.ArbitreSecundariTractament = t; });
            AplicarArbitre(PartitActual.AnotadorId, (n, t) => { PartitActual.AnotadorNom = n; PartitActual.AnotadorTractament = t; });
        }

        /// <summary>
        /// Looks the id up in the loaded catalogue and calls the setter only on a hit.
        /// </summary>
        private void AplicarArbitre(int id, Action<string, string> aplicar)
        {
            var arbitre = Arbitres.FirstOrDefault(x => x.Id == id);
            if (arbitre != null) aplicar(arbitre.NomComplet, arbitre.Tractament);
        }

        /// <summary>
        /// Validation shared by save and PDF generation. It sets an error message and returns false
        /// on the first failed rule. On success it refreshes the referee names so the saved match
        /// and the PDF carry names that match the chosen ids.
        /// </summary>
        private bool Validar(bool requerirSextets)
        {
            if (PartitActual == null) return false;
            if (PartitActual.ArbitrePrincipalId <= 0 || PartitActual.ArbitreSecundariId <= 0 || PartitActual.AnotadorId <= 0)
            {
                Missatge = "Cal assignar primer àrbitre, segon àrbitre i anotador/a.";
                TipusMissatge = "error";
                return false;
            }
            // The three ids must differ. For example 4, 4 and 7 give two distinct values and fail.
            if (new[] { PartitActual.ArbitrePrincipalId, PartitActual.ArbitreSecundariId, PartitActual.AnotadorId }.Distinct().Count() < 3)
            {
                Missatge = "Les tres funcions han d'estar assignades a persones diferents.";
                TipusMissatge = "error";
                return false;
            }
            if (requerirSextets && !TeSextetsPreparats)
            {
                Missatge = "Cal configurar els dos sextets al Directe abans de generar el PDF.";
                TipusMissatge = "error";
                return false;
            }
            ActualitzarNomsArbitres();
            return true;
        }

        /// <summary>
        /// Save handler. It re-checks access, validates without requiring lineups, persists the
        /// whole match including unsaved edits, and reports success.
        /// </summary>
        private void GuardarPreparacio()
        {
            if (!AccesPresentacioAutoritzat)
            {
                Missatge = "Accés no autoritzat.";
                TipusMissatge = "error";
                return;
            }

            if (!Validar(false) || PartitActual == null) return;
            DadesService.GuardarPartit(PartitActual);
            Missatge = "Presentació desada amb el partit.";
            TipusMissatge = "ok";
        }

        /// <summary>
        /// PDF handler. After full validation it stamps the generation time, stores the returned
        /// path on the match and saves the match, so the public link appears on the next render.
        /// </summary>
        private void GenerarPdf()
        {
            if (!AccesPresentacioAutoritzat)
            {
                Missatge = "Accés no autoritzat.";
                TipusMissatge = "error";
                return;
            }

            if (!Validar(true) || PartitActual == null) return;
            try
            {
                // The timestamp is set before generation. If GenerarPdf throws, the catch below
                // runs and GuardarPartit is not reached.
                PartitActual.PresentacioGeneradaEl = DateTime.Now;
                PartitActual.RutaPresentacioPdf = PdfService.GenerarPdf(PartitActual);
                DadesService.GuardarPartit(PartitActual);
                Missatge = "PDF generat. Ja el pots obrir des de l'iPad.";
                TipusMissatge = "ok";
            }
            catch (Exception ex)
            {
                // The exception text is shown directly in the error banner.
                Missatge = "No s'ha pogut generar el PDF: " + ex.Message;
                TipusMissatge = "error";
            }
        }

        /// <summary>
        /// Null or whitespace gives the fallback; anything else is returned trimmed.
        /// </summary>
        private static string Text(string? valor, string defecte) => string.IsNullOrWhiteSpace(valor) ? defecte : valor.Trim();
        /// <summary>
        /// Builds "title name" for the spoken sentence. "Sense tractament" (any case) drops the
        /// title. For example ("En", " X ") gives "En X", and (null, null) gives "PENDENT" after
        /// the final trim.
        /// </summary>
        private static string Persona(string? tractament, string? nom) => ((string.Equals(tractament, "Sense tractament", StringComparison.OrdinalIgnoreCase) ? "" : Text(tractament, "") + " ") + Text(nom, "PENDENT")).Trim();

        /// <summary>
        /// Detaches from the session service's event so the service no longer calls this component
        /// after it is removed.
        /// </summary>
        public void Dispose()
        {
            SessioClient.OnCanvi -= QuanCanviaSessio;
        }

        /// <summary>
        /// Stylesheet emitted as markup at the end of every render. Besides the page classes, it
        /// styles body, button, label, input and select globally while the page is shown. Below
        /// 950px it collapses every grid to one column and stacks the headers.
        /// </summary>
        private const string EstilsPagina = """
            <style>
                .route-denied-wrapper {
                    min-height: 100vh;
                    display: grid;
                    place-items: center;
                    padding: 24px;
                    box-sizing: border-box;
                    background: radial-gradient(circle at top left,rgba(249,22,111,.20),transparent 34%), radial-gradient(circle at top right,rgba(21,87,232,.20),transparent 38%), linear-gradient(135deg,#07111f,#030712);
                    color: #f8fafc;
                    font-family: system-ui,-apple-system,"Segoe UI",sans-serif;
                }

                .route-denied-card {
                    width: min(720px,100%);
                    box-sizing: border-box;
                    padding: 34px;
                    border-radius: 28px;
                    border: 1px solid rgba(249,22,111,.50);
                    background: rgba(16,29,49,.97);
                    text-align: center;
                    box-shadow: 0 30px 90px rgba(0,0,0,.42);
                }

                    .route-denied-card > img {
                        width: 145px;
                        height: 100px;
                        object-fit: contain;
                    }

                .route-denied-kicker {
                    color: #fb7185;
                    font-size: .82rem;
                    font-weight: 950;
                    letter-spacing: .15em;
                }

                .route-denied-card h1 {
                    margin: 8px 0 12px;
                    font-size: clamp(2rem,5vw,4rem);
                }

                .route-denied-card p {
                    color: #cbd5e1;
                    line-height: 1.55;
                }

                .route-denied-info,
                .route-denied-note {
                    margin: 20px 0;
                    padding: 14px;
                    border-radius: 15px;
                    border: 1px solid rgba(14,165,233,.35);
                    background: rgba(14,165,233,.09);
                    color: #bae6fd;
                }

                .route-denied-info {
                    display: flex;
                    flex-direction: column;
                    gap: 5px;
                }

                .route-denied-card button,
                .route-denied-card > a {
                    width: 100%;
                    box-sizing: border-box;
                    display: block;
                    border: 0;
                    border-radius: 15px;
                    padding: 14px;
                    color: white;
                    text-decoration: none;
                    font-weight: 950;
                    cursor: pointer;
                    background: linear-gradient(135deg,#f9166f,#7c2dff 48%,#1557e8);
                }

                .route-denied-secondary {
                    margin-top: 10px;
                    background: rgba(255,255,255,.08) !important;
                    border: 1px solid rgba(255,255,255,.14) !important;
                }

                :root {
                    --line: rgba(255,255,255,.13);
                    --text: #f8fafc;
                    --muted: #9fb0c7;
                    --gradient: linear-gradient(135deg,#f9166f,#7c2dff 48%,#1557e8)
                }

                body {
                    margin: 0;
                    background: radial-gradient(circle at top left,rgba(249,22,111,.18),transparent 34%),linear-gradient(135deg,#07111f,#030712);
                    color: var(--text);
                    font-family: system-ui,-apple-system,"Segoe UI",sans-serif
                }

                .pres-wrapper {
                    min-height: 100vh;
                    padding: 32px;
                    box-sizing: border-box
                }

                .pres-header {
                    display: flex;
                    justify-content: space-between;
                    gap: 24px;
                    align-items: flex-start;
                    margin-bottom: 22px
                }

                .pres-kicker {
                    color: #38bdf8;
                    font-weight: 900;
                    letter-spacing: .16em;
                    font-size: .8rem
                }

                .pres-header h1 {
                    font-size: clamp(2rem,5vw,4rem);
                    margin: 5px 0
                }

                .pres-header p, .muted {
                    color: var(--muted)
                }

                .pres-top-actions {
                    display: flex;
                    gap: 10px;
                    flex-wrap: wrap
                }

                    .pres-top-actions a, button, .link {
                        border: 1px solid var(--line);
                        border-radius: 14px;
                        padding: 12px 16px;
                        background: rgba(255,255,255,.07);
                        color: #fff;
                        text-decoration: none;
                        font-weight: 900;
                        cursor: pointer;
                        box-sizing: border-box
                    }

                .primary {
                    background: var(--gradient);
                    border: 0
                }

                .secondary {
                    background: rgba(21,87,232,.15)
                }

                button:disabled {
                    opacity: .45;
                    cursor: not-allowed
                }

                .pres-message, .pres-error {
                    padding: 14px 16px;
                    border-radius: 16px;
                    margin-bottom: 18px;
                    font-weight: 800
                }

                    .pres-message.ok {
                        background: rgba(14,165,233,.1);
                        border: 1px solid rgba(14,165,233,.35);
                        color: #bae6fd
                    }

                    .pres-message.error, .pres-error {
                        background: rgba(249,22,111,.13);
                        border: 1px solid rgba(249,22,111,.4);
                        color: #fecdd3
                    }

                .pres-grid {
                    display: grid;
                    grid-template-columns: minmax(0,1.35fr) minmax(300px,.65fr);
                    gap: 18px
                }

                .pres-card {
                    border: 1px solid var(--line);
                    border-radius: 22px;
                    padding: 20px;
                    background: rgba(16,29,49,.94)
                }

                    .pres-card.wide {
                        grid-column: 1/-1
                    }

                    .pres-card h2 {
                        margin-top: 0
                    }

                .teams-grid {
                    display: grid;
                    grid-template-columns: 1fr 1fr;
                    gap: 16px;
                    margin: 16px 0
                }

                .team-box {
                    border: 1px solid var(--line);
                    border-radius: 18px;
                    padding: 16px;
                    display: grid;
                    grid-template-columns: 1fr 1fr;
                    gap: 12px
                }

                    .team-box h3 {
                        grid-column: 1/-1;
                        margin: 0 0 4px
                    }

                    .team-box.visitant {
                        border-color: rgba(249,22,111,.4)
                    }

                    .team-box.local {
                        border-color: rgba(21,87,232,.45)
                    }

                .officials-grid {
                    display: grid;
                    grid-template-columns: repeat(3,1fr);
                    gap: 14px
                }

                .field {
                    display: flex;
                    flex-direction: column;
                    gap: 7px
                }

                label {
                    color: var(--muted);
                    font-weight: 800;
                    font-size: .88rem
                }

                input, select {
                    background: rgba(0,0,0,.23);
                    border: 1px solid var(--line);
                    color: #fff;
                    border-radius: 12px;
                    padding: 12px;
                    font-size: .95rem
                }

                .section-heading-row {
                    display: flex;
                    align-items: flex-start;
                    justify-content: space-between;
                    gap: 18px
                }

                .status-pill {
                    display: inline-flex;
                    padding: 8px 12px;
                    border-radius: 999px;
                    font-size: .75rem;
                    font-weight: 950;
                    white-space: nowrap
                }

                    .status-pill.ready {
                        background: rgba(34,197,94,.15);
                        color: #bbf7d0;
                        border: 1px solid rgba(34,197,94,.35)
                    }

                    .status-pill.pending {
                        background: rgba(245,158,11,.14);
                        color: #fde68a;
                        border: 1px solid rgba(245,158,11,.35)
                    }

                .sextet-warning {
                    padding: 15px;
                    border-radius: 14px;
                    background: rgba(245,158,11,.1);
                    border: 1px solid rgba(245,158,11,.3);
                    color: #fde68a
                }

                .lineups-grid {
                    display: grid;
                    grid-template-columns: 1fr;
                    gap: 16px
                }

                .lineup-box {
                    border: 1px solid var(--line);
                    border-radius: 16px;
                    padding: 15px
                }

                    .lineup-box h3 {
                        margin: 0 0 5px
                    }

                .lineup-subtitle {
                    color: #38bdf8;
                    font-weight: 900;
                    font-size: .78rem;
                    letter-spacing: .08em;
                    margin: 12px 0 6px
                }

                .player-row {
                    display: grid;
                    grid-template-columns: 54px 1fr;
                    gap: 8px;
                    padding: 7px 0;
                    border-bottom: 1px solid rgba(255,255,255,.08)
                }

                .player-number {
                    font-weight: 950;
                    color: #f5d0fe
                }

                .captain-mark {
                    color: #f0abfc;
                    font-weight: 950
                }

                .preview-card p {
                    font-size: 1.08rem;
                    line-height: 1.55;
                    color: #dbeafe
                }

                .protocol-step {
                    display: inline-flex;
                    padding: 7px 11px;
                    border-radius: 999px;
                    background: rgba(249,22,111,.15);
                    color: #fecdd3;
                    margin-bottom: 8px
                }

                    .protocol-step.second {
                        background: rgba(21,87,232,.16);
                        color: #bae6fd;
                        margin-top: 10px
                    }

                .actions-card {
                    display: flex;
                    flex-direction: column;
                    gap: 12px
                }

                    .actions-card .link {
                        display: flex;
                        justify-content: center
                    }

                .pdf-state {
                    padding: 12px;
                    border-radius: 12px;
                    background: rgba(0,0,0,.2);
                    color: var(--muted);
                    overflow-wrap: anywhere
                }

                @media(max-width:950px) {
                    .pres-grid, .teams-grid, .officials-grid, .team-box, .lineups-grid {
                        grid-template-columns: 1fr
                    }

                    .pres-card.wide {
                        grid-column: auto
                    }

                    .team-box h3 {
                        grid-column: auto
                    }

                    .pres-header, .section-heading-row {
                        flex-direction: column
                    }

                    .pres-wrapper {
                        padding: 18px
                    }
                }
            </style>
            """;
    }
}
