using Microsoft.AspNetCore.Components;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages;

public partial class Pista
{
    [Inject]
    private PerfilDorreVelService PerfilService { get; set; } = null!;

    [Parameter]
    [SupplyParameterFromQuery(Name = "perfil")]
    public string? Perfil { get; set; }

    private bool EsMaster => PerfilService.EsMaster(PerfilService.ObtenirPerfil(Perfil));

    /// <summary>
    /// Keeps the profile on the module's links, as Home does.
    /// </summary>
    private string Ruta(string ruta)
        => string.IsNullOrWhiteSpace(Perfil) ? ruta : ruta + "?perfil=" + Uri.EscapeDataString(Perfil.Trim());
}
