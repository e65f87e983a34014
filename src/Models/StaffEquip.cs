/*
 * Holds one team staff member's number, name, role and notes, active by default.
 */
namespace ZenriNex.Models;

public class StaffEquip
{
    public int Numero { get; set; }

    public string Nom { get; set; } = "";

    public string Cognoms { get; set; } = "";

    public string Carrec { get; set; } = "";

    public string Observacions { get; set; } = "";

    public bool Actiu { get; set; } = true;
}
