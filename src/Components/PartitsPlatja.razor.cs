/*
 * Code-behind for a Blazor page that lists beach matches, edits one of them in a form, saves or
 * deletes it, and hands it to the live screen. Teams, categories and matches come from DadesPlatja
 * into three lists, and the form always works on a detached copy made by CopiarPartit, so the
 * lists change only after a save and reload. Choosing a format clears any category or team that no
 * longer fits, and the selection handlers turn chosen ids into stored names and codes. Saving
 * validates, writes, reloads and re-copies the match. Loading to the live screen also validates
 * and saves, then fills EstatPlatja and navigates.
 */
using Microsoft.AspNetCore.Components;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components;

public partial class PartitsPlatja
{
    [Inject]
    private NavigationManager Navegacio { get; set; } = default!;

    [Inject]
    private PartitPlatjaStateService EstatPlatja { get; set; } = default!;

    [Inject]
    private DadesPlatjaService DadesPlatja { get; set; } = default!;

    /// <summary>
    /// Matches are reloaded from the service after each save or delete, while teams and categories
    /// are only read once, at initialisation.
    /// </summary>
    private List<PartitPlatja> partits = new();
    private List<EquipPlatja> equips = new();
    private List<CategoriaPlatja> categories = new();

    /// <summary>
    /// Working copy bound to the form; an Id of zero or less marks a match that has never been
    /// saved, which blocks delete and live loading.
    /// </summary>
    private PartitPlatja partitEditant = CrearPartitBuit();

    private string missatge = "";
    /// <summary>
    /// Holds "info", "success" or "error", set together with the text by MostrarMissatge.
    /// </summary>
    private string tipusMissatge = "info";

    /// <summary>
    /// Any format other than QuatreContraQuatre is labelled 2 × 2.
    /// </summary>
    private string NomFormatActual =>
        partitEditant.Format == FormatPlatja.QuatreContraQuatre
            ? "4 × 4"
            : "2 × 2";

    /// <summary>
    /// Pending matches, newest date first; on the same date they sort by the Hora text, then by
    /// ascending Id.
    /// </summary>
    private List<PartitPlatja> PartitsPreparats =>
        partits
            .Where(p => !p.Finalitzat)
            .OrderByDescending(p => p.Data)
            .ThenBy(p => p.Hora)
            .ThenBy(p => p.Id)
            .ToList();

    /// <summary>
    /// Finished matches sort by finish date, falling back to the match date when it is null, newest
    /// first; ties put the higher Id first.
    /// </summary>
    private List<PartitPlatja> PartitsFinalitzats =>
        partits
            .Where(p => p.Finalitzat)
            .OrderByDescending(p => p.DataFinalitzacio ?? p.Data)
            .ThenByDescending(p => p.Id)
            .ToList();

    /// <summary>
    /// Pending matches are listed before finished ones.
    /// </summary>
    private IEnumerable<PartitPlatja> PartitsOrdenats =>
        PartitsPreparats.Concat(PartitsFinalitzats);

    /// <summary>
    /// Recomputed on each read, so the team options follow the current format and hide inactive
    /// teams.
    /// </summary>
    private IEnumerable<EquipPlatja> EquipsCompatibles =>
        equips
            .Where(e => e.Actiu && e.Format == partitEditant.Format)
            .OrderBy(e => e.NomEquip);

    private IEnumerable<CategoriaPlatja> CategoriesCompatibles =>
        categories
            .Where(c => c.Activa && c.Format == partitEditant.Format)
            .OrderBy(c => c.Nom);

    /// <summary>
    /// Opens the first pending match, or else the newest finished one, or else a blank form.
    /// </summary>
    protected override void OnInitialized()
    {
        CarregarDades();

        var primer =
            PartitsPreparats.FirstOrDefault() ??
            PartitsFinalitzats.FirstOrDefault();

        if (primer is not null)
        {
            EditarPartit(primer);
            return;
        }

        CrearPartitNou();
    }

    private void CarregarDades()
    {
        equips = DadesPlatja.CarregarEquips();
        categories = DadesPlatja.CarregarCategories();
        CarregarPartits();
    }

    /// <summary>
    /// Only the match list is refreshed; team and category lists keep their first load.
    /// </summary>
    private void CarregarPartits()
    {
        partits = DadesPlatja.CarregarPartits();
    }

