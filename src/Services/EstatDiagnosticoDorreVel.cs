namespace ZenriNex.Services;

/// <summary>
/// Representa la severitat principal d'una comprovació.
/// </summary>
public enum EstatDiagnosticoDorreVel
{
    Correcte = 0,
    Avis = 1,
    Error = 2,
    /// <summary>
    /// Informatiu is 3, so ordering by value does not rank severity; compare members by name.
    /// </summary>
    Informatiu = 3
}
