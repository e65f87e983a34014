/*
 * Shows a match's exported summary folder, but only when the device reports EsPcPrincipal or the
 * remote session is initialized, authorized and reserved with the ControlTotal profile. On each
 * parameter set, the code checks access, looks the match up by Id and reads the folder's file
 * names plus three known text files. Without access, everything is cleared. A session-change
 * handler added in OnInitialized reruns that check and load, and Dispose removes the handler.
 */
using System.IO;
using Microsoft.AspNetCore.Components;
using ZenriNex.Models;

using ZenriNex.Services;

namespace ZenriNex.Components;

public partial class ResumPartit : IDisposable
{
    /// <summary>
    /// Null when access is denied or no match has the given Id, in which case every text stays
    /// empty.
    /// </summary>
    private Partit? partit;

    private string resumPartitText = "";
    private string historialText = "";
    private string observacionsText = "";
    /// <summary>
    /// Sorted names of every file in the export folder, listed whether or not the three known text
    /// files exist.
    /// </summary>
    private List<string> fitxersExportats = new();

    [Inject]
    private DispositiuClientService DispositiuClient { get; set; } = null!;

    [Inject]
    private SessioRemotaClientService SessioClient { get; set; } = null!;

    [Inject]
    private PerfilDorreVelService PerfilService { get; set; } = null!;

    [Parameter]
    public int Id { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "perfil")]
    public string? Perfil { get; set; }


    [Inject]
    private DadesDorreVelService DadesService { get; set; } = null!;

    private PerfilDorreVel PerfilActual
        => PerfilService.ObtenirPerfil(Perfil);

    private bool EsPcPrincipal
        => DispositiuClient.EsPcPrincipal;

    /// <summary>
    /// All three conditions must hold, so an authorized session reserved with any other profile
    /// gets no access here unless the device is the main PC.
    /// </summary>
    private bool SessioControlAutoritzada
        => SessioClient.Inicialitzada &&
           SessioClient.Autoritzada &&
           SessioClient.PerfilReservat == PerfilDorreVel.ControlTotal;

    private bool AccesResumAutoritzat
        => EsPcPrincipal || SessioControlAutoritzada;

    private string IdentificacioDispositiu
        => DispositiuClient.CrearEtiqueta(SessioClient.IdSessio);

    /// <summary>
    /// The query keeps perfil=control only for an authorized control session; the main PC returns
    /// to the plain list.
    /// </summary>
    private string RutaTornarPartits
        => SessioControlAutoritzada
            ? "/partits?perfil=control"
            : "/partits";

    protected override void OnInitialized()
    {
        SessioClient.OnCanvi += QuanCanviaSessio;
    }

    protected override void OnParametersSet()
    {
        if (!AccesResumAutoritzat)
        {
            partit = null;
            NetejarContingut();
            return;
        }

        partit = DadesService.BuscarPartitPerId(Id);
        CarregarFitxersResum();
    }

    private void CarregarFitxersResum()
    {
        // Clearing first means a blank path, missing folder or read error never leaves the
        // previous match's content on the page.
        NetejarContingut();

        if (partit == null ||
            string.IsNullOrWhiteSpace(partit.RutaResumExportat))
        {
            return;
        }

        // An exception midway keeps whatever was already filled, for example the file list without
        // the three texts.
        try
        {
            string ruta = partit.RutaResumExportat;

            if (!Directory.Exists(ruta))
            {
                return;
            }

            fitxersExportats = Directory.GetFiles(ruta)
                .Select(Path.GetFileName)
                .Where(nom => !string.IsNullOrWhiteSpace(nom))
                .Cast<string>()
                .OrderBy(nom => nom)
                .ToList();

            resumPartitText = LlegirFitxerSiExisteix(
                Path.Combine(ruta, "resum_partit.txt"));

            historialText = LlegirFitxerSiExisteix(
                Path.Combine(ruta, "historial_accions.txt"));

            observacionsText = LlegirFitxerSiExisteix(
                Path.Combine(ruta, "observacions_partit.txt"));
        }
        catch
        {
            // Si no es pot llegir la carpeta del resum, no petem la pàgina.
        }
    }

    private void NetejarContingut()
    {
        resumPartitText = "";
        historialText = "";
        observacionsText = "";
        fitxersExportats.Clear();
    }

    private static string LlegirFitxerSiExisteix(string rutaFitxer)
    {
        // A missing file yields an empty string, so the page cannot tell it apart from an empty
        // file.
        if (!File.Exists(rutaFitxer))
        {
            return "";
        }

        return File.ReadAllText(rutaFitxer);
    }

    private void QuanCanviaSessio()
    {
        // The session event can fire outside the renderer's context, so the access check, the
        // load and the re-render are marshalled through InvokeAsync; the returned task is
        // deliberately not awaited.
        _ = InvokeAsync(() =>
        {
            OnParametersSet();
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        // Removes the handler so later session changes stop reloading and re-rendering this
        // disposed component.
        SessioClient.OnCanvi -= QuanCanviaSessio;
    }
}
