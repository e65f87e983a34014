/*
 * Drives the live page in bUnit, one context per device. Every context in a test shares one
 * SessioRemotaService, so remote profile reservations collide across devices. The first test
 * covers a busy profile, its release when its device goes away, and MASTER being refused from a
 * remote address. The second opens a started match and uses the panic dialog to correct the score
 * and start time.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

/// <summary>
/// The live page in bUnit's renderer with the services Program registers; each context is one
/// device (its own scoped session) connecting from the address given.
/// </summary>
public sealed class DirecteTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and session
    /// registry.
    /// </summary>
    private readonly CarpetaProva carpeta = new();
    private readonly SessioRemotaService sessions = new();

    public void Dispose() => carpeta.Dispose();

    private BunitContext Dispositiu(IPAddress ip) => carpeta.Dispositiu(ip, sessions);

    private static IRenderedComponent<Directe> Obrir(BunitContext context, string ruta)
    {
        // Navigating before rendering lets the page read the perfil query from the address.
        context.Services.GetRequiredService<NavigationManager>().NavigateTo(ruta);
        return context.Render<Directe>();
    }

    [Fact]
    public void Un_perfil_remot_ocupat_i_el_MASTER_fora_del_PC_principal_es_refusen()
    {
        // No using here: this device is disposed partway through to free its profile.
        var primer = Dispositiu(IPAddress.Loopback);
        using var segon = Dispositiu(IPAddress.Loopback);
        var marcador = Obrir(primer, "/directe?perfil=marcador");
        var refusat = Obrir(segon, "/directe?perfil=marcador");

        Assert.Empty(marcador.FindAll(".sessio-bloquejada-card"));
        Assert.Contains("MARCADOR ja està en ús", refusat.Find(".sessio-bloquejada-card").TextContent);

        // When the first device leaves, the retry takes the profile.
        primer.Dispose();
        refusat.Find(".btn-reintentar-sessio").Click();
        Assert.Empty(refusat.FindAll(".sessio-bloquejada-card"));

        // Any address other than loopback counts as remote; rendered with no profile in the
        // address, the page tries to reserve MASTER.
        using var remot = Dispositiu(IPAddress.Parse("10.0.0.7"));
        var master = remot.Render<Directe>();
        Assert.Contains("MASTER no es reserva des d'un dispositiu remot", master.Find(".sessio-bloquejada-card").TextContent);
    }

    [Fact]
    public void El_panic_de_la_pagina_corregeix_el_directe_i_refusa_una_hora_mal_escrita()
    {
        using var context = Dispositiu(IPAddress.Loopback);
        var partit = context.Services.GetRequiredService<PartitStateService>();
        var dades = new Partit { EquipLocal = "CV LOCAL", EquipVisitant = "CV VISITANT" };
        context.Services.GetRequiredService<DadesDorreVelService>().GuardarPartit(dades);
        // Eight players per team, dorsals "1" to "8" with names J1 to J8.
        Equip Equip(string nom) => new() { NomEquip = nom, Jugadors = [.. Enumerable.Range(1, 8).Select(n => new JugadorEquip { Dorsal = $"{n}", Nom = $"J{n}" })] };
        partit.CarregarPartit(dades, Equip("CV LOCAL"), Equip("CV VISITANT"));
        // Court positions 1 to 6 map to "dorsal\nname" strings, the same lineup for both teams.
        var sextet = Enumerable.Range(1, 6).ToDictionary(p => p, p => $"{p}\nJ{p}");
        partit.ConfigurarSextetInicial(sextet, sextet, true, true);
        partit.ComencarPartit();
        var pagina = context.Render<Directe>();

        // The live clock re-renders the page each second, so each find and its event run in one
        // turn of the renderer.
        void Fer(Action accio) => pagina.InvokeAsync(accio).GetAwaiter().GetResult();
        Fer(() => pagina.Find("button.btn-panic").Click());
        // The first number input sets the local score and the second the visiting one, as the
        // final score shows.
        Fer(() => pagina.FindAll(".panic-modal input[type=number]")[0].Change("10"));
        Fer(() => pagina.FindAll(".panic-modal input[type=number]")[1].Change("12"));
        // "25:99" has no seconds and impossible values, so it fails the HH:mm:ss check.
        Fer(() => pagina.Find(".panic-modal input[placeholder='HH:mm:ss']").Change("25:99"));
        Fer(() => pagina.Find(".panic-aplicar").Click());

        Assert.Equal("Les hores han de tenir el format HH:mm:ss.", pagina.Find(".panic-missatge").TextContent);
        // The bad time rejects the whole correction, so the score is left untouched too.
        Assert.Equal(0, partit.PuntsLocal);

        Fer(() => pagina.Find(".panic-modal input[placeholder='HH:mm:ss']").Change("12:00:00"));
        Fer(() => pagina.Find(".panic-aplicar").Click());

        // A valid time applies every field at once and closes the dialog.
        Assert.Empty(pagina.FindAll(".panic-modal"));
        Assert.Equal(["10", "12"], pagina.FindAll(".puntuacio-gran").Select(e => e.TextContent));
        Assert.Equal("12:00:00", partit.HoraIniciPartitText);
    }
}
