/*
 * Defines the action identifier strings of the companion as lowercase snake_case constants.
 * EsdevenimentDorreVel lists matching members in the same order, with Desconegut as zero for text
 * that matches none, so a new action here needs a matching member there.
 */
namespace ZenriNex.Services;

/// <summary>
/// Identificadors d'accions del Companion VR_Cor.
/// </summary>
public static class AccionsCompanionDorreVel
{
    public const string IniciPartit =
        "inici_partit";

    public const string FinalSet =
        "final_set";

    public const string FinalPartit =
        "final_partit";

    public const string ExportarResumPartit =
        "exportar_resum_partit";

    /// <summary>
    /// Side-specific actions come in local and visiting pairs, differing only in the suffix.
    /// </summary>
    public const string TempsMortLocal =
        "temps_mort_local";

    public const string TempsMortVisitant =
        "temps_mort_visitant";

    public const string SetPointLocal =
        "set_point_local";

    public const string SetPointVisitant =
        "set_point_visitant";

    public const string MatchPointLocal =
        "match_point_local";

    public const string MatchPointVisitant =
        "match_point_visitant";

    public const string SetGuanyatLocal =
        "set_guanyat_local";

    public const string SetGuanyatVisitant =
        "set_guanyat_visitant";

    public const string PartitGuanyatLocal =
        "partit_guanyat_local";

    public const string PartitGuanyatVisitant =
        "partit_guanyat_visitant";

    /// <summary>
    /// Single and double substitutions are separate identifiers for each side.
    /// </summary>
    public const string CanviSimpleLocal =
        "canvi_simple_local";

    public const string CanviDobleLocal =
        "canvi_doble_local";

    public const string CanviSimpleVisitant =
        "canvi_simple_visitant";

    public const string CanviDobleVisitant =
        "canvi_doble_visitant";

    public const string ErrorServeiLocal =
        "error_servei_local";

    public const string ErrorServeiVisitant =
        "error_servei_visitant";

    public const string ReassignacioLliure =
        "reassignacio_lliure";

    /// <summary>
    /// The only identifier tied by name to beach play.
    /// </summary>
    public const string CanviCampPlatja =
        "canvi_camp_platja";

    public const string MillorJugada =
        "millor_jugada";

    public const string PuntMurri =
        "punt_murri";

    public const string MomentClau =
        "moment_clau";

    /// <summary>
    /// Unlike the member name, this identifier spells the number as "10" between underscores.
    /// </summary>
    public const string Darrers10Punts =
        "darrers_10_punts";
}
