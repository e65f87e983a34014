/*
 * Renders the Partits page in bUnit from the loopback address, so it acts as the main PC, with two
 * teams saved first. Tests pick teams in the page's first two selects and click buttons by their
 * labels. They then check the stored matches, the live-match service and where the page navigates.
 */
using System.Net;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

/// <summary>
/// The indoor match page driven in bUnit's renderer with the services Program registers, from the
/// main PC.
/// </summary>
public sealed class PartitsTests : IDisposable
{
    private readonly CarpetaProva carpeta = new();
    private readonly BunitContext context;
    private readonly DadesDorreVelService dades;
    private readonly PartitStateService estat;

    public PartitsTests()
    {
        // Loopback is the main PC's address, as the settings test also expects.
        context = carpeta.Dispositiu(IPAddress.Loopback);
        dades = context.Services.GetRequiredService<DadesDorreVelService>();
        estat = context.Services.GetRequiredService<PartitStateService>();
        dades.GuardarEquip(new Equip { CodiEquip = "ALFA", NomEquip = "CV ALFA" });
        dades.GuardarEquip(new Equip { CodiEquip = "BETA", NomEquip = "CV BETA" });
    }

    private static void Triar(IRenderedComponent<Partits> pagina, string local, string visitant)
    {
        // The values are team codes: the first select is the local team, the second the visitor.
        pagina.FindAll("select")[0].Change(local);
        pagina.FindAll("select")[1].Change(visitant);
    }

    [Fact]
    public void Un_partit_es_desa_es_carrega_al_directe_i_en_esborrar_lo_en_surt()
    {
        var pagina = context.Render<Partits>();
        Triar(pagina, "ALFA", "BETA");
        pagina.Find("button:contains('DESAR PARTIT')").Click();
        pagina.Find("button:contains('CARREGAR I OBRIR DIRECTE')").Click();

        Assert.Equal("CV ALFA", Assert.Single(dades.CarregarPartits()).EquipLocal);
        Assert.True(estat.PartitCarregat);
        Assert.Equal("CV BETA", estat.NomEquipVisitant);
        Assert.EndsWith("/directe", context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);

        // Deleting it takes it off the live screen, so its state can't land on the next match.
        pagina.Find("button:contains('Eliminar')").Click();
        Assert.False(estat.PartitCarregat);
    }

    [Fact]
    public void El_mateix_equip_als_dos_costats_o_un_segon_partit_no_es_desen()
    {
        var pagina = context.Render<Partits>();
        // The same team on both sides is refused with a message before anything is stored.
        Triar(pagina, "ALFA", "ALFA");
        pagina.Find("button:contains('DESAR PARTIT')").Click();
        Assert.Contains("no poden ser el mateix", pagina.Find(".message-box").TextContent);
        Assert.Empty(dades.CarregarPartits());

        Triar(pagina, "ALFA", "BETA");
        pagina.Find("button:contains('DESAR PARTIT')").Click();
        // Once one match is saved, a second is refused with a message mentioning DEMO, and the
        // store keeps one.
        pagina.Find("button:contains('+ Nou partit')").Click();
        Triar(pagina, "BETA", "ALFA");
        pagina.Find("button:contains('DESAR PARTIT')").Click();

        Assert.Contains("DEMO", pagina.Find(".message-box").TextContent);
        Assert.Single(dades.CarregarPartits());
    }

    public void Dispose()
    {
        // The bUnit context is disposed first, before the folder its services write into.
        context.Dispose();
        carpeta.Dispose();
    }
}