    private void CrearPartitNou()
    {
        partitEditant = CrearPartitBuit();
        MostrarMissatge("Nou partit de platja preparat.", "info");
    }

    private void EditarPartit(PartitPlatja partit)
    {
        // Editing a copy keeps unsaved form changes out of the list until GuardarPartit succeeds.
        partitEditant = CopiarPartit(partit);

        if (partitEditant.Finalitzat)
        {
            // Ids are padded to three digits, so id 7 shows as "007".
            MostrarMissatge(
                string.IsNullOrWhiteSpace(partitEditant.ResultatFinal)
                    ? $"Partit {partitEditant.Id:000} finalitzat."
                    : $"Partit finalitzat: {partitEditant.ResultatFinal}.",
                "success");
        }
        else
        {
            MostrarMissatge($"Editant el partit {partitEditant.Id:000}.", "info");
        }
    }

    private void CanviarFormat(ChangeEventArgs e)
    {
        // A value that is not a number or not a defined FormatPlatja leaves the format unchanged,
        // but the cleanup below still runs.
        if (int.TryParse(e.Value?.ToString(), out var valor) &&
            Enum.IsDefined(typeof(FormatPlatja), valor))
        {
            partitEditant.Format = (FormatPlatja)valor;
        }

        NetejarSeleccionsIncompatibles();
    }

    private void CanviarCategoria(ChangeEventArgs e)
    {
        // An empty or unparsable selection becomes id 0, which matches no category and stores an
        // empty name.
        var id = int.TryParse(e.Value?.ToString(), out var valor) ? valor : 0;

        partitEditant.CategoriaId = id;

        var categoria = categories.FirstOrDefault(c => c.Id == id);
        partitEditant.Categoria = categoria?.NomComplet ?? "";
    }

    private void CanviarEquipLocal(ChangeEventArgs e)
    {
        var id = int.TryParse(e.Value?.ToString(), out var valor) ? valor : 0;

        partitEditant.EquipLocalId = id;

        var equip = equips.FirstOrDefault(x => x.Id == id);
        partitEditant.EquipLocal = equip?.NomEquip ?? "";
        // The code is kept beside the name so ValidarPartitActual can find the team through
        // BuscarEquip when its id is not in the loaded list.
        partitEditant.EquipLocalCodi = equip?.CodiEquip ?? "";
    }

    private void CanviarEquipVisitant(ChangeEventArgs e)
    {
        var id = int.TryParse(e.Value?.ToString(), out var valor) ? valor : 0;

        partitEditant.EquipVisitantId = id;

        var equip = equips.FirstOrDefault(x => x.Id == id);
        partitEditant.EquipVisitant = equip?.NomEquip ?? "";
        partitEditant.EquipVisitantCodi = equip?.CodiEquip ?? "";
    }

    /// <summary>
    /// A selection is cleared when its id is not in the loaded list (id 0 included) or its format
    /// differs; for example, switching a 2 × 2 match with two 2 × 2 teams to 4 × 4 empties both
    /// teams and the category.
    /// </summary>
    private void NetejarSeleccionsIncompatibles()
    {
        var categoria = categories.FirstOrDefault(c => c.Id == partitEditant.CategoriaId);
        if (categoria is null || categoria.Format != partitEditant.Format)
        {
            partitEditant.CategoriaId = 0;
            partitEditant.Categoria = "";
        }

        var equipLocal = equips.FirstOrDefault(e => e.Id == partitEditant.EquipLocalId);
        if (equipLocal is null || equipLocal.Format != partitEditant.Format)
        {
            partitEditant.EquipLocalId = 0;
            partitEditant.EquipLocal = "";
            partitEditant.EquipLocalCodi = "";
        }

        var equipVisitant = equips.FirstOrDefault(e => e.Id == partitEditant.EquipVisitantId);
        if (equipVisitant is null || equipVisitant.Format != partitEditant.Format)
        {
            partitEditant.EquipVisitantId = 0;
            partitEditant.EquipVisitant = "";
            partitEditant.EquipVisitantCodi = "";
        }
    }

