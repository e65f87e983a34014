using HtmlAgilityPack;
using ZenriNex.Models;

namespace ZenriNex.Services;

/// <summary>
/// What was read from a team's public page; the page shows it for review and saves it itself.
/// Equip is never null, so the review form can bind to it even when Correcte is false.
/// </summary>
public sealed class ResultatImportacioEquipEsVoley
{
    public bool Correcte { get; set; }

    public string Error { get; set; } = "";

    public Equip Equip { get; set; } = new();

    public List<string> Avisos { get; set; } = new();

    public string UrlEscut { get; set; } = "";

    public string AdrecaPavello { get; set; } = "";
}

/// <summary>
/// Reads a team's public page on the ESVoley federation site, at the address the user types.
/// The page holds the name in an element of class "nombre-equipo", a list of labelled data
/// (dt/dd: Categoría, Competición, Pabellón), the crest in img.escudo, and two tables:
/// "jugadores" (Dorsal, Nombre, Apellidos, Posición; the captain's row has class "capitan") and
/// "staff" (Nombre, Apellidos, Cargo). Nothing is saved here.
/// </summary>
public sealed class ImportacioEquipEsVoleyService(IHttpClientFactory httpClientFactory)
{
    public async Task<ResultatImportacioEquipEsVoley> LlegirEquipAsync(string url)
    {
        if (!Uri.TryCreate((url ?? "").Trim(), UriKind.Absolute, out var adreca) ||
            (adreca.Scheme != Uri.UriSchemeHttp && adreca.Scheme != Uri.UriSchemeHttps))
            return Fallada("L’adreça no és vàlida: ha de començar per http:// o https://.");

        string html;
        try
        {
            var client = httpClientFactory.CreateClient(nameof(ImportacioEquipEsVoleyService));
            client.Timeout = TimeSpan.FromSeconds(15);
            using var resposta = await client.GetAsync(adreca);
            if (!resposta.IsSuccessStatusCode)
                return Fallada($"La fitxa ha respost amb l’estat {(int)resposta.StatusCode}: comprova l’adreça.");
            html = await resposta.Content.ReadAsStringAsync();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return Fallada("No s’ha pogut llegir la fitxa: " + ex.Message);
        }

        var document = new HtmlDocument();
        document.LoadHtml(html);
        var arrel = document.DocumentNode;

        var nom = Text(arrel.Descendants().FirstOrDefault(n => n.HasClass("nombre-equipo")));
        if (nom == "")
            return Fallada("La pàgina no conté cap equip: comprova que és la fitxa pública d’un equip.");

        var resultat = new ResultatImportacioEquipEsVoley { Correcte = true };
        resultat.Equip.NomEquip = nom;

        var dades = arrel.Descendants("dt")
            .Select(dt => (Clau: Text(dt).ToLowerInvariant(), Valor: Text(Seguent(dt, "dd"))))
            .ToList();
        string Dada(string clau) => dades.FirstOrDefault(d => d.Clau == clau).Valor ?? "";

        resultat.Equip.Categoria = Dada("categoría");
        resultat.Equip.Competicio = Dada("competición");
        resultat.AdrecaPavello = Dada("pabellón");
        if (resultat.Equip.Categoria == "")
            resultat.Avisos.Add("No s’ha trobat la categoria: escriu-la abans de guardar.");
        if (resultat.Equip.Competicio == "")
            resultat.Avisos.Add("No s’ha trobat la competició: escriu-la abans de guardar.");
        if (resultat.AdrecaPavello == "")
            resultat.Avisos.Add("No s’ha trobat l’adreça del pavelló.");

        var escut = arrel.Descendants("img").FirstOrDefault(n => n.HasClass("escudo"))?.GetAttributeValue("src", "") ?? "";
        if (escut != "" && Uri.TryCreate(adreca, HtmlEntity.DeEntitize(escut), out var urlEscut))
            resultat.UrlEscut = urlEscut.ToString();
        else
            resultat.Avisos.Add("No s’ha trobat l’escut de l’equip.");

        foreach (var fila in Files(arrel, "jugadores"))
        {
            var cel = Celes(fila, 4);
            if (cel[1] == "" && cel[2] == "")
            {
                resultat.Avisos.Add($"S’ha omès una fila de jugadors sense nom (dorsal «{cel[0]}»).");
                continue;
            }
            if (!int.TryParse(cel[0], out var numero))
                resultat.Avisos.Add($"{cel[1]} {cel[2]}: dorsal «{cel[0]}» no numèric, revisa’l a Equips.");
            resultat.Equip.Jugadors.Add(new JugadorEquip
            {
                Numero = numero,
                Dorsal = cel[0],
                Nom = cel[1],
                Cognoms = cel[2],
                Posicio = cel[3],
                EsCapita = fila.HasClass("capitan")
            });
        }

        foreach (var fila in Files(arrel, "staff"))
        {
            var cel = Celes(fila, 3);
            if (cel[0] == "" && cel[1] == "")
            {
                resultat.Avisos.Add("S’ha omès una fila del staff sense nom.");
                continue;
            }
            if (cel[2] == "")
                resultat.Avisos.Add($"{cel[0]} {cel[1]}: sense càrrec, revisa’l a Equips.");
            resultat.Equip.StaffTecnic.Add(new StaffEquip
            {
                Numero = resultat.Equip.StaffTecnic.Count + 1,
                Nom = cel[0],
                Cognoms = cel[1],
                Carrec = cel[2]
            });
        }

        if (resultat.Equip.Jugadors.Count == 0)
            resultat.Avisos.Add("No s’ha trobat cap jugador/a.");
        else if (!resultat.Equip.Jugadors.Any(j => j.EsCapita))
            resultat.Avisos.Add("No s’ha trobat cap capità/ana.");
        if (resultat.Equip.StaffTecnic.Count == 0)
            resultat.Avisos.Add("No s’ha trobat cap membre del staff.");

        return resultat;
    }

    private static ResultatImportacioEquipEsVoley Fallada(string error) => new() { Correcte = false, Error = error };

    private static string Text(HtmlNode? node) =>
        node == null ? "" : string.Join(' ', HtmlEntity.DeEntitize(node.InnerText).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    private static HtmlNode? Seguent(HtmlNode node, string nom)
    {
        for (var n = node.NextSibling; n != null; n = n.NextSibling)
        {
            if (n.Name == nom)
                return n;
            if (n.NodeType == HtmlNodeType.Element)
                return null;
        }
        return null;
    }

    /// <summary>The body rows (those with td cells) of the table with the given class.</summary>
    private static IEnumerable<HtmlNode> Files(HtmlNode arrel, string classe) =>
        arrel.Descendants("table").FirstOrDefault(t => t.HasClass(classe))?.Descendants("tr").Where(tr => tr.Elements("td").Any())
        ?? Enumerable.Empty<HtmlNode>();

    /// <summary>The row's cell texts, padded with empty strings to the given count.</summary>
    private static string[] Celes(HtmlNode fila, int nombre) =>
        fila.Elements("td").Select(Text).Concat(Enumerable.Repeat("", nombre)).Take(nombre).ToArray();
}
