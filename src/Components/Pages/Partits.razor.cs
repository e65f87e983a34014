/*
 * Lets a manager pick, edit, store, delete and launch indoor matches. On start it subscribes to
 * the client session's changes, sends the Marcador and Canvis profiles on to /directe, reserves
 * the CONTROL TOTAL session when that profile is asked for, loads teams and matches and opens the
 * first match of PartitsOrdenats. Edits go to partitEditant; Desar validates it, stores it through
 * DadesDorreVelService and reloads both lists. CarregarIObrirDirecte saves first and only then
 * hands the match and its two stored teams to the shared PartitStateService and moves to the live
 * screen. Dispose removes the session handler again.
 */
using Microsoft.AspNetCore.Components;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages;

/// <summary>
/// Indoor match management: the only place that creates a Partit and loads it into the live state.
/// </summary>
public partial class Partits : IDisposable
{
    [Inject] private DadesDorreVelService DadesService { get; set; } = null!;
    [Inject] private PartitStateService PartitService { get; set; } = null!;
    [Inject] private PerfilDorreVelService PerfilService { get; set; } = null!;
    [Inject] private DispositiuClientService DispositiuClient { get; set; } = null!;
    [Inject] private SessioRemotaClientService SessioClient { get; set; } = null!;
    [Inject] private NavigationManager Navegacio { get; set; } = null!;

    [Parameter]
    [SupplyParameterFromQuery(Name = "perfil")]
    public string? Perfil { get; set; }

