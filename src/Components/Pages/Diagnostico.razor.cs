/*
 * Blazor page code that shows a diagnostic report only when the device is the main PC and the
 * profile from the "perfil" query string resolves to Master. On initialization it builds a
 * DiagnosticoService from the injected configuration and remote-session services and awaits it
 * under a 12-second cancellation token. The resulting report drives the grouped results and the
 * summary class, icon and text, which are derived from its error and warning counts. Disposal
 * cancels any run still pending.
 */
using Microsoft.AspNetCore.Components;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages;

public partial class Diagnostico : ComponentBase, IDisposable
{
    [Inject] private DispositiuClientService DispositiuClient { get; set; } = default!;
    [Inject] private PerfilDorreVelService PerfilService { get; set; } = default!;
    [Inject] private SessioRemotaService SessionsRemotes { get; set; } = default!;
    [Inject] private ConfiguracioCentralService Configuracio { get; set; } = default!;

    [Parameter]
    [SupplyParameterFromQuery(Name = "perfil")]
    public string? Perfil { get; set; }

    private DiagnosticoService? diagnostico;
    private InformeDiagnosticoDorreVel? Informe;
    private CancellationTokenSource? cancelacio;
    private bool Executant;
    private string ErrorGeneral = "";

    /// <summary>
    /// Recomputed on every access by passing the possibly null query value to ObtenirPerfil.
    /// </summary>
    private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);

    private bool AccesDiagnosticAutoritzat =>
        DispositiuClient.EsPcPrincipal &&
        PerfilActual == PerfilDorreVel.Master;

    /// <summary>
    /// Groups the results by Categoria; with no report yet this yields an empty sequence, so the
    /// markup can iterate without a null check.
    /// </summary>
    private IEnumerable<IGrouping<string, ResultatDiagnosticoDorreVel>> ResultatsAgrupats =>
        Informe?.Resultats.GroupBy(x => x.Categoria)
        ?? Enumerable.Empty<IGrouping<string, ResultatDiagnosticoDorreVel>>();

    private string TextExecucio =>
        Executant
            ? "DIAGNÒSTIC EN CURS"
            : Informe is null
                ? "PREPARANT DIAGNÒSTIC"
                : "DARRERA COMPROVACIÓ COMPLETADA";

    /// <summary>
    /// Errors take precedence over warnings: a report with Errors 1 and Avisos 3 gives "error", and
    /// Errors 0 with Avisos 0 gives "ok".
    /// </summary>
    private string ClasseGeneral =>
        Informe is null
            ? ""
            : Informe.Errors > 0
                ? "error"
                : Informe.Avisos > 0
                    ? "warning"
                    : "ok";

    private string IconaGeneral =>
        Informe is null
            ? "…"
            : Informe.Errors > 0
                ? "✕"
                : Informe.Avisos > 0
                    ? "!"
                    : "✓";

    private string TextGeneral =>
        Informe is null
            ? ""
            : Informe.Errors > 0
                ? "Hi ha comprovacions que requereixen una correcció abans del directe."
                : Informe.Avisos > 0
                    ? "El sistema principal funciona, però hi ha punts que convé revisar."
                    : "Totes les comprovacions automàtiques han finalitzat correctament.";

    protected override async Task OnInitializedAsync()
    {
        // Without access, diagnostico stays null, so any later ExecutarDiagnostic call returns
        // immediately and Informe stays null.
        if (!AccesDiagnosticAutoritzat)
        {
            return;
        }

        diagnostico = new DiagnosticoService(Configuracio, SessionsRemotes);

        await ExecutarDiagnostic();
    }

    private async Task ExecutarDiagnostic()
    {
        // Blocks overlapping runs while one is still awaiting.
        if (Executant || diagnostico is null)
        {
            return;
        }

        Executant = true;
        ErrorGeneral = "";

        // The previous token source is cancelled and disposed before it is replaced, so only one
        // source is ever held.
        cancelacio?.Cancel();
        cancelacio?.Dispose();
        // The source cancels itself after 12 seconds, which arrives as the
        // OperationCanceledException caught below.
        cancelacio = new CancellationTokenSource(
            TimeSpan.FromSeconds(12));

        try
        {
            Informe = await diagnostico.ExecutarAsync(
                cancelacio.Token);
        }
        catch (OperationCanceledException)
        {
            ErrorGeneral =
                "La comprovació ha superat el temps màxim de 12 segons.";
        }
        catch (Exception ex)
        {
            // Any other failure shows its message, while Informe keeps the previous report, if
            // there was one.
            ErrorGeneral = ex.Message;
        }
        finally
        {
            // Reset in finally so the guard above lets a later run start even after a timeout or
            // error.
            Executant = false;
        }
    }

    /// <summary>
    /// States outside the three listed fall back to "info".
    /// </summary>
    private static string ClasseEstat(EstatDiagnosticoDorreVel estat) =>
        estat switch
        {
            EstatDiagnosticoDorreVel.Correcte => "correct",
            EstatDiagnosticoDorreVel.Avis => "warning",
            EstatDiagnosticoDorreVel.Error => "error",
            _ => "info"
        };

    private static string IconaEstat(EstatDiagnosticoDorreVel estat) =>
        estat switch
        {
            EstatDiagnosticoDorreVel.Correcte => "✓",
            EstatDiagnosticoDorreVel.Avis => "!",
            EstatDiagnosticoDorreVel.Error => "✕",
            _ => "i"
        };

    private static string TextEstat(EstatDiagnosticoDorreVel estat) =>
        estat switch
        {
            EstatDiagnosticoDorreVel.Correcte => "CORRECTE",
            EstatDiagnosticoDorreVel.Avis => "AVÍS",
            EstatDiagnosticoDorreVel.Error => "ERROR",
            _ => "INFORMACIÓ"
        };

    /// <summary>
    /// Matches category names exactly, accents included; any other name gets a bullet.
    /// </summary>
    private static string IconaCategoria(string categoria) =>
        categoria switch
        {
            "CONFIGURACIÓ" => "⚙️",
            "XARXA" => "🌐",
            "REMOT" => "📱",
            "OBS" => "📺",
            "COMPANION" => "🎛️",
            "ÀUDIO" => "🎙️",
            "CARPETES" => "📁",
            "CORE" => "🧠",
            _ => "•"
        };

    /// <summary>
    /// Cancels an in-flight run so its awaited call can stop once the page is gone.
    /// </summary>
    public void Dispose()
    {
        cancelacio?.Cancel();
        cancelacio?.Dispose();
    }
}
