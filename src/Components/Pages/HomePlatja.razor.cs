/*
 * Renders the beach volleyball landing page at /platja by building the Blazor render tree by hand.
 * BuildRenderTree lays out three parts: a header, a format picker and a grid of module cards. Each
 * helper writes inside its own region, so its sequence numbers can restart at zero. The only
 * mutable state is FormatSeleccionat: clicking a format card calls SeleccionarFormat through an
 * EventCallback, then the component rerenders, so the highlighted card, the label, the player
 * count and the 4 × 4 note all follow. The perfil query value goes through the injected
 * PerfilDorreVelService, which decides whether the master-only cards appear, and the value is
 * carried back on the selector link.
 */
using System;
using ZenriNex.Models;
using ZenriNex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace ZenriNex.Components.Pages;

/// <summary>
/// The route is declared by attribute on the class itself, so the router reaches this component at
/// /platja; the perfil value arrives only through the query string, not through the path.
/// </summary>
[Route("/platja")]
public class HomePlatja : ComponentBase
{
    /// <summary>
    /// Filled from the query key "perfil" each time the component receives parameters; when the key
    /// is absent the string stays null, which SufixPerfil treats the same as a blank value.
    /// </summary>
    [SupplyParameterFromQuery(Name = "perfil")]
    [Parameter]
    public string? Perfil { get; set; }

    /// <summary>
    /// Not cached: every read calls the service again with the raw Perfil string, so the profile
    /// used for a render always matches the current query value.
    /// </summary>
    private PerfilDorreVel PerfilActual =>
        PerfilService.ObtenirPerfil(Perfil);

    /// <summary>
    /// Read only in ConstruirModuls, where it decides whether the four extra cards (remote access,
    /// configuration, monitor, diagnostic) are added to the grid.
    /// </summary>
    private bool EsMaster =>
        PerfilService.EsMaster(PerfilActual);

    /// <summary>
    /// Set by dependency injection before the component's parameters and render run; the default!
    /// initializer only silences nullable warnings, so the property must not be read from a
    /// constructor.
    /// </summary>
    [Inject]
    private PerfilDorreVelService PerfilService { get; set; } = default!;

    /// <summary>
    /// Starts at 2 × 2 for each new instance and lives only in this instance; it is not written to
    /// the query string, so a reload or navigation returns to 2 × 2.
    /// </summary>
    private FormatPlatja FormatSeleccionat { get; set; } = FormatPlatja.DosContraDos;

    /// <summary>
    /// Example: QuatreContraQuatre gives 4; any other value, including DosContraDos, gives 2. The
    /// number appears inside the main equips card text.
    /// </summary>
    private int NombreJugadorsSeleccionat =>
        FormatSeleccionat == FormatPlatja.QuatreContraQuatre
            ? 4
            : 2;

    /// <summary>
    /// Uses the same single test as NombreJugadorsSeleccionat, so the label shown in the heading
    /// and the player count always describe the same format.
    /// </summary>
    private string NomFormatSeleccionat =>
        FormatSeleccionat == FormatPlatja.QuatreContraQuatre
            ? "4 × 4"
            : "2 × 2";

    /// <summary>
    /// Called only from the format cards' onclick callbacks; no explicit StateHasChanged is needed
    /// because an EventCallback created with this component as receiver triggers a rerender after
    /// the handler returns.
    /// </summary>
    private void SeleccionarFormat(FormatPlatja format)
    {
        FormatSeleccionat = format;
    }

    /// <summary>
    /// Null, empty or whitespace-only profiles give an empty suffix; otherwise the value is trimmed
    /// and percent-escaped. Example: " admin " becomes "?perfil=admin", and "a b" becomes
    /// "?perfil=a%20b". The null-forgiving operator only satisfies nullable analysis, since the
    /// check has already excluded null.
    /// </summary>
    private string SufixPerfil =>
        !string.IsNullOrWhiteSpace(Perfil)
            ? "?perfil=" + Uri.EscapeDataString(Perfil!.Trim())
            : string.Empty;

    /// <summary>
    /// Example: with perfil=x this gives "/?perfil=x"; without a profile it is just "/". Used only
    /// as the href of the header's return link.
    /// </summary>
    private string RutaSelector =>
        "/" + SufixPerfil;

    /// <summary>
    /// Sequence numbers 0 to 10 are fixed constants, so the diffing algorithm can match frames
    /// between renders. The regions at 2, 4 and 6 give each helper its own numbering space, which
    /// is why each helper may start again at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "platja-wrapper");