    private void GuardarPartitActual()
    {
        // Finished matches are read-only here, so no save is attempted.
        if (partitEditant.Finalitzat)
        {
            MostrarMissatge("⚠️ Aquest partit ja està finalitzat i no es pot modificar.", "error");
            return;
        }

        var error = ValidarPartitActual();
        if (!string.IsNullOrWhiteSpace(error))
        {
            MostrarMissatge(error, "error");
            return;
        }

        try
        {
            DadesPlatja.GuardarPartit(partitEditant);

            // The id is read after the save and used to find the stored record in the reloaded
            // list.
            var id = partitEditant.Id;

            CarregarPartits();

            var partitGuardat = partits.FirstOrDefault(p => p.Id == id);

            if (partitGuardat is not null)
            {
                // Re-copying shows whatever the stored record now holds; if no record has that id,
                // the working copy stays as it was.
                partitEditant = CopiarPartit(partitGuardat);
            }

            MostrarMissatge(
                $"✅ Partit {partitEditant.EquipLocal} vs {partitEditant.EquipVisitant} desat.",
                "success");
        }
        catch (Exception ex)
        {
            MostrarMissatge(
                "⚠️ No s'ha pogut desar el partit: " + ex.Message,
                "error");
        }
    }

    private void EliminarPartitActual()
    {
        // A never-saved match has nothing to delete, so it returns without a message.
        if (partitEditant.Id <= 0)
        {
            return;
        }

        try
        {
            var idEliminat = partitEditant.Id;

            DadesPlatja.EsborrarPartit(idEliminat);

            // A deleted match leaves the live screen, so its state can't be saved onto the next
            // match that takes the same id.
            if (EstatPlatja.IdPartit == idEliminat)
                EstatPlatja.TancarPartitCarregat();
            CarregarPartits();

            // Picks the next match in the same way as OnInitialized.
            var primer =
                PartitsPreparats.FirstOrDefault() ??
                PartitsFinalitzats.FirstOrDefault();

            if (primer is not null)
            {
                EditarPartit(primer);
            }
            else
            {
                CrearPartitNou();
            }

            // Set last, so it replaces the message that EditarPartit or CrearPartitNou has just
            // shown.
            MostrarMissatge(
                $"Partit {idEliminat:000} eliminat.",
                "success");
        }
        catch (Exception ex)
        {
            MostrarMissatge(
                "⚠️ No s'ha pogut eliminar el partit: " + ex.Message,
                "error");
        }
    }

    /// <summary>
    /// Returns the first failing check in order, or an empty string when the match is valid;
    /// callers test with IsNullOrWhiteSpace.
    /// </summary>
    private string ValidarPartitActual()
    {
        if (partitEditant.EquipLocalId <= 0)
        {
            return "⚠️ Cal seleccionar l'equip local.";
        }

        if (partitEditant.EquipVisitantId <= 0)
        {
            return "⚠️ Cal seleccionar l'equip visitant.";
        }

        if (partitEditant.EquipLocalId == partitEditant.EquipVisitantId)
        {
            return "⚠️ L'equip local i el visitant no poden ser el mateix.";
        }

        // A team not found by id in the loaded list is looked up by its stored code and name.
        var equipLocal =
            equips.FirstOrDefault(e => e.Id == partitEditant.EquipLocalId) ??
            DadesPlatja.BuscarEquip(partitEditant.EquipLocalCodi, partitEditant.EquipLocal);

        var equipVisitant =
            equips.FirstOrDefault(e => e.Id == partitEditant.EquipVisitantId) ??
            DadesPlatja.BuscarEquip(partitEditant.EquipVisitantCodi, partitEditant.EquipVisitant);

        if (equipLocal is null)
        {
            return "⚠️ No s'ha pogut recuperar l'equip local guardat.";
        }

        if (equipVisitant is null)
        {
            return "⚠️ No s'ha pogut recuperar l'equip visitant guardat.";
        }

        // Both teams must share the match's format, even after a format change.
        if (equipLocal.Format != partitEditant.Format ||
            equipVisitant.Format != partitEditant.Format)
        {
            return "⚠️ Els dos equips han de coincidir amb el format 2 × 2 o 4 × 4 del partit.";
        }

        // An unset DateTime counts as a missing date.
        if (partitEditant.Data == default)
        {
            return "⚠️ Cal indicar la data del partit.";
        }

        return "";
    }

