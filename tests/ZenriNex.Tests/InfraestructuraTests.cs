/*
 * Checks start-up, the central settings and the remote-profile locks. The first test runs the
 * whole program through WebApplicationFactory on a throwaway folder, then reads its health
 * endpoint and two registered services. The second builds the settings service straight from a
 * folder, then deletes the settings file and reloads to get the defaults. The third gives two
 * client sessions one shared session service, to see that a profile is held by one device at a
 * time.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

public class InfraestructuraTests
{
    [Fact]
    public async Task El_programa_arrenca_amb_la_seva_carpeta_i_health_nomena_DorreVel()
    {
        // 5999 differs from the default port 5116 expected in the next test, so reading 5999 back
        // shows the host took its settings from this folder.
        using var carpeta = new CarpetaProva(new() { ["PortServidorDorreVel"] = 5999 });
        using var fabrica = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(b => b.UseSetting("CarpetaDorreVel", carpeta.Arrel));

        var resposta = await fabrica.CreateClient().GetStringAsync("/health");
        var configuracio = fabrica.Services.GetRequiredService<ConfiguracioCentralService>();

        Assert.Contains("DorreVel", resposta);
        Assert.Equal(5999, configuracio.PortServidorDorreVel);
        Assert.Equal(Path.Combine(carpeta.Arrel, "OBS", "Pista"), fabrica.Services.GetRequiredService<ObsService>().CarpetaObsPista);
    }

    [Fact]
    public void La_configuracio_llegeix_el_fitxer_i_sense_fitxer_dona_els_valors_per_defecte()
    {
        using var carpeta = new CarpetaProva(new() { ["CompanionActivat"] = true, ["PortCompanion"] = 8123 });
        var configuracio = carpeta.Configuracio();

        Assert.True(configuracio.Actual.CompanionActivat);
        Assert.Equal(8123, configuracio.Actual.PortCompanion);
        // With these settings only the loopback address counts as the main PC; a LAN address does
        // not.
        Assert.True(configuracio.EsPcPrincipal("127.0.0.1"));
        Assert.False(configuracio.EsPcPrincipal("10.0.0.7"));

        File.Delete(configuracio.RutaFitxerConfiguracio);
        configuracio.Recarregar();

        Assert.Equal("192.168.88.10", configuracio.IpPcPrincipal);
        Assert.Equal(5116, configuracio.PortServidorDorreVel);
        Assert.False(configuracio.Actual.CompanionActivat);
    }

    [Fact]
    public void Cada_perfil_remot_el_te_un_sol_dispositiu_fins_que_el_circuit_acaba()
    {
        var servei = new SessioRemotaService();
        var tauleta1 = new SessioRemotaClientService(servei);
        var tauleta2 = new SessioRemotaClientService(servei);
        int avisos = 0;
        tauleta2.OnCanvi += () => avisos++;

        tauleta1.Reservar(PerfilDorreVel.Marcador, "iPad Air");
        // The second tablet is refused the profile the first holds: it gets no reserved profile
        // and a message naming the holder's label.
        tauleta2.Reservar(PerfilDorreVel.Marcador, "iPad Pro");

        Assert.True(tauleta1.Autoritzada);
        Assert.False(tauleta2.Autoritzada);
        Assert.Null(tauleta2.PerfilReservat);
        Assert.Contains("iPad Air", tauleta2.Missatge);

        // A second profile for the same device frees the first.
        tauleta1.Reservar(PerfilDorreVel.Canvis, "iPad Air");
        Assert.False(servei.ObtenirEstat().Single(s => s.Perfil == PerfilDorreVel.Marcador).Ocupada);

        // Disposing the first client lets go of its profile, so the second tablet can then take
        // Canvis.
        tauleta1.Dispose();
        tauleta2.Reservar(PerfilDorreVel.Canvis, "iPad Pro");

        Assert.True(tauleta2.Autoritzada);
        Assert.Equal(PerfilDorreVel.Canvis, tauleta2.PerfilReservat);
        Assert.True(avisos >= 3);
    }
}
