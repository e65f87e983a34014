/*
 * Produces a QR code, as a base64 PNG data URI, for a fixed remote page on the main PC, and only
 * when DispositiuClient reports the main PC and the current profile is master. Authorised visits
 * subscribe to EstatPlatja on init and build the QR at once. Each state change then clears it if
 * nothing is loaded, or builds it if it is missing. The host is taken from central configuration
 * first, then from a detected local IPv4, then from the browser's URL host.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.AspNetCore.Components;
using QRCoder;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages;

public partial class AccesRemotPlatja : IDisposable
{
    [Inject]
    private NavigationManager Navegacio { get; set; } = null!;

    [Inject]
    private DispositiuClientService DispositiuClient { get; set; } = null!;

    [Inject]
    private PerfilDorreVelService PerfilService { get; set; } = null!;

    [Inject]
    private ConfiguracioCentralService ConfiguracioCentral { get; set; } = null!;

    [Inject]
    private PartitPlatjaStateService EstatPlatja { get; set; } = null!;

    /// <summary>
    /// Read from the "perfil" query string. PerfilActual and AccesAutoritzat are re-evaluated from
    /// it on every read and are not cached.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "perfil")]
    public string? Perfil { get; set; }

    /// <summary>
    /// UrlMarcador and QrMarcador are always set together by PrepararQr and cleared together by
    /// NetejarQr.
    /// </summary>
    private string UrlMarcador { get; set; } = "";
    private string QrMarcador { get; set; } = "";
    private string MissatgeError { get; set; } = "";

    private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);

    private bool AccesAutoritzat
        => DispositiuClient.EsPcPrincipal && PerfilService.EsMaster(PerfilActual);

    protected override void OnInitialized()
    {
        // Unauthorised visits return before subscribing, so state changes never reach them and the
        // QR stays empty.
        if (!AccesAutoritzat)
        {
            return;
        }

        EstatPlatja.OnStateChanged += GestionarCanviEstat;
        PrepararQr();
    }

    private void GestionarCanviEstat()
    {
        // InvokeAsync runs the update on the component's synchronisation context, since the event
        // may be raised from elsewhere. The returned task is discarded.
        _ = InvokeAsync(() =>
        {
            if (!EstatPlatja.PartitCarregat)
            {
                NetejarQr();
            }
            else if (string.IsNullOrWhiteSpace(QrMarcador))
            {
                PrepararQr();
            }

            StateHasChanged();
        });
    }

    private void PrepararQr()
    {
        // Reset first so that an error from an earlier attempt does not outlive a later success or
        // clear.
        MissatgeError = "";

        if (!AccesAutoritzat || !EstatPlatja.PartitCarregat)
        {
            NetejarQr();
            return;
        }

        try
        {
            // Reloaded on every call so a changed IP or port is picked up.
            ConfiguracioCentral.Recarregar();

            var ip = ConfiguracioCentral.IpPcPrincipal;
            var port = ConfiguracioCentral.PortServidorDorreVel;

            // Seguretat: si la configuració antiga encara apunta a localhost,
            // però l'app està oberta des de la IP local del PC principal,
            // fem servir la IP visible al navegador.
            if (EsAdrecaLocalOInvalida(ip))
            {
                ip = DetectarIPv4Local();
            }

            if (EsAdrecaLocalOInvalida(ip))
            {
                // Last fallback is the host the browser used to reach the app. The check runs on
                // IdnHost, but Host is what gets copied.
                var uri = new Uri(Navegacio.Uri);

                if (!EsAdrecaLocalOInvalida(uri.IdnHost))
                {
                    ip = uri.Host;
                }
            }

            if (EsAdrecaLocalOInvalida(ip))
            {
                // Thrown into the catch below, which clears the QR and shows this message.
                throw new InvalidOperationException(
                    "No s'ha pogut determinar la IP del PC principal.");
            }

            UrlMarcador = $"http://{ip}:{port}/directe/platja-remot";
            QrMarcador = GenerarQr(UrlMarcador);
        }
        catch (Exception ex)
        {
            // Any failure, including the config reload, URI parsing or QR encoding, leaves both
            // fields empty.
            NetejarQr();
            MissatgeError = "No s'ha pogut generar el QR. Detall: " + ex.Message;
        }
    }

    private void NetejarQr()
    {
        UrlMarcador = "";
        QrMarcador = "";
    }

    private static string GenerarQr(string url)
    {
        using var generador = new QRCodeGenerator();

        // Error correction level Q lets the code survive partial damage at the cost of a denser
        // image.
        using var dades = generador.CreateQrCode(
            url,
            QRCodeGenerator.ECCLevel.Q);

        // Each QR module is drawn as 12×12 pixels.
        var png = new PngByteQRCode(dades).GetGraphic(12);

        return "data:image/png;base64," + Convert.ToBase64String(png);
    }

    private static bool EsAdrecaLocalOInvalida(string? ip)
    {
        var valor = (ip ?? "").Trim();

        return string.IsNullOrWhiteSpace(valor)
               || string.Equals(valor, "localhost", StringComparison.OrdinalIgnoreCase)
               || string.Equals(valor, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
               || string.Equals(valor, "::1", StringComparison.OrdinalIgnoreCase);
    }

    private static string DetectarIPv4Local()
    {
        try
        {
            // Keeps interfaces that are up and not loopback, ordered Ethernet first, then Wi-Fi,
            // then the rest.
            var interficies = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .OrderByDescending(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .ThenByDescending(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .ToList();

            foreach (var interficie in interficies)
            {
                var properties = interficie.GetIPProperties();

                var teGatewayValid = properties.GatewayAddresses.Any(g =>
                    g.Address.AddressFamily == AddressFamily.InterNetwork
                    && !g.Address.Equals(IPAddress.Any)
                    && !g.Address.Equals(IPAddress.None));

                if (!teGatewayValid)
                {
                    continue;
                }

                // Link-local 169.254.x.x addresses are skipped.
                var adreca = properties.UnicastAddresses.FirstOrDefault(a =>
                    a.Address.AddressFamily == AddressFamily.InterNetwork
                    && !IPAddress.IsLoopback(a.Address)
                    && !a.Address.ToString().StartsWith("169.254.", StringComparison.Ordinal));

                if (adreca is not null)
                {
                    return adreca.Address.ToString();
                }
            }

            // The second pass drops the gateway requirement and takes the first usable IPv4
            // address.
            foreach (var interficie in interficies)
            {
                var adreca = interficie.GetIPProperties().UnicastAddresses.FirstOrDefault(a =>
                    a.Address.AddressFamily == AddressFamily.InterNetwork
                    && !IPAddress.IsLoopback(a.Address)
                    && !a.Address.ToString().StartsWith("169.254.", StringComparison.Ordinal));

                if (adreca is not null)
                {
                    return adreca.Address.ToString();
                }
            }
        }
        catch
        {
            // Si falla la detecció, evitem tombar la pàgina.
        }

        return "127.0.0.1";
    }

    public void Dispose()
    {
        // Always unsubscribes: the profile in the query may have changed since OnInitialized, and
        // removing a handler that unauthorised visits never attached does nothing.
        EstatPlatja.OnStateChanged -= GestionarCanviEstat;
    }
}
