/*
 * Drives the Excel import page from the main PC with workbooks built in memory. One test imports a
 * sheet of players and a staff sheet, checks the preview, then saves a new team. The other feeds
 * an unreadable file, a sheet with no Nom column, and a valid third team that the DEMO limit
 * refuses. Each test instance has its own folder and device context, and nothing is stored unless
 * the save button succeeds.
 */
using System.Net;
using Bunit;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

/// <summary>
/// The Excel import page driven in bUnit's renderer from the main PC, with workbooks made here.
/// </summary>
public sealed class ImportarEquipsTests : IDisposable
{
    private readonly CarpetaProva carpeta = new();
    private readonly BunitContext context;
    private readonly DadesDorreVelService dades;

    public ImportarEquipsTests()
    {
        // A loopback device, so the page acts as the main PC.
        context = carpeta.Dispositiu(IPAddress.Loopback);
        dades = context.Services.GetRequiredService<DadesDorreVelService>();
    }

    public void Dispose()
    {
        // The context goes first so nothing still uses the folder when it is deleted.
        context.Dispose();
        carpeta.Dispose();
    }

    /// <summary>
    /// Builds a workbook with omplir and returns its bytes in xlsx format.
    /// </summary>
    private static byte[] Llibre(Action<XLWorkbook> omplir)
    {
        using var llibre = new XLWorkbook();
        omplir(llibre);
        using var sortida = new MemoryStream();
        llibre.SaveAs(sortida);
        return sortida.ToArray();
    }

    /// <summary>
    /// Each call renders a new page, so earlier messages don't carry over.
    /// </summary>
    private IRenderedComponent<ImportarEquips> Triar(byte[] fitxer)
    {
        var pagina = context.Render<ImportarEquips>();
        pagina.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(fitxer, "equip.xlsx"));
        return pagina;
    }

    [Fact]
    public void Un_llibre_amb_jugadors_i_staff_es_revisa_i_es_desa_com_a_equip_nou()
    {
        var fitxer = Llibre(llibre =>
        {
            // Titles in another order, case and accents; a blank row; a missing number and dorsal.
            var jugadors = llibre.AddWorksheet("CV Riu Clar");
            string[] titols = ["NOM", "Cognoms", "num.", "Dorsal", "Posicio", "CAPITÀ/ANA"];
            for (int c = 0; c < titols.Length; c++)
                jugadors.Cell(1, c + 1).Value = titols[c];
            jugadors.Cell(2, 1).Value = "Laia";
            jugadors.Cell(2, 3).Value = 7;
            jugadors.Cell(2, 4).Value = 12;
            // "Sí" under the captain column marks Laia as captain.
            jugadors.Cell(2, 6).Value = "Sí";
            jugadors.Cell(4, 1).Value = "Pau";
            jugadors.Cell(4, 2).Value = "Roig";
            jugadors.Cell(4, 5).Value = "Central";

            var staff = llibre.AddWorksheet("Staff");
            staff.Cell(1, 1).Value = "Càrrec";
            staff.Cell(1, 2).Value = "Nom";
            staff.Cell(2, 1).Value = "Entrenador";
            staff.Cell(2, 2).Value = "Marta";
        });

        var pagina = Triar(fitxer);
        // The preview reports the counts before anything is written.
        Assert.Contains("2 jugador/es i 1 membre/s", pagina.Find(".message").TextContent);
        Assert.Empty(dades.CarregarEquips());

        pagina.Find("button:contains('GUARDAR EQUIP IMPORTAT')").Click();

        var equip = Assert.Single(dades.CarregarEquips());
        // Worked code: "CV Riu Clar" becomes CVRIUCLAR, cut to 8 letters, CVRIUCLA.
        Assert.Equal(("CV Riu Clar", "CVRIUCLA"), (equip.NomEquip, equip.CodiEquip));
        // Row 3 is blank and skipped. Pau had no number or dorsal and is expected to get 8, after
        // Laia's 7, as both.
        Assert.Equal([(7, "12", "Laia", true), (8, "8", "Pau", false)], equip.Jugadors.Select(j => (j.Numero, j.Dorsal, j.Nom, j.EsCapita)));
        Assert.Equal(("Roig", "Central"), (equip.Jugadors[1].Cognoms, equip.Jugadors[1].Posicio));
        var entrenadora = Assert.Single(equip.StaffTecnic);
        // Staff members are numbered from 1.
        Assert.Equal((1, "Marta", "Entrenador"), (entrenadora.Numero, entrenadora.Nom, entrenadora.Carrec));
        // The save button goes away once the team is stored.
        Assert.Empty(pagina.FindAll("button:contains('GUARDAR EQUIP IMPORTAT')"));
    }

    [Fact]
    public void Un_fitxer_illegible_un_full_sense_Nom_o_un_tercer_equip_no_desen_res()
    {
        // Plain text bytes, so the workbook can't be opened.
        var illegible = Triar("no és un llibre"u8.ToArray());
        Assert.StartsWith("No s’ha pogut llegir el fitxer", illegible.Find(".message.error").TextContent.Trim());

        // The only header is Cognoms, so no Nom column is found.
        var senseNom = Triar(Llibre(llibre => llibre.AddWorksheet("Equip").Cell(1, 1).Value = "Cognoms"));
        Assert.Contains("no té cap columna «Nom»", senseNom.Find(".message.error").TextContent);
        Assert.Empty(senseNom.FindAll("button:contains('GUARDAR EQUIP IMPORTAT')"));

        dades.GuardarEquip(new Equip { CodiEquip = "ALFA", NomEquip = "CV ALFA" });
        dades.GuardarEquip(new Equip { CodiEquip = "BETA", NomEquip = "CV BETA" });
        // A Nom header with no rows gives no players, which is reported before the save button
        // appears.
        var tercer = Triar(Llibre(llibre => llibre.AddWorksheet("CV Gamma").Cell(1, 1).Value = "Nom"));
        Assert.Contains("cap jugador", tercer.Find(".message.error").TextContent);
        tercer = Triar(Llibre(llibre =>
        {
            var full = llibre.AddWorksheet("CV Gamma");
            full.Cell(1, 1).Value = "Nom";
            full.Cell(2, 1).Value = "Anna";
        }));
        // ALFA and BETA already fill the two-team DEMO limit, so saving CV Gamma is refused and
        // only the two stored teams remain.
        tercer.Find("button:contains('GUARDAR EQUIP IMPORTAT')").Click();
        Assert.Contains("DEMO", tercer.Find(".message.error").TextContent);
        Assert.Equal(["ALFA", "BETA"], dades.CarregarEquips().Select(e => e.CodiEquip));
    }
}
