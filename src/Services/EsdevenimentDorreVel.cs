namespace ZenriNex.Services;

/// <summary>
/// Identifica de manera estructurada el resultat d'una
/// acció rebuda per VR_Cor.
/// </summary>
public enum EsdevenimentDorreVel
{
    /// <summary>
    /// Zero default stands for an action that matched no known identifier; the other members follow
    /// the order of AccionsCompanionDorreVel.
    /// </summary>
    Desconegut = 0,
    IniciPartit,
    FinalSet,
    FinalPartit,
    ExportarResumPartit,
    TempsMortLocal,
    TempsMortVisitant,
    SetPointLocal,
    SetPointVisitant,
    MatchPointLocal,
    MatchPointVisitant,
    SetGuanyatLocal,
    SetGuanyatVisitant,
    PartitGuanyatLocal,
    PartitGuanyatVisitant,
    CanviSimpleLocal,
    CanviDobleLocal,
    CanviSimpleVisitant,
    CanviDobleVisitant,
    ErrorServeiLocal,
    ErrorServeiVisitant,
    ReassignacioLliure,
    CanviCampPlatja,
    MillorJugada,
    PuntMurri,
    MomentClau,
    Darrers10Punts
}
