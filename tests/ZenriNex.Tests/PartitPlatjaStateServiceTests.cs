/*
 * Plays beach volleyball matches through the live-match service inside the whole program.
 * DirectePlatja starts the host on a test folder, saves and loads one match and starts it. Tests
 * then feed points as strings of 'L' and 'V' through Jugar. They check scores, sets, sides, serve,
 * timeouts, undo, the OBS text files, the saved record and the recorded events.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

public class PartitPlatjaStateServiceTests
{
    /// <summary>
    /// The program as Program joins it, on a test folder, with one beach match saved and loaded
    /// live, its first server the local team. The folder's settings are also registered directly,
    /// since Program's root folder is process-wide and other test classes start hosts in parallel.
    /// </summary>
    private sealed class DirectePlatja : IDisposable
    {
        private readonly CarpetaProva carpeta = new();
        private readonly WebApplicationFactory<Program> fabrica;

        public DirectePlatja()
        {
            // ConfigureTestServices runs after Program's registrations, and GetRequiredService
            // returns the last registration for a type, so this folder's settings instance is the
            // one resolved.
            fabrica = new WebApplicationFactory<Program>()
                .WithWebHostBuilder(b => b.UseSetting("CarpetaDorreVel", carpeta.Arrel)
                    .ConfigureTestServices(s => s.AddSingleton(carpeta.Configuracio())));
            Partit = new PartitPlatja { EquipLocal = "Sorra", EquipVisitant = "Onada", EquipLocalId = 1, EquipVisitantId = 2 };
            // Saved before loading so the finished match is written back to a stored record that
            // CarregarPartits returns.
            Servei<DadesPlatjaService>().GuardarPartit(Partit);
            Estat.CarregarPartit(Partit, new EquipPlatja { Id = 1, NomEquip = "Sorra" }, new EquipPlatja { Id = 2, NomEquip = "Onada" });
            Estat.ConfigurarInici(true, true);
            Estat.ComencarPartit();
        }

        public PartitPlatja Partit { get; }

        public PartitPlatjaStateService Estat => Servei<PartitPlatjaStateService>();

        public T Servei<T>() where T : notnull => fabrica.Services.GetRequiredService<T>();

        public string Obs(string fitxer) => File.ReadAllText(Path.Combine(carpeta.Arrel, "OBS", "Platja", fitxer));

        /// <summary>Plays points one by one: 'L' local, 'V' visitor.</summary>
        public void Jugar(string punts)
        {
            // Any character other than 'L' counts as a visitor point.
            foreach (var punt in punts)
            {
                if (punt == 'L')
                    Estat.SumarPuntLocal();
                else
                    Estat.SumarPuntVisitant();
            }
        }

        public void Dispose()
        {
            fabrica.Dispose();
            carpeta.Dispose();
        }
    }

    private static string Repetir(char punt, int vegades) => new(punt, vegades);

    [Fact]
    public void Un_partit_sencer_acaba_desat_finalitzat_amb_el_resultat_el_resum_els_txt_i_els_esdeveniments()
    {
        using var directe = new DirectePlatja();
        int avisos = 0;
        directe.Estat.OnStateChanged += () => avisos++;

        // 21 local points win set 1 21-0 and 21 visitor points win set 2 0-21. 14 local points
        // then leave set 3 at 14-0, one short of its 15 target, and the next local point ends the
        // match 2-1.
        directe.Jugar(Repetir('L', 21) + Repetir('V', 21) + Repetir('L', 14));
        Assert.Equal("14", directe.Obs("punts_local.txt"));
        Assert.Equal("0-21", directe.Obs("set_2.txt"));
        directe.Jugar("L");

        var desat = directe.Servei<DadesPlatjaService>().CarregarPartits().Single();
        Assert.True(directe.Estat.PartitAcabat);
        Assert.False(directe.Estat.PotFerAccions);
        Assert.True(desat.Finalitzat);
        Assert.NotNull(desat.DataFinalitzacio);
        Assert.Equal("2-1", desat.ResultatFinal);
        Assert.Equal("21-0, 0-21, 15-0", desat.ResultatsSetsFinals);
        Assert.False(string.IsNullOrWhiteSpace(desat.DuradaFinal));
        Assert.Equal(directe.Estat.UltimExportPartit, desat.RutaResumExportat);
        Assert.Contains("Resultat: 2-1", File.ReadAllText(Path.Combine(desat.RutaResumExportat, "resum_partit.txt")));
        Assert.Equal("2", directe.Obs("sets_local.txt"));
        // 57 is also the number of points played: 21 + 21 + 14 + 1.
        Assert.Equal(57, avisos);

        var esdeveniments = directe.Servei<EsdevenimentsDorreVelService>().Historial;
        Assert.All(esdeveniments, e => Assert.Equal("Platja", e.Context.Disciplina));
        foreach (var esperat in new[] { EsdevenimentDorreVel.IniciPartit, EsdevenimentDorreVel.SetGuanyatLocal, EsdevenimentDorreVel.FinalSet,
                     EsdevenimentDorreVel.MatchPointLocal, EsdevenimentDorreVel.PartitGuanyatLocal, EsdevenimentDorreVel.FinalPartit })
            Assert.Contains(esdeveniments, e => e.Esdeveniment == esperat);
    }

    [Fact]
    public void El_set_acaba_a_21_nomes_amb_dos_punts_de_diferencia_i_el_tercer_a_15()
    {
        using var directe = new DirectePlatja();

        // 20-20 plus one local point is 21-20: a one-point lead leaves set 1 open, and 22-20
        // closes it.
        directe.Jugar(Repetir('L', 20) + Repetir('V', 20) + "L");
        Assert.Equal((21, 20, 1), (directe.Estat.PuntsLocal, directe.Estat.PuntsVisitant, directe.Estat.NumeroSetActual));
        directe.Jugar("L");
        Assert.Equal((1, 0, 2), (directe.Estat.SetsLocal, directe.Estat.SetsVisitant, directe.Estat.NumeroSetActual));

        // 21 visitor points win set 2 0-21, making the deciding set 3 with a 15-point target;
        // 15-14 leaves it open and 16-14 ends the match.
        directe.Jugar(Repetir('V', 21));
        Assert.Equal((3, 15), (directe.Estat.NumeroSetActual, directe.Estat.PuntsObjectiuSetActual));
        directe.Jugar(Repetir('L', 14) + Repetir('V', 14) + "L");
        Assert.False(directe.Estat.PartitAcabat);
        directe.Jugar("L");
        Assert.True(directe.Estat.PartitAcabat);
        Assert.Equal(new[] { "22-20", "0-21", "16-14" }, directe.Estat.ResultatsSets);
    }

    [Fact]
    public void El_camp_canvia_cada_7_punts_i_cada_5_al_tercer_set_i_el_servei_passa_a_qui_guanya_el_punt()
    {
        using var directe = new DirectePlatja();

        // Six points in, there is no side change yet; the visitor won the last point and so
        // serves.
        directe.Jugar("LLLVVV");
        Assert.True(directe.Estat.LocalALesquerra);
        Assert.False(directe.Estat.ServeiLocal);
        // The seventh point of the set swaps the sides and, won by the local team, gives it the
        // serve.
        directe.Jugar("L");
        Assert.False(directe.Estat.LocalALesquerra);
        Assert.True(directe.Estat.ServeiLocal);
        // Seven more points make 14 in the set and swap back, the second side-change event.
        directe.Jugar(Repetir('L', 7));
        Assert.True(directe.Estat.LocalALesquerra);
        Assert.Equal(2, directe.Servei<EsdevenimentsDorreVelService>().Historial.Count(e => e.Esdeveniment == EsdevenimentDorreVel.CanviCampPlatja));

        // Ten more local points end set 1 at 21-3 and 21 visitor points end set 2, so in set 3 the
        // sides swap every 5 points: not after 4, then after the fifth.
        directe.Jugar(Repetir('L', 10) + Repetir('V', 21));
        Assert.Equal(5, directe.Estat.IntervalCanviCampActual);
        var costat = directe.Estat.LocalALesquerra;
        directe.Jugar("LLVV");
        Assert.Equal(costat, directe.Estat.LocalALesquerra);
        directe.Jugar("V");
        Assert.NotEqual(costat, directe.Estat.LocalALesquerra);

        // Correcting the point that brought the change takes the change back with it.
        directe.Estat.RestarPuntVisitant();
        Assert.Equal(costat, directe.Estat.LocalALesquerra);
        // Replaying the fifth point as a local point swaps the sides again, whoever scores it.
        directe.Jugar("L");
        Assert.NotEqual(costat, directe.Estat.LocalALesquerra);
    }

    [Fact]
    public void Un_temps_mort_mes_enlla_del_limit_es_refusa_i_torna_a_haver_n_un_al_set_seguent()
    {
        using var directe = new DirectePlatja();

        // The second request is over the one-per-set limit, so the count, the OBS file and the
        // event all stay at one.
        directe.Estat.DemanarTempsMortLocal();
        directe.Estat.DemanarTempsMortLocal();

        Assert.Equal(1, directe.Estat.TempsMortsMaximsPerEquipISet);
        Assert.Equal(1, directe.Estat.TempsMortsLocal);
        Assert.Equal("1", directe.Obs("temps_morts_local.txt"));
        Assert.Single(directe.Servei<EsdevenimentsDorreVelService>().Historial, e => e.Esdeveniment == EsdevenimentDorreVel.TempsMortLocal);

        // Winning set 1 21-0 resets the count for set 2.
        directe.Jugar(Repetir('L', 21));
        Assert.Equal(0, directe.Estat.TempsMortsLocal);
    }

    [Fact]
    public void Desfer_torna_enrere_l_ultima_accio_fins_i_tot_el_punt_que_tanca_un_set()
    {
        using var directe = new DirectePlatja();

        directe.Jugar(Repetir('L', 20) + "VVVVVV");
        // Desfer takes back the newest action first, here the timeout rather than a point.
        directe.Estat.DemanarTempsMortVisitant();
        directe.Estat.Desfer();
        Assert.Equal(0, directe.Estat.TempsMortsVisitant);

        // The next Desfer removes the sixth visitor point, giving 20-5. The visitor still serves
        // after winning the point before, and three side changes (at 7, 14 and 21 points) leave
        // the local team off the left.
        directe.Estat.Desfer();
        Assert.Equal((20, 5), (directe.Estat.PuntsLocal, directe.Estat.PuntsVisitant));
        Assert.False(directe.Estat.ServeiLocal);
        Assert.False(directe.Estat.LocalALesquerra);

        // 21-5 closes set 1. Undoing that point reopens set 1 at 20-5 with no set won or result
        // stored, and the undo is the first entry in Historial.
        directe.Jugar("L");
        Assert.Equal(2, directe.Estat.NumeroSetActual);
        directe.Estat.Desfer();
        Assert.Equal((1, 0, 0), (directe.Estat.NumeroSetActual, directe.Estat.SetsLocal, directe.Estat.ResultatsSets.Count));
        Assert.Equal((20, 5), (directe.Estat.PuntsLocal, directe.Estat.PuntsVisitant));
        Assert.Contains("Desfet", directe.Estat.Historial[0]);
    }
}
