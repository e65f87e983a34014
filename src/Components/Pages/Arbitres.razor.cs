/*
 * Code-behind for a Blazor page where authorised profiles list and edit a catalogue of Arbitre
 * records, which it loads and saves through DadesDorreVelService. The profile comes from the
 * "perfil" query string. The marcador and canvis profiles are sent to the live page, and a
 * control-total profile first reserves a remote session. Access goes to a master profile on the
 * principal PC, or to a control-total profile whose session is authorised and reserved for
 * ControlTotal. Only master may create or delete records, and control total may only modify
 * existing ones.
 */
using Microsoft.AspNetCore.Components;
using ZenriNex.Models;
using ZenriNex.Services;
using System.Globalization;

namespace ZenriNex.Components.Pages;

public partial class Arbitres : IDisposable
{
    [Parameter, SupplyParameterFromQuery(Name = "perfil")]
    public string? Perfil { get; set; }

    [Inject]
    private NavigationManager Navegacio { get; set; } = default!;

    [Inject]
    private DispositiuClientService DispositiuClient { get; set; } = default!;

    [Inject]
    private SessioRemotaClientService SessioClient { get; set; } = default!;

    [Inject]
    private PerfilDorreVelService PerfilService { get; set; } = default!;

    [Inject]
    private DadesDorreVelService DadesService { get; set; } = default!;