    private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);
    private bool PerfilEsControlTotal => PerfilService.EsControlTotal(PerfilActual);

    /// <summary>
    /// MASTER counts only on the main PC; the same profile from another device gets no master
    /// rights here.
    /// </summary>
    private bool EsMaster => PerfilService.EsMaster(PerfilActual) && DispositiuClient.EsPcPrincipal;

    /// <summary>
    /// CONTROL TOTAL needs the profile in the query and a session this browser has initialised, had
    /// authorised and reserved for ControlTotal; any one of these missing denies it.
    /// </summary>
    private bool EsControlTotal
        => PerfilEsControlTotal
           && SessioClient.Inicialitzada
           && SessioClient.Autoritzada
           && SessioClient.PerfilReservat == PerfilDorreVel.ControlTotal;

    /// <summary>
    /// Either route into the editor also needs the profile's PotGestionarPartits, while creating
    /// and deleting are left to MASTER alone.
    /// </summary>
    private bool AccesGestioAutoritzat => (EsMaster || EsControlTotal) && PerfilService.PotGestionarPartits(PerfilActual);
    private bool PotCrearOEliminar => EsMaster && PerfilService.PotCrearOEliminarPartits(PerfilActual);

    /// <summary>
    /// CONTROL TOTAL edits and loads stored matches only; a finished match is read-only for all.
    /// </summary>
    private bool EditorBloquejat => !AccesGestioAutoritzat || partitEditant.Finalitzat || (!PotCrearOEliminar && partitEditant.Id <= 0);

    /// <summary>
    /// Every caller that is not MASTER gets the control query on the way back and on the way to the
    /// live screen.
    /// </summary>
    private string SufixPerfil => EsMaster ? "" : "?perfil=control";
    private string RutaTornar => "/pista" + SufixPerfil;

    private string MissatgeSessioControl
        => string.IsNullOrWhiteSpace(SessioClient.Missatge)
            ? "No hi ha cap sessió CONTROL TOTAL autoritzada en aquest navegador."
            : SessioClient.Missatge;

    private List<Partit> partits = [];
    private List<Equip> equips = [];
    private Partit partitEditant = new();
    private string missatge = "";
    private string tipusMissatge = "info";

    /// <summary>
    /// Open matches come first, newest date first and earlier time first within a date; finished
    /// ones follow, latest finishing date first, falling back to the match date when none is
    /// stored. Example: open ones on 10 May at 18:00 and 20:00, then one finished on 3 May, list in
    /// that order.
    /// </summary>
    private IEnumerable<Partit> PartitsOrdenats
        => partits.Where(p => !p.Finalitzat).OrderByDescending(p => p.Data).ThenBy(p => p.Hora)
            .Concat(partits.Where(p => p.Finalitzat).OrderByDescending(p => p.DataFinalitzacio ?? p.Data));

    protected override void OnInitialized()
    {
        // Subscribed before the redirect below can return, and removed again in Dispose.
        SessioClient.OnCanvi += QuanCanviaSessio;

        if (PerfilActual is PerfilDorreVel.Marcador or PerfilDorreVel.Canvis)
        {
            Navegacio.NavigateTo("/directe?perfil=" + PerfilService.ObtenirValorRuta(PerfilActual));
            return;
        }

        // Only the CONTROL TOTAL profile reserves a session, labelled for this device;
        // EsControlTotal then reads from SessioClient whether it was authorised.
        if (PerfilEsControlTotal)
            SessioClient.Reservar(PerfilDorreVel.ControlTotal, DispositiuClient.CrearEtiqueta(SessioClient.IdSessio));

        CarregarDades();
        // With no stored match the editor keeps the empty new Partit the field starts with.
        var primer = PartitsOrdenats.FirstOrDefault();
        if (primer is not null)
            EditarPartit(primer);
    }

    /// <summary>
    /// Repeats the reservation made in OnInitialized, so a refused or lost CONTROL TOTAL session
    /// can be asked for again without reloading the page.
    /// </summary>
    private void TornarAProvarControl()
        => SessioClient.Reservar(PerfilDorreVel.ControlTotal, DispositiuClient.CrearEtiqueta(SessioClient.IdSessio));

    /// <summary>
    /// The event may arrive outside the renderer's context, so the redraw goes through InvokeAsync
    /// and its task is discarded.
    /// </summary>
    private void QuanCanviaSessio() => _ = InvokeAsync(StateHasChanged);

    private void CarregarDades()
    {
        equips = DadesService.CarregarEquips();
        partits = DadesService.CarregarPartits();
    }

    private void CrearPartitNou()
    {
        partitEditant = new Partit();
        MostrarMissatge("Nou partit de pista preparat.", "info");
    }

    private void EditarPartit(Partit partit)
    {
        // A copy, so unsaved changes never touch the listed match.
        partitEditant = DadesService.BuscarPartitPerId(partit.Id) ?? partit;
        // Ids show padded to three digits, so 7 appears as 007.
        MostrarMissatge(partitEditant.Finalitzat ? $"Partit finalitzat: {partitEditant.ResultatFinal}." : $"Editant el partit {partitEditant.Id:000}.", partitEditant.Finalitzat ? "success" : "info");
    }

    private void CanviarEquipLocal(ChangeEventArgs e)
    {
        // The select's values are team codes; a value matching no loaded team clears both code and
        // name, so the two never disagree.
        var equip = equips.FirstOrDefault(x => x.CodiEquip == e.Value?.ToString());
        partitEditant.EquipLocalCodi = equip?.CodiEquip ?? "";
        partitEditant.EquipLocal = equip?.NomEquip ?? "";
    }

    private void CanviarEquipVisitant(ChangeEventArgs e)
    {
        var equip = equips.FirstOrDefault(x => x.CodiEquip == e.Value?.ToString());
        partitEditant.EquipVisitantCodi = equip?.CodiEquip ?? "";
        partitEditant.EquipVisitant = equip?.NomEquip ?? "";
    }

    /// <summary>
    /// Empty when the match can be stored: both teams chosen, stored and different, and a date.
    /// </summary>
    internal string ValidarPartit(Partit partit)
    {
        // Checks run in order and the first failure's message is returned; codes are compared
        // ignoring case, and BuscarEquip falls back to the stored name when a code finds nothing.
        if (string.IsNullOrWhiteSpace(partit.EquipLocalCodi))
            return "⚠️ Cal seleccionar l'equip local.";
        if (string.IsNullOrWhiteSpace(partit.EquipVisitantCodi))
            return "⚠️ Cal seleccionar l'equip visitant.";
        if (string.Equals(partit.EquipLocalCodi, partit.EquipVisitantCodi, StringComparison.OrdinalIgnoreCase))
            return "⚠️ L'equip local i el visitant no poden ser el mateix.";
        if (DadesService.BuscarEquip(partit.EquipLocalCodi, partit.EquipLocal) is null || DadesService.BuscarEquip(partit.EquipVisitantCodi, partit.EquipVisitant) is null)
            return "⚠️ No s'han pogut recuperar els dos equips del partit.";
        // A date left at its type's default counts as not given.
        if (partit.Data == default)
            return "⚠️ Cal indicar la data del partit.";
        return "";
    }

    /// <summary>
    /// True only when validation passes and the store accepts the match. A new match gets its Id
    /// written onto partitEditant itself by DesarPerId, and the DEMO limit may refuse it, which
    /// lands in the catch.
    /// </summary>
    private bool Desar()
    {
        var error = ValidarPartit(partitEditant);
        if (!string.IsNullOrWhiteSpace(error))
        {
            MostrarMissatge(error, "error");
            return false;
        }

        try
        {
            DadesService.GuardarPartit(partitEditant);
            // Reloading keeps the list in step with what was just stored.
            CarregarDades();
            return true;
        }
        catch (Exception ex)
        {
            MostrarMissatge("⚠️ No s'ha pogut desar el partit: " + ex.Message, "error");
            return false;
        }
    }

    private void GuardarPartitActual()
    {
        // The same lock the editor shows, checked again here so a blocked editor can't save.
        if (EditorBloquejat)
            return;

        if (Desar())
            MostrarMissatge($"✅ Partit {partitEditant.EquipLocal} vs {partitEditant.EquipVisitant} desat.", "success");
    }

    private void EliminarPartitActual()
    {
        // Only MASTER deletes, and only a match already stored.
        if (!PotCrearOEliminar || partitEditant.Id <= 0)
            return;

        var id = partitEditant.Id;
        DadesService.EsborrarPartit(id);

        // A deleted match leaves the live screen, so its state can't be saved onto the next match
        // that takes the same id.
        if (PartitService.IdPartit == id)
            PartitService.TancarPartitCarregat();
        CarregarDades();
        // The editor empties rather than moving on to another match.
        partitEditant = new Partit();
        MostrarMissatge($"Partit {id:000} eliminat.", "success");
    }

    private void CarregarIObrirDirecte()
    {
        // Short-circuits in order, so Desar runs only when every other check passes; a match not
        // yet stored (Id 0 or below) is not launched, and saving first makes the live screen start
        // from the stored edits.
        if (!AccesGestioAutoritzat || !PerfilService.PotLlancarDirecte(PerfilActual) || partitEditant.Finalitzat || partitEditant.Id <= 0 || !Desar())
            return;

        // Validation has found both teams.
        var local = DadesService.BuscarEquip(partitEditant.EquipLocalCodi, partitEditant.EquipLocal)!;
        var visitant = DadesService.BuscarEquip(partitEditant.EquipVisitantCodi, partitEditant.EquipVisitant)!;
        // PartitService is registered as a singleton, so the loaded match is shared by every
        // circuit of the app.
        PartitService.CarregarPartit(partitEditant, local, visitant);
        Navegacio.NavigateTo("/directe" + SufixPerfil);
    }

    private void MostrarMissatge(string text, string tipus)
    {
        missatge = text;
        tipusMissatge = tipus;
    }

    public void Dispose() => SessioClient.OnCanvi -= QuanCanviaSessio;
}
