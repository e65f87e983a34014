using ZenriNex.Models;
using static ZenriNex.Services.DadesDorreVelService;

namespace ZenriNex.Services;

/// <summary>
/// Beach data: categories, teams and matches, in files of their own beside the indoor ones. The
/// DEMO limit counts these teams and matches with the indoor ones.
/// </summary>
public sealed class DadesPlatjaService(ConfiguracioCentralService configuracioCentral)
{
    private const string FitxerCategories = "categories_platja.json";

    public List<CategoriaPlatja> CarregarCategories() => Llegir<CategoriaPlatja>(configuracioCentral, FitxerCategories);

    public int GenerarNouIdCategoria() => CarregarCategories().Select(c => c.Id).DefaultIfEmpty(0).Max() + 1;

    public void GuardarCategoria(CategoriaPlatja categoria)
    {
        lock (Bloqueig)
        {
            var categories = CarregarCategories();
            if (categoria.Id <= 0)
                categoria.Id = GenerarNouIdCategoria();
            categories.RemoveAll(c => c.Id == categoria.Id);
            categories.Add(categoria);
            Escriure(configuracioCentral, FitxerCategories, categories.OrderBy(c => c.Id).ToList());
        }
    }

    public void EsborrarCategoria(int id)
    {
        lock (Bloqueig)
        {
            var categories = CarregarCategories();
            categories.RemoveAll(c => c.Id == id);
            Escriure(configuracioCentral, FitxerCategories, categories);
        }
    }

    public List<EquipPlatja> CarregarEquips() => Llegir<EquipPlatja>(configuracioCentral, FitxerEquipsPlatja);

    /// <summary>
    /// A new team (Id 0 or below) gets the next Id and counts against the DEMO limit; a blank code
    /// is generated.
    /// </summary>
    public void GuardarEquip(EquipPlatja equip)
    {
        lock (Bloqueig)
        {
            var equips = CarregarEquips();
            if (equip.Id <= 0 || equips.All(e => e.Id != equip.Id))
                ComprovarPlacaDemo(configuracioCentral, FitxerEquips, FitxerEquipsPlatja, MaximEquipsDemo, "equips");
            if (equip.Id <= 0)
                equip.Id = equips.Select(e => e.Id).DefaultIfEmpty(0).Max() + 1;
            if (string.IsNullOrWhiteSpace(equip.CodiEquip))
                equip.CodiEquip = GenerarCodiEquip(equips);
            equips.RemoveAll(e => e.Id == equip.Id);
            equips.Add(equip);
            Escriure(configuracioCentral, FitxerEquipsPlatja, equips.OrderBy(e => e.Id).ToList());
        }
    }

    public void EsborrarEquip(int id)
    {
        lock (Bloqueig)
        {
            var equips = CarregarEquips();
            equips.RemoveAll(e => e.Id == id);
            Escriure(configuracioCentral, FitxerEquipsPlatja, equips);
        }
    }

    /// <summary>"PLATJA001", "PLATJA002"...: the first number no beach team's code uses.</summary>
    private static string GenerarCodiEquip(List<EquipPlatja> equips)
    {
        var codisUsats = equips.Select(e => e.CodiEquip).ToHashSet(StringComparer.OrdinalIgnoreCase);
        int n = 1;
        while (codisUsats.Contains($"PLATJA{n:000}"))
            n++;
        return $"PLATJA{n:000}";
    }

    public EquipPlatja? BuscarEquip(string codi, string nom)
    {
        var equips = CarregarEquips();
        return equips.FirstOrDefault(e => !string.IsNullOrWhiteSpace(codi) && string.Equals(e.CodiEquip, codi.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? equips.FirstOrDefault(e => !string.IsNullOrWhiteSpace(nom) && string.Equals(e.NomEquip.Trim(), nom.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public List<PartitPlatja> CarregarPartits() => Llegir<PartitPlatja>(configuracioCentral, FitxerPartitsPlatja);

    public void GuardarPartit(PartitPlatja partit)
    {
        lock (Bloqueig)
        {
            var partits = CarregarPartits();
            if (partit.Id <= 0 || partits.All(p => p.Id != partit.Id))
                ComprovarPlacaDemo(configuracioCentral, FitxerPartits, FitxerPartitsPlatja, MaximPartitsDemo, "partit");
            if (partit.Id <= 0)
                partit.Id = partits.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1;
            partits.RemoveAll(p => p.Id == partit.Id);
            partits.Add(partit);
            Escriure(configuracioCentral, FitxerPartitsPlatja, partits.OrderBy(p => p.Id).ToList());
        }
    }

    public void EsborrarPartit(int id)
    {
        lock (Bloqueig)
        {
            var partits = CarregarPartits();
            partits.RemoveAll(p => p.Id == id);
            Escriure(configuracioCentral, FitxerPartitsPlatja, partits);
        }
    }
}
