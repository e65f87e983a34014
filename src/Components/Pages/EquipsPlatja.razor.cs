using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages;

/// <summary>
/// Beach teams, in the manner of CategoriesPlatja: the list on the left and an editor working on
/// a detached copy on the right. Every action goes through DadesPlatjaService, and the list is
/// reloaded from it afterwards.
/// </summary>
public partial class EquipsPlatja
{
    /// <summary>The most OpenReadStream accepts for one crest, as on the indoor teams page.</summary>
    private const long MaxLogoBytes = 8 * 1024 * 1024;

    private static readonly HashSet<string> ExtensionsLogoPermeses = new(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg", ".webp", ".gif"
    };

    [Inject] private DadesPlatjaService DadesPlatja { get; set; } = default!;
    [Inject] private DadesDorreVelService DadesService { get; set; } = default!;

    private List<EquipPlatja> equips = new();
    private List<CategoriaPlatja> categories = new();
    private EquipPlatja equipEditant = new();

    private string missatge = "";
    private string tipusMissatge = "info";

    private static string NomFormat(FormatPlatja format) =>
        format == FormatPlatja.QuatreContraQuatre ? "4 × 4" : "2 × 2";

    private IEnumerable<CategoriaPlatja> CategoriesCompatibles =>
        categories
            .Where(c => c.Activa && c.Format == equipEditant.Format)
            .OrderBy(c => c.Nom);

    private static string TextPlantilla(EquipPlatja equip) =>
        (equip.PlantillaCompleta ? "Plantilla completa" : "Plantilla incompleta")
        + $" · {equip.Jugadors.Count(j => j.Actiu)}/{equip.NombreJugadorsReglamentaris} jugadors";

    protected override void OnInitialized()
    {
        CarregarDades();

        if (equips.Count > 0)
            EditarEquip(equips[0]);
        else
            CrearEquipNou();
    }

    private void CarregarDades()
    {
        equips = DadesPlatja.CarregarEquips();
        categories = DadesPlatja.CarregarCategories();
    }

    private void CrearEquipNou()
    {
        equipEditant = new EquipPlatja();
        MostrarMissatge("Nou equip de platja preparat.", "info");
    }

    private void EditarEquip(EquipPlatja equip)
    {
        // A round trip through JSON gives a copy whose players and staff are detached as well.
        equipEditant = JsonSerializer.Deserialize<EquipPlatja>(JsonSerializer.Serialize(equip))!;
        MostrarMissatge("Editant: " + equipEditant.NomEquip, "info");
    }

    private void CanviarFormat(ChangeEventArgs e)
    {
        if (int.TryParse(e.Value?.ToString(), out var valor) && Enum.IsDefined(typeof(FormatPlatja), valor))
            equipEditant.Format = (FormatPlatja)valor;

        // A category of the other format no longer fits the team.
        if (CategoriesCompatibles.All(c => c.Id != equipEditant.CategoriaId))
        {
            equipEditant.CategoriaId = 0;
            equipEditant.Categoria = "";
        }
    }

    private void CanviarCategoria(ChangeEventArgs e)
    {
        var id = int.TryParse(e.Value?.ToString(), out var valor) ? valor : 0;
        equipEditant.CategoriaId = id;
        equipEditant.Categoria = categories.FirstOrDefault(c => c.Id == id)?.NomComplet ?? "";
    }

    private void AfegirJugador() =>
        equipEditant.Jugadors.Add(new JugadorPlatja { Id = equipEditant.Jugadors.Select(j => j.Id).DefaultIfEmpty(0).Max() + 1 });

    private void AfegirStaff() =>
        equipEditant.Staff.Add(new StaffPlatja { Id = equipEditant.Staff.Select(s => s.Id).DefaultIfEmpty(0).Max() + 1 });

    /// <summary>
    /// The file is copied to the logos folder as soon as it is chosen, as on the indoor teams page;
    /// RutaEscut keeps the bare file name, served at /logos/.
    /// </summary>
    private async Task SeleccionarEscut(InputFileChangeEventArgs e)
    {
        var file = e.File;
        var extensio = Path.GetExtension(file.Name).ToLowerInvariant();

        if (!ExtensionsLogoPermeses.Contains(extensio))
        {
            MostrarMissatge("⚠️ Format d'escut no admès. Fes servir PNG, JPG, JPEG, WEBP o GIF.", "error");
            return;
        }

        try
        {
            Directory.CreateDirectory(DadesService.CarpetaLogos);

            var nomFitxer = string.Join("_", Path.GetFileNameWithoutExtension(file.Name)
                .Split(Path.GetInvalidFileNameChars().Append(' ').ToArray(), StringSplitOptions.RemoveEmptyEntries));
            nomFitxer = (nomFitxer.Length == 0 ? "logo" : nomFitxer) + extensio;

            // As on the indoor page: a taken name gets a number, and a file too large is refused
            // when the upload is opened, before anything is written.
            var nomBase = Path.GetFileNameWithoutExtension(nomFitxer);
            for (var n = 2; File.Exists(Path.Combine(DadesService.CarpetaLogos, nomFitxer)); n++)
                nomFitxer = nomBase + "_" + n + extensio;

            await using (var lectura = file.OpenReadStream(MaxLogoBytes))
            await using (var stream = new FileStream(Path.Combine(DadesService.CarpetaLogos, nomFitxer), FileMode.Create))
            {
                await lectura.CopyToAsync(stream);
            }

            equipEditant.RutaEscut = nomFitxer;
            MostrarMissatge("✅ Escut copiat: " + nomFitxer + ". Recorda desar l'equip.", "success");
        }
        catch (Exception ex)
        {
            MostrarMissatge("⚠️ No s'ha pogut copiar l'escut: " + ex.Message, "error");
        }
    }

    private void GuardarEquipActual()
    {
        if (string.IsNullOrWhiteSpace(equipEditant.NomEquip))
        {
            MostrarMissatge("⚠️ Cal indicar el nom de l'equip.", "error");
            return;
        }

        try
        {
            // The service gives a new team its Id and, when left blank, its code.
            DadesPlatja.GuardarEquip(equipEditant);

            var idDesat = equipEditant.Id;
            CarregarDades();

            var desat = equips.FirstOrDefault(e => e.Id == idDesat);
            if (desat != null)
                EditarEquip(desat);

            MostrarMissatge("✅ Equip " + equipEditant.NomEquip + " desat correctament.", "success");
        }
        catch (Exception ex)
        {
            // On failure the editor keeps its contents, so the user can correct them and save again.
            MostrarMissatge("⚠️ No s'ha pogut desar l'equip: " + ex.Message, "error");
        }
    }

    private void EliminarEquipActual()
    {
        if (equipEditant.Id <= 0)
            return;

        try
        {
            var nom = equipEditant.NomEquip;
            DadesPlatja.EsborrarEquip(equipEditant.Id);
            CarregarDades();

            if (equips.Count > 0)
                EditarEquip(equips[0]);
            else
                CrearEquipNou();

            MostrarMissatge("Equip " + nom + " eliminat.", "success");
        }
        catch (Exception ex)
        {
            MostrarMissatge("⚠️ No s'ha pogut eliminar l'equip: " + ex.Message, "error");
        }
    }

    private void MostrarMissatge(string text, string tipus)
    {
        missatge = text;
        tipusMissatge = tipus;
    }
}