    /// <summary>
    /// The checks run in order: not finished, saved at least once, then valid; only then are the
    /// teams resolved, the match saved and the live state loaded.
    /// </summary>
    private void CarregarIObrirDirecte()
    {
        if (partitEditant.Finalitzat)
        {
            MostrarMissatge("⚠️ Aquest partit ja està finalitzat i no es pot tornar a obrir.", "error");
            return;
        }

        if (partitEditant.Id <= 0)
        {
            MostrarMissatge("⚠️ Desa el partit abans de carregar-lo al Directe.", "error");
            return;
        }

        var error = ValidarPartitActual();
        if (!string.IsNullOrWhiteSpace(error))
        {
            MostrarMissatge(error, "error");
            return;
        }

        // The teams are resolved again because ValidarPartitActual returns only the error text,
        // not the teams it found.
        var equipLocal =
            equips.FirstOrDefault(e => e.Id == partitEditant.EquipLocalId)
            ?? DadesPlatja.BuscarEquip(
                partitEditant.EquipLocalCodi,
                partitEditant.EquipLocal);

        var equipVisitant =
            equips.FirstOrDefault(e => e.Id == partitEditant.EquipVisitantId)
            ?? DadesPlatja.BuscarEquip(
                partitEditant.EquipVisitantCodi,
                partitEditant.EquipVisitant);

        if (equipLocal is null || equipVisitant is null)
        {
            MostrarMissatge(
                "⚠️ No s'han pogut recuperar els dos equips del partit.",
                "error");

            return;
        }

        try
        {
            // Saving first keeps the stored match equal to the copy handed to the live screen.
            DadesPlatja.GuardarPartit(partitEditant);

            EstatPlatja.CarregarPartit(
                partitEditant,
                equipLocal,
                equipVisitant);

            // Navigation happens only after the save and the state load succeed; an exception
            // keeps the user on this page with the error shown.
            Navegacio.NavigateTo("/platja/directe");
        }
        catch (Exception ex)
        {
            MostrarMissatge(
                "⚠️ No s'ha pogut carregar el partit al Directe: " + ex.Message,
                "error");
        }
    }

    private void MostrarMissatge(string text, string tipus)
    {
        missatge = text;
        tipusMissatge = tipus;
    }

    private static PartitPlatja CrearPartitBuit()
    {
        // A new match defaults to 2 × 2 on today's date, and its default Id of 0 marks it as
        // unsaved.
        return new PartitPlatja
        {
            Format = FormatPlatja.DosContraDos,
            Data = DateTime.Today
        };
    }

    /// <summary>
    /// Copies every field one by one, turning null strings into empty ones so the form binds to
    /// non-null values; a field added to PartitPlatja but not listed here is lost when a match is
    /// edited and saved.
    /// </summary>
    private static PartitPlatja CopiarPartit(PartitPlatja p)
    {
        return new PartitPlatja
        {
            Id = p.Id,
            Format = p.Format,
            Data = p.Data,
            Hora = p.Hora ?? "",
            Jornada = p.Jornada ?? "",
            Competicio = p.Competicio ?? "",
            Categoria = p.Categoria ?? "",
            CategoriaId = p.CategoriaId,
            EquipLocalId = p.EquipLocalId,
            EquipLocalCodi = p.EquipLocalCodi ?? "",
            EquipLocal = p.EquipLocal ?? "",
            EquipVisitantId = p.EquipVisitantId,
            EquipVisitantCodi = p.EquipVisitantCodi ?? "",
            EquipVisitant = p.EquipVisitant ?? "",
            Ubicacio = p.Ubicacio ?? "",
            Pista = p.Pista ?? "",
            ArbitrePrincipal = p.ArbitrePrincipal ?? "",
            ArbitreSecundari = p.ArbitreSecundari ?? "",
            Anotador = p.Anotador ?? "",
            Observacions = p.Observacions ?? "",
            Finalitzat = p.Finalitzat,
            DataFinalitzacio = p.DataFinalitzacio,
            ResultatFinal = p.ResultatFinal ?? "",
            ResultatsSetsFinals = p.ResultatsSetsFinals ?? "",
            DuradaFinal = p.DuradaFinal ?? "",
            RutaResumExportat = p.RutaResumExportat ?? ""
        };
    }
}
