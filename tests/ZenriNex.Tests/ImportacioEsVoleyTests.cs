/*
 * Tests the esVoley team page reader and its import page. Llegir builds the reader with a named
 * HTTP client whose handler answers every request in process, so no network is used. A sample page
 * copied to the output folder covers a full read. Small pages and failing responses cover warnings
 * and errors. A rendered import page checks that confirming the replacement of one team does not
 * carry over to another.
 */
using System.Net;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

public class ImportacioEsVoleyTests
{
    /// <summary>
    /// Never contacted: LlocProva answers every request, so this address only sets the base of any
    /// URLs the page holds.
    /// </summary>
    private const string Url = "http://127.0.0.1:8710/equip.html";

    /// <summary>
    /// Reads Url through the service and the HTTP client factory as Program registers them, the
    /// site answered in-process by respondre. (No WebApplicationFactory: the program's root folder
    /// is process-wide, and this needs none.)
    /// </summary>
    private static async Task<ResultatImportacioEquipEsVoley> Llegir(Func<HttpResponseMessage> respondre)
    {
        var serveis = new ServiceCollection();
        serveis.AddSingleton<ImportacioEquipEsVoleyService>();
        // The client is named after the service, and its primary handler is swapped for LlocProva.
        serveis.AddHttpClient(nameof(ImportacioEquipEsVoleyService)).ConfigurePrimaryHttpMessageHandler(() => new LlocProva(respondre));
        using var proveidor = serveis.BuildServiceProvider();
        return await proveidor.GetRequiredService<ImportacioEquipEsVoleyService>().LlegirEquipAsync(Url);
    }

    /// <summary>
    /// Each call to the returned function builds a fresh 200 response holding the given HTML.
    /// </summary>
    private static Func<HttpResponseMessage> Pagina(string html) => () => new(HttpStatusCode.OK) { Content = new StringContent(html) };

