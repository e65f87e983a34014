/*
 * Describes the scoring, timeout and substitution rules of a volleyball modality and answers
 * per-set questions from them. Crear chooses one of two preset factories, and the init-only
 * properties keep a preset unchanged once it is built. The set number passed to the query methods
 * is compared with NumeroSetDecisiu, so sets are counted from 1, as the presets assume.
 */
namespace ZenriNex.Models;

public sealed class ReglamentPartit
{
    public ModalitatPartit Modalitat { get; init; }

    public string NomModalitat { get; init; } = "Volei pista";

    public int JugadorsPerEquip { get; init; } = 6;

    public int SetsPerGuanyar { get; init; } = 3;

    /// <summary>
    /// Best-of count derived from sets to win: 3 gives 5 for court, and 2 gives 3 for beach.
    /// </summary>
    public int NombreMaximSets => SetsPerGuanyar * 2 - 1;

    public int PuntsSetNormal { get; init; } = 25;

    public int PuntsSetDecisiu { get; init; } = 15;

    public int NumeroSetDecisiu { get; init; } = 5;

    public int TempsMortsPerEquipISet { get; init; } = 2;

    public int MaxCanvisPerEquipISet { get; init; } = 6;

    public bool PermetLliure { get; init; } = true;

    public bool PermetSubstitucions { get; init; } = true;

    public bool TeRotacions { get; init; } = true;

    public bool TeCanvisDeCampAutomatics { get; init; }

    public int PuntsCanviCampSetNormal { get; init; }

    public int PuntsCanviCampSetDecisiu { get; init; } = 8;

    /// <summary>
    /// Only an exact match counts, so a set number above the decisive one is treated as a normal
    /// set.
    /// </summary>
    public bool EsSetDecisiu(int numeroSet) =>
        numeroSet == NumeroSetDecisiu;

    /// <summary>
    /// Court example: set 5 gives 15 points and set 2 gives 25; beach set 3 gives 15 and set 1
    /// gives 21.
    /// </summary>
    public int ObtenirPuntsObjectiu(int numeroSet) =>
        EsSetDecisiu(numeroSet)
            ? PuntsSetDecisiu
            : PuntsSetNormal;

    /// <summary>
    /// Returns 0 when automatic court changes are off. Both presets turn them on, yet a court
    /// normal set still yields 0 through PuntsCanviCampSetNormal. Court set 5 yields 8, beach set 1
    /// yields 7 and beach set 3 yields 5.
    /// </summary>
    public int ObtenirIntervalCanviCamp(int numeroSet)
    {
        if (!TeCanvisDeCampAutomatics)
        {
            return 0;
        }

        return EsSetDecisiu(numeroSet)
            ? PuntsCanviCampSetDecisiu
            : PuntsCanviCampSetNormal;
    }

    /// <summary>
    /// Any value other than Platja, including an undefined cast value, gets the court rules.
    /// </summary>
    public static ReglamentPartit Crear(ModalitatPartit modalitat)
    {
        return modalitat == ModalitatPartit.Platja
            ? CrearVoleiPlatja()
            : CrearVoleiPista();
    }

    /// <summary>
    /// Court preset: best of five, 25-point sets, a 15-point fifth set, and court changes only in
    /// that set, every 8 points.
    /// </summary>
    private static ReglamentPartit CrearVoleiPista()
    {
        return new ReglamentPartit
        {
            Modalitat = ModalitatPartit.Pista,
            NomModalitat = "Volei pista",
            JugadorsPerEquip = 6,
            SetsPerGuanyar = 3,
            PuntsSetNormal = 25,
            PuntsSetDecisiu = 15,
            NumeroSetDecisiu = 5,
            TempsMortsPerEquipISet = 2,
            MaxCanvisPerEquipISet = 6,
            PermetLliure = true,
            PermetSubstitucions = true,
            TeRotacions = true,
            TeCanvisDeCampAutomatics = true,
            PuntsCanviCampSetNormal = 0,
            PuntsCanviCampSetDecisiu = 8
        };
    }

    /// <summary>
    /// Beach preset: two players, best of three, 21-point sets, no substitutions, libero or
    /// rotations, and court changes every 7 points, or every 5 in the third set.
    /// </summary>
    private static ReglamentPartit CrearVoleiPlatja()
    {
        return new ReglamentPartit
        {
            Modalitat = ModalitatPartit.Platja,
            NomModalitat = "Volei platja",
            JugadorsPerEquip = 2,
            SetsPerGuanyar = 2,
            PuntsSetNormal = 21,
            PuntsSetDecisiu = 15,
            NumeroSetDecisiu = 3,
            TempsMortsPerEquipISet = 1,
            MaxCanvisPerEquipISet = 0,
            PermetLliure = false,
            PermetSubstitucions = false,
            TeRotacions = false,
            TeCanvisDeCampAutomatics = true,
            PuntsCanviCampSetNormal = 7,
            PuntsCanviCampSetDecisiu = 5
        };
    }
}
