/*
 * A Blazor page built by hand with RenderTreeBuilder shows the read-only announcement script for
 * one match, or a restricted-access card. Access is granted on the main PC, in an authorized
 * full-control session, or on the device named in the occupied full-control session. Only when
 * access is granted does it load the match from DadesService. The script then lists the welcome,
 * the visiting team and then the local team with captain and coach, and finally the three
 * officials. OnInitialized subscribes to the change events of both session services, each event
 * re-runs the access check and lookup and redraws, and Dispose removes both subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZenriNex.Services;
using ZenriNex.Models;

namespace ZenriNex.Components.Pages;

/// <summary>
/// The int constraint means a non-numeric segment does not match this route at all, so IdPartit
/// always holds a parsed integer here.
/// </summary>
[Route("/presentacio/{IdPartit:int}/lectura")]
public class LecturaPresentacio : ComponentBase, IDisposable
{
    [Parameter] public int IdPartit { get; set; }
    /// <summary>
    /// Read from the "perfil" query string; it only chooses which return link the restricted card
    /// shows.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "perfil")] public string? Perfil { get; set; }
    /// <summary>
    /// Recomputed on every read, so it follows Perfil whenever the query string changes.
    /// </summary>
    private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);

    /// <summary>
    /// The injected services are assigned by the framework before OnInitialized, so `default!` only
    /// silences the nullable warning.
    /// </summary>
    [Inject] private DispositiuClientService DispositiuClient { get; set; } = default!;
    [Inject] private SessioRemotaClientService SessioClient { get; set; } = default!;
    [Inject] private SessioRemotaService SessioService { get; set; } = default!;
    [Inject] private PerfilDorreVelService PerfilService { get; set; } = default!;
    [Inject] private DadesDorreVelService DadesService { get; set; } = default!;

    private bool EsPcPrincipal =>
        DispositiuClient.EsPcPrincipal;

    /// <summary>
    /// All three conditions must hold: an initialized session that is authorized and has full
    /// control reserved. A session reserved for Marcador or Canvis gives no access through this
    /// path.
    /// </summary>
    private bool SessioControlAutoritzada =>
        SessioClient.Inicialitzada &&
        SessioClient.Autoritzada &&
        SessioClient.PerfilReservat == PerfilDorreVel.ControlTotal;

    /// <summary>
    /// True when one of the " · " parts of the occupied full-control session's device label is this
    /// client's IP address, ignoring case.
    /// </summary>
    private bool ControlTotalDelMateixDispositiu
    {
        get
        {
            // The session state is queried again on every read, with no caching. If several
            // entries match, the first occupied full-control entry decides.
            var control = SessioService.ObtenirEstat()
                .FirstOrDefault(x =>
                    x.Perfil == PerfilDorreVel.ControlTotal &&
                    x.Ocupada);

            // A blank address returns false before the search, so no blank label part can match.
            if (control == null ||
                string.IsNullOrWhiteSpace(DispositiuClient.AdrecaIp))
            {
                return false;
            }

            // The label is "name · IP · Sessió id" (see CrearEtiqueta); a whole part must match, so
            // 192.168.1.1 is not taken for 192.168.1.10.
            return control.NomDispositiu.Split(" · ").Contains(
                DispositiuClient.AdrecaIp,
                StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Any one of the three checks is enough. The main PC on its own gets read access but not the
    /// full-control return route.
    /// </summary>
    private bool AccesLecturaAutoritzat =>
        EsPcPrincipal ||
        SessioControlAutoritzada ||
        ControlTotalDelMateixDispositiu;

    /// <summary>
    /// Shown on the restricted card so the user can see which device and session were detected.
    /// </summary>
    private string IdentificacioDispositiu =>
        DispositiuClient.CrearEtiqueta(SessioClient.IdSessio);

    /// <summary>
    /// Users with full-control access go back with ?perfil=control. A main PC without such a
    /// session goes back to the plain presentation route.
    /// </summary>
    private string RutaTornar =>
        AccesControlTotal
            ? $"/presentacio/{IdPartit}?perfil=control"
            : $"/presentacio/{IdPartit}";

    /// <summary>
    /// The same as the read-access rule minus EsPcPrincipal, so it picks the return route and not
    /// whether the page is visible.
    /// </summary>
    private bool AccesControlTotal =>
        SessioControlAutoritzada || ControlTotalDelMateixDispositiu;

    /// <summary>
    /// Null while access is denied or when BuscarPartitPerId finds nothing. In the read view a null
    /// value shows "Partit no trobat."
    /// </summary>
    private Partit? PartitActual;

    /// <summary>
    /// One handler serves both sources. Because these subscriptions outlive a render, Dispose must
    /// remove both.
    /// </summary>
    protected override void OnInitialized()
    {
        SessioClient.OnCanvi += QuanCanviaSessio;
        SessioService.OnCanvi += QuanCanviaSessio;
    }

    protected override void OnParametersSet()
    {
        // The match is looked up only when access is granted. A session event repeats this lookup,
        // so access gained or lost later shows or clears the script.
        PartitActual = AccesLecturaAutoritzat
            ? DadesService.BuscarPartitPerId(IdPartit)
            : null;
    }

    /// <summary>
    /// Session events can be raised outside the renderer's context, so the lookup and re-render are
    /// marshalled through InvokeAsync.
    /// </summary>
    private void QuanCanviaSessio() =>
        InvokeAsync(() =>
        {
            // Called directly, OnParametersSet only recomputes PartitActual from the current
            // access state; it does not read parameters again.
            OnParametersSet();
            StateHasChanged();
        });

    /// <summary>
    /// Turns a blank or whitespace-only value into the default and trims anything else. For
    /// example, "  Jornada 5 " gives "Jornada 5" and "   " with default "jornada" gives "jornada".
    /// </summary>
    private static string Text(
        string? valor,
        string defecte) =>
        string.IsNullOrWhiteSpace(valor)
            ? defecte
            : valor.Trim();

    /// <summary>
    /// Builds "title name" for spoken announcements. A missing name becomes "PENDENT" so the reader
    /// sees that data is missing.
    /// </summary>
    private static string Persona(
        string? tractament,
        string? nom)
    {
        // The literal "Sense tractament" is matched in any case and replaced by an empty title.
        // Any other value passes through Text with an empty default.
        var tractamentBo =
            string.Equals(
                tractament,
                "Sense tractament",
                StringComparison.OrdinalIgnoreCase)
                ? ""
                : Text(tractament, "");

        // Trim removes the leading space left by an empty title. For example, (null, "Nom") gives
        // "Nom", ("Sr.", null) gives "Sr. PENDENT", and ("SENSE TRACTAMENT", " Nom ") gives "Nom".
        return $"{tractamentBo} {Text(nom, "PENDENT")}".Trim();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position: 0–16 for the restricted card, 17–93 for the
    /// reading view and 94 for the styles. The renderer's diffing relies on each number always
    /// marking the same place.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!AccesLecturaAutoritzat)
        {
            RenderAccesRestringit(builder);
        }
        else
        {
            RenderLectura(builder);
        }

        // The style block is added after either branch, so both views get the same stylesheet.
        builder.AddMarkupContent(94, Estils);
    }

    private void RenderAccesRestringit(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "route-denied-wrapper");
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "route-denied-card");
        builder.AddMarkupContent(4, "<img src=\"/Imatges/vr-simbol-web.png\" alt=\"DorreVel\">\n            ");
        builder.AddMarkupContent(5, "<div class=\"route-denied-kicker\">ACCÉS RESTRINGIT</div>\n            ");
        builder.AddMarkupContent(6, "<h1>Mode lectura no disponible</h1>\n            ");
        builder.AddMarkupContent(7, "<p>\n                La presentació només es pot consultar des del PC principal\n                o des del dispositiu que té reservat CONTROL TOTAL.\n            </p>\n\n            ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "route-denied-info");
        builder.AddMarkupContent(10, "<strong>Dispositiu detectat</strong>\n                ");
        builder.OpenElement(11, "span");
        // AddContent encodes the label as text, so characters in the device name cannot inject
        // markup.
        builder.AddContent(12, IdentificacioDispositiu);
        builder.CloseElement();
        builder.CloseElement();

        // The return link depends only on the requested profile and not on any session state. An
        // unrecognized or absent profile shows a note instead of a link.
        var perfil = PerfilActual;

        if (perfil == PerfilDorreVel.Marcador)
        {
            builder.AddMarkupContent(13, "<a href=\"/directe?perfil=marcador\">Tornar a Marcador</a>");
        }
        else if (perfil == PerfilDorreVel.Canvis)
        {
            builder.AddMarkupContent(14, "<a href=\"/directe?perfil=canvis\">Tornar a Canvis</a>");
        }
        else if (perfil == PerfilDorreVel.ControlTotal)
        {
            builder.AddMarkupContent(15, "<a href=\"/?perfil=control\">Tornar a Control Total</a>");
        }
        else
        {
            builder.AddMarkupContent(16, "<div class=\"route-denied-note\">\n                    Tanca aquesta pestanya i torna a entrar mitjançant\n                    l’accés que t’han assignat.\n                </div>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderLectura(RenderTreeBuilder builder)
    {
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "read-wrapper");

        // Read once into a local so every field below comes from the same match object.
        var partit = PartitActual;

        if (partit == null)
        {
            builder.AddMarkupContent(19, "<div class=\"error\">Partit no trobat.</div>");
        }
        else
        {
            builder.OpenElement(20, "header");
            builder.OpenElement(21, "div");
            builder.AddMarkupContent(22, "<small>DORREVEL · MODE LECTURA</small>\n                    ");
            builder.OpenElement(23, "h1");
            builder.AddContent(24, partit.EquipLocal);
            builder.AddContent(25, " - ");
            builder.AddContent(26, partit.EquipVisitant);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n\n                ");
            builder.OpenElement(28, "a");
            // RutaTornar is evaluated at render time, so a later session event can change where
            // this link points.
            builder.AddAttribute(29, "href", RutaTornar);
            builder.AddContent(30, "Tornar");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "section");
            builder.AddAttribute(32, "class", "step");
            builder.AddMarkupContent(33, "<div class=\"badge pink\">3 MINUTS ABANS</div>\n\n                ");

            builder.OpenElement(34, "p");
            builder.AddMarkupContent(35, "\n                    Benvinguts. Esperem gaudir del partit de la\n                    ");
            builder.OpenElement(36, "b");
            // A blank Jornada falls back to the word "jornada", so the sentence still reads
            // naturally.
            builder.AddContent(37, Text(partit.Jornada, "jornada"));
            builder.CloseElement();
            builder.AddMarkupContent(38, " que tindrem aquesta tarda:\n                    el nostre ");
            builder.OpenElement(39, "b");
            // Team names go through AddContent unchanged. A null name renders as empty text and
            // gets no default, unlike Jornada.
            builder.AddContent(40, partit.EquipLocal);
            builder.CloseElement();
            builder.AddMarkupContent(41, " contra\n                    ");
            builder.OpenElement(42, "b");
            builder.AddContent(43, partit.EquipVisitant);
            builder.CloseElement();
            builder.AddMarkupContent(44, ".\n                ");
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n\n                ");

            // The visiting team is announced first. This call uses sequence numbers 46–57, which
            // is why the separator that follows takes 58.
            RenderEquip(
                builder,
                46,
                partit.EquipVisitant,
                partit.CapitaVisitantDorsal,
                partit.TractamentCapitaVisitant,
                partit.CapitaVisitantNom,
                partit.TractamentEntrenadorVisitant,
                partit.EntrenadorVisitantNom);

            builder.AddMarkupContent(58, "\n\n                ");

            // This call uses sequence numbers 59–70, which leaves 71 free for the next section.
            RenderEquip(
                builder,
                59,
                partit.EquipLocal,
                partit.CapitaLocalDorsal,
                partit.TractamentCapitaLocal,
                partit.CapitaLocalNom,
                partit.TractamentEntrenadorLocal,
                partit.EntrenadorLocalNom);

            builder.CloseElement();

            builder.OpenElement(71, "section");
            builder.AddAttribute(72, "class", "step");
            builder.AddMarkupContent(73, "<div class=\"badge blue\">QUAN L’ÀRBITRE VA AL CENTRE</div>\n\n                ");
            builder.AddMarkupContent(74, "<p>I dirigint aquest partit tenim:</p>\n\n                ");

            // Each RenderOficial call uses five sequence numbers, so the bases 75, 81 and 87 leave
            // 80, 86 and 92 free for the separators between them.
            RenderOficial(
                builder,
                75,
                "Com a primer àrbitre,",
                partit.ArbitrePrincipalTractament,
                partit.ArbitrePrincipalNom);

            builder.AddMarkupContent(80, "\n\n                ");

            RenderOficial(
                builder,
                81,
                "Com a segon àrbitre,",
                partit.ArbitreSecundariTractament,
                partit.ArbitreSecundariNom);

            builder.AddMarkupContent(86, "\n\n                ");

            RenderOficial(
                builder,
                87,
                "Com a anotador/a,",
                partit.AnotadorTractament,
                partit.AnotadorNom);

            builder.AddMarkupContent(92, "\n\n                ");
            builder.AddMarkupContent(93, "<p class=\"final\">Bon partit a tothom.</p>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses twelve sequence numbers, seq through seq+11, so each caller's base must leave that many
    /// free. A missing shirt number shows as "-", and both people are formatted by Persona.
    /// </summary>
    private static void RenderEquip(
        RenderTreeBuilder builder,
        int seq,
        string? equip,
        string? dorsalCapita,
        string? tractamentCapita,
        string? nomCapita,
        string? tractamentEntrenador,
        string? nomEntrenador)
    {
        builder.OpenElement(seq, "p");
        builder.AddMarkupContent(seq + 1, "\n                    Per part del ");
        builder.OpenElement(seq + 2, "b");
        // The team name is encoded as text content, while the surrounding sentence fragments are
        // raw markup literals.
        builder.AddContent(seq + 3, equip);
        builder.CloseElement();
        builder.AddMarkupContent(seq + 4, ", la seva persona\n                    capitana amb el número\n                    ");
        builder.OpenElement(seq + 5, "b");
        builder.AddContent(seq + 6, Text(dorsalCapita, "-"));
        builder.CloseElement();
        builder.AddMarkupContent(seq + 7, ",\n                    ");
        builder.AddContent(seq + 8, Persona(tractamentCapita, nomCapita));
        builder.AddMarkupContent(seq + 9, ",\n                    i el seu entrenador o entrenadora,\n                    ");
        builder.AddContent(seq + 10, Persona(tractamentEntrenador, nomEntrenador));
        builder.AddMarkupContent(seq + 11, ".\n                ");
        builder.CloseElement();
    }

    private static void RenderOficial(
        RenderTreeBuilder builder,
        int seq,
        string rol,
        string? tractament,
        string? nom)
    {
        builder.OpenElement(seq, "p");
        // rol is concatenated into raw markup without encoding; the callers here pass only fixed
        // literals.
        builder.AddMarkupContent(seq + 1, "\n                    " + rol + "\n                    ");
        builder.OpenElement(seq + 2, "b");
        // Officials go through Persona too, so a missing name reads "PENDENT".
        builder.AddContent(seq + 3, Persona(tractament, nom));
        builder.CloseElement();
        builder.AddMarkupContent(seq + 4, ".\n                ");
        builder.CloseElement();
    }

    /// <summary>
    /// Detaching both handlers keeps the longer-lived session services from calling into a
    /// component that has been removed.
    /// </summary>
    public void Dispose()
    {
        SessioClient.OnCanvi -= QuanCanviaSessio;
        SessioService.OnCanvi -= QuanCanviaSessio;
    }

    /// <summary>
    /// Emitted as a plain style element, so rules such as body, header and h1 are not scoped to
    /// this component and apply to the whole page while it is rendered.
    /// </summary>
    private const string Estils = """
<style>
    body {
        margin: 0;
        background: #020617;
        color: #f8fafc;
        font-family: system-ui,-apple-system,"Segoe UI",sans-serif;
    }

    .route-denied-wrapper {
        min-height: 100vh;
        display: grid;
        place-items: center;
        padding: 24px;
        box-sizing: border-box;
        background: radial-gradient(circle at top left,rgba(249,22,111,.20),transparent 34%), radial-gradient(circle at top right,rgba(21,87,232,.20),transparent 38%), linear-gradient(135deg,#07111f,#030712);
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

    .route-denied-card > a {
        display: block;
        width: 100%;
        box-sizing: border-box;
        border-radius: 15px;
        padding: 14px;
        color: white;
        text-decoration: none;
        font-weight: 950;
        background: linear-gradient(135deg,#f9166f,#7c2dff 48%,#1557e8);
    }

    .read-wrapper {
        max-width: 1100px;
        margin: auto;
        padding: 28px;
    }

    header {
        display: flex;
        justify-content: space-between;
        align-items: center;
        gap: 20px;
        margin-bottom: 24px;
    }

        header small {
            color: #38bdf8;
            font-weight: 900;
            letter-spacing: .15em;
        }

    h1 {
        font-size: clamp(1.6rem,4vw,3rem);
        margin: 4px 0;
    }

    header a {
        color: white;
        text-decoration: none;
        border: 1px solid rgba(255,255,255,.2);
        border-radius: 14px;
        padding: 12px 16px;
        font-weight: 900;
    }

    .step {
        min-height: 78vh;
        display: flex;
        flex-direction: column;
        justify-content: center;
        border: 1px solid rgba(255,255,255,.14);
        border-radius: 26px;
        padding: clamp(22px,5vw,60px);
        margin-bottom: 28px;
        background: linear-gradient(180deg,rgba(16,29,49,.98),rgba(7,17,31,.98));
    }

        .step p {
            font-size: clamp(1.45rem,3vw,2.6rem);
            line-height: 1.45;
            margin: .5em 0;
        }

    .badge {
        align-self: flex-start;
        border-radius: 999px;
        padding: 9px 14px;
        font-weight: 950;
        margin-bottom: 18px;
    }

    .pink {
        background: rgba(249,22,111,.18);
        color: #fecdd3;
    }

    .blue {
        background: rgba(21,87,232,.2);
        color: #bae6fd;
    }

    .final {
        text-align: center;
        font-weight: 900;
        color: #f5d0fe;
    }

    .error {
        padding: 30px;
    }

    @media (max-width:650px) {
        .read-wrapper {
            padding: 14px;
        }

        header {
            align-items: flex-start;
            flex-direction: column;
        }

        .step {
            min-height: 85vh;
        }
    }
</style>
""";
}
