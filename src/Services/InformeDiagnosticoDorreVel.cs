/*
 * Records for the results of server diagnostic checks, and a report over them that counts results
 * by state and derives an overall status. Each count is worked out again on every access by
 * scanning Resultats.
 */
namespace ZenriNex.Services;

/// <summary>
/// Resultat d'una comprovació interna del portal.
/// </summary>
public sealed record ResultatDiagnosticoDorreVel(
    string Categoria,
    string Nom,
    EstatDiagnosticoDorreVel Estat,
    string Resum,
    string Detall,
    string Valor
);

/// <summary>
/// Informe complet del diagnòstic de servidor.
/// </summary>
public sealed record InformeDiagnosticoDorreVel(
    DateTimeOffset Iniciat,
    DateTimeOffset Finalitzat,
    IReadOnlyList<ResultatDiagnosticoDorreVel> Resultats
)
{
    public int Correctes => Resultats.Count(x => x.Estat == EstatDiagnosticoDorreVel.Correcte);
    public int Avisos => Resultats.Count(x => x.Estat == EstatDiagnosticoDorreVel.Avis);
    public int Errors => Resultats.Count(x => x.Estat == EstatDiagnosticoDorreVel.Error);
    public int Informatius => Resultats.Count(x => x.Estat == EstatDiagnosticoDorreVel.Informatiu);
    public TimeSpan Durada => Finalitzat - Iniciat;

    /// <summary>
    /// Errors take priority over warnings. Correct and informational results never change the
    /// status, so an empty list gives "TOT OPERATIU".
    /// </summary>
    public string EstatGeneral
    {
        get
        {
            if (Errors > 0)
                return "CAL REVISAR";

            if (Avisos > 0)
                return "OPERATIU AMB AVISOS";

            return "TOT OPERATIU";
        }
    }
}