    /// <summary>
    /// Expression-bodied, so every permission below is recomputed from the current query value on
    /// each read.
    /// </summary>
    private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);
    private bool PerfilEsMaster => PerfilService.EsMaster(PerfilActual);
    private bool PerfilEsControlTotal => PerfilService.EsControlTotal(PerfilActual);

    private bool EsPcPrincipal => DispositiuClient.EsPcPrincipal;

    /// <summary>
    /// All four conditions must hold, so a session that is not yet initialised, or is reserved for
    /// another profile, denies control access.
    /// </summary>
    private bool SessioControlAutoritzada
        => PerfilEsControlTotal
           && SessioClient.Inicialitzada
           && SessioClient.Autoritzada
           && SessioClient.PerfilReservat == PerfilDorreVel.ControlTotal;

    private bool EsMaster => PerfilEsMaster && EsPcPrincipal;
    private bool EsControlTotal => PerfilEsControlTotal && SessioControlAutoritzada;
    private bool AccesGestioAutoritzat => EsMaster || EsControlTotal;
    private bool PotCrearOEliminar => EsMaster;

    /// <summary>
    /// The editor stays read-only without access, and for control total until Editar has loaded an
    /// existing record (Id above zero).
    /// </summary>
    private bool EditorBloquejat => !AccesGestioAutoritzat || (!EsMaster && Editant.Id <= 0);
    /// <summary>
    /// Control users go back with perfil=control so the home page keeps their profile.
    /// </summary>
    private string RutaTornar => EsMaster ? "/" : "/?perfil=control";

    private string IdentificacioDispositiu
        => DispositiuClient.CrearEtiqueta(SessioClient.IdSessio);

    private string MissatgeSessioControl
        => string.IsNullOrWhiteSpace(SessioClient.Missatge)
            ? "No hi ha cap sessió CONTROL TOTAL autoritzada en aquest navegador."
            : SessioClient.Missatge;

    private List<Arbitre> LlistaArbitres = [];
    /// <summary>
    /// Throughout the page, an Id of zero or below marks a record that has not been saved yet.
    /// </summary>
    private Arbitre Editant = NouModel();
    private string Missatge = "";

    /// <summary>
    /// Stops the list being prepared twice when access is granted both at start-up and later by a
    /// retry or a session change.
    /// </summary>
    private bool PantallaPreparada { get; set; }

    /// <summary>
    /// For example, Id 7 gives "Editant persona 007".
    /// </summary>
    private string TitolEditor => Editant.Id <= 0
        ? !EsMaster ? "Cap persona seleccionada" : "Nova persona"
        : $"Editant persona {Editant.Id:000}";

    protected override void OnInitialized()
    {
        // Subscribed before any early return, so the unsubscribe in Dispose matches on every path.
        SessioClient.OnCanvi += QuanCanviaSessio;

        if (PerfilActual == PerfilDorreVel.Marcador)
        {
            Navegacio.NavigateTo("/directe?perfil=marcador", forceLoad: false);
            return;
        }

        if (PerfilActual == PerfilDorreVel.Canvis)
        {
            Navegacio.NavigateTo("/directe?perfil=canvis", forceLoad: false);
            return;
        }

        // The reservation comes before the access check because control access depends on it. If
        // the session is not authorised yet, preparation waits for QuanCanviaSessio or
        // TornarAProvarControl.
        if (PerfilEsControlTotal)
            SessioClient.Reservar(PerfilDorreVel.ControlTotal, IdentificacioDispositiu);

        if (!AccesGestioAutoritzat)
            return;

        PrepararPantallaAutoritzada();
    }

    private void PrepararPantallaAutoritzada()
    {
        Carregar();

        // Control total starts with an empty editor, which stays locked until a row is chosen.
        if (!EsMaster)
            Editant = NouModel();

        PantallaPreparada = true;
    }

    /// <summary>
    /// A user-triggered retry that repeats the reservation with the same device label and prepares
    /// the page if access is now granted.
    /// </summary>
    private void TornarAProvarControl()
    {
        SessioClient.Reservar(PerfilDorreVel.ControlTotal, IdentificacioDispositiu);

        if (AccesGestioAutoritzat && !PantallaPreparada)
            PrepararPantallaAutoritzada();
    }

    private void QuanCanviaSessio()
    {
        // Session changes may arrive outside the render context, so the re-render is marshalled
        // through InvokeAsync. Access granted since start-up prepares the list, as a retry does.
        _ = InvokeAsync(() =>
        {
            if (AccesGestioAutoritzat && !PantallaPreparada)
                PrepararPantallaAutoritzada();

            StateHasChanged();
        });
    }

    private void Carregar()
    {
        if (!AccesGestioAutoritzat)
            return;

        // Replaces the whole list. Guardar and Esborrar depend on this reload to show their
        // changes.
        LlistaArbitres = DadesService.CarregarArbitres();
    }

    private void NouArbitre()
    {
        if (!AccesGestioAutoritzat)
        {
            Missatge = "Accés no autoritzat.";
            return;
        }

        if (!PotCrearOEliminar)
        {
            Missatge = "Aquest perfil no pot crear persones noves.";
            return;
        }

        Editant = NouModel();
        Missatge = "Nova persona preparada.";
    }

    private void Editar(Arbitre arbitre)
    {
        if (!AccesGestioAutoritzat) return;

        // Edits a copy, so unsaved changes do not alter the row shown in the list.
        Editant = Copiar(arbitre);
        Missatge = $"Editant {Editant.NomComplet}.";
    }

    private void Guardar()
    {
        if (!AccesGestioAutoritzat)
        {
            Missatge = "Accés no autoritzat.";
            return;
        }

        if (!EsMaster && Editant.Id <= 0)
        {
            Missatge = "Aquest perfil només pot modificar persones existents.";
            return;
        }

        if (string.IsNullOrWhiteSpace(Editant.Nom))
        {
            Missatge = "Cal indicar com a mínim el nom.";
            return;
        }

        // The name is trimmed and upper-cased with Catalan culture rules. A null Cognoms or
        // Observacions is stored as empty.
        Editant.Nom = Editant.Nom.Trim().ToUpper(new CultureInfo("ca-ES"));
        Editant.Cognoms = (Editant.Cognoms ?? "").Trim().ToUpper(new CultureInfo("ca-ES"));
        Editant.Observacions = (Editant.Observacions ?? "").Trim();

        DadesService.GuardarArbitre(Editant);

        // The Id is read after saving, so the reloaded row can replace Editant. If no row matches,
        // the saved object stays in the editor.
        var id = Editant.Id;
        Carregar();

        var db = LlistaArbitres.FirstOrDefault(a => a.Id == id);

        if (db is not null)
            Editant = Copiar(db);

        Missatge = $"Persona guardada: {Editant.NomComplet}.";
    }

    private void Esborrar()
    {
        if (!AccesGestioAutoritzat)
        {
            Missatge = "Accés no autoritzat.";
            return;
        }

        if (!PotCrearOEliminar)
        {
            Missatge = "Aquest perfil no pot eliminar persones.";
            return;
        }

        var id = Editant.Id;

        // If no record is selected, it returns without setting a message.
        if (id <= 0)
            return;

        DadesService.EsborrarArbitre(id);
        Carregar();

        Editant = NouModel();
        Missatge = $"Persona {id:000} esborrada del catàleg.";
    }

    /// <summary>
    /// Id is left at its default, so the model counts as a new record.
    /// </summary>
    private static Arbitre NouModel() => new()
    {
        Tractament = "Sr./Sra.",
        Actiu = true
    };

    /// <summary>
    /// A field-by-field copy keeps edits apart from the list entries and the reloaded data.
    /// </summary>
    private static Arbitre Copiar(Arbitre a) => new()
    {
        Id = a.Id,
        Nom = a.Nom,
        Cognoms = a.Cognoms,
        Tractament = a.Tractament,
        Observacions = a.Observacions,
        Actiu = a.Actiu
    };

    public void Dispose()
    {
        // Without this, the session service would keep calling back into a disposed component.
        SessioClient.OnCanvi -= QuanCanviaSessio;
    }
}
