namespace ZenriNex.Services;

/// <summary>
/// Representa la severitat principal d'una comprovació.
/// </summary>
public enum EstatDiagnosticoDorreVel
{
    /// <summary>
    /// Informatiu is 3, so ordering by value does not rank severity; compare members by name.
    /// </summary>
    Correcte = 0,
    Avis = 1,
    Error = 2,
    Informatiu = 3
}
