/*
 * Turns a loose profile string into a PerfilDorreVel and back into a route token, and answers
 * permission checks for a given profile. The class holds no state, so callers parse once with
 * ObtenirPerfil and then pass the enum to any Pot* check in any order. Master passes every check;
 * ControlTotal passes all but create/delete and configuration; Marcador and Canvis each pass only
 * their own control.
 */
using ZenriNex.Models;

namespace ZenriNex.Services;

public class PerfilDorreVelService
{
    public PerfilDorreVel ObtenirPerfil(string? valor)
    {
        // Null becomes an empty string, and trimming plus invariant lowercasing lets "
        // Control-Total " match the same arm as "controltotal".
        var normalitzat = (valor ?? "").Trim().ToLowerInvariant();
        return normalitzat switch
        {
            "control" or "controltotal" or "control-total" or "total" or "operador" => PerfilDorreVel.ControlTotal,
            "marcador" => PerfilDorreVel.Marcador,
            "canvis" or "cambios" => PerfilDorreVel.Canvis,
            _ => PerfilDorreVel.Master
        };
    }

    /// <summary>
    /// Each token returned here maps back to the same profile through ObtenirPerfil, e.g.
    /// ControlTotal gives "control", which parses to ControlTotal.
    /// </summary>
    public string ObtenirValorRuta(PerfilDorreVel perfil)
    {
        return perfil switch
        {
            PerfilDorreVel.ControlTotal => "control",
            PerfilDorreVel.Marcador => "marcador",
            PerfilDorreVel.Canvis => "canvis",
            _ => "master"
        };
    }

    public bool EsMaster(PerfilDorreVel perfil) => perfil == PerfilDorreVel.Master;
    public bool EsControlTotal(PerfilDorreVel perfil) => perfil == PerfilDorreVel.ControlTotal;

    public bool PotEntrarGestio(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal;
    }

    public bool PotModificarEquips(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal;
    }

    /// <summary>
    /// ControlTotal may modify teams but not create or delete them; referees and matches follow the
    /// same split below.
    /// </summary>
    public bool PotCrearOEliminarEquips(PerfilDorreVel perfil) => perfil == PerfilDorreVel.Master;

    public bool PotModificarArbitres(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal;
    }

    public bool PotCrearOEliminarArbitres(PerfilDorreVel perfil) => perfil == PerfilDorreVel.Master;

    public bool PotGestionarPartits(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal;
    }

    public bool PotCrearOEliminarPartits(PerfilDorreVel perfil) => perfil == PerfilDorreVel.Master;

    public bool PotGenerarPresentacio(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal;
    }

    public bool PotLlancarDirecte(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal;
    }

    /// <summary>
    /// This is the only check Marcador passes; Canvis likewise passes only PotControlarCanvis.
    /// </summary>
    public bool PotControlarMarcador(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal || perfil == PerfilDorreVel.Marcador;
    }

    public bool PotControlarCanvis(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master || perfil == PerfilDorreVel.ControlTotal || perfil == PerfilDorreVel.Canvis;
    }

    public bool PotEntrarConfiguracio(PerfilDorreVel perfil)
    {
        return perfil == PerfilDorreVel.Master;
    }
}
