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
        => DesarPerId(configuracioCentral, FitxerCategories, categoria, c => c.Id, (c, id) => c.Id = id);

    public void EsborrarCategoria(int id) => EsborrarPerId<CategoriaPlatja>(configuracioCentral, FitxerCategories, id, c => c.Id);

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
            if (string.IsNullOrWhiteSpace(equip.CodiEquip))
                equip.CodiEquip = GenerarCodiEquip(equips);
            DesarPerId(configuracioCentral, FitxerEquipsPlatja, equip, e => e.Id, (e, id) => e.Id = id);
        }
    }

    public void EsborrarEquip(int id) => EsborrarPerId<EquipPlatja>(configuracioCentral, FitxerEquipsPlatja, id, e => e.Id);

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
        => DesarPerId(configuracioCentral, FitxerPartitsPlatja, partit, p => p.Id, (p, id) => p.Id = id,
            () => ComprovarPlacaDemo(configuracioCentral, FitxerPartits, FitxerPartitsPlatja, MaximPartitsDemo, "partit"));

    public void EsborrarPartit(int id) => EsborrarPerId<PartitPlatja>(configuracioCentral, FitxerPartitsPlatja, id, p => p.Id);
}
