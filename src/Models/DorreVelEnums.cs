/*
 * Enumerations for match modality, beach team size and access profile; FormatPlatja values equal
 * the players per side.
 */
namespace ZenriNex.Models;

public enum ModalitatPartit
{
    Pista = 0,
    Platja = 1
}

public enum FormatPlatja
{
    DosContraDos = 2,
    QuatreContraQuatre = 4
}

public enum PerfilDorreVel
{
    Master = 0,
    ControlTotal = 1,
    Marcador = 2,
    Canvis = 3
}
