/*
 * Exercises the indoor and beach data services over a fresh temporary folder per test. It covers
 * referee ids, saving and deleting a beach category, team code generation and lookup, and the DEMO
 * limits. Reading back through a new service instance shows what reached the files rather than
 * memory. Indoor and beach services built over one folder share those limits.
 */
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Tests;

public class DadesTests
{
    [Fact]
    public void Un_arbitre_nou_rep_el_seguent_id_i_es_torna_a_llegir()
    {
        using var carpeta = new CarpetaProva();
        var dades = new DadesDorreVelService(carpeta.Configuracio());

        var primer = new Arbitre { Nom = "ANNA", Cognoms = "PUIG" };
        var segon = new Arbitre { Nom = "JORDI" };
        // The first referee gets id 1 and the second id 2; saving the second again below must
        // update it in place, not add a third.
        dades.GuardarArbitre(primer);
        dades.GuardarArbitre(segon);
        segon.Tractament = "Sr.";
        dades.GuardarArbitre(segon);
        dades.EsborrarArbitre(primer.Id);

        // A new service instance reads only what the previous one wrote to disk.
        var arbitre = Assert.Single(new DadesDorreVelService(carpeta.Configuracio()).CarregarArbitres());
        Assert.Equal(2, arbitre.Id);
        Assert.Equal("Sr.", arbitre.Tractament);
    }

    [Fact]
    public void Una_categoria_de_platja_es_desa_i_s_esborra()
    {
        using var carpeta = new CarpetaProva();
        var dades = new DadesPlatjaService(carpeta.Configuracio());

        var categoria = new CategoriaPlatja { Id = dades.GenerarNouIdCategoria(), Nom = "Sub-18", Format = FormatPlatja.QuatreContraQuatre };
        dades.GuardarCategoria(categoria);
        categoria.Genere = "Femení";
        // Saving again with the same Id replaces the stored category instead of adding one.
        dades.GuardarCategoria(categoria);

        // NomComplet joins name, gender and format label with " · ".
        Assert.Equal("Sub-18 · Femení · 4 × 4", Assert.Single(dades.CarregarCategories()).NomComplet);
        // With one category stored, the next id offered is 2.
        Assert.Equal(2, dades.GenerarNouIdCategoria());

        dades.EsborrarCategoria(categoria.Id);
        Assert.Empty(dades.CarregarCategories());
    }

    [Fact]
    public void Un_equip_es_troba_pel_codi_o_pel_nom_i_el_codi_generat_no_es_repeteix()
    {
        using var carpeta = new CarpetaProva();
        var dades = new DadesDorreVelService(carpeta.Configuracio());

        // Worked code: "Vòlei Sant Cugat" loses its accent and spaces and is upper-cased to
        // VOLEISANTCUGAT, then cut to 8 letters, VOLEISAN.
        var codi = dades.GenerarCodiEquip("Vòlei Sant Cugat");
        dades.GuardarEquip(new Equip { CodiEquip = codi, NomEquip = "VÒLEI SANT CUGAT" });

        Assert.Equal("VOLEISAN", codi);
        // With VOLEISAN taken, the same name gets the suffix 2.
        Assert.Equal("VOLEISAN2", dades.GenerarCodiEquip("Vòlei Sant Cugat"));
        // An empty code falls back to the name, matched without regard to case.
        Assert.Equal(codi, dades.BuscarEquip("", "vòlei sant cugat")?.CodiEquip);
        // A code match ignores case and wins even when the name differs.
        Assert.Equal(codi, dades.BuscarEquip("voleisan", "un altre nom")?.CodiEquip);
        Assert.Null(dades.BuscarEquip("CAP", "Cap equip"));
    }

    [Fact]
    public void El_limit_DEMO_compta_pista_i_platja_junts_i_esborrar_allibera_la_placa()
    {
        using var carpeta = new CarpetaProva();
        var pista = new DadesDorreVelService(carpeta.Configuracio());
        var platja = new DadesPlatjaService(carpeta.Configuracio());

        pista.GuardarEquip(new Equip { CodiEquip = "A", NomEquip = "A" });
        pista.GuardarEquip(new Equip { CodiEquip = "B", NomEquip = "B" });
        // Editing B keeps the count at two teams, so only C below crosses the limit.
        pista.GuardarEquip(new Equip { CodiEquip = "B", NomEquip = "B EDITAT" });
        var errorEquip = Assert.Throws<InvalidOperationException>(() => pista.GuardarEquip(new Equip { CodiEquip = "C", NomEquip = "C" }));
        Assert.Contains("DEMO", errorEquip.Message);

        var partit = new PartitPlatja { EquipLocal = "A", EquipVisitant = "B" };
        // Saving the same match twice counts as one match.
        platja.GuardarPartit(partit);
        platja.GuardarPartit(partit);
        // With one beach match stored, neither discipline may add another: the match limit is
        // shared.
        Assert.Throws<InvalidOperationException>(() => pista.GuardarPartit(new Partit()));
        Assert.Throws<InvalidOperationException>(() => platja.GuardarPartit(new PartitPlatja()));

        // Deleting the beach match and team A frees both slots for the new indoor match and team
        // C.
        platja.EsborrarPartit(partit.Id);
        pista.EsborrarEquip("A");
        pista.GuardarPartit(new Partit());
        pista.GuardarEquip(new Equip { CodiEquip = "C", NomEquip = "C" });

        Assert.Equal(["B", "C"], pista.CarregarEquips().Select(e => e.CodiEquip));
        // The new indoor match gets id 1.
        Assert.Equal(1, pista.BuscarPartitPerId(1)?.Id);
    }
}
