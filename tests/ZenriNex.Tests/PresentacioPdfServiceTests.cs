/*
 * Checks the presentation PDF from two sides. One is the service's file, fetched back through the
 * running host and read as text with PdfPig. The other is the page's check that stops generation
 * when one person holds two refereeing roles. A shared builder gives a match with both sixes, a
 * local captain and coach, and referees, where the scorer has only an id.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

public class PresentacioPdfServiceTests
{
    /// <summary>
    /// The secondary referee id is a parameter so the page test can give it the principal's id 1.
    /// </summary>
    private static Partit PartitAmbSextets(int arbitreSecundariId = 2) => new()
    {
        EquipLocal = "CV Alpha",
        EquipVisitant = "CV Beta",
        Pavello = "Pavelló Nord",
        CapitaLocalNom = "Marta Vidal",
        CapitaLocalDorsal = "7",
        EntrenadorLocalNom = "Pere Roca",
        ArbitrePrincipalId = 1,
        ArbitrePrincipalNom = "Anna Puig",
        ArbitrePrincipalTractament = "Sense tractament",
        ArbitreSecundariId = arbitreSecundariId,
        ArbitreSecundariNom = "Joan Mas",
        ArbitreSecundariTractament = "En",
        AnotadorId = 3,
        SextetPresentacioLocal = Enumerable.Range(1, 6).Select(n => new JugadorPresentacio { Numero = (n + 2).ToString(), Nom = n == 5 ? "Marta Vidal" : $"Local {n}", EsCapita = n == 5 }).ToList(),
        SextetPresentacioVisitant = Enumerable.Range(1, 6).Select(n => new JugadorPresentacio { Numero = n.ToString(), Nom = $"Visitant {n}" }).ToList(),
        LliuresPresentacioLocal = [new() { Numero = "1", Nom = "Lliure Local" }],
    };

    [Fact]
    public async Task El_PDF_servit_a_presentacions_porta_el_protocol_i_els_dos_sextets()
    {
        using var carpeta = new CarpetaProva();
        using var fabrica = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(b => b.UseSetting("CarpetaDorreVel", carpeta.Arrel));
        var partit = PartitAmbSextets();
        partit.Id = 4;

        var ruta = fabrica.Services.GetRequiredService<PresentacioPdfService>().GenerarPdf(partit);
        // The PDF is fetched by its file name under /presentacions, so the host must serve the
        // file the service wrote.
        var bytes = await fabrica.CreateClient().GetByteArrayAsync("/presentacions/" + Path.GetFileName(ruta));

        using var pdf = PdfDocument.Open(bytes);
        // Words from all pages are joined with single spaces, so the phrases below match only with
        // single spacing.
        var text = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        Assert.StartsWith(Path.Combine(carpeta.Arrel, "Exports"), ruta);
        Assert.Contains("Benvinguts al pavelló de Pavelló Nord", text);
        Assert.Contains("Per Part del: CV Beta. Amb el número -, PENDENT,", text);
        Assert.Contains("Amb el número 7, Marta Vidal, que exerceix la capitania de l'equip. L'equip està dirigit per Pere Roca.", text);
        Assert.Contains("arbitratge principal, Anna Puig; segon arbitratge, En Joan Mas; i anotació, Sr./Sra. PENDENT.", text);
        Assert.Contains("SEXTET INICIAL 1 Visitant 1", text);
        Assert.Contains("7 Marta Vidal (C) 8 Local 6 LLIURES 1 Lliure Local", text);
        Assert.Contains("LLIURES Sense lliure declarat", text);
    }

    /// <summary>
    /// The page's Validar is private, so the test clicks the page's own button in bUnit's renderer
    /// (no browser), with the services Program registers and a connection from the main PC.
    /// </summary>
    [Fact]
    public void La_pagina_no_genera_el_PDF_si_una_persona_te_dues_funcions()
    {
        using var carpeta = new CarpetaProva();
        using var context = carpeta.Dispositiu(IPAddress.Loopback);
        var dades = context.Services.GetRequiredService<DadesDorreVelService>();
        var pdf = context.Services.GetRequiredService<PresentacioPdfService>();
        foreach (var nom in new[] { "Anna", "Joan", "Laia" })
            dades.GuardarArbitre(new Arbitre { Nom = nom });
        // Principal and secondary referee are both id 1, one person in two roles; the page opens
        // this match as id 1, the only one stored.
        dades.GuardarPartit(PartitAmbSextets(arbitreSecundariId: 1));

        var pagina = context.Render<PresentacioPartit>(p => p.Add(x => x.IdPartit, 1));

        pagina.Find("button:contains('GENERAR PRESENTACIÓ PDF')").Click();

        Assert.Equal("Les tres funcions han d'estar assignades a persones diferents.", pagina.Find(".pres-message").TextContent);
        // A refused click creates neither the presentations folder nor a stored PDF path.
        Assert.False(Directory.Exists(pdf.CarpetaPresentacions));
        Assert.Equal("", dades.BuscarPartitPerId(1)!.RutaPresentacioPdf);

        // Setting the sixth select to 2 gives the second role another person, and generation then
        // succeeds and stores the file path.
        pagina.FindAll("select")[5].Change("2");
        pagina.Find("button:contains('GENERAR PRESENTACIÓ PDF')").Click();

        Assert.StartsWith("PDF generat.", pagina.Find(".pres-message").TextContent);
        Assert.True(File.Exists(dades.BuscarPartitPerId(1)!.RutaPresentacioPdf));
    }
}
