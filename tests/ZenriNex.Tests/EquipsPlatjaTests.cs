/*
 * Tests beach teams and categories. The first test runs the whole program through
 * WebApplicationFactory with its root folder moved to a temporary one. The second shows the DEMO
 * team limit counts indoor and beach teams together. The third renders the categories page over a
 * file whose empty fields are stored as null.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

public class EquipsPlatjaTests
{
    [Fact]
    public void Un_equip_desat_el_troba_BuscarEquip_pel_codi_generat_o_pel_nom()
    {
        using var carpeta = new CarpetaProva();
        // The CarpetaDorreVel setting points the program's root folder at the temporary one.
        using var fabrica = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(b => b.UseSetting("CarpetaDorreVel", carpeta.Arrel));
        var dades = fabrica.Services.GetRequiredService<DadesPlatjaService>();

        var dunes = new EquipPlatja { NomEquip = "Les Dunes", Jugadors = [new() { Nom = "Anna" }, new() { Nom = "Berta" }] };
        dades.GuardarEquip(dunes);
        dades.GuardarEquip(new EquipPlatja { NomEquip = "Ones" });
        dunes.Club = "CV Platja";
        // Saving the same object after a change updates the stored team rather than adding one.
        dades.GuardarEquip(dunes);

        // No code was set, so saving must have filled in CodiEquip on the object itself.
        var perCodi = dades.BuscarEquip(dunes.CodiEquip, "");
        Assert.NotNull(perCodi);
        Assert.Equal(1, perCodi.Id);
        Assert.Equal("CV Platja", perCodi.Club);
        // Two players are enough for PlantillaCompleta to be true.
        Assert.True(perCodi.PlantillaCompleta);
        Assert.Equal(2, dades.CarregarEquips().Select(e => e.CodiEquip).Distinct().Count());
        // Name lookup ignores case and surrounding spaces.
        Assert.Equal(1, dades.BuscarEquip("", " les dunes ")?.Id);
    }

    [Fact]
    public void El_limit_DEMO_compta_els_equips_de_pista_i_de_platja_junts()
    {
        using var carpeta = new CarpetaProva();
        var configuracio = carpeta.Configuracio();
        var platja = new DadesPlatjaService(configuracio);
        new DadesDorreVelService(configuracio).GuardarEquip(new Equip { CodiEquip = "CVA", NomEquip = "CV A" });
        // One indoor and one beach team already reach the two-team DEMO limit.
        platja.GuardarEquip(new EquipPlatja { NomEquip = "Les Dunes" });

        var error = Assert.Throws<InvalidOperationException>(() => platja.GuardarEquip(new EquipPlatja { NomEquip = "Ones" }));
        Assert.Contains("DEMO", error.Message);
        Assert.Single(platja.CarregarEquips());

        // Id 1 is Les Dunes, the only beach team.
        platja.EsborrarEquip(1);
        platja.GuardarEquip(new EquipPlatja { NomEquip = "Ones" });
        Assert.Equal("Ones", Assert.Single(platja.CarregarEquips()).NomEquip);
    }

    [Fact]
    public void Una_categoria_desada_amb_camps_buits_a_null_no_trenca_la_validacio_de_duplicats()
    {
        using var carpeta = new CarpetaProva();
        Directory.CreateDirectory(Path.Combine(carpeta.Arrel, "Dades"));
        // Written by hand so Genere and FranjaEdat are null, not empty strings.
        File.WriteAllText(Path.Combine(carpeta.Arrel, "Dades", "categories_platja.json"),
            """[{ "Id": 1, "Nom": "Sub-18", "Format": 2, "Genere": null, "FranjaEdat": null }]""");
        using var context = carpeta.Dispositiu(IPAddress.Loopback);
        // Registered here because CarpetaProva.Dispositiu does not add this service.
        context.Services.AddSingleton<DadesPlatjaService>();
        var pagina = context.Render<CategoriesPlatja>();

        pagina.Find("button:contains('+ Nova categoria')").Click();
        // Differs from the stored Sub-18 only in case and a trailing space, so it must still count
        // as a duplicate.
        pagina.Find("input[placeholder^='Ex:']").Change("sub-18 ");
        pagina.Find("button:contains('DESAR CATEGORIA')").Click();

        Assert.Contains("Ja existeix una categoria igual", pagina.Markup);
        Assert.Single(context.Services.GetRequiredService<DadesPlatjaService>().CarregarCategories());
    }
}
