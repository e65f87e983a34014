/*
 * Drives the indoor live-match service built by hand over a test folder, without a host. The
 * constructor wires the settings, data, OBS and event services, saves one match and loads it with
 * two squads. Each test sets the starting six through Comencar and scores with Punts or single
 * calls. It then checks score, rotation, changes, timeouts, libero, OBS files, exports and
 * recorded events. xUnit makes a new instance per test, so each test gets a fresh folder and
 * services.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

/// <summary>
/// The live indoor match as Program joins it, loaded with two teams of twelve players (3 and 6 are
/// centrals) and a libero (13).
/// </summary>
public sealed class PartitStateServiceTests : IDisposable
{
    /// <summary>
    /// Court cells hold the dorsal and the name split by a newline; this is the libero's cell,
    /// dorsal 13 of the squads built below.
    /// </summary>
    private const string Lliure = "13\nLLIURE";

    private readonly CarpetaProva carpeta = new();
    private readonly ConfiguracioCentralService configuracio;
    private readonly DadesDorreVelService dades;
    private readonly EsdevenimentsDorreVelService esdeveniments;
    private readonly PartitStateService partit;
    private readonly Partit dadesPartit = new() { EquipLocal = "CV LOCAL", EquipVisitant = "CV VISITANT" };

    public PartitStateServiceTests()
    {
        configuracio = carpeta.Configuracio();
        // A bare service collection gives CompanionService an IHttpClientFactory without starting
        // a host.
        var http = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        esdeveniments = new EsdevenimentsDorreVelService(new CompanionService(configuracio, http), configuracio);
        dades = new DadesDorreVelService(configuracio);
        // The same settings and data instances feed every service, so the assertions read through
        // dades and configuracio what the match service wrote.
        partit = new PartitStateService(configuracio, dades, new ObsService(configuracio), esdeveniments);
        dades.GuardarPartit(dadesPartit);
        partit.CarregarPartit(dadesPartit, Equip("CV LOCAL"), Equip("CV VISITANT"));
    }

    public void Dispose() => carpeta.Dispose();

    private static Equip Equip(string nom) => new()
    {
        NomEquip = nom,
        Jugadors =
        [
            .. Enumerable.Range(1, 12).Select(n => new JugadorEquip { Dorsal = $"{n}", Nom = $"JUGADORA {n}", Posicio = n is 3 or 6 ? "Central" : "Punta" }),
            new JugadorEquip { Dorsal = "13", Nom = "LLIURE", Posicio = "Lliure" },
        ],
    };

    private static string Jugadora(int dorsal) => $"{dorsal}\nJUGADORA {dorsal}";

    /// <summary>
    /// Maps positions 1 to 6 to the player with the same dorsal, so position 4 holds JUGADORA 4's
    /// cell and both teams start with the same six.
    /// </summary>
    private static Dictionary<int, string> Sextet() => Enumerable.Range(1, 6).ToDictionary(p => p, Jugadora);

    private void Comencar(bool serveiLocal)
    {
        // The service answers line-up problems with text, so an empty string means the six were
        // accepted.
        Assert.Equal("", partit.ConfigurarSextetInicial(Sextet(), Sextet(), serveiLocal, true));
        Assert.True(partit.ComencarPartit());
    }

    private void Punts(bool local, int quants)
    {
        for (int i = 0; i < quants; i++)
        {
            if (local)
                partit.SumarPuntLocal();
            else
                partit.SumarPuntVisitant();
        }
    }

    [Fact]
    public void Un_set_es_juga_sencer_amb_els_fitxers_OBS_i_els_esdeveniments_del_monitor()
    {
        Comencar(serveiLocal: true);
        // Alternating points from 0-1 leaves 10-10; after the visitor's timeout, 15 local points
        // win set 1 25-10.
        for (int i = 0; i < 10; i++)
        {
            partit.SumarPuntVisitant();
            partit.SumarPuntLocal();
        }
        Assert.True(partit.DemanarTempsMort(false));
        Punts(true, 15);

        var obs = configuracio.CarpetaObsPista;
        string Llegir(string fitxer) => File.ReadAllText(Path.Combine(obs, fitxer));
        Assert.Equal("CV LOCAL", Llegir("equip_local.txt"));
        // After set 1 the files show set 2 with points and the visitor's timeouts back to zero,
        // while set 1's score stays in its own file.
        Assert.Equal("1", Llegir("sets_local.txt"));
        Assert.Equal("0", Llegir("punts_local.txt"));
        Assert.Equal("2", Llegir("set_actual.txt"));
        Assert.Equal("25 - 10", Llegir("resultat_set_1.txt"));
        Assert.Equal("0", Llegir("temps_morts_visitant.txt"));

        var registres = esdeveniments.Historial;
        Assert.All(registres, r => Assert.Equal("Pista", r.Context.Disciplina));
        Assert.Contains(registres, r => r.Esdeveniment == EsdevenimentDorreVel.IniciPartit);
        Assert.Contains(registres, r => r.Esdeveniment == EsdevenimentDorreVel.TempsMortVisitant && r.Context.NomEquip == "CV VISITANT");
        // Set point is announced at 24-10, one point before the win.
        Assert.Contains(registres, r => r.Esdeveniment == EsdevenimentDorreVel.SetPointLocal && r.Context.Marcador == "24-10");
        var finalSet = Assert.Single(registres, r => r.Esdeveniment == EsdevenimentDorreVel.FinalSet);
        Assert.Equal((1, 25, 10, 1), (finalSet.Context.NumeroSet, finalSet.Context.PuntsLocal, finalSet.Context.PuntsVisitant, finalSet.Context.SetsLocal));
        Assert.Single(registres, r => r.Esdeveniment == EsdevenimentDorreVel.SetGuanyatLocal);
    }

    [Fact]
    public void El_set_es_guanya_a_25_per_dos_punts_i_el_cinque_a_15_amb_canvi_de_camp_a_8()
    {
        Comencar(serveiLocal: true);
        Assert.True(partit.DemanarTempsMort(true));
        // 24-24 then one local point is 25-24: no set is won without a two-point lead.
        Punts(true, 24);
        Punts(false, 24);
        partit.SumarPuntLocal();
        Assert.Equal((25, 0), (partit.PuntsLocal, partit.SetsLocal));

        // 26-24 wins set 1. Set 2 opens with points and timeouts cleared, the local team not on
        // the left and the visitor serving.
        partit.SumarPuntLocal();
        Assert.Equal((1, 0, 0, 2), (partit.SetsLocal, partit.PuntsLocal, partit.TempsMortsLocal, partit.NumeroSetActual));
        Assert.Equal("26 - 24", partit.ResultatsSets[0]);
        Assert.False(partit.LocalALesquerra);
        Assert.False(partit.ServeiLocal);

        // AplicarPanic sets the sets to 2-2 with four results, so play moves to set 5; an empty
        // string means the data was accepted.
        Assert.Equal("", partit.AplicarPanic(new DadesPanicPartit { SetsLocal = 2, SetsVisitant = 2, ResultatsSets = ["25 - 20", "20 - 25", "25 - 20", "20 - 25"] }));
        Assert.Equal(5, partit.NumeroSetActual);
        Punts(true, 8);
        Assert.False(partit.LocalALesquerra);
        // 14-14 and then 15-14 keep the 15-point fifth set open; 16-14 ends the match 3-2.
        Punts(true, 6);
        Punts(false, 14);
        partit.SumarPuntLocal();
        Assert.False(partit.PartitAcabat);

        partit.SumarPuntLocal();
        Assert.True(partit.PartitAcabat);
        Assert.False(partit.PotFerAccionsDePartit);
        Assert.Equal((3, "16 - 14"), (partit.SetsLocal, partit.ResultatsSets[4]));
        Assert.Contains(esdeveniments.Historial, r => r.Esdeveniment == EsdevenimentDorreVel.PartitGuanyatLocal);
    }

    [Fact]
    public void Nomes_rota_l_equip_que_recupera_el_servei_i_desfer_torna_el_marcador_i_les_posicions()
    {
        Comencar(serveiLocal: true);
        var local = partit.PistaLocal.ToArray();
        var visitant = partit.PistaVisitant.ToArray();

        partit.SumarPuntLocal();
        Assert.Equal(local, partit.PistaLocal);

        // The visitor recovers the serve and rotates one place: the player from position 2 moves
        // to 1 and the one from 1 moves to 6.
        partit.SumarPuntVisitant();
        Assert.False(partit.ServeiLocal);
        Assert.Equal(local, partit.PistaLocal);
        Assert.Equal(new[] { Jugadora(2), Jugadora(1) }, new[] { partit.PistaVisitant[1], partit.PistaVisitant[6] });

        // Desfer restores the score, the serve and the visitor's line-up from before the rotation.
        partit.Desfer();
        Assert.Equal((1, 0, true), (partit.PuntsLocal, partit.PuntsVisitant, partit.ServeiLocal));
        Assert.Equal(visitant, partit.PistaVisitant);
    }

    [Fact]
    public void Els_canvis_respecten_la_parella_i_el_sete_del_set_es_refusa()
    {
        partit.PosarModeLliureSense(true);
        Comencar(serveiLocal: true);

        // Double change: 7 comes in at position 1 and 8 at position 2. Afterwards 1 may only come
        // back at position 1, and 2 cannot enter at 3.
        Assert.True(partit.EfectuarCanvi(true, 1, Jugadora(7), 2, Jugadora(8)));
        Assert.Equal(new[] { Jugadora(1) }, partit.ObtenirOpcionsEntrada(true, 1));
        Assert.DoesNotContain(Jugadora(1), partit.ObtenirOpcionsEntrada(true, 3));
        Assert.False(partit.EfectuarCanvi(true, 3, Jugadora(2), 0, ""));

        // Positions 3 to 6 take dorsals 9 to 12, six changes in all. After that no entry options
        // remain and even 1's return at position 1 is refused, leaving 7 on court.
        for (int posicio = 3; posicio <= 6; posicio++)
            Assert.True(partit.EfectuarCanvi(true, posicio, Jugadora(posicio + 6), 0, ""));

        Assert.Equal(6, partit.CanvisLocal);
        Assert.Empty(partit.ObtenirOpcionsEntrada(true, 1));
        Assert.False(partit.EfectuarCanvi(true, 1, Jugadora(1), 0, ""));
        Assert.Equal(Jugadora(7), partit.PistaLocal[1]);
    }

    [Fact]
    public void Un_tercer_temps_mort_al_set_es_refusa()
    {
        Comencar(serveiLocal: true);

        // Two timeouts per team and set are allowed; the third is refused and not counted.
        Assert.True(partit.DemanarTempsMort(true));
        Assert.True(partit.DemanarTempsMort(true));
        Assert.False(partit.DemanarTempsMort(true));
        Assert.Equal((2, 0), (partit.TempsMortsLocal, partit.TempsMortsVisitant));
    }

    [Fact]
    public void El_lliure_entra_per_la_central_de_darrere_i_surt_quan_arriba_a_davant()
    {
        // With the local team receiving, the libero starts in place of central 6 at position 6,
        // and the panic helper still names 6 as the player for that spot.
        Comencar(serveiLocal: false);
        Assert.Equal(Lliure, partit.PistaLocal[6]);
        Assert.Equal(Jugadora(6), partit.ObtenirJugadorBaseRotacioPanic(true, 6));

        // Winning back the serve rotates the local team, moving the libero from 6 to 5; the
        // visitor's point then takes the serve without a rotation.
        partit.SumarPuntLocal();
        partit.SumarPuntVisitant();
        Assert.Equal(Lliure, partit.PistaLocal[5]);

        // The next rotation would bring the libero to the front at 4, so central 6 comes back
        // there, the libero text empties and central 3 reaches position 1.
        partit.SumarPuntLocal();
        Assert.Equal(Jugadora(6), partit.PistaLocal[4]);
        Assert.Equal("", partit.LliureLocalEnPistaText);
        Assert.Equal(Jugadora(3), partit.PistaLocal[1]);

        // Once the local team loses the serve, the libero replaces central 3 at position 1.
        partit.SumarPuntVisitant();
        Assert.Equal(Lliure, partit.PistaLocal[1]);
    }

    [Fact]
    public void Exportar_el_resum_escriu_els_tres_fitxers_i_nomes_el_partit_acabat_queda_finalitzat()
    {
        Comencar(serveiLocal: true);
        partit.SumarPuntLocal();

        // Exporting mid-match writes the three files into partit_001 under the exports folder, but
        // leaves the record unfinished with no final result.
        partit.ExportarResum();

        var desat = dades.BuscarPartitPerId(dadesPartit.Id)!;
        Assert.False(desat.Finalitzat);
        Assert.Equal("", desat.ResultatFinal);
        Assert.Equal(Path.Combine(configuracio.Actual.CarpetaExports, "partit_001"), desat.RutaResumExportat);
        Assert.Contains("Resultat: CV LOCAL 0 - 0 CV VISITANT (partit no acabat)", File.ReadAllText(Path.Combine(desat.RutaResumExportat, "resum_partit.txt")));
        Assert.Contains("Punt CV LOCAL (1-0)", File.ReadAllText(Path.Combine(desat.RutaResumExportat, "historial_accions.txt")));
        Assert.True(File.Exists(Path.Combine(desat.RutaResumExportat, "observacions_partit.txt")));
        Assert.Contains(esdeveniments.Historial, r => r.Esdeveniment == EsdevenimentDorreVel.ExportarResumPartit);

        // 74 more local points make 75 in all, three sets of 25-0, so this export marks the record
        // finished.
        Punts(true, 74);
        partit.ExportarResum();

        desat = dades.BuscarPartitPerId(dadesPartit.Id)!;
        Assert.True(desat.Finalitzat);
        Assert.Equal(("CV LOCAL 3 - 0 CV VISITANT", "25 - 0, 25 - 0, 25 - 0"), (desat.ResultatFinal, desat.ResultatsSetsFinals));
    }

    [Fact]
    public void Tornar_a_carregar_el_partit_en_joc_no_el_reinicia_i_la_pilota_de_set_s_anuncia_un_cop()
    {
        Comencar(serveiLocal: true);
        Punts(true, 24);
        Punts(false, 3);
        // Reloading the match in play keeps the score and undo history. The set point, reached at
        // 24-0, is announced once despite the three visitor points and the reload.
        partit.CarregarPartit(dadesPartit, Equip("CV LOCAL"), Equip("CV VISITANT"));

        Assert.Equal(24, partit.PuntsLocal);
        Assert.True(partit.PotDesfer);
        Assert.Single(esdeveniments.Historial, r => r.Esdeveniment == EsdevenimentDorreVel.SetPointLocal);
    }
}
