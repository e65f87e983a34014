/*
 * Holds one beach staff contact with role, phone and email, active by default.
 */
namespace ZenriNex.Models;

public class StaffPlatja
{
    public int Id { get; set; }

    public string Nom { get; set; } = "";

    public string Cognoms { get; set; } = "";

    /// <summary>
    /// Trimmed after joining, so a missing name or surname leaves no stray space.
    /// </summary>
    public string NomComplet => $"{Nom} {Cognoms}".Trim();

    public string Rol { get; set; } = "";

    public string Telefon { get; set; } = "";

    public string CorreuElectronic { get; set; } = "";

    public bool Actiu { get; set; } = true;

    public string Observacions { get; set; } = "";
}
