/*
 * Stores indoor teams, referees and matches as whole-list JSON files in the data folder: each
 * write reads the file, changes the list in memory and rewrites all of it. Writes take the static
 * Bloqueig, so a DEMO count and the write after it run as one step. Teams are keyed by CodiEquip,
 * referees and matches by Id through the shared DesarPerId and EsborrarPerId helpers. New teams
 * and matches pass ComprovarPlacaDemo, which counts the indoor and beach files together.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using ZenriNex.Models;

namespace ZenriNex.Services;

/// <summary>
/// Indoor data: teams, referees and matches, each list a JSON file in the settings' data folder.
/// The DEMO limit holds here and in DadesPlatjaService: 2 teams and 1 match in all, indoor and
/// beach together.
/// </summary>
public sealed class DadesDorreVelService(ConfiguracioCentralService configuracioCentral)
{
    /// <summary>
    /// The beach file names are kept here too, so the DEMO count can read both stores.
    /// </summary>
    internal const string FitxerEquips = "equips.json";
    internal const string FitxerPartits = "partits.json";
    internal const string FitxerEquipsPlatja = "equips_platja.json";
    internal const string FitxerPartitsPlatja = "partits_platja.json";
    private const string FitxerArbitres = "arbitres.json";

    internal const int MaximEquipsDemo = 2;
    internal const int MaximPartitsDemo = 1;

    /// <summary>One lock for both stores, since the DEMO limit counts their files together.</summary>
    internal static readonly object Bloqueig = new();

    private static readonly JsonSerializerOptions OpcionsJson = new() { WriteIndented = true };

    public string CarpetaLogos => configuracioCentral.Actual.CarpetaLogos;

    public List<Equip> CarregarEquips() => Llegir<Equip>(configuracioCentral, FitxerEquips);

    public void GuardarEquip(Equip equip)
    {
        lock (Bloqueig)
        {
            var equips = CarregarEquips();
            // Matched by code ignoring case; a match replaces the stored team whole.
            int index = equips.FindIndex(e => string.Equals(e.CodiEquip, equip.CodiEquip, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                equips[index] = equip;
            else
            {
                // Only a team with a new code is counted against the limit, never a replacement.
                // Example: one indoor and one beach team make 2, so a third throws.
                ComprovarPlacaDemo(configuracioCentral, FitxerEquips, FitxerEquipsPlatja, MaximEquipsDemo, "equips");
                equips.Add(equip);
            }
            Escriure(configuracioCentral, FitxerEquips, equips);
        }
    }

    /// <summary>
    /// Removes every team with that code, ignoring case; an unknown code rewrites the file
    /// unchanged.
    /// </summary>
    public void EsborrarEquip(string codi)
    {
        lock (Bloqueig)
        {
            var equips = CarregarEquips();
            equips.RemoveAll(e => string.Equals(e.CodiEquip, codi, StringComparison.OrdinalIgnoreCase));
            Escriure(configuracioCentral, FitxerEquips, equips);
        }
    }

    public Equip? BuscarEquip(string codi, string nom)
    {
        var equips = CarregarEquips();
        // Code first, trimmed and ignoring case; only when no code matches does a trimmed,
        // case-insensitive name match count. A blank code or name skips its search.
        return equips.FirstOrDefault(e => !string.IsNullOrWhiteSpace(codi) && string.Equals(e.CodiEquip, codi.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? equips.FirstOrDefault(e => !string.IsNullOrWhiteSpace(nom) && string.Equals(e.NomEquip.Trim(), nom.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The name's letters and digits, without accents, upper-cased and cut to eight; a number is
    /// added when a stored team already has that code.
    /// </summary>
    public string GenerarCodiEquip(string nom)
    {
        var lletres = new StringBuilder();
        // FormD splits an accented letter into its base and a mark, and only the base is kept.
        // Example: "Vòlei Nord 2" gives VOLEINORD2, cut to VOLEINOR; if taken, VOLEINOR2, then
        // VOLEINOR3.
        foreach (var c in (nom ?? "").Normalize(NormalizationForm.FormD))
        {
            if (char.IsLetterOrDigit(c) && CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                lletres.Append(char.ToUpperInvariant(c));
        }

        // A name without letters or digits gives EQUIP; the added number can take a code past
        // eight characters.
        var arrel = lletres.Length == 0 ? "EQUIP" : lletres.ToString()[..Math.Min(8, lletres.Length)];
        // Only indoor team codes are checked.
        var codisUsats = CarregarEquips().Select(e => e.CodiEquip).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var codi = arrel;
        for (int n = 2; codisUsats.Contains(codi); n++)
            codi = arrel + n;
        return codi;
    }

    public List<Arbitre> CarregarArbitres() => Llegir<Arbitre>(configuracioCentral, FitxerArbitres);

    public void GuardarArbitre(Arbitre arbitre)
        => DesarPerId(configuracioCentral, FitxerArbitres, arbitre, a => a.Id, (a, id) => a.Id = id);

    public void EsborrarArbitre(int id) => EsborrarPerId<Arbitre>(configuracioCentral, FitxerArbitres, id, a => a.Id);

    public List<Partit> CarregarPartits() => Llegir<Partit>(configuracioCentral, FitxerPartits);

    public Partit? BuscarPartitPerId(int id) => CarregarPartits().FirstOrDefault(p => p.Id == id);

    public void GuardarPartit(Partit partit)
        => DesarPerId(configuracioCentral, FitxerPartits, partit, p => p.Id, (p, id) => p.Id = id,
            () => ComprovarPlacaDemo(configuracioCentral, FitxerPartits, FitxerPartitsPlatja, MaximPartitsDemo, "partit"));

    public void EsborrarPartit(int id) => EsborrarPerId<Partit>(configuracioCentral, FitxerPartits, id, p => p.Id);

    /// <summary>
    /// Inserts or replaces by Id: an element not stored yet first passes siEsNou (which may throw),
    /// and one with Id 0 or below gets the next Id.
    /// </summary>
    internal static void DesarPerId<T>(ConfiguracioCentralService configuracio, string fitxer, T element, Func<T, int> id, Action<T, int> posarId, Action? siEsNou = null)
    {
        lock (Bloqueig)
        {
            var llista = Llegir<T>(configuracio, fitxer);
            // New means an Id of 0 or below or one not stored yet; only then does siEsNou run,
            // before anything changes, so a throw leaves the file as it was.
            if (id(element) <= 0 || llista.All(e => id(e) != id(element)))
                siEsNou?.Invoke();
            // Example: stored Ids 1 and 3 give a new element Id 4, set on the caller's own object.
            if (id(element) <= 0)
                posarId(element, llista.Select(id).DefaultIfEmpty(0).Max() + 1);
            // Removing before adding makes this a replace, and the file is written sorted by Id.
            llista.RemoveAll(e => id(e) == id(element));
            llista.Add(element);
            Escriure(configuracio, fitxer, llista.OrderBy(id).ToList());
        }
    }

    internal static void EsborrarPerId<T>(ConfiguracioCentralService configuracio, string fitxer, int idEsborrat, Func<T, int> id)
    {
        lock (Bloqueig)
        {
            var llista = Llegir<T>(configuracio, fitxer);
            // An unknown Id rewrites the file unchanged.
            llista.RemoveAll(e => id(e) == idEsborrat);
            Escriure(configuracio, fitxer, llista);
        }
    }

    /// <summary>
    /// Throws when the indoor and beach files together already hold the DEMO's maximum.
    /// </summary>
    internal static void ComprovarPlacaDemo(ConfiguracioCentralService configuracio, string fitxerPista, string fitxerPlatja, int maxim, string que)
    {
        // A missing file counts as zero; each count is the JSON array's length, read without
        // deserialising the elements.
        int total = Comptar(configuracio, fitxerPista) + Comptar(configuracio, fitxerPlatja);
        // At the maximum or above it throws, so with a limit of 1 match any stored match, indoor
        // or beach, blocks a new one.
        if (total >= maxim)
            throw new InvalidOperationException(
                $"S'ha assolit el límit de la versió DEMO: màxim {maxim} {que} entre Pista i Platja. Elimina'n un per crear-ne un de nou.");
    }

    private static int Comptar(ConfiguracioCentralService configuracio, string fitxer)
    {
        var ruta = Path.Combine(configuracio.CarpetaDades, fitxer);
        if (!File.Exists(ruta))
            return 0;
        using var json = JsonDocument.Parse(File.ReadAllText(ruta));
        return json.RootElement.GetArrayLength();
    }

    internal static List<T> Llegir<T>(ConfiguracioCentralService configuracio, string fitxer)
    {
        var ruta = Path.Combine(configuracio.CarpetaDades, fitxer);
        // A missing file gives an empty list, as does a file holding null.
        if (!File.Exists(ruta))
            return [];
        return JsonSerializer.Deserialize<List<T>>(File.ReadAllText(ruta), OpcionsJson) ?? [];
    }

    internal static void Escriure<T>(ConfiguracioCentralService configuracio, string fitxer, List<T> llista)
    {
        Directory.CreateDirectory(configuracio.CarpetaDades);
        // Creates the data folder on first write and replaces the file whole.
        File.WriteAllText(Path.Combine(configuracio.CarpetaDades, fitxer), JsonSerializer.Serialize(llista, OpcionsJson));
    }
}
