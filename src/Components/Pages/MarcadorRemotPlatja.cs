/*
 * Serves a touch-friendly remote scoreboard page for a beach match. Every value shown and every
 * action taken goes through the injected PartitPlatjaStateService: buttons call its methods, and
 * its flags decide which controls are enabled. The render tree is built by hand and shows a
 * waiting card until the service reports a loaded match, then the full match view. The component
 * subscribes to the service's OnStateChanged event in OnInitialized and removes that handler in
 * Dispose, so changes raised by the service, whoever triggers them, re-render this screen.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    /// <summary>
    /// Routable page with no route parameters; everything it displays comes from the injected
    /// service rather than from the URL.
    /// </summary>
    [Route("/directe/platja-remot")]
    public class MarcadorRemotPlatja : ComponentBase, IDisposable
    {
        /// <summary>
        /// Static header markup written with AddMarkupContent, so it is inserted as raw HTML rather
        /// than encoded text; the connection badge is fixed text and nothing in this component
        /// toggles it.
        /// </summary>
        private const string Capcalera =
            "<header class=\"remote-header\"><div><span class=\"remote-kicker\">DORREVEL · CONTROL REMOT</span>" +
            "<h1>Marcador de Platja</h1></div>" +
            "<div class=\"connection-state\"><span></span> CONNECTAT AL PC PRINCIPAL </div></header>";

        /// <summary>
        /// Raw markup shown in place of the match view while the service reports no loaded match;
        /// it has no controls, so the page only changes when a state-change event triggers a
        /// re-render.
        /// </summary>
        private const string TargetaEspera =
            "<main class=\"waiting-card\"><div>⏳</div>" +
            "<h2>Esperant un partit de Platja</h2>" +
            "<p>Carrega el partit al PC principal. Aquesta pantalla s'actualitzarà automàticament.</p></main>";

        /// <summary>
        /// Stylesheet emitted inside a style element on every render; its class names
        /// (beach-remote, team-card local/visitor, serving, minus, plus, timeout-button,
        /// undo-button) must stay in step with the class strings set in BuildRenderTree. In this
        /// raw string literal, the closing quotes' indentation decides how much leading whitespace
        /// is trimmed from each line. The two media queries tighten spacing on narrow screens and
        /// on short landscape screens.
        /// </summary>
        private const string Estils = """
            :root {
                --remote-bg: #06101d;
                --remote-panel: #0f2033;
                --remote-line: rgba(255, 255, 255, .14);
                --remote-text: #f8fafc;
                --remote-muted: #9fb0c7;
                --remote-sand: #f59e0b;
                --remote-blue: #0ea5e9;
            }

            body {
                margin: 0;
                overscroll-behavior: none;
                background:
                    radial-gradient(circle at 90% 0, rgba(245, 158, 11, .20), transparent 34%),
                    radial-gradient(circle at 0 0, rgba(14, 165, 233, .16), transparent 34%),
                    var(--remote-bg);
                color: var(--remote-text);
                font-family: system-ui, -apple-system, "Segoe UI", sans-serif;
                touch-action: manipulation;
            }

            button {
                -webkit-tap-highlight-color: transparent;
            }

            .beach-remote {
                min-height: 100dvh;
                box-sizing: border-box;
                padding: clamp(12px, 2.5vw, 28px);
            }

            .remote-header {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 16px;
                margin-bottom: 12px;
            }

            .remote-kicker {
                color: #fbbf24;
                font-size: clamp(.62rem, 1.4vw, .78rem);
                font-weight: 950;
                letter-spacing: .14em;
            }

            .remote-header h1 {
                margin: 3px 0 0;
                font-size: clamp(1.45rem, 4vw, 2.65rem);
                line-height: 1;
            }

            .connection-state {
                display: flex;
                align-items: center;
                gap: 8px;
                padding: 9px 12px;
                border: 1px solid rgba(34, 197, 94, .32);
                border-radius: 999px;
                background: rgba(34, 197, 94, .08);
                color: #bbf7d0;
                font-size: clamp(.58rem, 1.2vw, .72rem);
                font-weight: 900;
                letter-spacing: .05em;
            }

            .connection-state span {
                width: 9px;
                height: 9px;
                border-radius: 50%;
                background: #22c55e;
                box-shadow: 0 0 12px rgba(34, 197, 94, .8);
            }

            .match-strip {
                display: grid;
                grid-template-columns: repeat(4, 1fr);
                gap: 8px;
                margin-bottom: 10px;
            }

            .match-strip > div {
                padding: 8px 12px;
                border: 1px solid var(--remote-line);
                border-radius: 12px;
                background: rgba(255, 255, 255, .045);
            }

            .match-strip span {
                display: block;
                color: var(--remote-muted);
                font-size: .62rem;
                font-weight: 900;
                letter-spacing: .08em;
            }

            .match-strip strong {
                display: block;
                margin-top: 1px;
                font-size: clamp(.9rem, 2vw, 1.12rem);
            }

            .status-message {
                margin-bottom: 10px;
                padding: 9px 12px;
                border-radius: 11px;
                text-align: center;
                font-size: .83rem;
                font-weight: 800;
            }

            .status-message.pending {
                border: 1px solid rgba(251, 191, 36, .35);
                background: rgba(146, 64, 14, .20);
                color: #fde68a;
            }

            .status-message.finished {
                border: 1px solid rgba(14, 165, 233, .35);
                background: rgba(3, 105, 161, .18);
                color: #bae6fd;
            }

            .teams-grid {
                display: grid;
                grid-template-columns: repeat(2, minmax(0, 1fr));
                gap: clamp(8px, 1.5vw, 16px);
            }

            .team-card {
                min-width: 0;
                padding: clamp(12px, 2.4vw, 24px);
                border: 2px solid var(--remote-line);
                border-radius: clamp(16px, 2.2vw, 24px);
                background: linear-gradient(180deg, rgba(18, 36, 56, .98), rgba(8, 22, 37, .98));
                box-shadow: 0 18px 45px rgba(0, 0, 0, .24);
                text-align: center;
            }

            .team-card.local.serving {
                border-color: rgba(245, 158, 11, .85);
                box-shadow: 0 0 0 3px rgba(245, 158, 11, .10), 0 18px 45px rgba(0, 0, 0, .24);
            }

            .team-card.visitor.serving {
                border-color: rgba(14, 165, 233, .90);
                box-shadow: 0 0 0 3px rgba(14, 165, 233, .10), 0 18px 45px rgba(0, 0, 0, .24);
            }

            .serve-row {
                display: flex;
                align-items: center;
                justify-content: center;
                gap: 7px;
                color: var(--remote-muted);
                font-size: clamp(.62rem, 1.3vw, .76rem);
                font-weight: 950;
                letter-spacing: .09em;
            }

            .serve-dot {
                width: 9px;
                height: 9px;
                border-radius: 50%;
                background: #475569;
            }

            .serving .serve-row {
                color: white;
            }

            .local.serving .serve-dot {
                background: var(--remote-sand);
                box-shadow: 0 0 13px rgba(245, 158, 11, .85);
            }

            .visitor.serving .serve-dot {
                background: var(--remote-blue);
                box-shadow: 0 0 13px rgba(14, 165, 233, .85);
            }

            .team-card h2 {
                min-height: 2.3em;
                display: flex;
                align-items: center;
                justify-content: center;
                margin: 6px 0 0;
                overflow-wrap: anywhere;
                font-size: clamp(1rem, 3vw, 2rem);
                line-height: 1.12;
            }

            .score {
                margin: clamp(0px, .7vw, 8px) 0;
                font-size: clamp(4.5rem, 14vw, 9.5rem);
                font-weight: 1000;
                letter-spacing: -.07em;
                line-height: .92;
            }

            .score-actions {
                display: grid;
                grid-template-columns: repeat(2, 1fr);
                gap: clamp(7px, 1.2vw, 12px);
            }

            .score-actions button,
            .timeout-button,
            .undo-button {
                border: 0;
                color: white;
                font: inherit;
                font-weight: 1000;
                cursor: pointer;
                transition: transform .08s ease, filter .08s ease;
            }

            .score-actions button:active,
            .timeout-button:active,
            .undo-button:active {
                transform: scale(.97);
            }

            .score-actions button:disabled,
            .timeout-button:disabled,
            .undo-button:disabled {
                opacity: .34;
                cursor: not-allowed;
            }

            .score-actions button {
                min-height: clamp(58px, 10vh, 86px);
                border-radius: 15px;
                font-size: clamp(2.2rem, 6vw, 4.2rem);
                line-height: 1;
            }

            .minus {
                background: #334155;
            }

            .local .plus {
                background: linear-gradient(135deg, #f59e0b, #ea580c);
            }

            .visitor .plus {
                background: linear-gradient(135deg, #0ea5e9, #2563eb);
            }

            .timeout-button {
                width: 100%;
                min-height: 48px;
                margin-top: 9px;
                padding: 10px;
                border-radius: 13px;
                background: #7c3aed;
                font-size: clamp(.72rem, 1.6vw, .9rem);
                letter-spacing: .03em;
            }

            .undo-button {
                width: 100%;
                min-height: 56px;
                margin-top: 10px;
                border-radius: 15px;
                background: linear-gradient(135deg, #be123c, #e11d48);
                font-size: clamp(.82rem, 1.8vw, 1.05rem);
                letter-spacing: .04em;
            }

            .waiting-card {
                max-width: 700px;
                margin: 12vh auto 0;
                padding: clamp(28px, 6vw, 55px);
                border: 1px solid var(--remote-line);
                border-radius: 25px;
                background: var(--remote-panel);
                text-align: center;
            }

            .waiting-card > div {
                font-size: 4rem;
            }

            .waiting-card h2 {
                margin: 10px 0 8px;
            }

            .waiting-card p {
                margin: 0;
                color: var(--remote-muted);
            }

            @media (max-width: 620px) {
                .beach-remote {
                    padding: 9px;
                }

                .remote-header {
                    align-items: flex-start;
                }

                .connection-state {
                    max-width: 145px;
                    border-radius: 13px;
                    line-height: 1.2;
                }

                .match-strip {
                    grid-template-columns: repeat(2, 1fr);
                }

                .team-card {
                    padding: 10px 7px;
                }

                .team-card h2 {
                    min-height: 2.55em;
                }

                .score-actions button {
                    min-height: 58px;
                }
            }

            @media (orientation: landscape) and (max-height: 620px) {
                .beach-remote {
                    padding: 8px 12px;
                }

                .remote-header {
                    margin-bottom: 7px;
                }

                .remote-header h1 {
                    font-size: 1.45rem;
                }

                .match-strip {
                    margin-bottom: 7px;
                }

                .team-card {
                    padding-top: 9px;
                    padding-bottom: 9px;
                }

                .score {
                    font-size: min(16vh, 7rem);
                }

                .score-actions button {
                    min-height: 54px;
                }

                .timeout-button {
                    min-height: 42px;
                    margin-top: 7px;
                }

                .undo-button {
                    min-height: 46px;
                    margin-top: 7px;
                }
            }
            """;

        /// <summary>
        /// Filled in by the framework before OnInitialized runs; the default! initializer only
        /// silences the nullable warning, so the service must be registered or the component cannot
        /// be created.
        /// </summary>
        [Inject]
        private PartitPlatjaStateService EstatPlatja { get; set; } = default!;

        /// <summary>
        /// A team may call a timeout only while the service allows actions and its count is still
        /// below the per-team, per-set limit; for example, with a limit of 1 and one timeout
        /// already taken, 1 &lt; 1 is false and the button is disabled.
        /// </summary>
        private bool PotDemanarTempsMortLocal =>
            EstatPlatja.PotFerAccions &&
            EstatPlatja.TempsMortsLocal < EstatPlatja.TempsMortsMaximsPerEquipISet;

        private bool PotDemanarTempsMortVisitant =>
            EstatPlatja.PotFerAccions &&
            EstatPlatja.TempsMortsVisitant < EstatPlatja.TempsMortsMaximsPerEquipISet;

        /// <summary>
        /// PartitAcabat is tested first, so a finished match reads FINALITZAT even if PartitIniciat
        /// is still true; only a match neither finished nor started reads PREPARAT.
        /// </summary>
        private string TextEstatPartit =>
            EstatPlatja.PartitAcabat
                ? "FINALITZAT"
                : EstatPlatja.PartitIniciat
                    ? "EN JOC"
                    : "PREPARAT";

        /// <summary>
        /// Each builder call carries a fixed literal sequence number tied to its place in the code;
        /// the diff uses these to match frames between renders, so they must not be computed at run
        /// time. The gaps between blocks (3, 10, 30, 40, 90, 130, 140) leave room for new calls.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer container for the whole page; it stays open across both branches and is closed
            // just before the style block.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "beach-remote");
            builder.AddMarkupContent(2, Capcalera);

            // Until a match is loaded, only the header and the waiting card are rendered; none of
            // the service's score or team properties are read.
            if (!EstatPlatja.PartitCarregat)
            {
                builder.AddMarkupContent(3, TargetaEspera);
            }
            else
            {
                // Strip of four info cells (format, current set, sets won, match state) laid out
                // by the match-strip grid; two columns on narrow screens.
                builder.OpenElement(10, "section");
                builder.AddAttribute(11, "class", "match-strip");

                builder.OpenElement(12, "div");
                builder.AddMarkupContent(13, "<span>FORMAT</span>");
                builder.OpenElement(14, "strong");
                // AddContent encodes text, so names and values from the service cannot inject
                // markup, unlike the AddMarkupContent labels beside them.
                builder.AddContent(15, EstatPlatja.NomFormat);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddMarkupContent(17, "<span>SET</span>");
                builder.OpenElement(18, "strong");
                builder.AddContent(19, EstatPlatja.NumeroSetActual);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(20, "div");
                builder.AddMarkupContent(21, "<span>SETS</span>");
                builder.OpenElement(22, "strong");
                // Sets won are shown local first, joined by an en dash, e.g. 1 and 0 render as "1
                // – 0".
                builder.AddContent(23, $"{EstatPlatja.SetsLocal} – {EstatPlatja.SetsVisitant}");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(24, "div");
                builder.AddMarkupContent(25, "<span>ESTAT</span>");
                builder.OpenElement(26, "strong");
                builder.AddContent(27, TextEstatPartit);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                // When actions are blocked, a banner explains why: a finished match gets the
                // finished class and read-only text, and any other blocked state is shown as
                // pending with the hint to start the match on the main PC.
                if (!EstatPlatja.PotFerAccions)
                {
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "status-message " + (EstatPlatja.PartitAcabat ? "finished" : "pending"));
                    builder.AddContent(32,
                        EstatPlatja.PartitAcabat
                            ? "Partit finalitzat. El marcador remot queda en mode consulta."
                            : "Partit carregat. Inicia'l des del PC principal per activar els controls.");
                    builder.CloseElement();
                }

                builder.OpenElement(40, "main");
                builder.AddAttribute(41, "class", "teams-grid");

                builder.OpenElement(50, "section");
                // The serving class is added only to the serving team's card; when absent, the
                // class string just ends in a space, which the browser ignores.
                builder.AddAttribute(51, "class", "team-card local " + (EstatPlatja.ServeiLocal ? "serving" : ""));

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "serve-row");
                builder.AddMarkupContent(54, "<span class=\"serve-dot\"></span>");
                // The same ServeiLocal flag drives both the card's highlight and this label, so
                // the two always agree.
                builder.AddContent(55, EstatPlatja.ServeiLocal ? "SERVEI" : "RECEPCIÓ");
                builder.CloseElement();

                builder.OpenElement(56, "h2");
                builder.AddContent(57, EstatPlatja.EquipLocal);
                builder.CloseElement();

                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "score");
                builder.AddContent(60, EstatPlatja.PuntsLocal);
                builder.CloseElement();

                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "score-actions");

                builder.OpenElement(63, "button");
                builder.AddAttribute(64, "type", "button");
                builder.AddAttribute(65, "class", "minus");
                builder.AddAttribute(66, "aria-label", "Restar un punt al local");
                // Blazor omits a boolean attribute when its value is false; here minus is disabled
                // while actions are blocked or the score is 0 or less, so the page never offers to
                // take a point below zero.
                builder.AddAttribute(67, "disabled", !EstatPlatja.PotFerAccions || EstatPlatja.PuntsLocal <= 0);
                // Creating the callback with this as receiver makes the framework re-render this
                // component after the service method runs, in addition to any re-render triggered
                // by the state-change event.
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EstatPlatja.RestarPuntLocal));
                builder.AddContent(69, "−");
                builder.CloseElement();

                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "type", "button");
                builder.AddAttribute(72, "class", "plus");
                builder.AddAttribute(73, "aria-label", "Sumar un punt al local");
                // Plus is gated only by PotFerAccions; there is no upper score limit on the
                // button, so any cap is left to the service.
                builder.AddAttribute(74, "disabled", !EstatPlatja.PotFerAccions);
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EstatPlatja.SumarPuntLocal));
                builder.AddContent(76, "+");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(77, "button");
                builder.AddAttribute(78, "type", "button");
                builder.AddAttribute(79, "class", "timeout-button");
                // Uses the computed timeout rule, which combines the action flag with the per-set
                // limit.
                builder.AddAttribute(80, "disabled", !PotDemanarTempsMortLocal);
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EstatPlatja.DemanarTempsMortLocal));
                // Shows used versus allowed timeouts, e.g. one of two taken reads "TEMPS MORT · 1
                // / 2".
                builder.AddContent(82, $"TEMPS MORT · {EstatPlatja.TempsMortsLocal} / {EstatPlatja.TempsMortsMaximsPerEquipISet}");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(90, "section");
                // Visitor serving is the negation of ServeiLocal, so exactly one of the two cards
                // carries the serving class at any time.
                builder.AddAttribute(91, "class", "team-card visitor " + (!EstatPlatja.ServeiLocal ? "serving" : ""));

                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "serve-row");
                builder.AddMarkupContent(94, "<span class=\"serve-dot\"></span>");
                builder.AddContent(95, !EstatPlatja.ServeiLocal ? "SERVEI" : "RECEPCIÓ");
                builder.CloseElement();

                builder.OpenElement(96, "h2");
                builder.AddContent(97, EstatPlatja.EquipVisitant);
                builder.CloseElement();

                builder.OpenElement(98, "div");
                builder.AddAttribute(99, "class", "score");
                builder.AddContent(100, EstatPlatja.PuntsVisitant);
                builder.CloseElement();

                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "score-actions");

                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "type", "button");
                builder.AddAttribute(105, "class", "minus");
                builder.AddAttribute(106, "aria-label", "Restar un punt al visitant");
                // Mirrors the local minus button: disabled while actions are blocked or the
                // visitor score is 0 or less.
                builder.AddAttribute(107, "disabled", !EstatPlatja.PotFerAccions || EstatPlatja.PuntsVisitant <= 0);
                builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EstatPlatja.RestarPuntVisitant));
                builder.AddContent(109, "−");
                builder.CloseElement();

                builder.OpenElement(110, "button");
                builder.AddAttribute(111, "type", "button");
                builder.AddAttribute(112, "class", "plus");
                builder.AddAttribute(113, "aria-label", "Sumar un punt al visitant");
                builder.AddAttribute(114, "disabled", !EstatPlatja.PotFerAccions);
                builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EstatPlatja.SumarPuntVisitant));
                builder.AddContent(116, "+");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(117, "button");
                builder.AddAttribute(118, "type", "button");
                builder.AddAttribute(119, "class", "timeout-button");
                // Same rule as the local timeout button, using the visitor's count against the
                // shared per-team, per-set limit.
                builder.AddAttribute(120, "disabled", !PotDemanarTempsMortVisitant);
                builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EstatPlatja.DemanarTempsMortVisitant));
                builder.AddContent(122, $"TEMPS MORT · {EstatPlatja.TempsMortsVisitant} / {EstatPlatja.TempsMortsMaximsPerEquipISet}");
                builder.CloseElement();

                builder.CloseElement();

                builder.CloseElement();

                // Undo sits below both team cards and is enabled by PotDesfer alone, not by
                // PotFerAccions, so whether undo is available in a finished or not-started match
                // depends entirely on the service.
                builder.OpenElement(130, "button");
                builder.AddAttribute(131, "type", "button");
                builder.AddAttribute(132, "class", "undo-button");
                builder.AddAttribute(133, "disabled", !EstatPlatja.PotDesfer);
                builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EstatPlatja.Desfer));
                builder.AddContent(135, "↶ DESFER L'ÚLTIMA ACCIÓ");
                builder.CloseElement();
            }

            // Closes the beach-remote container opened at the top, in both branches.
            builder.CloseElement();

            // The style block is written after the container on every render, in both the waiting
            // and match views, so the page is styled before a match loads as well.
            builder.AddMarkupContent(140, "<style>\n" + Estils + "\n</style>");
        }

        /// <summary>
        /// Registers the handler that keeps this screen in step with the service; it must be paired
        /// with the removal in Dispose.
        /// </summary>
        protected override void OnInitialized()
        {
            EstatPlatja.OnStateChanged += GestionarCanviEstat;
        }

        private void GestionarCanviEstat()
        {
            // The event may be raised outside this component's renderer context, and calling
            // StateHasChanged there directly would throw, so InvokeAsync dispatches it onto the
            // component's dispatcher; the returned task is not awaited, so the handler returns at
            // once.
            InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Removing the handler stops the service from keeping a reference to this component
            // and asking a disposed component to re-render after the page is left.
            EstatPlatja.OnStateChanged -= GestionarCanviEstat;
        }
    }
}