        // Everything ConstruirCapcalera adds is scoped to this region; adding frames here without
        // a region would collide with sequence numbers 3 onwards of this method.
        builder.OpenRegion(2);
        ConstruirCapcalera(builder);
        builder.CloseRegion();

        builder.AddMarkupContent(3, "\n\n    ");

        builder.OpenRegion(4);
        ConstruirSeleccioFormat(builder);
        builder.CloseRegion();

        builder.AddMarkupContent(5, "\n\n    ");

        builder.OpenRegion(6);
        ConstruirModuls(builder);
        builder.CloseRegion();

        builder.AddMarkupContent(7, "\n\n    ");
        // The architecture note is raw markup placed as the last child of the wrapper div, after
        // the module grid.
        builder.AddMarkupContent(8, NotaArquitectura);
        // Closes the wrapper div; the style block added next becomes a sibling of the wrapper
        // rather than a child of it.
        builder.CloseElement();

        builder.AddMarkupContent(9, "\n\n");
        // The style element is emitted on every render, so its global :root and body rules take
        // effect only while this component's output is in the page.
        builder.AddMarkupContent(10, EstilsPlatja);
    }

    /// <summary>
    /// Static title markup followed by one dynamic link; because its href is RutaSelector, going
    /// back to the discipline selector keeps the current profile in the query string.
    /// </summary>
    private void ConstruirCapcalera(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "platja-header");
        builder.AddMarkupContent(2, TitolCapcalera);
        builder.OpenElement(3, "a");
        builder.AddAttribute(4, "class", "btn-tornar");
        builder.AddAttribute(5, "href", RutaSelector);
        builder.AddContent(6, "Canviar disciplina");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the heading with the current format label, then a grid holding one card per format.
    /// Each card call is wrapped in its own region because ConstruirTargetaFormat restarts
    /// numbering at 0. The section is closed only after the optional 4 × 4 note.
    /// </summary>
    private void ConstruirSeleccioFormat(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "format-section");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "format-heading");
        builder.AddMarkupContent(4, TitolFormat);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "format-active");
        // The literal line breaks and spaces in this markup only reproduce template whitespace;
        // they have no effect on layout beyond normal HTML whitespace collapsing.
        builder.AddMarkupContent(7, "\n                Format seleccionat:\n                ");
        builder.OpenElement(8, "strong");
        builder.AddContent(9, NomFormatSeleccionat);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(10, "\n\n        ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "format-grid");

        builder.OpenRegion(13);
        ConstruirTargetaFormat(builder, FormatPlatja.DosContraDos, "2 × 2", "Dues persones per equip", DescripcioDosContraDos);
        builder.CloseRegion();

        builder.AddMarkupContent(14, "\n\n            ");

        builder.OpenRegion(15);
        ConstruirTargetaFormat(builder, FormatPlatja.QuatreContraQuatre, "4 × 4", "Quatre persones per equip", DescripcioQuatreContraQuatre);
        builder.CloseRegion();

        builder.CloseElement();

        // The note uses sequence 16 inside a conditional, so switching formats inserts or removes
        // just this one frame while the rest of the section diffs unchanged.
        if (FormatSeleccionat == FormatPlatja.QuatreContraQuatre)
        {
            builder.AddMarkupContent(16, NotaQuatreContraQuatre);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Produces one clickable card. The icon, title and description are concatenated into raw
    /// markup, so they are rendered as HTML rather than escaped text; callers here pass only
    /// constant strings.
    /// </summary>
    private void ConstruirTargetaFormat(RenderTreeBuilder builder, FormatPlatja format, string icona, string titol, string descripcio)
    {
        // Computed once per card and reused for both the CSS class and the status label, so the
        // two cannot disagree within a render.
        var seleccionat = FormatSeleccionat == format;

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // When not selected the class string is "format-card " with a trailing space, which
        // browsers ignore; when selected it adds "actiu", the class the stylesheet highlights.
        builder.AddAttribute(2, "class", "format-card " + (seleccionat ? "actiu" : ""));
        // The lambda captures this call's format argument, so the 2 × 2 card always selects
        // DosContraDos and the 4 × 4 card always selects QuatreContraQuatre, regardless of the
        // order of rendering.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeleccionarFormat(format)));
        builder.AddMarkupContent(4, "<span class=\"format-icon\">" + icona + "</span>\n                ");
        builder.AddMarkupContent(5, "<strong>" + titol + "</strong>\n                ");
        builder.AddMarkupContent(6, descripcio + "\n                ");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "format-status");
        // The status text flips between the selected and the selectable label on each rerender
        // after a click.
        builder.AddContent(9, seleccionat ? "SELECCIONAT" : "SELECCIONAR");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the module grid. The first card is assembled element by element because its text
    /// includes NombreJugadorsSeleccionat, while the categories, partits and directe cards are
    /// constant markup. The master-only cards are appended last.
    /// </summary>
    private void ConstruirModuls(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "class", "platja-grid");

        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "platja-card principal card-link");
        // Unlike the header link, this href does not include SufixPerfil, so the profile query
        // value is not passed on to the equips page.
        builder.AddAttribute(4, "href", "/platja/equips");
        builder.AddMarkupContent(5, "<div class=\"card-icon\">👥</div>\n            ");
        builder.AddMarkupContent(6, "<div class=\"card-state\">MÒDUL OPERATIU</div>\n            ");
        builder.AddMarkupContent(7, "<h2>Equips de platja</h2>\n            ");
        builder.OpenElement(8, "p");
        builder.AddMarkupContent(9, "\n                Crear equips de ");
        builder.OpenElement(10, "strong");
        // AddContent with an int renders the number as text; with 4 × 4 selected the bold run
        // reads "4 jugadors", otherwise "2 jugadors".
        builder.AddContent(11, NombreJugadorsSeleccionat);
        builder.AddContent(12, " jugadors");
        builder.CloseElement();
        builder.AddMarkupContent(13, ",\n                amb nom esportiu, integrants, categoria, procedència i imatge pròpia.\n            ");
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n            ");
        builder.AddMarkupContent(15, "<span class=\"card-button-active\">ENTRAR A EQUIPS</span>");
        builder.CloseElement();

        builder.AddMarkupContent(16, "\n\n        ");
        builder.AddMarkupContent(17, TargetaCategories);
        builder.AddMarkupContent(18, TargetaPartits);
        builder.AddMarkupContent(19, TargetaDirecte);

        // The four master cards use fixed sequence numbers 20 to 23 inside the conditional, so a
        // change in EsMaster between renders adds or removes exactly these frames.
        if (EsMaster)
        {
            builder.AddMarkupContent(20, TargetaAccesRemot);
            builder.AddMarkupContent(21, TargetaConfiguracio);
            builder.AddMarkupContent(22, TargetaMonitor);
            builder.AddMarkupContent(23, TargetaDiagnostic);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Each constant below is inserted verbatim with AddMarkupContent, so its content must be
    /// well-formed HTML; the embedded newlines and indentation end up as whitespace in the output.
    /// </summary>
    private const string TitolCapcalera =
        "<div><div class=\"app-kicker\">DORREVEL NEXTGEN · VÒLEI PLATJA</div>\n" +
        "            <h1>Mòdul de vòlei platja</h1>\n" +
        "            <p>\n" +
        "                Entorn independent per gestionar equips de 2 o 4 jugadors,\n" +
        "                categories, partits i un Directe específic de platja.\n" +
        "            </p></div>\n\n        ";

    private const string TitolFormat =
        "<div><span class=\"section-kicker\">FORMAT DE JOC</span>\n" +
        "                <h2>Tria el tipus d'equip de platja</h2></div>\n\n            ";

    private const string DescripcioDosContraDos =
        "<p>\n" +
        "                    Format principal de vòlei platja. Dos jugadors o jugadores,\n" +
        "                    sense lliure, sense substitucions i al millor de tres sets.\n" +
        "                </p>";

    private const string DescripcioQuatreContraQuatre =
        "<p>\n" +
        "                    Variant per competicions, tornejos o formats recreatius.\n" +
        "                    Les regles concretes es podran configurar segons l'organització.\n" +
        "                </p>";

    /// <summary>
    /// Rendered only when the 4 × 4 format is selected, directly after the format grid inside the
    /// format section.
    /// </summary>
    private const string NotaQuatreContraQuatre =
        "<div class=\"format-note\">\n" +
        "                El mode 4 × 4 quedarà preparat des del principi, però no fixarem encara\n" +
        "                puntuació, substitucions o rotacions perquè poden variar segons la competició.\n" +
        "            </div>";

    private const string TargetaCategories =
        "<a class=\"platja-card card-link\" href=\"/platja/categories\"><div class=\"card-icon\">🏷\uFE0F</div>\n" +
        "            <div class=\"card-state\">MÒDUL OPERATIU</div>\n" +
        "            <h2>Categories</h2>\n" +
        "            <p>\n" +
        "                Categories específiques de platja: sènior, sub-21, sub-19,\n" +
        "                sub-17, masculí, femení, mixt i format 2 × 2 o 4 × 4.\n" +
        "            </p>\n" +
        "            <span class=\"card-button-active\">ENTRAR A CATEGORIES</span></a>\n\n        ";

    private const string TargetaPartits =
        "<a class=\"platja-card card-link\" href=\"/platja/partits\"><div class=\"card-icon\">🏖\uFE0F</div>\n" +
        "            <div class=\"card-state\">MÒDUL OPERATIU</div>\n" +
        "            <h2>Partits de platja</h2>\n" +
        "            <p>\n" +
        "                Crear partits vinculats al format seleccionat i aplicar el\n" +
        "                reglament corresponent de manera automàtica o configurable.\n" +
        "            </p>\n" +
        "            <span class=\"card-button-active\">ENTRAR A PARTITS</span></a>\n\n        ";

    private const string TargetaDirecte =
        "<a class=\"platja-card card-link\" href=\"/platja/directe\"><div class=\"card-icon\">📺</div>\n" +
        "            <div class=\"card-state\">MÒDUL OPERATIU</div>\n" +
        "            <h2>Directe platja</h2>\n" +
        "            <p>\n" +
        "                Marcador, jugadors en pista, servei, temps morts, canvi de camp,\n" +
        "                OBS i Companion adaptats al 2 × 2 o al 4 × 4.\n" +
        "            </p>\n" +
        "            <span class=\"card-button-active\">ENTRAR AL DIRECTE</span></a>";

    /// <summary>
    /// Shown only to master profiles; it links to the beach remote-access page with no profile
    /// suffix.
    /// </summary>
    private const string TargetaAccesRemot =
        "<a class=\"platja-card card-link\" href=\"/platja/acces-remot\"><div class=\"card-icon\">📱</div>\n" +
        "                <div class=\"card-state\">CONTROL PER XARXA LOCAL</div>\n" +
        "                <h2>Control remot de Platja</h2>\n" +
        "                <p>\n" +
        "                    Generar el QR per controlar des d'un iPad, tauleta o mòbil\n" +
        "                    els punts, els temps morts i DESFER del partit carregat.\n" +
        "                </p>\n" +
        "                <span class=\"card-button-active\">OBRIR EL QR REMOT</span></a>";

    /// <summary>
    /// Points at the shared configuration page and selects its beach section through the
    /// seccio=platja query value.
    /// </summary>
    private const string TargetaConfiguracio =
        "<a class=\"platja-card card-link\" href=\"/configuracio?seccio=platja\"><div class=\"card-icon\">⚙\uFE0F</div>\n" +
        "                <div class=\"card-state\">CONFIGURACIÓ UNIFICADA</div>\n" +
        "                <h2>Configuració de Platja</h2>\n" +
        "                <p>\n" +
        "                    Consultar el reglament actiu, les carpetes pròpies de Platja\n" +
        "                    i configurar les accions de Companion d’aquesta disciplina.\n" +
        "                </p>\n" +
        "                <span class=\"card-button-active\">OBRIR CONFIGURACIÓ</span></a>";

    /// <summary>
    /// The inline onclick opens the link in a named popup window. When window.open returns a
    /// window, it focuses it and returns false to cancel normal navigation. When the popup is
    /// blocked it returns nothing, and the link falls back to opening href in the same named
    /// target. Reusing the target name makes repeated clicks reuse one window.
    /// </summary>
    private const string TargetaMonitor =
        "<a class=\"platja-card card-link\" href=\"/monitor-esdeveniments\" target=\"DorreVelMonitorEsdeveniments\" onclick=\"var finestraMonitor = window.open(this.href, this.target, 'popup=yes,width=1500,height=900,resizable=yes,scrollbars=yes'); if (finestraMonitor) { finestraMonitor.focus(); return false; }\"><div class=\"card-icon\">📡</div>\n" +
        "                <div class=\"card-state\">SUPERVISIÓ EN DIRECTE</div>\n" +
        "                <h2>Monitor d'esdeveniments</h2>\n" +
        "                <p>\n" +
        "                    Consultar els TXT d'OBS de Platja i l'historial d'accions\n" +
        "                    enviades pel CORE a Companion.\n" +
        "                </p>\n" +
        "                <span class=\"card-button-active\">OBRIR EL MONITOR</span></a>";

    /// <summary>
    /// Same popup pattern as the monitor card, with its own window name so the monitor and the
    /// diagnostic can be open in separate windows at the same time.
    /// </summary>
    private const string TargetaDiagnostic =
        "<a class=\"platja-card card-link\" href=\"/diagnostic\" target=\"DorreVelDiagnostico\" onclick=\"var finestraDiagnostic = window.open(this.href, this.target, 'popup=yes,width=1500,height=900,resizable=yes,scrollbars=yes'); if (finestraDiagnostic) { finestraDiagnostic.focus(); return false; }\"><div class=\"card-icon\">🩺</div>\n" +
        "                <div class=\"card-state\">COMPROVACIÓ TÈCNICA</div>\n" +
        "                <h2>Diagnòstic del sistema</h2>\n" +
        "                <p>\n" +
        "                    Comprovar OBS, Companion, XR18, xarxa, router,\n" +
        "                    carpetes i accessos remots abans del directe.\n" +
        "                </p>\n" +
        "                <span class=\"card-button-active\">OBRIR EL DIAGNÒSTIC</span></a>";

    /// <summary>
    /// Appended by BuildRenderTree as the last child of the wrapper, below the module grid.
    /// </summary>
    private const string NotaArquitectura =
        "<section class=\"architecture-note\"><strong>Arquitectura preparada per créixer</strong>\n" +
        "        <p>\n" +
        "            El format 2 × 2 tindrà reglament propi. El 4 × 4 compartirà el mateix\n" +
        "            mòdul, però podrà tenir regles configurables sense afectar el vòlei pista.\n" +
        "        </p></section>";

    /// <summary>
    /// A raw string literal: quotes inside need no escaping, and the closing delimiter's
    /// indentation is stripped from every line. The :root custom properties are consumed through
    /// var(--text), var(--muted), var(--line) and var(--sand). Below 800px wide, the media query
    /// turns both two-column grids into one column and stacks the header and format heading
    /// vertically.
    /// </summary>
    private const string EstilsPlatja = """
        <style>
            :root {
                --text: #f8fafc;
                --muted: #a7b7c9;
                --line: rgba(255,255,255,.13);
                --sand: linear-gradient(135deg,#f59e0b,#f97316 52%,#0ea5e9);
            }

            body {
                margin: 0;
                background: radial-gradient(circle at 85% 5%,rgba(245,158,11,.24),transparent 36%), radial-gradient(circle at 10% 5%,rgba(14,165,233,.20),transparent 36%), linear-gradient(135deg,#0b1724,#07111f);
                color: var(--text);
                font-family: system-ui,-apple-system,"Segoe UI",sans-serif;
            }

            .platja-wrapper {
                min-height: 100vh;
                box-sizing: border-box;
                padding: clamp(24px,4vw,52px);
            }

            .platja-header {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 24px;
                margin-bottom: 30px;
            }

            .app-kicker,
            .section-kicker {
                color: #fbbf24;
                font-size: .82rem;
                font-weight: 950;
                letter-spacing: .17em;
            }

            .platja-header h1 {
                margin: 7px 0;
                font-size: clamp(2.4rem,5vw,4.8rem);
                line-height: 1;
            }

            .platja-header p {
                max-width: 790px;
                margin: 0;
                color: var(--muted);
                font-size: 1.08rem;
                line-height: 1.5;
            }

            .btn-tornar {
                flex-shrink: 0;
                padding: 13px 17px;
                border-radius: 15px;
                border: 1px solid rgba(255,255,255,.16);
                background: rgba(255,255,255,.07);
                color: white;
                text-decoration: none;
                font-weight: 900;
            }

            .format-section {
                margin-bottom: 20px;
                padding: 24px;
                border: 1px solid rgba(245,158,11,.30);
                border-radius: 25px;
                background: linear-gradient(135deg,rgba(245,158,11,.08),rgba(14,165,233,.07)), rgba(8,18,31,.82);
            }

            .format-heading {
                display: flex;
                align-items: flex-end;
                justify-content: space-between;
                gap: 18px;
                margin-bottom: 17px;
            }

                .format-heading h2 {
                    margin: 5px 0 0;
                    font-size: clamp(1.55rem,3vw,2.5rem);
                }

            .format-active {
                color: var(--muted);
                font-size: .92rem;
            }

                .format-active strong {
                    color: #fde68a;
                }

            .format-grid {
                display: grid;
                grid-template-columns: repeat(2,minmax(0,1fr));
                gap: 15px;
            }

            .format-card {
                min-height: 205px;
                display: flex;
                flex-direction: column;
                align-items: flex-start;
                padding: 21px;
                border: 1px solid rgba(255,255,255,.13);
                border-radius: 19px;
                background: rgba(255,255,255,.045);
                color: white;
                text-align: left;
                cursor: pointer;
                transition: transform .16s ease,border-color .16s ease,background .16s ease;
            }

                .format-card:hover {
                    transform: translateY(-3px);
                    border-color: rgba(245,158,11,.55);
                }

                .format-card.actiu {
                    border-color: rgba(245,158,11,.82);
                    background: linear-gradient(135deg,rgba(245,158,11,.18),rgba(14,165,233,.12));
                    box-shadow: 0 14px 38px rgba(245,158,11,.13);
                }

            .format-icon {
                font-size: 2.35rem;
                font-weight: 1000;
                color: #fcd34d;
            }

            .format-card strong {
                margin-top: 8px;
                font-size: 1.2rem;
            }

            .format-card p {
                margin: 8px 0 16px;
                color: var(--muted);
                line-height: 1.45;
            }

            .format-status {
                margin-top: auto;
                padding: 7px 10px;
                border-radius: 999px;
                background: rgba(255,255,255,.08);
                color: #dbeafe;
                font-size: .73rem;
                font-weight: 950;
                letter-spacing: .08em;
            }

            .format-card.actiu .format-status {
                background: var(--sand);
                color: white;
            }

            .format-note {
                margin-top: 14px;
                padding: 12px 14px;
                border-radius: 13px;
                border: 1px solid rgba(14,165,233,.30);
                background: rgba(14,165,233,.08);
                color: #cdeeff;
                font-size: .93rem;
                line-height: 1.4;
            }

            .platja-grid {
                display: grid;
                grid-template-columns: repeat(2,minmax(0,1fr));
                gap: 18px;
            }

            .platja-card,
            .architecture-note {
                border: 1px solid var(--line);
                border-radius: 24px;
                background: linear-gradient(180deg,rgba(20,33,49,.96),rgba(10,21,35,.98));
                box-shadow: 0 24px 70px rgba(0,0,0,.24);
            }

            .platja-card {
                min-height: 260px;
                padding: 25px;
                display: flex;
                flex-direction: column;
            }

                .platja-card.principal {
                    border-color: rgba(245,158,11,.58);
                    background: radial-gradient(circle at top right,rgba(245,158,11,.19),transparent 38%), linear-gradient(180deg,rgba(25,36,49,.98),rgba(11,23,37,.98));
                }

            .card-icon {
                font-size: 2.6rem;
            }

            .card-state {
                margin-top: 14px;
                color: #fcd34d;
                font-size: .72rem;
                font-weight: 950;
                letter-spacing: .13em;
            }

            .platja-card h2 {
                margin: 7px 0 9px;
                font-size: 1.65rem;
            }

            .platja-card p {
                margin: 0;
                color: var(--muted);
                line-height: 1.5;
            }

            .platja-card button {
                margin-top: auto;
                padding: 13px;
                border: 0;
                border-radius: 14px;
                background: rgba(255,255,255,.08);
                color: #94a3b8;
                font-weight: 950;
            }

            .card-link {
                color: var(--text);
                text-decoration: none;
                transition: transform .16s ease, filter .16s ease;
            }

                .card-link:hover {
                    transform: translateY(-3px);
                    filter: brightness(1.06);
                }

            .card-button-active {
                margin-top: auto;
                padding: 13px;
                border-radius: 14px;
                background: var(--sand);
                color: white;
                text-align: center;
                font-weight: 950;
            }

            .architecture-note {
                margin-top: 20px;
                padding: 19px 22px;
                border-color: rgba(14,165,233,.34);
            }

                .architecture-note strong {
                    color: #7dd3fc;
                }

                .architecture-note p {
                    margin: 5px 0 0;
                    color: var(--muted);
                }

            @media (max-width:800px) {
                .platja-header,
                .format-heading {
                    align-items: flex-start;
                    flex-direction: column;
                }

                .format-grid,
                .platja-grid {
                    grid-template-columns: 1fr;
                }
            }
        </style>
        """;
}
