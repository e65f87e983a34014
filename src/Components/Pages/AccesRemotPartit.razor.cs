/*
 * Renders a page that, once a match is loaded, builds three network addresses for the live view's
 * profiles (total, marcador, canvis) and shows each one as a PNG QR code, its text and a link.
 * PrepararCodisQR finds the host through a fallback chain: the configured IP, then a detected IPv4
 * interface address, then the host the browser used. It fills the shared Url*, Qr*, AdrecaServidor
 * and MissatgeError properties that BuildRenderTree reads. Generation runs at initialization, from
 * the refresh button, and on service state changes, which are marshalled through InvokeAsync.
 * Dispose removes the event handler that OnInitialized added.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QRCoder;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages;

/// <summary>
/// Both routes render the same content. The markup is built by hand in BuildRenderTree, and
/// IDisposable lets the framework call Dispose when the component leaves the page, which is where
/// the state-change subscription is removed.
/// </summary>
[Route("/acces-remot-partit")]
[Route("/acces-operador")]
public class AccesRemotPartit : ComponentBase, IDisposable
{
    [Inject]
    private NavigationManager Navegacio { get; set; } = null!;

    /// <summary>
    /// Read after Recarregar in PrepararCodisQR for the IP and port of the main PC.
    /// </summary>
    [Inject]
    private ConfiguracioCentralService ConfiguracioCentral { get; set; } = null!;

    /// <summary>
    /// Supplies PartitCarregat, which gates both rendering and QR generation, the team names shown
    /// in the info panel, and the OnStateChanged event this page subscribes to.
    /// </summary>
    [Inject]
    private PartitStateService PartitService { get; set; } = null!;

    /// <summary>
    /// Absolute URLs for the three profiles. They stay empty until PrepararCodisQR succeeds and are
    /// emptied again by NetejarCodis; while empty, the code block and link still render but hold no
    /// address.
    /// </summary>
    private string UrlControlTotal { get; set; } = "";
    private string UrlMarcador { get; set; } = "";
    private string UrlCanvis { get; set; } = "";

    /// <summary>
    /// PNG data URIs from GenerarQrDataUri, used directly as the img src; an empty value suppresses
    /// the img element.
    /// </summary>
    private string QrControlTotal { get; set; } = "";
    private string QrMarcador { get; set; } = "";
    private string QrCanvis { get; set; } = "";

    private string AdrecaServidor { get; set; } = "";
    /// <summary>
    /// Set only by the catch in PrepararCodisQR and cleared at the start of every call, so a
    /// successful refresh removes an earlier error.
    /// </summary>
    private string MissatgeError { get; set; } = "";

    /// <summary>
    /// Sequence numbers are fixed literals because the renderer diffs by them, so each source
    /// position must keep its own constant number. The no-match branch (12) and the loaded branch
    /// (13 to 70) use disjoint numbers, so switching between them is treated as a structural
    /// change.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qr-partit-wrapper");

        builder.OpenElement(2, "header");
        builder.AddAttribute(3, "class", "qr-partit-header");
        // AddMarkupContent inserts its string as raw HTML without encoding, so here it only
        // carries fixed text. Values that vary, such as team names, the server address and the
        // error, go through AddContent, which encodes them.
        builder.AddMarkupContent(4,
            "<div class=\"qr-brand\"><img src=\"/Imatges/vr-simbol-web.png\" alt=\"Emissora Esportiva\">" +
            "<div><div class=\"qr-kicker\">DORREVEL NEXTGEN</div><h1>Accessos remots del partit</h1></div></div>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "qr-top-actions");
        builder.AddMarkupContent(7, "<a href=\"/directe?perfil=total\">Tornar al Directe</a>");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        // Creating the callback with this as the receiver makes the component re-render after
        // PrepararCodisQR returns, so the handler does not call StateHasChanged itself.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrepararCodisQR));
        builder.AddContent(11, "Actualitzar QR");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Checked at render time rather than through the stored QR fields. If the match is
        // unloaded, the page falls back to this message even while earlier codes are still held.
        if (!PartitService.PartitCarregat)
        {
            builder.AddMarkupContent(12,
                "<main class=\"qr-no-partit\"><div class=\"qr-no-partit-icon\">⏳</div>" +
                "<h2>Encara no hi ha cap partit carregat</h2>" +
                "<p>Els codis QR operatius només es generen després de carregar un partit " +
                "real des de Gestió de partits.</p>" +
                "<a href=\"/partits\">ANAR A GESTIÓ DE PARTITS</a></main>");
        }
        else
        {
            builder.OpenElement(13, "main");

            builder.OpenElement(14, "section");
            builder.AddAttribute(15, "class", "qr-partit-info");

            builder.OpenElement(16, "div");
            builder.AddMarkupContent(17, "<span>Partit carregat</span>");
            builder.OpenElement(18, "strong");
            builder.AddContent(19, PartitService.NomEquipLocal);
            builder.AddMarkupContent(20, " — ");
            builder.AddContent(21, PartitService.NomEquipVisitant);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddMarkupContent(23, "<span>Servidor DorreVel</span>");
            builder.OpenElement(24, "strong");
            builder.AddContent(25, AdrecaServidor);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Only reachable in the loaded branch. PrepararCodisQR returns before its try block
            // when no match is loaded, so no error is ever set in that case.
            if (!string.IsNullOrWhiteSpace(MissatgeError))
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "qr-error");
                builder.AddContent(28, MissatgeError);
                builder.CloseElement();
            }

            builder.OpenElement(29, "section");
            builder.AddAttribute(30, "class", "qr-grid");

            builder.OpenElement(31, "article");
            builder.AddAttribute(32, "class", "qr-card total");
            builder.AddMarkupContent(33,
                "<div class=\"qr-card-title\"><span>🎛\uFE0F</span>" +
                "<div><h2>Control Total</h2><p>Control complet del Directe.</p></div></div>");
            // The image appears only when a data URI exists. After a failed generation the card
            // still shows its title, with an empty code block and a link without an address.
            if (!string.IsNullOrWhiteSpace(QrControlTotal))
            {
                builder.OpenElement(34, "img");
                builder.AddAttribute(35, "src", QrControlTotal);
                builder.AddAttribute(36, "alt", "QR Control Total");
                builder.CloseElement();
            }
            builder.OpenElement(37, "code");
            builder.AddContent(38, UrlControlTotal);
            builder.CloseElement();
            builder.OpenElement(39, "a");
            // target _blank with rel noopener opens the profile in a new tab that gets no
            // reference back to this window.
            builder.AddAttribute(40, "href", UrlControlTotal);
            builder.AddAttribute(41, "target", "_blank");
            builder.AddAttribute(42, "rel", "noopener");
            builder.AddContent(43, "OBRIR CONTROL TOTAL");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(44, "article");
            builder.AddAttribute(45, "class", "qr-card marcador");
            builder.AddMarkupContent(46,
                "<div class=\"qr-card-title\"><span>🏐</span>" +
                "<div><h2>Marcador</h2><p>Punts, servei, TM, targetes i errors.</p></div></div>");
            // Same pattern as the Control Total card, using the marcador URL and image.
            if (!string.IsNullOrWhiteSpace(QrMarcador))
            {
                builder.OpenElement(47, "img");
                builder.AddAttribute(48, "src", QrMarcador);
                builder.AddAttribute(49, "alt", "QR Marcador");
                builder.CloseElement();
            }
            builder.OpenElement(50, "code");
            builder.AddContent(51, UrlMarcador);
            builder.CloseElement();
            builder.OpenElement(52, "a");
            builder.AddAttribute(53, "href", UrlMarcador);
            builder.AddAttribute(54, "target", "_blank");
            builder.AddAttribute(55, "rel", "noopener");
            builder.AddContent(56, "OBRIR MARCADOR");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "article");
            builder.AddAttribute(58, "class", "qr-card canvis");
            builder.AddMarkupContent(59,
                "<div class=\"qr-card-title\"><span>🔄</span>" +
                "<div><h2>Canvis</h2><p>Pista, canvis, lliures i reassignació.</p></div></div>");
            // Same pattern again, for the canvis profile.
            if (!string.IsNullOrWhiteSpace(QrCanvis))
            {
                builder.OpenElement(60, "img");
                builder.AddAttribute(61, "src", QrCanvis);
                builder.AddAttribute(62, "alt", "QR Canvis");
                builder.CloseElement();
            }
            builder.OpenElement(63, "code");
            builder.AddContent(64, UrlCanvis);
            builder.CloseElement();
            builder.OpenElement(65, "a");
            builder.AddAttribute(66, "href", UrlCanvis);
            builder.AddAttribute(67, "target", "_blank");
            builder.AddAttribute(68, "rel", "noopener");
            builder.AddContent(69, "OBRIR CANVIS");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(70,
                "<div class=\"qr-warning\">Aquests QR funcionen només mentre DorreVel està obert, el partit continua " +
                "carregat i els dispositius són a la mateixa xarxa local.</div>");

            builder.CloseElement();
        }

        builder.CloseElement();

        // The styles are emitted after the wrapper on every render. The :root and body rules
        // inside them affect the whole document while this component is shown, not just its own
        // elements.
        builder.AddMarkupContent(71, EstilsPagina);
    }

    /// <summary>
    /// A raw string literal, so the CSS needs no quote escaping and reaches AddMarkupContent
    /// unchanged. Below 980px the grid collapses to one column; below 720px the header, info panel
    /// and actions stack vertically.
    /// </summary>
    private const string EstilsPagina = """
        <style>
            :root {
                --qr-bg: #07111f;
                --qr-panel: rgba(16, 29, 49, 0.96);
                --qr-line: rgba(255, 255, 255, 0.13);
                --qr-text: #f8fafc;
                --qr-muted: #9fb0c7;
                --qr-gradient: linear-gradient(135deg, #f9166f 0%, #7c2dff 48%, #1557e8 100%);
            }

            body {
                margin: 0;
                background:
                    radial-gradient(circle at top left, rgba(249, 22, 111, 0.18), transparent 34%),
                    radial-gradient(circle at top right, rgba(21, 87, 232, 0.20), transparent 38%),
                    var(--qr-bg);
                color: var(--qr-text);
                font-family: system-ui, -apple-system, BlinkMacSystemFont, "Segoe UI", sans-serif;
            }

            .qr-partit-wrapper {
                min-height: 100vh;
                padding: 28px;
                box-sizing: border-box;
            }

            .qr-partit-header {
                display: flex;
                justify-content: space-between;
                align-items: center;
                gap: 24px;
                margin-bottom: 24px;
            }

            .qr-brand {
                display: flex;
                align-items: center;
                gap: 16px;
            }

                .qr-brand img {
                    width: 90px;
                    height: 64px;
                    object-fit: contain;
                }

                .qr-brand h1 {
                    margin: 3px 0 0;
                    font-size: clamp(1.8rem, 4vw, 3.3rem);
                    line-height: 1;
                }

            .qr-kicker {
                color: #38bdf8;
                font-weight: 900;
                letter-spacing: 0.16em;
                font-size: 0.8rem;
            }

            .qr-top-actions {
                display: flex;
                flex-wrap: wrap;
                gap: 10px;
            }

                .qr-top-actions a,
                .qr-top-actions button {
                    min-height: 44px;
                    padding: 11px 16px;
                    box-sizing: border-box;
                    border-radius: 14px;
                    border: 1px solid var(--qr-line);
                    background: rgba(255, 255, 255, 0.07);
                    color: #fff;
                    text-decoration: none;
                    font-weight: 900;
                    cursor: pointer;
                }

            .qr-partit-info {
                display: grid;
                grid-template-columns: 1fr 1fr;
                gap: 14px;
                margin-bottom: 20px;
            }

                .qr-partit-info > div {
                    display: flex;
                    flex-direction: column;
                    gap: 5px;
                    padding: 14px 16px;
                    border: 1px solid var(--qr-line);
                    border-radius: 16px;
                    background: rgba(0, 0, 0, 0.18);
                }

                .qr-partit-info span {
                    color: var(--qr-muted);
                    font-size: 0.82rem;
                    font-weight: 800;
                    text-transform: uppercase;
                }

                .qr-partit-info strong {
                    overflow-wrap: anywhere;
                }

            .qr-grid {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 18px;
            }

            .qr-card {
                min-width: 0;
                display: flex;
                flex-direction: column;
                align-items: center;
                gap: 14px;
                padding: 20px;
                border-radius: 22px;
                border: 1px solid var(--qr-line);
                background: var(--qr-panel);
                box-shadow: 0 18px 48px rgba(0, 0, 0, 0.28);
            }

                .qr-card.total {
                    border-color: rgba(249, 22, 111, 0.46);
                }

                .qr-card.marcador {
                    border-color: rgba(14, 165, 233, 0.46);
                }

                .qr-card.canvis {
                    border-color: rgba(124, 45, 255, 0.48);
                }

            .qr-card-title {
                width: 100%;
                display: flex;
                gap: 12px;
                align-items: flex-start;
            }

                .qr-card-title > span {
                    width: 46px;
                    height: 46px;
                    flex-shrink: 0;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    border-radius: 15px;
                    background: rgba(255, 255, 255, 0.07);
                    font-size: 1.55rem;
                }

                .qr-card-title h2 {
                    margin: 0;
                    font-size: 1.15rem;
                }

                .qr-card-title p {
                    margin: 4px 0 0;
                    color: var(--qr-muted);
                    line-height: 1.35;
                    font-size: 0.88rem;
                }

            .qr-card img {
                width: min(240px, 82%);
                aspect-ratio: 1;
                object-fit: contain;
                padding: 12px;
                border-radius: 18px;
                background: #fff;
                image-rendering: pixelated;
            }

            .qr-card code {
                display: block;
                width: 100%;
                box-sizing: border-box;
                padding: 10px;
                border-radius: 12px;
                background: rgba(14, 165, 233, 0.08);
                border: 1px solid rgba(14, 165, 233, 0.22);
                color: #bae6fd;
                text-align: center;
                overflow-wrap: anywhere;
                line-height: 1.35;
            }

            .qr-card > a {
                width: 100%;
                box-sizing: border-box;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                padding: 12px 14px;
                border-radius: 14px;
                background: var(--qr-gradient);
                color: #fff;
                text-decoration: none;
                font-weight: 900;
            }

            .qr-warning,
            .qr-error {
                margin-top: 18px;
                padding: 14px 16px;
                border-radius: 16px;
                line-height: 1.45;
                font-weight: 750;
            }

            .qr-warning {
                background: rgba(250, 204, 21, 0.09);
                border: 1px solid rgba(250, 204, 21, 0.32);
                color: #fef3c7;
            }

            .qr-error {
                margin-bottom: 18px;
                background: rgba(249, 22, 111, 0.13);
                border: 1px solid rgba(249, 22, 111, 0.4);
                color: #fecdd3;
            }

            .qr-no-partit {
                max-width: 760px;
                margin: 9vh auto 0;
                padding: 40px;
                border-radius: 26px;
                border: 1px solid var(--qr-line);
                background: var(--qr-panel);
                text-align: center;
            }

            .qr-no-partit-icon {
                font-size: 3.5rem;
            }

            .qr-no-partit h2 {
                margin: 14px 0 8px;
            }

            .qr-no-partit p {
                color: var(--qr-muted);
                line-height: 1.5;
            }

            .qr-no-partit a {
                display: inline-flex;
                margin-top: 12px;
                padding: 13px 18px;
                border-radius: 14px;
                background: var(--qr-gradient);
                color: #fff;
                text-decoration: none;
                font-weight: 900;
            }

            @media (max-width: 980px) {
                .qr-grid {
                    grid-template-columns: 1fr;
                }

                .qr-card {
                    max-width: 620px;
                    width: 100%;
                    box-sizing: border-box;
                    margin: 0 auto;
                }
            }

            @media (max-width: 720px) {
                .qr-partit-wrapper {
                    padding: 18px;
                }

                .qr-partit-header,
                .qr-partit-info {
                    grid-template-columns: 1fr;
                    flex-direction: column;
                    align-items: stretch;
                }

                .qr-top-actions {
                    flex-direction: column;
                }

                .qr-brand img {
                    width: 72px;
                    height: 52px;
                }
            }
        </style>
        """;

    /// <summary>
    /// The handler is subscribed before generating, so no state change raised from this point on is
    /// missed. The first generation runs synchronously, so when a match is already loaded the first
    /// render already has its codes.
    /// </summary>
    protected override void OnInitialized()
    {
        PartitService.OnStateChanged += GestionarCanviEstat;
        PrepararCodisQR();
    }

    /// <summary>
    /// The service may raise OnStateChanged outside the renderer's synchronization context, so the
    /// work is queued through InvokeAsync. Codes are generated only while none exist. If a match is
    /// loaded after the page opened, the first event fills them; later events just re-render, for
    /// example to show new team names, and regenerating them otherwise waits for the refresh
    /// button.
    /// </summary>
    private void GestionarCanviEstat()
    {
        InvokeAsync(() =>
        {
            if (PartitService.PartitCarregat && string.IsNullOrWhiteSpace(QrControlTotal))
                PrepararCodisQR();

            StateHasChanged();
        });
    }

    /// <summary>
    /// Removes the handler added in OnInitialized, so the service no longer holds this component or
    /// calls StateHasChanged on it after disposal.
    /// </summary>
    public void Dispose()
    {
        PartitService.OnStateChanged -= GestionarCanviEstat;
    }

    /// <summary>
    /// Configuration is reloaded on every call, so a changed IP or port takes effect on the next
    /// refresh.
    /// </summary>
    private void PrepararCodisQR()
    {
        MissatgeError = "";

        // Without a match nothing is generated, and any codes from an earlier call are discarded.
        if (!PartitService.PartitCarregat)
        {
            NetejarCodis();
            return;
        }

        try
        {
            ConfiguracioCentral.Recarregar();

            // Each later fallback step runs only while the current value is blank or one of the
            // loopback forms accepted by EsAdrecaLocalOInvalida.
            string ip = ConfiguracioCentral.IpPcPrincipal;
            int port = ConfiguracioCentral.PortServidorDorreVel;

            if (EsAdrecaLocalOInvalida(ip))
                ip = DetectarIPv4Local();

            if (EsAdrecaLocalOInvalida(ip))
            {
                // If the operator opened this page through the PC's LAN address rather than
                // localhost, that host is one other devices on the network can already reach.
                // Navegacio.Uri is absolute, so Host is never a relative fragment. The check reads
                // IdnHost, which gives an IPv6 host without brackets, so [::1] counts as local.
                var uriActual = new Uri(Navegacio.Uri);
                // The assignment uses Host rather than IdnHost because Host keeps the brackets
                // around an IPv6 literal, and the URL built below needs them.
                if (!EsAdrecaLocalOInvalida(uriActual.IdnHost))
                    ip = uriActual.Host;
            }

            // Throwing sends control to the catch below, which clears the codes and shows the
            // message instead of building URLs around a loopback host.
            if (EsAdrecaLocalOInvalida(ip))
                throw new InvalidOperationException("No s'ha pogut determinar la IP del PC principal.");

            // The scheme is always http, and the port is inserted exactly as it comes from
            // configuration.
            AdrecaServidor = $"http://{ip}:{port}";

            UrlControlTotal = $"{AdrecaServidor}/directe?perfil=total";
            UrlMarcador = $"{AdrecaServidor}/directe?perfil=marcador";
            UrlCanvis = $"{AdrecaServidor}/directe?perfil=canvis";

            // If the QR library throws here, the catch also discards the URLs already assigned
            // above, so the page does not show links without their codes.
            QrControlTotal = GenerarQrDataUri(UrlControlTotal);
            QrMarcador = GenerarQrDataUri(UrlMarcador);
            QrCanvis = GenerarQrDataUri(UrlCanvis);
        }
        catch (Exception ex)
        {
            // Leaves every generated field empty together. Because QrControlTotal is then empty,
            // the next state change in GestionarCanviEstat tries generation again.
            NetejarCodis();

            MissatgeError =
                "No s'han pogut preparar els codis QR. Detall: " + ex.Message;
        }
    }

    /// <summary>
    /// Resets every generated value to the empty string, which the renderer and GestionarCanviEstat
    /// both read as having no codes. MissatgeError is left untouched so the caller decides whether
    /// to show an error.
    /// </summary>
    private void NetejarCodis()
    {
        UrlControlTotal = "";
        UrlMarcador = "";
        UrlCanvis = "";

        QrControlTotal = "";
        QrMarcador = "";
        QrCanvis = "";

        AdrecaServidor = "";
    }

    /// <summary>
    /// ECC level Q lets a scanner recover roughly a quarter of damaged codewords. GetGraphic(12)
    /// draws each module as 12 by 12 pixels, so a 29-module symbol with four quiet-zone modules on
    /// each side becomes (29 + 8) × 12 = 444 pixels wide. The CSS then scales it to at most 240px
    /// with pixelated rendering.
    /// </summary>
    private static string GenerarQrDataUri(string contingut)
    {
        using var generador = new QRCodeGenerator();
        using var dades = generador.CreateQrCode(
            contingut,
            QRCodeGenerator.ECCLevel.Q);

        var pngQr = new PngByteQRCode(dades);
        var bytes = pngQr.GetGraphic(12);

        // A data URI embeds the image in the markup, so the browser makes no separate request for
        // it.
        return "data:image/png;base64," + Convert.ToBase64String(bytes);
    }

    private static bool EsAdrecaLocalOInvalida(string ip)
    {
        var valor = (ip ?? "").Trim();

        return string.IsNullOrWhiteSpace(valor)
               || string.Equals(valor, "localhost", StringComparison.OrdinalIgnoreCase)
               || string.Equals(valor, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
               || string.Equals(valor, "::1", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the first usable IPv4 address found by two passes over the same ordered interface
    /// list. It returns an empty string when nothing qualifies or the network query throws, and
    /// callers treat that as invalid.
    /// </summary>
    private static string DetectarIPv4Local()
    {
        try
        {
            // Keeps only interfaces that are up and are not loopback. Ordering by a boolean
            // descending puts true first, so Ethernet comes before Wi-Fi and both come before the
            // rest; LINQ ordering is stable, so the original order is kept within each group.
            var interficies = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .ThenByDescending(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .ToList();

            foreach (var interficie in interficies)
            {
                var propietats = interficie.GetIPProperties();

                bool teGateway = propietats.GatewayAddresses.Any(g =>
                    g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                    !g.Address.Equals(IPAddress.Any) &&
                    !g.Address.Equals(IPAddress.None));

                if (!teGateway)
                    continue;

                // 169.254.x.x is the link-local range a host assigns itself when DHCP gives no
                // answer, so such addresses are skipped. The first remaining IPv4 address of the
                // interface is taken.
                var adreca = propietats.UnicastAddresses
                    .Where(a =>
                        a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                        !IPAddress.IsLoopback(a.Address) &&
                        !a.Address.ToString().StartsWith("169.254.", StringComparison.Ordinal))
                    .Select(a => a.Address.ToString())
                    .FirstOrDefault();

                if (adreca != null)
                    return adreca;
            }

            foreach (var interficie in interficies)
            {
                var propietats = interficie.GetIPProperties();

                var adreca = propietats.UnicastAddresses
                    .Where(a =>
                        a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                        !IPAddress.IsLoopback(a.Address) &&
                        !a.Address.ToString().StartsWith("169.254.", StringComparison.Ordinal))
                    .Select(a => a.Address.ToString())
                    .FirstOrDefault();

                if (adreca != null)
                    return adreca;
            }
        }
        catch
        {
        }

        // Reached when both passes find nothing or the interface query threw.
        return "";
    }
}