    [Fact]
    public async Task La_fitxa_de_mostra_es_llegeix_en_un_equip_amb_jugadors_i_staff()
    {
        // The sample page is read from the esvoley folder next to the test binaries.
        var resultat = await Llegir(Pagina(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "esvoley", "equip.html"))));

        Assert.True(resultat.Correcte);
        Assert.Empty(resultat.Avisos);
        Assert.Equal(("CV Riu Clar", "Sénior Femenina", "Superliga 2 Femenina"),
            (resultat.Equip.NomEquip, resultat.Equip.Categoria, resultat.Equip.Competicio));
        // The crest URL is expected on the same host and port as Url.
        Assert.Equal("http://127.0.0.1:8710/escudo.svg", resultat.UrlEscut);
        Assert.StartsWith("Pavelló Municipal del Riu", resultat.AdrecaPavello);
        Assert.Equal(6, resultat.Equip.Jugadors.Count);
        var capita = Assert.Single(resultat.Equip.Jugadors, j => j.EsCapita);
        // The single captain keeps her dorsal as text and as number 7, with first name and
        // surnames split.
        Assert.Equal((7, "7", "Laia", "Puig Serra", "Colocadora"), (capita.Numero, capita.Dorsal, capita.Nom, capita.Cognoms, capita.Posicio));
        Assert.Equal(["Entrenador", "Fisioterapeuta"], resultat.Equip.StaffTecnic.Select(s => s.Carrec));
        // Staff are numbered 1, 2 in page order.
        Assert.Equal([1, 2], resultat.Equip.StaffTecnic.Select(s => s.Numero));
    }

    [Fact]
    public async Task Una_pagina_sense_equip_o_una_adreca_que_no_respon_donen_error()
    {
        var senseEquip = await Llegir(Pagina("<html><body><h1>Competiciones</h1></body></html>"));
        // A 404 status becomes an error that mentions the code.
        var noTrobada = await Llegir(() => new(HttpStatusCode.NotFound));
        // Throwing inside the handler makes the HTTP call fail the way a refused connection would.
        var senseResposta = await Llegir(() => throw new HttpRequestException("Connection refused"));

        Assert.False(senseEquip.Correcte);
        Assert.Contains("no conté cap equip", senseEquip.Error);
        Assert.False(noTrobada.Correcte);
        Assert.Contains("404", noTrobada.Error);
        Assert.False(senseResposta.Correcte);
        Assert.StartsWith("No s’ha pogut llegir la fitxa", senseResposta.Error);
    }

    [Fact]
    public async Task El_que_no_es_pot_llegir_queda_com_a_avis_de_revisio()
    {
        // Only a team name and two rows: dorsal X with a blank position, and dorsal 3 with no
        // name.
        var resultat = await Llegir(Pagina("""
            <h1 class="nombre-equipo">CV Buit</h1>
            <table class="jugadores"><tr><td>X</td><td>Pau</td><td>Roig</td><td></td></tr><tr><td>3</td><td></td><td></td></tr></table>
            """));

        Assert.True(resultat.Correcte);
        var jugador = Assert.Single(resultat.Equip.Jugadors);
        // The non-numeric dorsal is kept as text with number 0, and the row with no name is
        // dropped, leaving one player.
        Assert.Equal((0, "X"), (jugador.Numero, jugador.Dorsal));
        // Eight warnings in all; five are picked out by the text they contain.
        Assert.Equal(8, resultat.Avisos.Count);
        Assert.Contains(resultat.Avisos, a => a.Contains("categoria"));
        Assert.Contains(resultat.Avisos, a => a.Contains("«X» no numèric"));
        Assert.Contains(resultat.Avisos, a => a.Contains("sense nom"));
        Assert.Contains(resultat.Avisos, a => a.Contains("capità"));
        Assert.Contains(resultat.Avisos, a => a.Contains("staff"));
    }

    [Fact]
    public void Confirmar_la_substitucio_d_un_equip_no_val_per_a_un_altre_equip_coincident()
    {
        using var carpeta = new CarpetaProva();
        using var context = carpeta.Dispositiu(IPAddress.Loopback);
        context.Services.AddSingleton<ImportacioEquipEsVoleyService>();
        // Every request made while the page is used gets the sample page.
        context.Services.AddHttpClient(nameof(ImportacioEquipEsVoleyService)).ConfigurePrimaryHttpMessageHandler(() =>
            new LlocProva(Pagina(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "esvoley", "equip.html")))));
        var dades = context.Services.GetRequiredService<DadesDorreVelService>();
        dades.GuardarEquip(new Equip { CodiEquip = "ALFA", NomEquip = "CV ALFA" });
        dades.GuardarEquip(new Equip { CodiEquip = "BETA", NomEquip = "CV BETA" });
        var pagina = context.Render<ImportarEsVoley>();
        pagina.Find("input[type=url]").Change(Url);
        pagina.Find("button:contains('ANALITZAR FITXA')").Click();

        // The code is changed to ALFA's, its replacement confirmed, then the code changed to BETA's.
        pagina.WaitForElement(".inline input").Change("ALFA");
        pagina.Find(".actions button.main").Click();
        // This confirms replacing ALFA only.
        pagina.Find(".confirm input").Change(true);
        pagina.Find(".inline input").Change("BETA");
        pagina.Find(".actions button.main").Click();

        // Changing the code to BETA must demand a new confirmation and leave both stored teams
        // untouched.
        Assert.Contains("confirma la substitució", pagina.Find(".message").TextContent);
        Assert.Equal(["CV ALFA", "CV BETA"], dades.CarregarEquips().Select(e => e.NomEquip));

        pagina.Find(".confirm input").Change(true);
        pagina.Find(".actions button.main").Click();
        // Once confirmed, BETA's slot takes the imported team and ALFA stays; list order is kept.
        Assert.Equal(["CV ALFA", "CV Riu Clar"], dades.CarregarEquips().Select(e => e.NomEquip));
    }

    /// <summary>
    /// Ignores the request and returns whatever respondre builds, or lets its exception through.
    /// </summary>
    private sealed class LlocProva(Func<HttpResponseMessage> respondre) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage peticio, CancellationToken cancellationToken) =>
            Task.FromResult(respondre());
    }
}
