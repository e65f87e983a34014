/*
 * Resolves the page's profile from the perfil query value through the injected service, then
 * derives its label, a master flag and links that keep the profile.
 */
using ZenriNex.Models;
using ZenriNex.Services;
using Microsoft.AspNetCore.Components;

namespace ZenriNex.Components.Pages;

public partial class Home
{
    [Inject]
    private PerfilDorreVelService PerfilService { get; set; } = null!;

    [Parameter]
    [SupplyParameterFromQuery(Name = "perfil")]
    public string? Perfil { get; set; }

    private PerfilDorreVel PerfilActual => PerfilService.ObtenirPerfil(Perfil);
    private bool EsMaster => PerfilService.EsMaster(PerfilActual);

    /// <summary>
    /// Unlisted profiles show as MASTER.
    /// </summary>
    private string NomPerfil => PerfilActual switch
    {
        PerfilDorreVel.ControlTotal => "CONTROL TOTAL",
        PerfilDorreVel.Marcador => "MARCADOR",
        PerfilDorreVel.Canvis => "CANVIS",
        _ => "MASTER"
    };

    /// <summary>
    /// Blank input adds nothing; " a b " becomes ?perfil=a%20b after trimming and escaping.
    /// </summary>
    private string SufixPerfil =>
        string.IsNullOrWhiteSpace(Perfil) ? "" : "?perfil=" + Uri.EscapeDataString(Perfil.Trim());

    private string RutaPista => "/pista" + SufixPerfil;
    private string RutaPlatja => "/platja" + SufixPerfil;
}
