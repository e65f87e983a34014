/*
 * Holds one match record: fixture details, team names and codes, captains, coaches and officials
 * with their courtesy titles, the players listed for the presentation document, and the fields
 * filled when the match ends. Every string starts empty or with a default title, and every list
 * starts as its own new empty list, so a fresh instance has no null strings or lists. Only the
 * three timestamp fields are nullable.
 */
namespace ZenriNex.Models;

public class Partit
{
    public int Id { get; set; }

    public ModalitatPartit Modalitat { get; set; } = ModalitatPartit.Pista;

    public string Jornada { get; set; } = "";

    /// <summary>
    /// DateTime.Today is read when each instance is built, so the default carries that day's date
    /// with a midnight time.
    /// </summary>
    public DateTime Data { get; set; } = DateTime.Today;

    /// <summary>
    /// The kick-off time is kept as free text, separate from Data, so nothing here checks its
    /// format.
    /// </summary>
    public string Hora { get; set; } = "";

    public string EquipLocal { get; set; } = "";

    public string EquipVisitant { get; set; } = "";

    public string EquipLocalCodi { get; set; } = "";

    public string EquipVisitantCodi { get; set; } = "";

    public string Categoria { get; set; } = "";

    public string Competicio { get; set; } = "";

    public string Pavello { get; set; } = "";

    public string Observacions { get; set; } = "";

    public string CapitaLocalNom { get; set; } = "";

    public string CapitaLocalDorsal { get; set; } = "";

    /// <summary>
    /// Captains and coaches default to the "En/Na" title, while the officials below default to
    /// "Sr./Sra.".
    /// </summary>
    public string TractamentCapitaLocal { get; set; } = "En/Na";

    public string CapitaVisitantNom { get; set; } = "";

    public string CapitaVisitantDorsal { get; set; } = "";

    public string TractamentCapitaVisitant { get; set; } = "En/Na";

    public string EntrenadorLocalNom { get; set; } = "";

    public string TractamentEntrenadorLocal { get; set; } = "En/Na";

    public string EntrenadorVisitantNom { get; set; } = "";

    public string TractamentEntrenadorVisitant { get; set; } = "En/Na";

    /// <summary>
    /// Each official has both an id and a name; the id stays 0 until assigned, so 0 means no
    /// official has been picked by id.
    /// </summary>
    public int ArbitrePrincipalId { get; set; }

    public string ArbitrePrincipalNom { get; set; } = "";

    public string ArbitrePrincipalTractament { get; set; } = "Sr./Sra.";

    public int ArbitreSecundariId { get; set; }

    public string ArbitreSecundariNom { get; set; } = "";

    public string ArbitreSecundariTractament { get; set; } = "Sr./Sra.";

    public int AnotadorId { get; set; }

    public string AnotadorNom { get; set; } = "";

    public string AnotadorTractament { get; set; } = "Sr./Sra.";

    /// <summary>
    /// These stay null until assigned, unlike Data, which always has a value.
    /// </summary>
    public DateTime? PresentacioGeneradaEl { get; set; }

    public DateTime? PresentacioSextetActualitzatEl { get; set; }

    public string RutaPresentacioPdf { get; set; } = "";

    /// <summary>
    /// Each instance gets its own list, so editing one match's lineup never changes another match's
    /// lineup.
    /// </summary>
    public List<JugadorPresentacio> SextetPresentacioLocal { get; set; }
        = new List<JugadorPresentacio>();

    public List<JugadorPresentacio> SextetPresentacioVisitant { get; set; }
        = new List<JugadorPresentacio>();

    public List<JugadorPresentacio> LliuresPresentacioLocal { get; set; }
        = new List<JugadorPresentacio>();

    public List<JugadorPresentacio> LliuresPresentacioVisitant { get; set; }
        = new List<JugadorPresentacio>();

    /// <summary>
    /// The match starts unfinished, with a null finish date.
    /// </summary>
    public bool Finalitzat { get; set; }

    public DateTime? DataFinalitzacio { get; set; }

    /// <summary>
    /// Result, set scores and duration are stored as already formatted text, not as numbers.
    /// </summary>
    public string ResultatFinal { get; set; } = "";

    public string ResultatsSetsFinals { get; set; } = "";

    public string DuradaFinal { get; set; } = "";

    public string RutaResumExportat { get; set; } = "";
}
