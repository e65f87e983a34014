/*
 * Serves a Blazor page for managing teams: it lists saved teams, loads one into an editable copy,
 * edits its name, code, category, competition, logo, staff and players, and writes it back through
 * the data service. Access is worked out again on each render from the perfil query value, the
 * device flag and the remote session state; without access only a denial card is drawn. Handlers
 * change the page's fields (equipEditant, the side forms and their indices, missatgeEquips), and
 * the hand-built render tree reads them back. Staff and player rows merge into equipEditant, so
 * nothing is stored until the team itself is saved.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    /// <summary>
    /// Routed at /equips; IDisposable is used only to detach the session event handler in Dispose.
    /// </summary>
    [Route("/equips")]
    public class Equips : ComponentBase, IDisposable
    {
        /// <summary>
        /// 8 * 1024 * 1024 = 8,388,608 bytes, the largest upload OpenReadStream accepts for a logo.
        /// </summary>
        private const long MaxLogoBytes = 8 * 1024 * 1024;

        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NavigationManager Navegacio { get; set; } = default!;
        [Inject] private DispositiuClientService DispositiuClient { get; set; } = default!;
        [Inject] private SessioRemotaClientService SessioClient { get; set; } = default!;
        [Inject] private PerfilDorreVelService PerfilService { get; set; } = default!;
        [Inject] private PartitStateService PartitService { get; set; } = default!;
        [Inject] private DadesDorreVelService DadesService { get; set; } = default!;

        /// <summary>
        /// Read from the "perfil" query value; PerfilActual passes it to the profile service on
        /// every access, so the profile is resolved again on each render instead of being kept in a
        /// field.
        /// </summary>
        [Parameter] [SupplyParameterFromQuery(Name = "perfil")] public string? Perfil { get; set; }

        private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);
        private bool PerfilEsMaster => PerfilService.EsMaster(PerfilActual);
        private bool PerfilEsControlTotal => PerfilService.EsControlTotal(PerfilActual);

        private bool EsPcPrincipal => DispositiuClient.EsPcPrincipal;

        /// <summary>
        /// True only for the CONTROL TOTAL profile when the session client has initialised, has
        /// authorised this browser and has reserved that same profile; if any one of these is
        /// missing, the page stays on the denial card.
        /// </summary>
        private bool SessioControlAutoritzada =>
            PerfilEsControlTotal &&
            SessioClient.Inicialitzada &&
            SessioClient.Autoritzada &&
            SessioClient.PerfilReservat == PerfilDorreVel.ControlTotal;

        /// <summary>
        /// The two ways in: MASTER also needs the principal PC, and CONTROL TOTAL also needs the
        /// authorised session. Either one opens the page and lets teams be edited, but creating,
        /// deleting, generating a code and the import links all need EsMaster.
        /// </summary>
        private bool EsMaster => PerfilEsMaster && EsPcPrincipal;
        private bool EsControlTotal => PerfilEsControlTotal && SessioControlAutoritzada;
        private bool AccesGestioAutoritzat => EsMaster || EsControlTotal;
        private bool PotModificarEquips => AccesGestioAutoritzat;
        private bool PotCrearEquips => EsMaster;
        /// <summary>
        /// Non-master users only reach these links as CONTROL TOTAL, so the links keep
        /// perfil=control in the query, the same parameter this page reads to pick its profile.
        /// </summary>
        private string RutaInici => EsMaster ? "/" : "/?perfil=control";
        private string RutaPartits => EsMaster ? "/partits" : "/partits?perfil=control";

        /// <summary>
        /// Device label shown on the denial card and passed to Reservar; it is built from the
        /// current session id.
        /// </summary>
        private string IdentificacioDispositiu =>
            DispositiuClient.CrearEtiqueta(SessioClient.IdSessio);

        /// <summary>
        /// Falls back to a fixed text when the session client has no message of its own.
        /// </summary>
        private string MissatgeSessioControl =>
            string.IsNullOrWhiteSpace(SessioClient.Missatge)
                ? "No hi ha cap sessió CONTROL TOTAL autoritzada en aquest navegador."
                : SessioClient.Missatge;
        /// <summary>
        /// Trimmed code of the team as it was loaded or last saved; empty means the form holds a
        /// team that is not stored yet. It controls whether the delete button appears, which team
        /// is deleted, and, for CONTROL TOTAL, the code written back on save.
        /// </summary>
        private string codiEquipOriginal = "";

        /// <summary>
        /// Latest list read from the data service; it is replaced on load, save and delete and is
        /// never edited in place.
        /// </summary>
        private List<Equip> equips = new();

        /// <summary>
        /// Single status line shown above the layout; each handler overwrites it, so only the last
        /// action's result is visible.
        /// </summary>
        private string missatgeEquips = "";

        /// <summary>
        /// Working copy of the selected team; the list entry it came from stays untouched until a
        /// save reloads the list.
        /// </summary>
        private Equip equipEditant = CrearEquipBuit();
        private StaffEquip staffEditant = CrearStaffBuit();
        /// <summary>
        /// Position in equipEditant.StaffTecnic of the member being edited, or -1 when the staff
        /// form adds a new member.
        /// </summary>
        private int indexStaffEditant = -1;

        private JugadorEquip jugadorEditant = CrearJugadorBuit();
        /// <summary>
        /// Same rule as indexStaffEditant, applied to equipEditant.Jugadors.
        /// </summary>
        private int indexJugadorEditant = -1;

        /// <summary>
        /// The category setter also drops a competition that the new category does not offer.
        /// Example: a team with a masculine competition switched to "Cadet Femení" gets an empty
        /// Competicio, because only feminine competitions are offered; switching between two
        /// masculine categories keeps it.
        /// </summary>
        private string CategoriaEquipSeleccionada
        {
            get => equipEditant.Categoria;
            set
            {
                // A null from the select binder becomes "", so the Contains check and later
                // IsNullOrWhiteSpace checks always see a string.
                equipEditant.Categoria = value ?? "";

                var competicionsPermeses = ObtenirCompeticionsPerCategoria(equipEditant.Categoria);

                if (!competicionsPermeses.Contains(equipEditant.Competicio))
                {
                    equipEditant.Competicio = "";
                }
            }
        }

        private string CompeticioEquipSeleccionada
        {
            get => equipEditant.Competicio;
            // Null from the select is stored as ""; no list check is made here, because the
            // options already come from the category.
            set => equipEditant.Competicio = value ?? "";
        }
        /// <summary>
        /// Each entry ends in "Masculí" or "Femení", which is the word
        /// ObtenirCompeticionsPerCategoria looks for to pick the competition list.
        /// </summary>
        private readonly List<string> categories = new()
        {
            "Sènior Masculí",
            "Sènior Femení",
            "Júnior Masculí",
            "Júnior Femení",
            "Juvenil Masculí",
            "Juvenil Femení",
            "Cadet Masculí",
            "Cadet Femení",
            "Infantil Masculí",
            "Infantil Femení"
        };

        /// <summary>
        /// Options for the staff role select; the stored value is the displayed text itself.
        /// </summary>
        private static readonly string[] CarrecsStaff =
        {
            "Entrenador/a principal",
            "Entrenador/a ajudant",
            "Segon/a entrenador/a",
            "Estadista",
            "Fisioterapeuta",
            "Preparador/a físic/a",
            "Delegat/da",
            "Team manager",
            "Altres"
        };

        /// <summary>
        /// Options for the player position select; each is stored exactly as shown.
        /// </summary>
        private static readonly string[] PosicionsJugador =
        {
            "Col·locadora",
            "Col·locador",
            "Oposada",
            "Oposat",
            "Central",
            "Punta",
            "Lliure",
            "Lliure recepció",
            "Lliure defensa"
        };

        /// <summary>
        /// Each render checks access again, so a session that becomes authorised, or loses
        /// authorisation, switches between the denial card and the full page on the next render.
        /// The style block is added after either branch, so both states are styled.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!AccesGestioAutoritzat)
            {
                AfegirRegio(builder, 0, RenderAccesDenegat);
            }
            else
            {
                AfegirRegio(builder, 1, RenderPagina);
            }

            builder.AddMarkupContent(2, EstilsPagina);
        }

        /// <summary>
        /// Wrapping each part in a region gives it its own sequence numbering, so every render
        /// helper can start at 0 without clashing with its caller's numbers while the diff still
        /// matches elements.
        /// </summary>
        private static void AfegirRegio(RenderTreeBuilder builder, int seq, Action<RenderTreeBuilder> render)
        {
            builder.OpenRegion(seq);
            render(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// Two variants: a CONTROL TOTAL profile gets the session message and a retry button that
        /// calls Reservar again; any other profile gets a fixed explanation of the two allowed ways
        /// in.
        /// </summary>
        private void RenderAccesDenegat(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "route-denied-wrapper");
            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "route-denied-card");
            builder.AddMarkupContent(4, "<img src=\"/Imatges/vr-simbol-web.png\" alt=\"DorreVel\">");
            builder.AddMarkupContent(5, "<div class=\"route-denied-kicker\">ACCÉS RESTRINGIT</div>");
            builder.AddMarkupContent(6, "<h1>Gestió d’equips no disponible</h1>");

            // PerfilEsControlTotal checks only the profile, not the session, so a CONTROL TOTAL
            // user without an authorised session sees the retry variant.
            if (PerfilEsControlTotal)
            {
                builder.OpenElement(7, "p");
                builder.AddContent(8, MissatgeSessioControl);
                builder.CloseElement();
                AfegirRegio(builder, 9, RenderInfoDispositiu);
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TornarAProvarControl));
                builder.AddContent(13, "TORNAR-HO A PROVAR");
                builder.CloseElement();
                builder.AddMarkupContent(14, "<a class=\"route-denied-secondary\" href=\"/?perfil=control\">Tornar a Control Total</a>");
            }
            else
            {
                builder.AddMarkupContent(15, "<p>Aquesta pàgina només es pot obrir des del PC principal amb el perfil MASTER o des d’una sessió CONTROL TOTAL autoritzada.</p>");
                AfegirRegio(builder, 16, RenderInfoDispositiu);
                builder.AddMarkupContent(17, "<div class=\"route-denied-note\">Tanca aquesta pestanya i entra mitjançant el QR del perfil que t’han assignat.</div>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderInfoDispositiu(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "route-denied-info");
            builder.AddMarkupContent(2, "<strong>Dispositiu detectat</strong>");
            builder.OpenElement(3, "span");
            builder.AddContent(4, IdentificacioDispositiu);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Parts are drawn in this order: header, CONTROL TOTAL banner, status message, list and
        /// editor side by side, and then the print section, which the screen styles hide.
        /// </summary>
        private void RenderPagina(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-wrapper");

            AfegirRegio(builder, 2, RenderCapcalera);

            if (EsControlTotal)
            {
                builder.AddMarkupContent(3, "<div class=\"profile-banner\">PERFIL CONTROL TOTAL · Pots modificar equips existents, jugadors, staff i logos. No pots crear equips nous.</div>");
            }

            // An empty message means no box is drawn at all.
            if (!string.IsNullOrWhiteSpace(missatgeEquips))
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "message-box");
                builder.AddContent(6, missatgeEquips);
                builder.CloseElement();
            }

            builder.OpenElement(7, "main");
            builder.AddAttribute(8, "class", "equips-layout");
            AfegirRegio(builder, 9, RenderLlistaEquips);
            AfegirRegio(builder, 10, RenderEditor);
            builder.CloseElement();

            AfegirRegio(builder, 11, RenderFitxaImpressio);

            builder.CloseElement();
        }

        private void RenderCapcalera(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "class", "page-header");
            builder.AddMarkupContent(2, "<div><div class=\"app-kicker\">DORREVEL NEXTGEN</div><h1>Gestió d’equips</h1><p>Crear i editar equips, staff tècnic, jugadors, categoria, competició, logo i fitxa imprimible.</p></div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "top-actions");

            builder.OpenElement(5, "a");
            builder.AddAttribute(6, "class", "btn-secondary top-btn");
            builder.AddAttribute(7, "href", RutaInici);
            builder.AddContent(8, "Tornar a inici");
            builder.CloseElement();

            // The import links appear only for MASTER on the principal PC.
            if (EsMaster)
            {
                builder.AddMarkupContent(9, "<a class=\"btn-secondary top-btn\" href=\"/importar-equips\">Importar des d'Excel</a>");
                builder.AddMarkupContent(10, "<a class=\"btn-secondary top-btn\" href=\"/importar-esvoley\">Importar des d'ESVoley</a>");
            }

            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "class", "btn-main top-btn");
            builder.AddAttribute(13, "href", RutaPartits);
            builder.AddContent(14, "Gestionar partits");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Lists the saved teams; clicking one loads a copy into the editor through EditarEquip,
        /// which replaces whatever is in the form.
        /// </summary>
        private void RenderLlistaEquips(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "aside");
            builder.AddAttribute(1, "class", "equips-list");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "list-header");
            builder.AddMarkupContent(4, "<h2>Equips</h2>");
            if (PotCrearEquips)
            {
                AfegirBoto(builder, 5, "btn-small-main", "+ Nou equip", CrearEquipNou);
            }
            builder.CloseElement();

            // Reloading keeps the current form unless the list comes back empty and the form has
            // no name; see CarregarEquipsPantalla.
            AfegirBoto(builder, 6, "btn-secondary compact", "Actualitzar llista", CarregarEquipsPantalla);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "team-list");

            if (equips.Count == 0)
            {
                builder.AddMarkupContent(9, "<p class=\"empty-text\">Encara no hi ha equips guardats.</p>");
            }
            else
            {
                foreach (var equip in equips)
                {
                    var logo = ObtenirLogoSrc(equip);

                    builder.OpenElement(10, "button");
                    // Highlights by exact code match with the team in the editor; this comparison
                    // is case-sensitive.
                    builder.AddAttribute(11, "class", "team-list-item " + (equipEditant.CodiEquip == equip.CodiEquip ? "selected" : ""));
                    // In C# the foreach variable is a fresh variable on each iteration, so each
                    // button's lambda keeps its own team.
                    builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditarEquip(equip)));

                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "team-list-row");

                    if (!string.IsNullOrWhiteSpace(logo))
                    {
                        builder.OpenElement(15, "img");
                        builder.AddAttribute(16, "src", logo);
                        builder.AddAttribute(17, "class", "team-list-logo");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(18, "<div class=\"team-list-logo placeholder\">🏐</div>");
                    }

                    builder.OpenElement(19, "div");
                    builder.OpenElement(20, "strong");
                    builder.AddContent(21, equip.NomEquip);
                    builder.CloseElement();
                    builder.OpenElement(22, "span");
                    builder.AddContent(23, equip.CodiEquip);
                    builder.CloseElement();
                    builder.OpenElement(24, "small");
                    builder.AddContent(25, equip.Categoria);
                    builder.AddContent(26, " · ");
                    builder.AddContent(27, equip.Competicio);
                    builder.CloseElement();
                    builder.OpenElement(28, "small");
                    builder.AddContent(29, equip.StaffTecnic.Count);
                    builder.AddContent(30, " staff · ");
                    builder.AddContent(31, equip.Jugadors.Count);
                    builder.AddContent(32, " jugador/s");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Editor panel: title, logo preview, identity fields, action buttons, then the staff and
        /// player sections, all bound to equipEditant.
        /// </summary>
        private void RenderEditor(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "equip-editor");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "editor-title");
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "h2");
            // The title falls back to "Nou equip" whenever the name is blank, including a saved
            // team whose name was cleared in the form.
            builder.AddContent(6, string.IsNullOrWhiteSpace(equipEditant.NomEquip) ? "Nou equip" : "Editant: " + equipEditant.NomEquip);
            builder.CloseElement();
            builder.AddMarkupContent(7, "<p>Assigna categoria i competició perquè després aparegui correctament a Gestió de partits.</p>");
            builder.CloseElement();
            if (PotCrearEquips)
            {
                AfegirBoto(builder, 8, "btn-secondary compact", "Netejar formulari", CrearEquipNou);
            }
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "editor-top");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "logo-box");
            var logo = ObtenirLogoSrc(equipEditant);
            if (!string.IsNullOrWhiteSpace(logo))
            {
                builder.OpenElement(13, "img");
                builder.AddAttribute(14, "src", logo);
                builder.AddAttribute(15, "class", "logo-preview");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(16, "<div class=\"logo-placeholder\">🏐</div>");
            }
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "editor-grid");

            AfegirCampText(builder, 19, "field", "Nom de l’equip", "Ex: Club Voleibol Exemple", equipEditant.NomEquip, v => equipEditant.NomEquip = v);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "field");
            builder.AddMarkupContent(22, "<label>Codi equip</label>");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "inline-field");
            builder.OpenElement(25, "input");
            builder.AddAttribute(26, "placeholder", "Ex: CVE");
            // The code is the team's key, so only MASTER may type or generate it; for CONTROL
            // TOTAL the field is disabled, and GuardarEquipActual writes codiEquipOriginal back
            // anyway.
            builder.AddAttribute(27, "disabled", !EsMaster);
            builder.AddAttribute(28, "value", BindConverter.FormatValue(equipEditant.CodiEquip));
            // The binding has three parts: the value is formatted from the model, the change event
            // parses it back through the lambda, and SetUpdatesAttributeName tells the renderer
            // that this event updates value.
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, v => equipEditant.CodiEquip = v, equipEditant.CodiEquip));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            if (EsMaster)
            {
                AfegirBoto(builder, 30, "btn-mini", "Generar", GenerarCodiEquipActual);
            }
            builder.CloseElement();
            builder.CloseElement();

            AfegirCampSeleccio(builder, 31, "Categoria", "-- Tria categoria --", CategoriaEquipSeleccionada, v => CategoriaEquipSeleccionada = v, categories, false);
            // Competition options come from the current category, so the list changes as soon as
            // the category is set; with no category the select is disabled and offers only its
            // empty option.
            AfegirCampSeleccio(builder, 32, "Competició", "-- Tria competició --", CompeticioEquipSeleccionada, v => CompeticioEquipSeleccionada = v, ObtenirCompeticionsPerCategoria(equipEditant.Categoria), string.IsNullOrWhiteSpace(equipEditant.Categoria));

            AfegirRegio(builder, 33, RenderSelectorLogo);

            builder.CloseElement();
            builder.CloseElement();

            // The class sets how many grid columns the action row gets, matching the buttons drawn
            // below: MASTER with a stored team has four (has-delete), MASTER with a new team has
            // three, and CONTROL TOTAL has two (save and print).
            var classeAccions = PotCrearEquips
                ? (string.IsNullOrWhiteSpace(codiEquipOriginal) ? "" : "has-delete")
                : "control-mode";

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "editor-actions " + classeAccions);
            // Shown to both profiles; GuardarEquipActual applies the profile rules itself.
            AfegirBoto(builder, 36, "btn-main full", "Guardar equip", GuardarEquipActual);
            if (PotCrearEquips)
            {
                AfegirBoto(builder, 37, "btn-secondary action-btn", "Netejar / nou equip", CrearEquipNou);
            }
            // Delete appears only once the team has been stored, because it deletes by
            // codiEquipOriginal.
            if (PotCrearEquips && !string.IsNullOrWhiteSpace(codiEquipOriginal))
            {
                AfegirBoto(builder, 38, "btn-secondary action-btn danger-action", "Eliminar equip", EliminarEquipActual);
            }
            // Printing is open to both profiles; ImprimirFitxaEquip only requires a team name.
            AfegirBoto(builder, 39, "btn-secondary action-btn", "Imprimir fitxa", ImprimirFitxaEquip);
            builder.CloseElement();

            AfegirRegio(builder, 40, RenderStaff);
            AfegirRegio(builder, 41, RenderJugadors);

            builder.CloseElement();
        }

        /// <summary>
        /// Logo picker: choosing a file runs SeleccionarLogoEquip at once, and that handler copies
        /// the file into the logos folder before the team is saved.
        /// </summary>
        private void RenderSelectorLogo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "field wide");
            builder.AddMarkupContent(2, "<label>Logo / escut</label>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "logo-selector-grid");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "logo-upload-box");
            builder.OpenComponent<InputFile>(7);
            builder.AddComponentParameter(8, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SeleccionarLogoEquip));
            // accept only filters the browser's file dialog; SeleccionarLogoEquip checks the
            // extension again against ExtensionsLogoPermeses.
            builder.AddComponentParameter(9, "accept", ".png,.jpg,.jpeg,.webp,.gif");
            builder.CloseComponent();
            builder.OpenElement(10, "small");
            builder.AddAttribute(11, "class", "help-text");
            builder.AddContent(12, "En seleccionar-lo, es copia automàticament a ");
            builder.AddContent(13, DadesService.CarpetaLogos);
            builder.AddContent(14, ".");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "logo-current-box");
            builder.AddMarkupContent(17, "<strong>Logo guardat:</strong>");
            builder.OpenElement(18, "span");
            builder.AddContent(19, string.IsNullOrWhiteSpace(equipEditant.RutaEscut) ? "Cap logo seleccionat" : equipEditant.RutaEscut);
            builder.CloseElement();
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "class", "btn-mini danger");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TreureLogoEquip));
            // With a blank RutaEscut there is nothing to remove, so the button is disabled.
            builder.AddAttribute(24, "disabled", string.IsNullOrWhiteSpace(equipEditant.RutaEscut));
            builder.AddContent(25, "Treure logo");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Staff section: a one-row form bound to staffEditant, whose save button reads
        /// "Actualitzar staff" while a row is being edited, and a table of equipEditant.StaffTecnic
        /// with edit and remove buttons on each row.
        /// </summary>
        private void RenderStaff(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "staff-section");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "section-title");
            builder.AddMarkupContent(4, "<h2>Staff tècnic</h2>");
            builder.OpenElement(5, "span");
            builder.AddContent(6, equipEditant.StaffTecnic.Count);
            builder.AddContent(7, " membre/s");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "staff-form");
            // A number left at 0 lets GuardarStaffActual assign the next free one.
            AfegirCampNumero(builder, 10, staffEditant.Numero, v => staffEditant.Numero = v);
            AfegirCampText(builder, 11, "field", "Nom", "Nom", staffEditant.Nom, v => staffEditant.Nom = v);
            AfegirCampText(builder, 12, "field", "Cognoms", "Cognoms", staffEditant.Cognoms, v => staffEditant.Cognoms = v);
            AfegirCampSeleccio(builder, 13, "Càrrec", "Sense definir", staffEditant.Carrec, v => staffEditant.Carrec = v, CarrecsStaff, false);
            AfegirCampText(builder, 14, "field", "Observacions", "Opcional", staffEditant.Observacions, v => staffEditant.Observacions = v);
            AfegirCasella(builder, 15, "check-field", "Actiu", staffEditant.Actiu, v => staffEditant.Actiu = v);
            AfegirBoto(builder, 16, "btn-small-main", indexStaffEditant >= 0 ? "Actualitzar staff" : "Afegir staff", GuardarStaffActual);
            AfegirBoto(builder, 17, "btn-secondary compact", "Netejar staff", NetejarStaffActual);
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "jugadors-table");
            builder.OpenElement(20, "table");
            builder.AddMarkupContent(21, "<thead><tr><th>Núm.</th><th>Nom</th><th>Cognoms</th><th>Càrrec</th><th>Observacions</th><th>Actiu</th><th></th></tr></thead>");
            builder.OpenElement(22, "tbody");

            if (equipEditant.StaffTecnic.Count == 0)
            {
                builder.AddMarkupContent(23, "<tr><td colspan=\"7\" class=\"empty-row\">Cap membre del staff afegit.</td></tr>");
            }
            else
            {
                for (var i = 0; i < equipEditant.StaffTecnic.Count; i++)
                {
                    // The for loop's i is one shared variable, so each row copies it; without the
                    // copy every Editar or Treure lambda would read the final value of i, equal to
                    // Count, and the handlers' range checks would ignore the click.
                    var index = i;
                    var staff = equipEditant.StaffTecnic[index];

                    builder.OpenElement(24, "tr");
                    AfegirCella(builder, 25, staff.Numero.ToString());
                    AfegirCella(builder, 26, staff.Nom);
                    AfegirCella(builder, 27, staff.Cognoms);
                    AfegirCella(builder, 28, staff.Carrec);
                    AfegirCella(builder, 29, staff.Observacions);
                    AfegirCella(builder, 30, staff.Actiu ? "Sí" : "No");
                    builder.OpenElement(31, "td");
                    builder.AddAttribute(32, "class", "row-actions");
                    AfegirBoto(builder, 33, "btn-mini", "Editar", () => EditarStaff(index));
                    AfegirBoto(builder, 34, "btn-mini danger", "Treure", () => EliminarStaff(index));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Player section, built like the staff one, plus a captain toggle on each row that calls
        /// MarcarCapita directly on the list without going through the form.
        /// </summary>
        private void RenderJugadors(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "jugadors-section");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "section-title");
            builder.AddMarkupContent(4, "<h2>Jugadors</h2>");
            builder.OpenElement(5, "span");
            builder.AddContent(6, equipEditant.Jugadors.Count);
            builder.AddContent(7, " jugador/s");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "jugador-form");
            AfegirCampNumero(builder, 10, jugadorEditant.Numero, v => jugadorEditant.Numero = v);
            AfegirCampText(builder, 11, "field", "Nom", "Nom", jugadorEditant.Nom, v => jugadorEditant.Nom = v);
            AfegirCampText(builder, 12, "field", "Cognoms", "Cognoms", jugadorEditant.Cognoms, v => jugadorEditant.Cognoms = v);
            AfegirCampText(builder, 13, "field small", "Dorsal", "12", jugadorEditant.Dorsal, v => jugadorEditant.Dorsal = v);
            AfegirCampSeleccio(builder, 14, "Posició", "Sense definir", jugadorEditant.Posicio, v => jugadorEditant.Posicio = v, PosicionsJugador, false);
            AfegirCasella(builder, 15, "check-field", "Actiu", jugadorEditant.Actiu, v => jugadorEditant.Actiu = v);
            AfegirCasella(builder, 16, "check-field captain-check", "Capità/ana", jugadorEditant.EsCapita, v => jugadorEditant.EsCapita = v);
            AfegirBoto(builder, 17, "btn-small-main", indexJugadorEditant >= 0 ? "Actualitzar jugador" : "Afegir jugador", GuardarJugadorActual);
            AfegirBoto(builder, 18, "btn-secondary compact", "Netejar jugador", NetejarJugadorActual);
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "jugadors-table");
            builder.OpenElement(21, "table");
            builder.AddMarkupContent(22, "<thead><tr><th>Núm.</th><th>Nom</th><th>Cognoms</th><th>Dorsal</th><th>Posició</th><th>Capità/ana</th><th>Actiu</th><th></th></tr></thead>");
            builder.OpenElement(23, "tbody");

            if (equipEditant.Jugadors.Count == 0)
            {
                builder.AddMarkupContent(24, "<tr><td colspan=\"8\" class=\"empty-row\">Cap jugador afegit.</td></tr>");
            }
            else
            {
                for (var i = 0; i < equipEditant.Jugadors.Count; i++)
                {
                    // Per-row copy of i, needed for the same reason as in RenderStaff.
                    var index = i;
                    var jugador = equipEditant.Jugadors[index];

                    builder.OpenElement(25, "tr");
                    AfegirCella(builder, 26, jugador.Numero.ToString());
                    AfegirCella(builder, 27, jugador.Nom);
                    AfegirCella(builder, 28, jugador.Cognoms);
                    AfegirCella(builder, 29, jugador.Dorsal);
                    AfegirCella(builder, 30, jugador.Posicio);

                    builder.OpenElement(31, "td");
                    builder.OpenElement(32, "button");
                    builder.AddAttribute(33, "type", "button");
                    // The toggle acts directly on the list row; the change persists only with
                    // Guardar equip.
                    builder.AddAttribute(34, "class", "btn-mini captain-toggle " + (jugador.EsCapita ? "active" : ""));
                    builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarcarCapita(index)));
                    builder.AddContent(36, jugador.EsCapita ? "CAPITÀ/ANA" : "Marcar");
                    builder.CloseElement();
                    builder.CloseElement();

                    AfegirCella(builder, 37, jugador.Actiu ? "Sí" : "No");

                    builder.OpenElement(38, "td");
                    builder.AddAttribute(39, "class", "row-actions");
                    AfegirBoto(builder, 40, "btn-mini", "Editar", () => EditarJugador(index));
                    AfegirBoto(builder, 41, "btn-mini danger", "Treure", () => EliminarJugador(index));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Print-only copy of the team sheet. The .print-fitxa rule hides it on screen, and the
        /// print media rules make it the only visible part. Rows are sorted by Numero here without
        /// changing the order of equipEditant's lists.
        /// </summary>
        private void RenderFitxaImpressio(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "print-fitxa");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "print-header");
            var logo = ObtenirLogoSrc(equipEditant);
            if (!string.IsNullOrWhiteSpace(logo))
            {
                builder.OpenElement(4, "img");
                builder.AddAttribute(5, "src", logo);
                builder.CloseElement();
            }
            builder.OpenElement(6, "div");
            builder.OpenElement(7, "h1");
            builder.AddContent(8, equipEditant.NomEquip);
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddContent(10, equipEditant.Categoria);
            builder.AddContent(11, " · ");
            builder.AddContent(12, equipEditant.Competicio);
            builder.CloseElement();
            builder.OpenElement(13, "p");
            builder.AddContent(14, "Codi: ");
            builder.AddContent(15, equipEditant.CodiEquip);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(16, "<h2>Staff tècnic</h2>");
            builder.OpenElement(17, "table");
            builder.AddMarkupContent(18, "<thead><tr><th>Núm.</th><th>Nom</th><th>Cognoms</th><th>Càrrec</th><th>Observacions</th><th>Actiu</th></tr></thead>");
            builder.OpenElement(19, "tbody");
            if (equipEditant.StaffTecnic.Count == 0)
            {
                builder.AddMarkupContent(20, "<tr><td colspan=\"6\">Cap membre del staff afegit.</td></tr>");
            }
            else
            {
                // OrderBy is stable, so rows with equal numbers keep their list order.
                foreach (var staff in equipEditant.StaffTecnic.OrderBy(s => s.Numero))
                {
                    builder.OpenElement(21, "tr");
                    AfegirCella(builder, 22, staff.Numero.ToString());
                    AfegirCella(builder, 23, staff.Nom);
                    AfegirCella(builder, 24, staff.Cognoms);
                    AfegirCella(builder, 25, staff.Carrec);
                    AfegirCella(builder, 26, staff.Observacions);
                    AfegirCella(builder, 27, staff.Actiu ? "Sí" : "No");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(28, "<h2>Jugadors</h2>");
            builder.OpenElement(29, "table");
            builder.AddMarkupContent(30, "<thead><tr><th>Núm.</th><th>Nom</th><th>Cognoms</th><th>Dorsal</th><th>Posició</th><th>Capità/ana</th><th>Actiu</th></tr></thead>");
            builder.OpenElement(31, "tbody");
            if (equipEditant.Jugadors.Count == 0)
            {
                builder.AddMarkupContent(32, "<tr><td colspan=\"7\">Cap jugador afegit.</td></tr>");
            }
            else
            {
                foreach (var jugador in equipEditant.Jugadors.OrderBy(j => j.Numero))
                {
                    builder.OpenElement(33, "tr");
                    AfegirCella(builder, 34, jugador.Numero.ToString());
                    AfegirCella(builder, 35, jugador.Nom);
                    AfegirCella(builder, 36, jugador.Cognoms);
                    AfegirCella(builder, 37, jugador.Dorsal);
                    AfegirCella(builder, 38, jugador.Posicio);
                    AfegirCella(builder, 39, jugador.EsCapita ? "Sí (C)" : "No");
                    AfegirCella(builder, 40, jugador.Actiu ? "Sí" : "No");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Two overloads let both synchronous and Task-returning handlers be passed; the
        /// EventCallback re-renders the component after the handler runs, and for the Task version
        /// again when the task ends.
        /// </summary>
        private void AfegirBoto(RenderTreeBuilder builder, int seq, string classe, string text, Action accio)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", classe);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, accio));
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AfegirBoto(RenderTreeBuilder builder, int seq, string classe, string text, Func<Task> accio)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", classe);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, accio));
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A null text renders as an empty cell.
        /// </summary>
        private static void AfegirCella(RenderTreeBuilder builder, int seq, string? text)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "td");
            builder.AddContent(1, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// assignar receives the input's text on the change event, not on every keystroke, so a
        /// model field updates when the field is committed, for example on losing focus.
        /// </summary>
        private void AfegirCampText(RenderTreeBuilder builder, int seq, string classe, string etiqueta, string placeholder, string? valor, Action<string?> assignar)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", classe);
            builder.OpenElement(2, "label");
            builder.AddContent(3, etiqueta);
            builder.CloseElement();
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "placeholder", placeholder);
            builder.AddAttribute(6, "value", BindConverter.FormatValue(valor));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, assignar, valor));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Number field labelled "Núm."; formatting and parsing both use the invariant culture, so
        /// the digits round-trip the same way whatever the server culture is.
        /// </summary>
        private void AfegirCampNumero(RenderTreeBuilder builder, int seq, int valor, Action<int> assignar)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "field small");
            builder.AddMarkupContent(2, "<label>Núm.</label>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "number");
            builder.AddAttribute(5, "value", BindConverter.FormatValue(valor, CultureInfo.InvariantCulture));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, assignar, valor, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Checkbox binding: FormatValue turns the bool into the checked attribute, and the change
        /// event writes the new state through assignar.
        /// </summary>
        private void AfegirCasella(RenderTreeBuilder builder, int seq, string classe, string text, bool valor, Action<bool> assignar)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", classe);
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "checked", BindConverter.FormatValue(valor));
            builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, assignar, valor));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(6, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Select whose first option has an empty value and is labelled textBuit, so a blank field
        /// still matches an option and picking that option clears the field; every other option
        /// uses its own text as its value.
        /// </summary>
        private void AfegirCampSeleccio(RenderTreeBuilder builder, int seq, string etiqueta, string textBuit, string? valor, Action<string?> assignar, IEnumerable<string> opcions, bool desactivat)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "field");
            builder.OpenElement(2, "label");
            builder.AddContent(3, etiqueta);
            builder.CloseElement();
            builder.OpenElement(4, "select");
            builder.AddAttribute(5, "disabled", desactivat);
            builder.AddAttribute(6, "value", BindConverter.FormatValue(valor));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, assignar, valor));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value");
            builder.AddContent(10, textBuit);
            builder.CloseElement();
            foreach (var opcio in opcions)
            {
                builder.OpenElement(11, "option");
                builder.AddAttribute(12, "value", opcio);
                builder.AddContent(13, opcio);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Order matters here. The session handler is attached first, so changes raised by Reservar
        /// reach the page. MARCADOR and CANVIS profiles are sent to /directe before anything else.
        /// CONTROL TOTAL then asks for the session, and without access the method stops and the
        /// render shows the denial card.
        /// </summary>
        protected override void OnInitialized()
        {
            SessioClient.OnCanvi += QuanCanviaSessio;

            if (PerfilActual == PerfilDorreVel.Marcador)
            {
                Navegacio.NavigateTo("/directe?perfil=marcador");
                return;
            }

            if (PerfilActual == PerfilDorreVel.Canvis)
            {
                Navegacio.NavigateTo("/directe?perfil=canvis");
                return;
            }

            if (PerfilEsControlTotal)
            {
                SessioClient.Reservar(PerfilDorreVel.ControlTotal, IdentificacioDispositiu);
            }

            if (!AccesGestioAutoritzat)
            {
                return;
            }

            // With access, the first stored team is opened. With no stored teams, MASTER gets a
            // blank new team, while CONTROL TOTAL, which cannot create teams, gets an empty form
            // and a message. Each branch overwrites the message set by CarregarEquipsPantalla.
            CarregarEquipsPantalla();

            if (equips.Count > 0)
            {
                EditarEquip(equips[0]);
            }
            else if (EsMaster)
            {
                CrearEquipNou();
            }
            else
            {
                equipEditant = CrearEquipBuit();
                codiEquipOriginal = "";
                missatgeEquips = "No hi ha cap equip existent per modificar.";
            }
        }

        /// <summary>
        /// Retry from the denial card: asks for the session again and, if access is now granted and
        /// no teams are loaded, fills the list. No team is opened in the editor on this path; later
        /// session changes arrive through QuanCanviaSessio.
        /// </summary>
        private void TornarAProvarControl()
        {
            SessioClient.Reservar(PerfilDorreVel.ControlTotal, IdentificacioDispositiu);
            if (AccesGestioAutoritzat && equips.Count == 0) CarregarEquipsPantalla();
        }
        /// <summary>
        /// Handler for the session client's change event. InvokeAsync runs the body on the
        /// component's dispatcher, which StateHasChanged requires when it is called from an outside
        /// event, and the returned task is discarded.
        /// </summary>
        private void QuanCanviaSessio()
        {
            // CONTROL TOTAL access granted since start-up loads the teams, as a retry does. MASTER
            // had its access from the start, so its form in progress is never reset here.
            _ = InvokeAsync(() =>
            {
                if (AccesGestioAutoritzat && !EsMaster && equips.Count == 0) CarregarEquipsPantalla();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Reads every stored team again, replacing the list. The editor is reset only when nothing
        /// is stored and the form has no name, so a team being typed is kept across a refresh.
        /// </summary>
        private void CarregarEquipsPantalla()
        {
            equips = DadesService.CarregarEquips();

            if (equips.Count == 0 && string.IsNullOrWhiteSpace(equipEditant.NomEquip))
            {
                equipEditant = CrearEquipBuit();
            }

            missatgeEquips = "Llista d’equips actualitzada.";
        }

        /// <summary>
        /// MASTER only. Resets the team, both side forms and their indices, and clears
        /// codiEquipOriginal, so the next save stores a new team.
        /// </summary>
        private void CrearEquipNou()
        {
            if (!PotCrearEquips)
            {
                missatgeEquips = "Aquest perfil no pot crear equips nous.";
                return;
            }

            equipEditant = CrearEquipBuit();
            indexStaffEditant = -1;
            staffEditant = CrearStaffBuit();
            indexJugadorEditant = -1;
            jugadorEditant = CrearJugadorBuit();
            codiEquipOriginal = "";
            missatgeEquips = "Equip nou preparat.";
        }

        /// <summary>
        /// Loads a copy, so edits stay in the form until saved; it also clears both side forms,
        /// because their indices belong to the previous team's lists.
        /// </summary>
        private void EditarEquip(Equip equip)
        {
            equipEditant = CopiarEquip(equip);
            codiEquipOriginal = equipEditant.CodiEquip?.Trim() ?? "";
            indexStaffEditant = -1;
            staffEditant = CrearStaffBuit();
            indexJugadorEditant = -1;
            jugadorEditant = CrearJugadorBuit();
            missatgeEquips = "Editant: " + equipEditant.NomEquip;
        }

        /// <summary>
        /// MASTER only, through PotCrearEquips. Overwrites any typed code with one the service
        /// derives from the current name, so the name should be filled in first.
        /// </summary>
        private void GenerarCodiEquipActual()
        {
            if (!PotCrearEquips)
            {
                missatgeEquips = "Aquest perfil no pot canviar el codi identificador de l’equip.";
                return;
            }

            equipEditant.CodiEquip = DadesService.GenerarCodiEquip(equipEditant.NomEquip);
            missatgeEquips = "Codi generat.";
        }

        /// <summary>
        /// Copies the chosen file into the logos folder at once and stores only the resulting file
        /// name in RutaEscut; the team must still be saved for that name to persist. A missing file
        /// or a disallowed extension sets a warning and returns before anything is written to disk.
        /// </summary>
        private async Task SeleccionarLogoEquip(InputFileChangeEventArgs e)
        {
            var file = e.File;

            if (file == null)
            {
                missatgeEquips = "⚠️ No s’ha seleccionat cap fitxer.";
                return;
            }

            // Lower-cased extension of the uploaded name; the numbered names below reuse it,
            // matching the lower-case extension that CrearNomFitxerLogoSegur produces.
            var extensio = Path.GetExtension(file.Name).ToLowerInvariant();

            if (!ExtensionsLogoPermeses.Contains(extensio))
            {
                missatgeEquips = "⚠️ Format de logo no admès. Fes servir PNG, JPG, JPEG, WEBP o GIF.";
                return;
            }

            try
            {
                var carpetaLogos = DadesService.CarpetaLogos;
                // Creates the folder if it is missing and does nothing if it exists.
                Directory.CreateDirectory(carpetaLogos);

                // Turns the uploaded name into a usable file name; see CrearNomFitxerLogoSegur for
                // a worked example.
                var nomFitxerSegur = CrearNomFitxerLogoSegur(file.Name);

                // A name already in the folder gets a number, so no logo another team uses is
                // replaced: "escut.png" becomes "escut_2.png".
                var nomBase = Path.GetFileNameWithoutExtension(nomFitxerSegur);
                // nomBase stays fixed, so the counter replaces the suffix instead of stacking it:
                // escut_2, then escut_3, never escut_2_3.
                for (var n = 2; File.Exists(Path.Combine(carpetaLogos, nomFitxerSegur)); n++)
                    nomFitxerSegur = nomBase + "_" + n + extensio;

                var rutaDesti = Path.Combine(carpetaLogos, nomFitxerSegur);

                // The upload is opened first: a file over MaxLogoBytes raises an exception there,
                // which the catch below reports, before any file is created, and RutaEscut is left
                // unchanged.
                await using (var lectura = file.OpenReadStream(MaxLogoBytes))
                await using (var stream = new FileStream(
                    rutaDesti,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None))
                {
                    // Copies the upload to disk; both streams are disposed at the end of the using
                    // block, which closes the new file before RutaEscut is set.
                    await lectura.CopyToAsync(stream);
                }

                // Only the bare file name is stored; ObtenirLogoSrc turns it into a /logos/ URL.
                equipEditant.RutaEscut = nomFitxerSegur;

                missatgeEquips = "✅ Logo seleccionat i copiat: " + nomFitxerSegur + ". Recorda guardar l’equip.";
            }
            catch (Exception ex)
            {
                // Any failure, including an oversize upload or a disk error, ends up as a warning
                // line, and RutaEscut keeps its earlier value.
                missatgeEquips = "⚠️ No s’ha pogut copiar el logo: " + ex.Message;
            }
        }

        /// <summary>
        /// Clears only the reference; the copied file stays in the logos folder, and the removal
        /// persists only after Guardar equip.
        /// </summary>
        private void TreureLogoEquip()
        {
            equipEditant.RutaEscut = "";

            missatgeEquips = "Logo tret de l’equip. Recorda guardar l’equip.";
        }

        /// <summary>
        /// The save runs in this order: flush a player or staff row still open in its form, check
        /// permission, keep CONTROL TOTAL on the loaded code, validate name, category and
        /// competition, generate a missing code, normalise texts, store, then reload the list and
        /// reopen the stored team from it.
        /// </summary>
        private void GuardarEquipActual()
        {
            // A player row being edited is saved first. If that row fails its own validation, its
            // index stays set and the team save stops, so the team is not stored without the row
            // being edited. Only rows opened with Editar are flushed; a new row typed but not
            // added is not.
            if (indexJugadorEditant >= 0)
            {
                GuardarJugadorActual();

                if (indexJugadorEditant >= 0)
                {
                    return;
                }
            }

            // Same rule for a staff row still open in its form.
            if (indexStaffEditant >= 0)
            {
                GuardarStaffActual();

                if (indexStaffEditant >= 0)
                {
                    return;
                }
            }

            if (!PotModificarEquips)
            {
                missatgeEquips = "Aquest perfil no pot modificar equips.";
                return;
            }

            // CONTROL TOTAL may only change existing teams: without codiEquipOriginal the save is
            // refused, and otherwise the code is set back to the loaded one, so the code never
            // changes under this profile.
            if (!PotCrearEquips)
            {
                if (string.IsNullOrWhiteSpace(codiEquipOriginal))
                {
                    missatgeEquips = "Aquest perfil només pot modificar equips existents.";
                    return;
                }

                equipEditant.CodiEquip = codiEquipOriginal;
            }

            // Validation runs after the code restore and before any code is generated, so a
            // refused save changes nothing in storage.
            if (string.IsNullOrWhiteSpace(equipEditant.NomEquip))
            {
                missatgeEquips = "⚠️ Cal posar un nom d’equip.";
                return;
            }

            if (string.IsNullOrWhiteSpace(equipEditant.Categoria))
            {
                missatgeEquips = "⚠️ Cal seleccionar categoria.";
                return;
            }

            if (string.IsNullOrWhiteSpace(equipEditant.Competicio))
            {
                missatgeEquips = "⚠️ Cal seleccionar competició.";
                return;
            }

            // A blank code is derived from the name through the service, the same way the Generar
            // button does it.
            if (string.IsNullOrWhiteSpace(equipEditant.CodiEquip))
            {
                equipEditant.CodiEquip = DadesService.GenerarCodiEquip(equipEditant.NomEquip);
            }

            // Normalisation runs just before storing: names, code and free texts become upper
            // case, and the logo path is reduced to a bare file name.
            NormalitzarTextosEquip();
            try
            {
                // A failing store leaves the form as it is, with a warning, so the user can try
                // again.
                DadesService.GuardarEquip(equipEditant);
            }
            catch (Exception ex)
            {
                missatgeEquips = "⚠️ No s'ha pogut guardar l'equip: " + ex.Message;
                return;
            }

            // The code is read after normalisation, so it is the upper-case form that was stored;
            // the lookup below also ignores case.
            var codiGuardat = equipEditant.CodiEquip;

            // Reloads from storage and reopens the saved team from it, so the editor shows what
            // the service kept. If no reloaded team has that code, the form and codiEquipOriginal
            // keep their current values.
            equips = DadesService.CarregarEquips();

            var equipRecarregat = equips.FirstOrDefault(e =>
                string.Equals(e.CodiEquip, codiGuardat, StringComparison.OrdinalIgnoreCase));

            if (equipRecarregat != null)
            {
                equipEditant = CopiarEquip(equipRecarregat);
                codiEquipOriginal = equipEditant.CodiEquip?.Trim() ?? "";
            }

            // The loaded match in PartitService is checked by team name, ignoring case, against
            // its local and visitor names; only the status message depends on the result.
            var partitActiuUsaAquestEquip =
                PartitService.PartitCarregat &&
                (string.Equals(PartitService.NomEquipLocal, equipEditant.NomEquip, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(PartitService.NomEquipVisitant, equipEditant.NomEquip, StringComparison.OrdinalIgnoreCase));

            missatgeEquips = partitActiuUsaAquestEquip
                ? "✅ Equip guardat: " + equipEditant.NomEquip + ". El partit actiu conserva la plantilla amb què es va carregar, per seguretat. Els canvis es veuran quan es torni a carregar el partit."
                : "✅ Equip guardat: " + equipEditant.NomEquip;
        }

        /// <summary>
        /// MASTER only. Deletes by codiEquipOriginal, not by the code field, so editing the code
        /// field cannot change which team is deleted. After the browser confirms, the team is
        /// deleted, the list is reloaded, and the first remaining team is opened, or a blank new
        /// team when none is left.
        /// </summary>
        private async Task EliminarEquipActual()
        {
            if (!PotCrearEquips)
            {
                missatgeEquips = "Aquest perfil no pot eliminar equips.";
                return;
            }

            var codi = codiEquipOriginal?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(codi))
            {
                missatgeEquips = "⚠️ Aquest equip encara no està guardat.";
                return;
            }

            var nom = string.IsNullOrWhiteSpace(equipEditant.NomEquip)
                ? codi
                : equipEditant.NomEquip;

            bool confirmat;
            try
            {
                // Calls the browser's window.confirm; a false answer returns with nothing changed,
                // and a failing call sets a warning.
                confirmat = await JS.InvokeAsync<bool>(
                    "confirm",
                    "Vols eliminar l'equip " + nom + "? Aquesta acció alliberarà una plaça de la DEMO.");
            }
            catch (Exception ex)
            {
                missatgeEquips = "⚠️ No s'ha pogut mostrar la confirmació: " + ex.Message;
                return;
            }

            if (!confirmat) return;

            try
            {
                DadesService.EsborrarEquip(codi);
                equips = DadesService.CarregarEquips();

                if (equips.Count > 0)
                    EditarEquip(equips[0]);
                else
                    CrearEquipNou();

                // Set after EditarEquip or CrearEquipNou, so this message replaces theirs.
                missatgeEquips = "✅ Equip eliminat: " + nom + ". Plaça de la DEMO alliberada.";
            }
            catch (Exception ex)
            {
                missatgeEquips = "⚠️ No s'ha pogut eliminar l'equip: " + ex.Message;
            }
        }
        /// <summary>
        /// A staff row needs a name or a role, and a number of 0 or less gets the next free one.
        /// Texts are upper-cased, and a copy is stored so the form no longer shares an object with
        /// the list. The row replaces the edited one or is appended, and the list is re-sorted by
        /// number, role and name before the form is cleared.
        /// </summary>
        private void GuardarStaffActual()
        {
            if (string.IsNullOrWhiteSpace(staffEditant.Nom) &&
                string.IsNullOrWhiteSpace(staffEditant.Carrec))
            {
                missatgeEquips = "⚠️ Cal posar com a mínim el nom o el càrrec del membre del staff.";
                return;
            }

            if (staffEditant.Numero <= 0)
            {
                staffEditant.Numero = ObtenirProperNumeroStaff();
            }

            staffEditant.Nom = EnMajuscules(staffEditant.Nom);
            staffEditant.Cognoms = EnMajuscules(staffEditant.Cognoms);
            staffEditant.Observacions = EnMajuscules(staffEditant.Observacions);

            var staff = CopiarStaff(staffEditant);

            // A stale index or -1 falls through to Add, so the row is appended instead of being
            // lost.
            if (indexStaffEditant >= 0 && indexStaffEditant < equipEditant.StaffTecnic.Count)
            {
                equipEditant.StaffTecnic[indexStaffEditant] = staff;
            }
            else
            {
                equipEditant.StaffTecnic.Add(staff);
            }

            // Sorting builds a new list, so indices taken before this point no longer match; for
            // that reason the index is reset just below.
            equipEditant.StaffTecnic = equipEditant
                .StaffTecnic
                .OrderBy(s => s.Numero)
                .ThenBy(s => s.Carrec)
                .ThenBy(s => s.Nom)
                .ToList();

            indexStaffEditant = -1;
            staffEditant = CrearStaffBuit();

            missatgeEquips = "✅ Staff afegit/actualitzat. Recorda guardar l’equip.";
        }

        /// <summary>
        /// Loads a copy of the row into the form, so typing does not change the table until
        /// Actualitzar staff is pressed.
        /// </summary>
        private void EditarStaff(int index)
        {
            if (index < 0 || index >= equipEditant.StaffTecnic.Count)
            {
                return;
            }

            indexStaffEditant = index;
            staffEditant = CopiarStaff(equipEditant.StaffTecnic[index]);

            missatgeEquips = "Editant membre del staff. Quan acabis, prem Actualitzar staff.";
        }

        /// <summary>
        /// Removing a row shifts the later ones, so any open staff edit is dropped, because its
        /// index could now point at another member.
        /// </summary>
        private void EliminarStaff(int index)
        {
            if (index < 0 || index >= equipEditant.StaffTecnic.Count)
            {
                return;
            }

            var nom = equipEditant.StaffTecnic[index].Nom;

            equipEditant.StaffTecnic.RemoveAt(index);

            indexStaffEditant = -1;
            staffEditant = CrearStaffBuit();

            missatgeEquips = "Membre del staff tret de la llista: " + nom + ". Recorda guardar l’equip.";
        }

        private void NetejarStaffActual()
        {
            indexStaffEditant = -1;
            staffEditant = CrearStaffBuit();

            missatgeEquips = "Formulari de staff net.";
        }

        /// <summary>
        /// The next number is the highest existing one plus one: numbers 1, 2 and 5 give 6, and an
        /// empty list gives 1.
        /// </summary>
        private int ObtenirProperNumeroStaff()
        {
            if (equipEditant.StaffTecnic.Count == 0)
            {
                return 1;
            }

            return equipEditant.StaffTecnic.Max(s => s.Numero) + 1;
        }

        /// <summary>
        /// Player save follows the staff rules, except that the name is required, a blank dorsal is
        /// filled from the number, and only one player can be captain. Example: with players
        /// numbered 3 and 7, a new row left at 0 with no dorsal gets Numero 8 and Dorsal "8".
        /// </summary>
        private void GuardarJugadorActual()
        {
            if (string.IsNullOrWhiteSpace(jugadorEditant.Nom))
            {
                missatgeEquips = "⚠️ Cal posar el nom del jugador.";
                return;
            }

            if (jugadorEditant.Numero <= 0)
            {
                jugadorEditant.Numero = ObtenirProperNumeroJugador();
            }

            if (string.IsNullOrWhiteSpace(jugadorEditant.Dorsal))
            {
                jugadorEditant.Dorsal = jugadorEditant.Numero.ToString();
            }

            jugadorEditant.Nom = EnMajuscules(jugadorEditant.Nom);
            jugadorEditant.Cognoms = EnMajuscules(jugadorEditant.Cognoms);
            jugadorEditant.Dorsal = EnMajuscules(jugadorEditant.Dorsal);

            var jugador = CopiarJugador(jugadorEditant);

            // Only one captain per team: marking this row clears the flag on every other player;
            // the edited row's old entry is skipped because it is replaced just below.
            if (jugador.EsCapita)
            {
                for (var i = 0; i < equipEditant.Jugadors.Count; i++)
                {
                    if (i != indexJugadorEditant)
                    {
                        equipEditant.Jugadors[i].EsCapita = false;
                    }
                }
            }

            if (indexJugadorEditant >= 0 && indexJugadorEditant < equipEditant.Jugadors.Count)
            {
                equipEditant.Jugadors[indexJugadorEditant] = jugador;
            }
            else
            {
                equipEditant.Jugadors.Add(jugador);
            }

            equipEditant.Jugadors = equipEditant
                .Jugadors
                .OrderBy(j => j.Numero)
                .ThenBy(j => j.Nom)
                .ToList();

            indexJugadorEditant = -1;
            jugadorEditant = CrearJugadorBuit();

            missatgeEquips = "✅ Jugador afegit/actualitzat. Recorda guardar l’equip.";
        }

        /// <summary>
        /// Toggles the captain by clearing every flag and then giving the clicked row the opposite
        /// of its previous value. Clicking the current captain leaves the team without one;
        /// clicking another player moves the captaincy. If that row is open in the form, the form
        /// is updated too, so saving it does not undo the toggle.
        /// </summary>
        private void MarcarCapita(int index)
        {
            if (index < 0 || index >= equipEditant.Jugadors.Count)
            {
                return;
            }

            var nouValor = !equipEditant.Jugadors[index].EsCapita;

            foreach (var jugador in equipEditant.Jugadors)
            {
                jugador.EsCapita = false;
            }

            equipEditant.Jugadors[index].EsCapita = nouValor;

            if (indexJugadorEditant == index)
            {
                jugadorEditant.EsCapita = nouValor;
            }

            missatgeEquips = nouValor
                ? "Capità/ana seleccionat/da: " + equipEditant.Jugadors[index].Nom + ". Recorda guardar l’equip."
                : "Capità/ana desmarcat/da. Recorda guardar l’equip.";
        }

        /// <summary>
        /// Loads a copy into the form; the table changes only when Actualitzar jugador is pressed.
        /// </summary>
        private void EditarJugador(int index)
        {
            if (index < 0 || index >= equipEditant.Jugadors.Count)
            {
                return;
            }

            indexJugadorEditant = index;
            jugadorEditant = CopiarJugador(equipEditant.Jugadors[index]);

            missatgeEquips = "Editant jugador. Quan acabis, prem Actualitzar jugador.";
        }

        /// <summary>
        /// Drops any open player edit, because removal shifts the later rows and the stored index
        /// could point at another player.
        /// </summary>
        private void EliminarJugador(int index)
        {
            if (index < 0 || index >= equipEditant.Jugadors.Count)
            {
                return;
            }

            var nom = equipEditant.Jugadors[index].Nom;

            equipEditant.Jugadors.RemoveAt(index);

            indexJugadorEditant = -1;
            jugadorEditant = CrearJugadorBuit();

            missatgeEquips = "Jugador tret de la llista: " + nom + ". Recorda guardar l’equip.";
        }

        private void NetejarJugadorActual()
        {
            indexJugadorEditant = -1;
            jugadorEditant = CrearJugadorBuit();

            missatgeEquips = "Formulari de jugador net.";
        }

        /// <summary>
        /// Needs a team name. window.print then prints the page, and the print styles show only the
        /// .print-fitxa section built from equipEditant.
        /// </summary>
        private async Task ImprimirFitxaEquip()
        {
            if (string.IsNullOrWhiteSpace(equipEditant.NomEquip))
            {
                missatgeEquips = "⚠️ No hi ha cap equip seleccionat per imprimir.";
                return;
            }

            await JS.InvokeVoidAsync("window.print");
        }

        /// <summary>
        /// Same rule as ObtenirProperNumeroStaff: the highest number plus one, or 1 when the list
        /// is empty.
        /// </summary>
        private int ObtenirProperNumeroJugador()
        {
            if (equipEditant.Jugadors.Count == 0)
            {
                return 1;
            }

            return equipEditant.Jugadors.Max(j => j.Numero) + 1;
        }

        /// <summary>
        /// Picks the list by the word in the category, checking "Masculí" before "Femení"; a blank
        /// or unrecognised category gives an empty list. Each call builds a new list, so callers
        /// may keep or change it.
        /// </summary>
        private List<string> ObtenirCompeticionsPerCategoria(string categoria)
        {
            if (string.IsNullOrWhiteSpace(categoria))
            {
                return new List<string>();
            }

            var esMasculi = categoria.Contains("Masculí", StringComparison.OrdinalIgnoreCase);
            var esFemeni = categoria.Contains("Femení", StringComparison.OrdinalIgnoreCase);

            if (esMasculi)
            {
                return new List<string>
                {
                    "Superliga Masculina",
                    "Superliga Masculina 2",
                    "Primera División Masculina",
                    "1a Nacional Masculina",
                    "2a Nacional Masculina",
                    "Primera Catalana Masculina",
                    "Segona Catalana Masculina",
                    "Tercera Catalana Masculina",
                    "Preferent Masculina"
                };
            }

            if (esFemeni)
            {
                return new List<string>
                {
                    "Liga Iberdrola",
                    "Superliga 2 Femenina",
                    "Primera División Femenina",
                    "1a Nacional Femenina",
                    "2a Nacional Femenina",
                    "Primera Catalana Femenina",
                    "Segona Catalana Femenina",
                    "Tercera Catalana Femenina",
                    "Preferent Femenina"
                };
            }

            return new List<string>();
        }

        /// <summary>
        /// Builds an img src from RutaEscut. Full http(s) URLs and paths starting with "/" are used
        /// as they are; anything else is cut to its last path part and served from /logos/ with a
        /// version query. Example: "C:\logos\escut.png" becomes "escut.png" and then
        /// "/logos/escut.png?v=&lt;ticks&gt;", or plain "/logos/escut.png" if the file cannot be
        /// found.
        /// </summary>
        private string ObtenirLogoSrc(Equip equip)
        {
            if (equip == null || string.IsNullOrWhiteSpace(equip.RutaEscut))
            {
                return "";
            }

            // Backslashes become "/", so Windows-style paths are split the same way as URL-style
            // ones.
            var ruta = equip.RutaEscut.Trim().Replace("\\", "/");

            if (ruta.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                ruta.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return ruta;
            }

            if (ruta.StartsWith("/"))
            {
                return ruta;
            }

            if (ruta.Contains("/"))
            {
                ruta = ruta.Split('/').Last();
            }

            var versio = ObtenirVersioLogo(ruta);

            if (!string.IsNullOrWhiteSpace(versio))
            {
                return "/logos/" + ruta + "?v=" + versio;
            }

            return "/logos/" + ruta;
        }

        /// <summary>
        /// The version is the file's last write time in UTC ticks, so rewriting a logo under the
        /// same name changes the URL and the browser fetches it again. A missing file or any IO
        /// error gives "", and the URL is then sent without a version. GetFileName drops any
        /// directory part of the name before it is combined with the folder.
        /// </summary>
        private string ObtenirVersioLogo(string nomFitxer)
        {
            try
            {
                var rutaCompletaLogo = Path.Combine(
                    DadesService.CarpetaLogos,
                    Path.GetFileName(nomFitxer));

                if (!File.Exists(rutaCompletaLogo))
                {
                    return "";
                }

                return File.GetLastWriteTimeUtc(rutaCompletaLogo).Ticks.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Upper-cases the team name, the code and each player and staff text field, and reduces
        /// the logo to a bare file name; category, competition, position and role are left as
        /// chosen.
        /// </summary>
        private void NormalitzarTextosEquip()
        {
            equipEditant.NomEquip = EnMajuscules(equipEditant.NomEquip);
            equipEditant.CodiEquip = EnMajuscules(equipEditant.CodiEquip);
            equipEditant.RutaEscut = NormalitzarLogoGuardat(equipEditant.RutaEscut);

            foreach (var jugador in equipEditant.Jugadors)
            {
                jugador.Nom = EnMajuscules(jugador.Nom);
                jugador.Cognoms = EnMajuscules(jugador.Cognoms);
                jugador.Dorsal = EnMajuscules(jugador.Dorsal);
            }

            foreach (var staff in equipEditant.StaffTecnic)
            {
                staff.Nom = EnMajuscules(staff.Nom);
                staff.Cognoms = EnMajuscules(staff.Cognoms);
                staff.Observacions = EnMajuscules(staff.Observacions);
            }
        }

        /// <summary>
        /// A blank or null input gives ""; anything else is trimmed and upper-cased with Catalan
        /// rules, so " col·legi " becomes "COL·LEGI".
        /// </summary>
        private static string EnMajuscules(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }

            return text.Trim().ToUpper(new CultureInfo("ca-ES"));
        }

        /// <summary>
        /// Unlike ObtenirLogoSrc, this also cuts a path starting with "/" to its last part; only
        /// http(s) URLs survive whole. Example: "/img/escut.png" becomes "escut.png", which
        /// ObtenirLogoSrc then serves from /logos/.
        /// </summary>
        private static string NormalitzarLogoGuardat(string? ruta)
        {
            if (string.IsNullOrWhiteSpace(ruta))
            {
                return "";
            }

            var valor = ruta.Trim().Replace("\\", "/");

            if (valor.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                valor.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return valor;
            }

            if (valor.Contains("/"))
            {
                valor = valor.Split('/').Last();
            }

            return valor.Trim();
        }

        /// <summary>
        /// Turns an uploaded name into a file name: the extension is lower-cased, spaces and
        /// characters invalid in file names become "_", runs of "_" collapse to one, and leading or
        /// trailing underscores are removed. Example: "Escut  Club.PNG" gives "Escut_Club.png"; an
        /// empty stem such as ".png" gives "logo.png".
        /// </summary>
        private static string CrearNomFitxerLogoSegur(string nomOriginal)
        {
            var extensio = Path.GetExtension(nomOriginal).ToLowerInvariant();
            var nomSenseExtensio = Path.GetFileNameWithoutExtension(nomOriginal).Trim();

            if (string.IsNullOrWhiteSpace(nomSenseExtensio))
            {
                nomSenseExtensio = "logo";
            }

            // The set from Path.GetInvalidFileNameChars depends on the operating system, so the
            // same upload can be cleaned differently on different hosts.
            var caractersNoPermesos = Path.GetInvalidFileNameChars();

            foreach (var caracter in caractersNoPermesos)
            {
                nomSenseExtensio = nomSenseExtensio.Replace(caracter, '_');
            }

            nomSenseExtensio = nomSenseExtensio
                .Replace(" ", "_");

            while (nomSenseExtensio.Contains("__"))
            {
                nomSenseExtensio = nomSenseExtensio.Replace("__", "_");
            }

            nomSenseExtensio = nomSenseExtensio.Trim('_');

            return nomSenseExtensio + extensio;
        }

        /// <summary>
        /// Every string starts as "" and both lists exist, so renders and checks can read them
        /// without null tests.
        /// </summary>
        private static Equip CrearEquipBuit()
        {
            return new Equip
            {
                CodiEquip = "",
                NomEquip = "",
                Categoria = "",
                Competicio = "",
                RutaEscut = "",
                StaffTecnic = new List<StaffEquip>(),
                Jugadors = new List<JugadorEquip>()
            };
        }

        /// <summary>
        /// New staff start active with number 0, which GuardarStaffActual replaces with the next
        /// free number.
        /// </summary>
        private static StaffEquip CrearStaffBuit()
        {
            return new StaffEquip
            {
                Numero = 0,
                Nom = "",
                Cognoms = "",
                Carrec = "",
                Observacions = "",
                Actiu = true
            };
        }

        /// <summary>
        /// New players start active, not captain, and with number 0, which is replaced on save.
        /// </summary>
        private static JugadorEquip CrearJugadorBuit()
        {
            return new JugadorEquip
            {
                Numero = 0,
                Nom = "",
                Cognoms = "",
                Dorsal = "",
                Posicio = "",
                Actiu = true,
                EsCapita = false
            };
        }

        /// <summary>
        /// Deep copy: the lists and each row are copied, nulls become "" or empty lists, and the
        /// logo path is normalised, so edits in the form never reach the list entry the copy came
        /// from.
        /// </summary>
        private static Equip CopiarEquip(Equip equip)
        {
            return new Equip
            {
                CodiEquip = equip.CodiEquip ?? "",
                NomEquip = equip.NomEquip ?? "",
                Categoria = equip.Categoria ?? "",
                Competicio = equip.Competicio ?? "",
                RutaEscut = NormalitzarLogoGuardat(equip.RutaEscut),
                StaffTecnic = (equip.StaffTecnic ?? new List<StaffEquip>()).Select(CopiarStaff).ToList(),
                Jugadors = (equip.Jugadors ?? new List<JugadorEquip>()).Select(CopiarJugador).ToList()
            };
        }

        private static StaffEquip CopiarStaff(StaffEquip staff)
        {
            return new StaffEquip
            {
                Numero = staff.Numero,
                Nom = staff.Nom ?? "",
                Cognoms = staff.Cognoms ?? "",
                Carrec = staff.Carrec ?? "",
                Observacions = staff.Observacions ?? "",
                Actiu = staff.Actiu
            };
        }

        private static JugadorEquip CopiarJugador(JugadorEquip jugador)
        {
            return new JugadorEquip
            {
                Numero = jugador.Numero,
                Nom = jugador.Nom ?? "",
                Cognoms = jugador.Cognoms ?? "",
                Dorsal = jugador.Dorsal ?? "",
                Posicio = jugador.Posicio ?? "",
                Actiu = jugador.Actiu,
                EsCapita = jugador.EsCapita
            };
        }
        /// <summary>
        /// Checked in SeleccionarLogoEquip; the comparer ignores case, although the extension is
        /// already lower-cased there.
        /// </summary>
        private static readonly HashSet<string> ExtensionsLogoPermeses = new(StringComparer.OrdinalIgnoreCase)
    {
        ".png",
        ".jpg",
        ".jpeg",
        ".webp",
        ".gif"
    };
        /// <summary>
        /// Detaches from the session client's event, which would otherwise keep calling into this
        /// page after it has been disposed.
        /// </summary>
        public void Dispose() { SessioClient.OnCanvi -= QuanCanviaSessio; }

        /// <summary>
        /// Page styles, emitted on every render. A later :root block redefines --accent, and
        /// several rules are restated further down; the later rules win by cascade order, so an
        /// edit belongs on the last occurrence. The print rules hide every child of .page-wrapper
        /// except .print-fitxa and force black on white.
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
    display: block;
    width: 100%;
    box-sizing: border-box;
    margin-top: 10px;
    border-radius: 15px;
    padding: 14px;
    color: white;
    text-decoration: none;
    font-weight: 950;
    background: linear-gradient(135deg,#f9166f,#7c2dff 48%,#1557e8);
    border: 0;
    cursor: pointer;
}
.route-denied-card > a.route-denied-secondary {
    background: rgba(255,255,255,.08);
    border: 1px solid rgba(255,255,255,.14);
}
:root {
    --bg: #07111f;
    --panel: #101d31;
    --panel-soft: #14243d;
    --line: rgba(255, 255, 255, 0.12);
    --text: #f4f7fb;
    --muted: #9fb0c7;
    --accent: #34d399;
    --accent-soft: rgba(52, 211, 153, 0.14);
    --danger: #fb7185;
}
body {
    margin: 0;
    background: radial-gradient(circle at top left, #14243d 0, #07111f 45%, #030712 100%);
    color: var(--text);
    font-family: system-ui, -apple-system, BlinkMacSystemFont, "Segoe UI", sans-serif;
}
.page-wrapper {
    min-height: 100vh;
    padding: 42px;
    box-sizing: border-box;
}
.page-header {
    display: flex;
    justify-content: space-between;
    align-items: center;
    gap: 32px;
    margin-bottom: 28px;
}
.app-kicker {
    font-size: 0.85rem;
    color: var(--accent);
    letter-spacing: 0.18em;
    font-weight: 800;
    margin-bottom: 8px;
}
.page-header h1 {
    font-size: clamp(2.4rem, 5vw, 4.4rem);
    margin: 0;
    line-height: 1;
}
.page-header p {
    color: var(--muted);
    font-size: 1.1rem;
    margin-top: 14px;
    max-width: 720px;
}
.top-actions {
    display: flex;
    gap: 12px;
    align-items: center;
}
.btn-main,
.btn-secondary,
.btn-small-main,
.btn-mini {
    border: 0;
    border-radius: 16px;
    padding: 14px 20px;
    font-weight: 900;
    text-decoration: none;
    display: inline-flex;
    justify-content: center;
    align-items: center;
    cursor: pointer;
    white-space: nowrap;
}
.btn-main {
    background: var(--accent);
    color: #03120d;
    box-shadow: 0 18px 45px rgba(52, 211, 153, 0.18);
}
.btn-secondary {
    background: rgba(255, 255, 255, 0.08);
    color: var(--muted);
}
.top-btn {
    min-width: 150px;
}
.btn-small-main {
    background: var(--accent);
    color: #03120d;
    padding: 10px 14px;
    border-radius: 12px;
    font-size: 0.9rem;
}
.btn-mini {
    background: rgba(255, 255, 255, 0.1);
    color: var(--text);
    padding: 8px 11px;
    border-radius: 10px;
    font-size: 0.78rem;
}
.btn-mini.danger {
    background: rgba(251, 113, 133, 0.18);
    color: #fecdd3;
}
button:disabled {
    opacity: 0.45;
    cursor: not-allowed;
}
.compact {
    padding: 10px 14px;
    border-radius: 12px;
    font-size: 0.9rem;
}
.full {
    width: 100%;
}
.action-btn {
    width: 100%;
}
.profile-banner {
    background: rgba(249, 22, 111, 0.10);
    border: 1px solid rgba(249, 22, 111, 0.38);
    border-radius: 16px;
    padding: 13px 16px;
    margin-bottom: 18px;
    color: #fecdd3;
    font-weight: 900;
}
.message-box {
    background: rgba(52, 211, 153, 0.12);
    border: 1px solid rgba(52, 211, 153, 0.4);
    border-radius: 16px;
    padding: 12px 16px;
    margin-bottom: 18px;
    color: #bbf7d0;
    font-weight: 700;
}
.equips-layout {
    display: grid;
    grid-template-columns: 390px 1fr;
    gap: 22px;
    align-items: start;
}
.equips-list,
.equip-editor {
    background: rgba(255, 255, 255, 0.045);
    border: 1px solid var(--line);
    border-radius: 24px;
    padding: 22px;
    box-shadow: 0 18px 50px rgba(0, 0, 0, 0.22);
}
.equips-list {
    position: sticky;
    top: 78px;
    height: calc(100vh - 96px);
    max-height: calc(100vh - 96px);
    display: flex;
    flex-direction: column;
    overflow: hidden;
    box-sizing: border-box;
}
.list-header,
.editor-title,
.section-title,
.editor-actions {
    display: flex;
    justify-content: space-between;
    align-items: center;
    gap: 14px;
    margin-bottom: 16px;
}
.list-header h2,
.editor-title h2,
.section-title h2 {
    margin: 0;
}
.editor-title p {
    margin: 6px 0 0 0;
    color: var(--muted);
}
.team-list {
    margin-top: 14px;
    display: flex;
    flex-direction: column;
    gap: 10px;
    flex: 1;
    min-height: 0;
    max-height: none;
    overflow-y: auto;
    overflow-x: hidden;
    overscroll-behavior: contain;
    padding-right: 4px;
}
.team-list-item {
    text-align: left;
    background: rgba(255, 255, 255, 0.055);
    border: 1px solid var(--line);
    color: var(--text);
    border-radius: 16px;
    padding: 14px;
    cursor: pointer;
}
.team-list-item.selected {
    border-color: rgba(52, 211, 153, 0.75);
    background: rgba(52, 211, 153, 0.1);
}
.team-list-row {
    display: flex;
    gap: 12px;
    align-items: center;
}
.team-list-logo {
    width: 52px;
    height: 52px;
    object-fit: contain;
    background: rgba(0, 0, 0, 0.25);
    border-radius: 12px;
    flex-shrink: 0;
}
.team-list-logo.placeholder {
    display: flex;
    justify-content: center;
    align-items: center;
    font-size: 1.5rem;
}
.team-list-item span,
.team-list-item small,
.empty-text,
.help-text,
.section-title span {
    color: var(--muted);
    display: block;
}
.editor-top {
    display: grid;
    grid-template-columns: 190px 1fr;
    gap: 20px;
    align-items: start;
}
.logo-box {
    background: rgba(0, 0, 0, 0.24);
    border: 1px solid var(--line);
    border-radius: 20px;
    width: 170px;
    height: 170px;
    display: flex;
    align-items: center;
    justify-content: center;
    overflow: hidden;
}
.logo-preview {
    max-width: 100%;
    max-height: 100%;
    object-fit: contain;
}
.logo-placeholder {
    font-size: 4rem;
    opacity: 0.6;
}
.editor-grid {
    display: grid;
    grid-template-columns: 1fr 1fr;
    gap: 14px;
    margin-bottom: 18px;
}
.field {
    display: flex;
    flex-direction: column;
    gap: 7px;
}
.field.wide {
    grid-column: 1 / -1;
}
.field.small {
    max-width: 120px;
}
label {
    color: var(--muted);
    font-weight: 800;
    font-size: 0.85rem;
}
input,
select {
    background: rgba(0, 0, 0, 0.24);
    border: 1px solid var(--line);
    color: var(--text);
    border-radius: 12px;
    padding: 12px 13px;
    font-size: 0.95rem;
    outline: none;
}
input:focus,
select:focus {
    border-color: rgba(52, 211, 153, 0.7);
}
select:disabled {
    opacity: 0.55;
}
.inline-field {
    display: grid;
    grid-template-columns: 1fr auto;
    gap: 8px;
}
.logo-selector-grid {
    display: grid;
    grid-template-columns: 1fr 1fr;
    gap: 12px;
    align-items: stretch;
}
.logo-upload-box,
.logo-current-box {
    background: rgba(0, 0, 0, 0.18);
    border: 1px solid var(--line);
    border-radius: 14px;
    padding: 12px;
}
.logo-current-box {
    display: grid;
    grid-template-columns: auto 1fr auto;
    gap: 10px;
    align-items: center;
}
.logo-current-box span {
    color: var(--muted);
    overflow: hidden;
    text-overflow: ellipsis;
    white-space: nowrap;
}
.editor-actions {
    display: grid;
    grid-template-columns: 1.3fr 1fr 1fr;
    margin-top: 18px;
}
.editor-actions.has-delete {
    grid-template-columns: 1.3fr 1fr 1fr 1fr;
}
.editor-actions.control-mode {
    grid-template-columns: 1.3fr 1fr;
}
.staff-section,
.jugadors-section {
    margin-top: 24px;
    border-top: 1px solid var(--line);
    padding-top: 20px;
}
.staff-form {
    display: grid;
    grid-template-columns: 90px 1fr 1fr 190px 1fr 100px 170px 130px;
    gap: 12px;
    align-items: end;
    margin-bottom: 18px;
}
.jugador-form {
    display: grid;
    grid-template-columns: 90px 1fr 1fr 110px 170px 100px 190px 140px;
    gap: 12px;
    align-items: end;
    margin-bottom: 18px;
}
.captain-check {
    border-color: rgba(249, 22, 111, 0.38);
    background: rgba(249, 22, 111, 0.08);
}
.captain-toggle {
    min-width: 92px;
}
.captain-toggle.active {
    border-color: rgba(249, 22, 111, 0.72);
    background: linear-gradient(135deg, rgba(249,22,111,.28), rgba(124,45,255,.24));
    color: #fff;
}
.check-field {
    background: rgba(255, 255, 255, 0.055);
    border: 1px solid var(--line);
    border-radius: 12px;
    padding: 12px;
    color: var(--text);
    display: flex;
    align-items: center;
    gap: 9px;
    min-height: 44px;
    box-sizing: border-box;
}
.jugadors-table {
    overflow: auto;
    border: 1px solid var(--line);
    border-radius: 16px;
}
table {
    width: 100%;
    border-collapse: collapse;
    min-width: 900px;
}
th,
td {
    padding: 12px;
    border-bottom: 1px solid var(--line);
    text-align: left;
}
th {
    color: var(--muted);
    background: rgba(255, 255, 255, 0.045);
    font-size: 0.85rem;
}
tr:last-child td {
    border-bottom: 0;
}
.row-actions {
    display: flex;
    gap: 8px;
    justify-content: flex-end;
}
.empty-row {
    color: var(--muted);
    text-align: center;
    padding: 24px;
}
.print-fitxa {
    display: none;
}
@media print {
    @page {
        margin: 10mm;
    }
    html,
    body {
        margin: 0 !important;
        padding: 0 !important;
        background: white !important;
        color: black !important;
        height: auto !important;
        overflow: visible !important;
    }
    .page-wrapper {
        padding: 0 !important;
        margin: 0 !important;
        min-height: 0 !important;
        background: white !important;
        color: black !important;
    }
    .page-wrapper > :not(.print-fitxa) {
        display: none !important;
    }
    .print-fitxa {
        display: block !important;
        position: static !important;
        width: 100% !important;
        max-width: 100% !important;
        background: white !important;
        color: black !important;
        padding: 0 !important;
        margin: 0 !important;
        box-sizing: border-box !important;
        font-family: Arial, sans-serif !important;
        font-size: 10px !important;
        line-height: 1.15 !important;
    }
    .print-fitxa * {
        color: black !important;
        box-sizing: border-box !important;
    }
    .print-header {
        display: flex !important;
        gap: 12px !important;
        align-items: center !important;
        margin-bottom: 10px !important;
        page-break-inside: avoid !important;
        break-inside: avoid !important;
    }
    .print-header img {
        width: 42px !important;
        height: 42px !important;
        object-fit: contain !important;
    }
    .print-header h1 {
        margin: 0 0 2px 0 !important;
        font-size: 18px !important;
        line-height: 1.1 !important;
    }
    .print-header p {
        margin: 1px 0 !important;
        font-size: 9px !important;
        line-height: 1.1 !important;
    }
    .print-fitxa h2 {
        margin: 10px 0 5px 0 !important;
        font-size: 14px !important;
        line-height: 1.1 !important;
        page-break-after: avoid !important;
        break-after: avoid !important;
    }
    .print-fitxa table {
        width: 100% !important;
        min-width: 0 !important;
        max-width: 100% !important;
        border-collapse: collapse !important;
        border-spacing: 0 !important;
        table-layout: fixed !important;
        margin: 0 0 8px 0 !important;
        page-break-inside: auto !important;
    }
    .print-fitxa thead {
        display: table-header-group !important;
    }
    .print-fitxa tr {
        page-break-inside: avoid !important;
        break-inside: avoid !important;
    }
    .print-fitxa th,
    .print-fitxa td {
        border: 1px solid #111 !important;
        padding: 4px 5px !important;
        font-size: 9px !important;
        line-height: 1.15 !important;
        text-align: left !important;
        vertical-align: middle !important;
        background: white !important;
        overflow-wrap: anywhere !important;
        word-break: normal !important;
    }
    .print-fitxa th {
        font-weight: 700 !important;
        background: #eeeeee !important;
    }
    .print-fitxa tr:last-child td {
        border-bottom: 1px solid #111 !important;
    }
    .print-fitxa table,
    .print-fitxa th,
    .print-fitxa td {
        border-color: #111 !important;
    }
    .print-fitxa a {
        display: none !important;
    }
}
@media (max-width: 1300px) {
    .equips-layout {
        grid-template-columns: 1fr;
    }
    .equips-list {
        position: static;
        height: auto;
        max-height: none;
        overflow: visible;
    }
    .team-list {
        max-height: 60vh;
        overflow-y: auto;
    }
    .staff-form,
    .jugador-form {
        grid-template-columns: repeat(2, minmax(0, 1fr));
    }
}
@media (max-width: 800px) {
    .page-wrapper {
        padding: 22px;
    }
    .page-header,
    .top-actions {
        flex-direction: column;
        align-items: stretch;
    }
    .editor-top,
    .editor-grid,
    .editor-actions,
    .staff-form,
    .jugador-form,
    .logo-selector-grid {
        grid-template-columns: 1fr;
    }
    .logo-current-box {
        grid-template-columns: 1fr;
    }
    .logo-box {
        width: 140px;
        height: 140px;
    }
}
/* MARCA ONA ESPORTIVA - PALETA LOGO */
:root {
    --brand-dark: #062744;
    --brand-navy: #07111f;
    --brand-blue: #1557e8;
    --brand-cyan: #0ea5e9;
    --brand-purple: #7c2dff;
    --brand-pink: #f9166f;
    --brand-light: #f8fafc;
    --accent: #f9166f;
    --accent-soft: rgba(249, 22, 111, 0.14);
    --accent-gradient: linear-gradient(135deg, #f9166f 0%, #7c2dff 48%, #1557e8 100%);
}
body {
    background: radial-gradient(circle at top left, rgba(249, 22, 111, 0.16) 0, transparent 28%), radial-gradient(circle at 76% 10%, rgba(21, 87, 232, 0.18) 0, transparent 30%), linear-gradient(135deg, #030712 0%, #07111f 44%, #062744 100%);
}
.app-kicker {
    color: var(--brand-pink);
    text-shadow: 0 0 18px rgba(249, 22, 111, 0.45);
}
.btn-main,
.btn-small-main {
    background: var(--accent-gradient);
    color: white;
    box-shadow: 0 18px 45px rgba(124, 45, 255, 0.20);
}
.btn-main:hover:not(:disabled),
.btn-small-main:hover:not(:disabled) {
    filter: brightness(1.08);
    transform: translateY(-1px);
}
.btn-secondary {
    background: rgba(21, 87, 232, 0.16);
    color: #dbeafe;
    border: 1px solid rgba(21, 87, 232, 0.28);
}
.btn-secondary.danger-action,
.btn-secondary.danger-action:hover:not(:disabled) {
    background: rgba(249, 22, 111, 0.16);
    color: #ffd7e6;
    border-color: rgba(249, 22, 111, 0.35);
}
.equips-list,
.equip-editor,
.logo-box,
.logo-upload-box,
.logo-current-box,
.jugadors-table {
    border-color: rgba(124, 45, 255, 0.20);
    background: rgba(6, 39, 68, 0.34);
}
.team-list-item.selected {
    border-color: rgba(249, 22, 111, 0.75);
    background: rgba(249, 22, 111, 0.11);
}
.team-list-item:hover,
.btn-mini:hover:not(:disabled) {
    border-color: rgba(21, 87, 232, 0.55);
    background: rgba(21, 87, 232, 0.10);
}
.message-box:not(.error) {
    background: rgba(21, 87, 232, 0.11);
    border-color: rgba(21, 87, 232, 0.36);
    color: #dbeafe;
}
input:focus,
select:focus {
    border-color: rgba(249, 22, 111, 0.72);
    box-shadow: 0 0 0 3px rgba(249, 22, 111, 0.12);
}
.staff-section,
.jugadors-section {
    border-top-color: rgba(124, 45, 255, 0.28);
}
th {
    background: rgba(21, 87, 232, 0.12);
    color: #dbeafe;
}
.btn-mini {
    background: rgba(21, 87, 232, 0.16);
    color: #dbeafe;
    border: 1px solid rgba(21, 87, 232, 0.26);
}
.btn-mini.danger,
.btn-mini.danger:hover:not(:disabled) {
    background: rgba(249, 22, 111, 0.16);
    color: #ffd7e6;
    border-color: rgba(249, 22, 111, 0.35);
}
</style>
""";
    }
}
