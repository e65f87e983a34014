/*
 * Checks three things, each over its own temporary folder. Settings saved by the configuration
 * page reach the central service in memory and the Companion client built from it. The default
 * action map covers every action constant exactly once. Archiving the active season writes a copy
 * folder and a zip whose manifest matches both. In the first test a local HttpListener on a free
 * loopback port receives the button press that Companion would get.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using ZenriNex.Components.Pages;
using ZenriNex.Services;

namespace ZenriNex.Tests;

public class ConfiguracioTests
{
    [Fact]
    public async Task La_configuracio_desada_per_la_pagina_la_llegeixen_el_servei_central_i_Companion()
    {
        using var carpeta = new CarpetaProva();
        var central = carpeta.Configuracio();
        // The port is only known to be free at the moment PortLliure releases it; the listener
        // below claims it right after.
        var port = PortLliure();
        using var companion = new HttpListener();
        companion.Prefixes.Add($"http://127.0.0.1:{port}/");
        companion.Start();

        // Reads the file CarpetaProva wrote, so the main PC address is the loopback it set.
        var dades = Configuracio.LlegirConfiguracio(central.RutaFitxerConfiguracio);
        Assert.Equal("127.0.0.1", dades.IpPcPrincipal);
        // An empty exports folder must survive the save as "" rather than be replaced, as the
        // first assertion below checks.
        dades.CarpetaExports = "";
        dades.CompanionActivat = true;
        dades.PortCompanion = port;
        dades.TemporadaActiva = "2027-2028";
        // The asserts read central.Actual without reloading anything, so saving must also refresh
        // the settings the central service holds in memory.
        Configuracio.DesarConfiguracio(dades, central);

        Assert.Equal("", central.Actual.CarpetaExports);
        Assert.True(central.Actual.CompanionActivat);
        Assert.Equal(port, central.Actual.PortCompanion);
        Assert.Equal("2027-2028", central.Actual.TemporadaActiva);

        // A notified time-out presses the button the default map gives it (page 1, row 0, column 4).
        var fabrica = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        // Built over the same central service, so the client sends to the port and enabled flag
        // saved above.
        var esdeveniments = new EsdevenimentsDorreVelService(new CompanionService(central, fabrica), central);
        // Not awaited yet: the request stays open until the listener closes its response, so
        // awaiting here first would never finish.
        var premut = esdeveniments.NotificarAsync(EsdevenimentDorreVel.TempsMortLocal);
        var peticio = await companion.GetContextAsync();
        // Closing with the default status completes the POST, which NotificarAsync must report as
        // true.
        peticio.Response.Close();

        Assert.True(await premut);
        Assert.Equal("POST /api/location/1/0/4/press", $"{peticio.Request.HttpMethod} {peticio.Request.Url!.AbsolutePath}");
    }

    [Fact]
    public void El_mapa_per_defecte_te_cada_accio_un_cop_en_un_boto_propi_i_una_pestanya()
    {
        // Reads the value of every public static field, which assumes each one is a string
        // constant.
        var ids = typeof(AccionsCompanionDorreVel).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(c => (string)c.GetRawConstantValue()!);
        var mapa = Configuracio.CrearMapaAccionsPerDefecte();

        // Ordered sequences compared as equal mean no id is missing, none is extra and none
        // appears twice.
        Assert.Equal(ids.Order(), mapa.Select(a => a.Id).Order());
        Assert.All(mapa, a => Assert.Contains(a.Disciplina, new[] { "Comuna", "Pista", "Platja" }));
        // Equal counts mean no two actions share a page, row and column.
        Assert.Equal(mapa.Count, mapa.Select(a => (a.Pagina, a.Fila, a.Columna)).Distinct().Count());
        Assert.Equal("Platja", mapa.Single(a => a.Id == AccionsCompanionDorreVel.CanviCampPlatja).Disciplina);
    }

    [Fact]
    public void Arxivar_la_temporada_activa_escriu_la_carpeta_i_un_zip_amb_manifest_que_hi_coincideix()
    {
        using var carpeta = new CarpetaProva();
        var dades = Configuracio.LlegirConfiguracio(carpeta.Configuracio().RutaFitxerConfiguracio);
        // The logo sits one level down, so the manifest must keep the subfolder in its relative
        // path.
        Directory.CreateDirectory(Path.Combine(dades.CarpetaLogos, "Pista"));
        Directory.CreateDirectory(dades.CarpetaDades);
        File.WriteAllText(Path.Combine(dades.CarpetaDades, "equips.json"), "[]");
        File.WriteAllBytes(Path.Combine(dades.CarpetaLogos, "Pista", "CLB.png"), [1, 2, 3, 4, 5]);

        var resultat = Configuracio.ArxivarTemporada(dades);

        using var zip = ZipFile.OpenRead(resultat.RutaZip);
        using var lector = new StreamReader(zip.GetEntry(Configuracio.NomManifestArxiu)!.Open());
        var manifest = JsonSerializer.Deserialize<Configuracio.ManifestArxiuTemporada>(lector.ReadToEnd())!;

        // Paths use forward slashes and come sorted, data before logos.
        Assert.Equal(["Dades/equips.json", "Logos/Pista/CLB.png"], manifest.Fitxers.Select(f => f.RutaRelativa));
        // Worked total: "[]" is 2 bytes and the logo 5 bytes, so 2 files and 7 bytes.
        Assert.Equal((2, 7L), (resultat.TotalFitxers, resultat.TotalBytes));
        Assert.Equal((2, 7L), (manifest.TotalFitxers, manifest.TotalBytes));
        // Three entries: the two files plus the manifest.
        Assert.Equal(3, resultat.TotalEntradesZip);
        Assert.All(manifest.Fitxers, f =>
        {
            var copia = Path.Combine(resultat.RutaCarpeta, f.RutaRelativa);
            // Each copy in the folder must hash, as lowercase hex SHA-256, to the manifest's
            // value.
            Assert.Equal(f.Sha256, Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(copia))));
            Assert.Equal(f.MidaBytes, zip.GetEntry(f.RutaRelativa)!.Length);
        });
        // HashZip covers the finished zip file as it lies on disk.
        Assert.Equal(resultat.HashZip, Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(resultat.RutaZip))));

        // The archived season must be the only one detected, and count as complete, active and
        // closed.
        var temporada = Assert.Single(Configuracio.DetectarTemporades(dades));
        Assert.Equal(("2026-2027", true, true, true), (temporada.Nom, temporada.EstructuraCompleta, temporada.EsActiva, temporada.Tancada));
    }

    /// <summary>
    /// Binding to port 0 makes the system assign a free port, which is read and then released.
    /// </summary>
    private static int PortLliure()
    {
        var escolta = new TcpListener(IPAddress.Loopback, 0);
        escolta.Start();
        var port = ((IPEndPoint)escolta.LocalEndpoint).Port;
        escolta.Stop();
        return port;
    }
}
