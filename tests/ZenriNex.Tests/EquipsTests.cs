/*
 * Uploads a logo under the same file name for two indoor teams, then a too-large file under that
 * name. Each team must keep its own logo, and the refused upload must not change either of them.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

/// <summary>
/// The indoor teams page driven in bUnit's renderer from the main PC.
/// </summary>
public class EquipsTests
{
    [Fact]
    public void Dos_equips_amb_logos_del_mateix_nom_conserven_cadascun_el_seu()
    {
        using var carpeta = new CarpetaProva();
        using var context = carpeta.Dispositiu(IPAddress.Loopback);
        var dades = context.Services.GetRequiredService<DadesDorreVelService>();
        dades.GuardarEquip(new Equip { CodiEquip = "ALFA", NomEquip = "CV ALFA", Categoria = "Sènior", Competicio = "Lliga" });
        dades.GuardarEquip(new Equip { CodiEquip = "BETA", NomEquip = "CV BETA", Categoria = "Sènior", Competicio = "Lliga" });
        var pagina = context.Render<Equips>();

        foreach (var (nom, logo) in new[] { ("CV ALFA", "alfa"), ("CV BETA", "beta") })
        {
            pagina.Find($"button.team-list-item:contains('{nom}')").Click();
            // Both teams upload a file called escut.png, so stored names can't come from the
            // upload name alone.
            pagina.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(logo, "escut.png"));
            pagina.Find("button:contains('Guardar equip')").Click();
        }

        // A file over the limit under a name already there is refused and leaves that logo whole.
        pagina.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[9 * 1024 * 1024], "escut.png"));
        Assert.Contains("No s’ha pogut copiar el logo", pagina.Markup);

        // RutaEscut is relative to the logos folder; the file's text is the content uploaded for
        // that team.
        string Logo(string codi) => File.ReadAllText(Path.Combine(dades.CarpetaLogos, dades.BuscarEquip(codi, "")!.RutaEscut));
        Assert.Equal(("alfa", "beta"), (Logo("ALFA"), Logo("BETA")));
    }
}
