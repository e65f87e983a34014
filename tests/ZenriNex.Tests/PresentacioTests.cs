/*
 * Opens pages as LAN tablets. Each bUnit context is built for one IP, but all share one
 * SessioRemotaService, so a profile taken in one context is seen by pages in the others. The tests
 * render restricted pages first, then take CONTROL TOTAL elsewhere. They wait for the open pages
 * to load their data with no new Render call.
 */
using System.Net;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components;
using ZenriNex.Components.Pages;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

/// <summary>
/// The pages a CONTROL TOTAL tablet opens, in bUnit's renderer: tablets on the LAN share the
/// remote profiles, and the main PC is 127.0.0.1.
/// </summary>
public sealed class PresentacioTests : IDisposable
{
    private readonly CarpetaProva carpeta = new();
    private readonly SessioRemotaService sessions = new();

    /// <summary>
    /// One stored match, which the pages open as id 1.
    /// </summary>
    public PresentacioTests() =>
        new DadesDorreVelService(carpeta.Configuracio()).GuardarPartit(new Partit { EquipLocal = "CV Alfa", EquipVisitant = "CV Beta" });

    public void Dispose() => carpeta.Dispose();

    /// <summary>
    /// Each call is a new context, like a new tab: the same IP twice stands for one tablet with two
    /// tabs.
    /// </summary>
    private BunitContext Tauleta(string ip) => carpeta.Dispositiu(IPAddress.Parse(ip), sessions);

    private static void ReservarControl(BunitContext tauleta)
    {
        var sessio = tauleta.Services.GetRequiredService<SessioRemotaClientService>();
        // The device label is made from this session's id and passed with the reservation.
        var etiqueta = tauleta.Services.GetRequiredService<DispositiuClientService>().CrearEtiqueta(sessio.IdSessio);
        Assert.True(sessio.Reservar(PerfilDorreVel.ControlTotal, etiqueta).Autoritzat);
    }

    [Fact]
    public void La_lectura_s_obre_a_la_tauleta_que_pren_el_control_total_i_no_a_una_altra_de_ip_semblant()
    {
        using var tauleta = Tauleta("192.168.1.10");
        using var altraPestanya = Tauleta("192.168.1.10");
        using var altraTauleta = Tauleta("192.168.1.1");
        var lectura = tauleta.Render<LecturaPresentacio>(p => p.Add(x => x.IdPartit, 1));
        var altra = altraTauleta.Render<LecturaPresentacio>(p => p.Add(x => x.IdPartit, 1));
        Assert.Contains("ACCÉS RESTRINGIT", lectura.Markup);

        // The same tablet takes CONTROL TOTAL on another tab: the open reading page loads the script.
        ReservarControl(altraPestanya);

        // WaitForAssertion gives the page time to re-render after the reservation made in the
        // other tab.
        lectura.WaitForAssertion(() => Assert.Contains("<h1>CV Alfa - CV Beta</h1>", lectura.Markup));
        Assert.DoesNotContain("Partit no trobat", lectura.Markup);
        Assert.Contains("ACCÉS RESTRINGIT", altra.Markup);
    }

    [Fact]
    public void Les_pagines_de_gestio_carreguen_les_dades_quan_la_sessio_obte_el_control_despres()
    {
        var dades = new DadesDorreVelService(carpeta.Configuracio());
        dades.GuardarEquip(new Equip { CodiEquip = "ALFA", NomEquip = "CV EQUIP ALFA" });
        dades.GuardarArbitre(new Arbitre { Nom = "Marta", Cognoms = "Serra" });
        // The other tablet holds CONTROL TOTAL first, so this tablet's pages render without data.
        var altra = Tauleta("192.168.1.20");
        ReservarControl(altra);
        using var tauleta = Tauleta("192.168.1.10");
        tauleta.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo("/presentacio/1?perfil=control");
        var preparacio = tauleta.Render<PresentacioPartit>(p => p.Add(x => x.IdPartit, 1));
        var resum = tauleta.Render<ResumPartit>(p => p.Add(x => x.Id, 1));
        var equips = tauleta.Render<Equips>();
        var arbitres = tauleta.Render<Arbitres>();
        Assert.DoesNotContain("CV Alfa", preparacio.Markup);
        Assert.DoesNotContain("CV EQUIP ALFA", equips.Markup);

        // The other tablet lets go, and this session takes CONTROL TOTAL from another page.
        altra.Dispose();
        ReservarControl(tauleta);

        preparacio.WaitForAssertion(() => Assert.Contains("CV Alfa", preparacio.Markup));
        Assert.DoesNotContain("No s'ha trobat el partit", preparacio.Markup);
        resum.WaitForAssertion(() => Assert.Contains("CV Alfa vs CV Beta", resum.Markup));
        equips.WaitForAssertion(() => Assert.Contains("CV EQUIP ALFA", equips.Markup));
        arbitres.WaitForAssertion(() => Assert.Contains("Serra", arbitres.Markup));
    }
}
