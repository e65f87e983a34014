/*
 * Holds one beach match record: the format, fixture details, both teams by code, id and name,
 * venue and court, officials as plain names, and the fields filled when the match ends. Unlike
 * Partit, it has no captain, coach or lineup data, and its strings all start empty.
 */
namespace ZenriNex.Models;

public class PartitPlatja
{
    public int Id { get; set; }

    /// <summary>
    /// New records default to two players per side.
    /// </summary>
    public FormatPlatja Format { get; set; } = FormatPlatja.DosContraDos;

    public DateTime Data { get; set; } = DateTime.Today;

    public string Hora { get; set; } = "";

    public string Jornada { get; set; } = "";

    public string Competicio { get; set; } = "";

    public string Categoria { get; set; } = "";

    /// <summary>
    /// The category is kept both as display text and as an id that stays 0 until set.
    /// </summary>
    public int CategoriaId { get; set; }

    public string EquipLocalCodi { get; set; } = "";

    /// <summary>
    /// Each team is stored three ways, by code, numeric id and name, and nothing here keeps the
    /// three consistent.
    /// </summary>
    public int EquipLocalId { get; set; }

    public string EquipLocal { get; set; } = "";

    public string EquipVisitantCodi { get; set; } = "";

    public int EquipVisitantId { get; set; }

    public string EquipVisitant { get; set; } = "";

    public string Ubicacio { get; set; } = "";

    public string Pista { get; set; } = "";

    /// <summary>
    /// Officials are plain name strings here, with no id or title fields.
    /// </summary>
    public string ArbitrePrincipal { get; set; } = "";

    public string ArbitreSecundari { get; set; } = "";

    public string Anotador { get; set; } = "";

    public string Observacions { get; set; } = "";

    public bool Finalitzat { get; set; }

    public DateTime? DataFinalitzacio { get; set; }

    public string ResultatFinal { get; set; } = "";

    public string ResultatsSetsFinals { get; set; } = "";

    public string DuradaFinal { get; set; } = "";

    public string RutaResumExportat { get; set; } = "";
}
