/*
 * Settings page for the main PC, reached with a profile and a tab in the query string. On load it
 * reads the settings JSON into an editable model, and saving writes that model back and makes the
 * central settings service reload it. Archiving copies the data, exports and logos folders into a
 * folder for the active season, hashes each file into a manifest and zips the files with the
 * manifest beside that folder. The season list is rebuilt from the seasons root after loading,
 * saving and archiving. The access check is evaluated again on load, on save and on archive.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

using Microsoft.AspNetCore.Components;

using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    [Route("/configuracio")]
    public partial class Configuracio : ComponentBase
    {
        /// <summary>
        /// Name of the manifest entry written into each season zip beside the archived files.
        /// </summary>
        internal const string NomManifestArxiu = "manifest_arxiu.json";

        /// <summary>
        /// The three folders an archived season holds; a season folder with all three counts as
        /// complete, and one with its zip beside it as closed.
        /// </summary>
        private static readonly string[] SubcarpetesArxiu = ["Dades", "Exports", "Logos"];

        private static readonly JsonSerializerOptions OpcionsJson = new() { PropertyNameCaseInsensitive = true, WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Every action id with its label and the tab that lists it; the default map places them in
        /// this order on page 1, eight buttons a row.
        /// </summary>
        private static readonly (string Id, string Nom, PestanyaConfiguracio Disciplina)[] AccionsPerDefecte =
        [
            (AccionsCompanionDorreVel.IniciPartit, "Inici de partit", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.FinalSet, "Final de set", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.FinalPartit, "Final de partit", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.ExportarResumPartit, "Exportació del resum", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.TempsMortLocal, "Temps mort local", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.TempsMortVisitant, "Temps mort visitant", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.SetPointLocal, "Set point local", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.SetPointVisitant, "Set point visitant", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.MatchPointLocal, "Match point local", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.MatchPointVisitant, "Match point visitant", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.SetGuanyatLocal, "Set guanyat local", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.SetGuanyatVisitant, "Set guanyat visitant", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.PartitGuanyatLocal, "Partit guanyat local", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.PartitGuanyatVisitant, "Partit guanyat visitant", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.CanviSimpleLocal, "Canvi simple local", PestanyaConfiguracio.Pista),
            (AccionsCompanionDorreVel.CanviDobleLocal, "Canvi doble local", PestanyaConfiguracio.Pista),
            (AccionsCompanionDorreVel.CanviSimpleVisitant, "Canvi simple visitant", PestanyaConfiguracio.Pista),
            (AccionsCompanionDorreVel.CanviDobleVisitant, "Canvi doble visitant", PestanyaConfiguracio.Pista),
            (AccionsCompanionDorreVel.ErrorServeiLocal, "Error de servei local", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.ErrorServeiVisitant, "Error de servei visitant", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.ReassignacioLliure, "Reassignació de lliure", PestanyaConfiguracio.Pista),
            (AccionsCompanionDorreVel.CanviCampPlatja, "Canvi de camp de platja", PestanyaConfiguracio.Platja),
            (AccionsCompanionDorreVel.MillorJugada, "Millor jugada", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.PuntMurri, "Punt murri", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.MomentClau, "Moment clau", PestanyaConfiguracio.Comuna),
            (AccionsCompanionDorreVel.Darrers10Punts, "Darrers 10 punts", PestanyaConfiguracio.Comuna),
        ];

        /// <summary>
        /// Injected by the component framework; these services provide the settings file path, the
        /// device check and the profile rules.
        /// </summary>
        [Inject] private ConfiguracioCentralService ConfiguracioCentral { get; set; } = default!;
        [Inject] private DispositiuClientService DispositiuClient { get; set; } = default!;
        [Inject] private PerfilDorreVelService PerfilService { get; set; } = default!;

        /// <summary>
        /// Bound from the "perfil" query value and handed to ObtenirPerfil each time access is
        /// checked.
        /// </summary>
        [Parameter, SupplyParameterFromQuery(Name = "perfil")]
        public string? Perfil { get; set; }

        /// <summary>
        /// Bound from the "seccio" query value and mapped to a tab in OnParametersSet.
        /// </summary>
        [Parameter, SupplyParameterFromQuery(Name = "seccio")]
        public string? Seccio { get; set; }

        /// <summary>
        /// Starts as defaults, so the page still has values when access is refused or the file
        /// holds malformed JSON.
        /// </summary>
        private ConfiguracioDorreVelData Dades = new();
        private PestanyaConfiguracio PestanyaActiva = PestanyaConfiguracio.Comuna;
        private List<TemporadaDetectada> Temporades = new();
        /// <summary>
        /// Null until an archive succeeds during this page instance; a failed attempt leaves the
        /// previous result in place.
        /// </summary>
        private ResultatArxiuTemporada? DarrerArxiu;
        private string Missatge = "";

        /// <summary>
        /// Both the device check and the profile permission must pass. Being a property, it is
        /// evaluated afresh on each read rather than cached.
        /// </summary>
        private bool AccesConfiguracioAutoritzat =>
            DispositiuClient.EsPcPrincipal &&
            PerfilService.PotEntrarConfiguracio(PerfilService.ObtenirPerfil(Perfil));

        /// <summary>
        /// Compares the stored string with the enum name exactly. A mapping whose Disciplina is
        /// "comuna" or any other text shows on no tab.
        /// </summary>
        private IEnumerable<CompanionActionMapping> AccionsPestanya =>
            Dades.MapaAccionsCompanion.Where(a => a.Disciplina == PestanyaActiva.ToString());

        protected override void OnInitialized()
        {
            // Returning here leaves Dades at its defaults and Temporades empty, so no folders are
            // scanned without access.
            if (!AccesConfiguracioAutoritzat)
                return;

            // Only malformed JSON is caught; Dades then keeps its defaults and the message
            // explains why.
            try
            {
                Dades = LlegirConfiguracio(ConfiguracioCentral.RutaFitxerConfiguracio);
            }
            catch (JsonException ex)
            {
                Missatge = "El fitxer de configuració no es pot llegir; es mostren els valors per defecte. " + ex.Message;
            }

            // Runs even after a parse error, in which case it scans the default seasons folder.
            Temporades = DetectarTemporades(Dades);
        }

        protected override void OnParametersSet()
        {
            // Null becomes "", and case and surrounding spaces are ignored, so " Platja " selects
            // Platja while an unknown value falls back to Comuna. This runs on every parameter
            // change, so a new query value switches the tab.
            PestanyaActiva = (Seccio ?? "").Trim().ToLowerInvariant() switch
            {
                "pista" => PestanyaConfiguracio.Pista,
                "platja" => PestanyaConfiguracio.Platja,
                _ => PestanyaConfiguracio.Comuna
            };
        }

        private void Guardar()
        {
            if (!AccesConfiguracioAutoritzat)
                return;

            try
            {
                // The rescan follows the save because the seasons folder or the active season name
                // may just have changed.
                DesarConfiguracio(Dades, ConfiguracioCentral);
                Temporades = DetectarTemporades(Dades);
                Missatge = $"Configuració desada a {ConfiguracioCentral.RutaFitxerConfiguracio}.";
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Missatge = "No s'ha pogut desar la configuració: " + ex.Message;
            }
        }

        private void Arxivar()
        {
            if (!AccesConfiguracioAutoritzat)
                return;

            // An empty or blank name would trim to "", so Path.Combine would return the seasons
            // root itself. Archiving would then copy into the root and write root + ".zip".
            if (string.IsNullOrWhiteSpace(Dades.TemporadaActiva))
            {
                Missatge = "Cal indicar la temporada activa.";
                return;
            }

            try
            {
                // DarrerArxiu is replaced only once the whole archive, zip included, has been
                // written.
                DarrerArxiu = ArxivarTemporada(Dades);
                Temporades = DetectarTemporades(Dades);
                Missatge = $"Temporada {Dades.TemporadaActiva} arxivada.";
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Missatge = "No s'ha pogut arxivar la temporada: " + ex.Message;
            }
        }

        /// <summary>
        /// Lays buttons out by their index across all tabs together: row i / 8, column i % 8. Index
        /// 9 lands on row 1, column 1, and the last of the 26 entries (index 25) on row 3, column
        /// 1. Each call builds a new list, so instances never share mapping objects.
        /// </summary>
        internal static List<CompanionActionMapping> CrearMapaAccionsPerDefecte()
        {
            return AccionsPerDefecte
                .Select((accio, i) => new CompanionActionMapping
                {
                    Id = accio.Id,
                    Nom = accio.Nom,
                    Disciplina = accio.Disciplina.ToString(),
                    Pagina = 1,
                    Fila = i / 8,
                    Columna = i % 8,
                    Actiu = true
                })
                .ToList();
        }

        /// <summary>
        /// A missing file gives the defaults; what the file leaves out keeps its default too.
        /// </summary>
        internal static ConfiguracioDorreVelData LlegirConfiguracio(string ruta)
        {
            // Read and JSON errors propagate to the caller.
            if (!File.Exists(ruta))
                return new ConfiguracioDorreVelData();

            // A file holding just null yields the defaults through ??. A MapaAccionsCompanion
            // array in the file replaces the default list as a whole, so actions missing from it
            // stay missing.
            return JsonSerializer.Deserialize<ConfiguracioDorreVelData>(File.ReadAllText(ruta), OpcionsJson) ?? new ConfiguracioDorreVelData();
        }

        /// <summary>
        /// Writes the settings file that ConfiguracioCentralService, CompanionService and the
        /// diagnostic read, then makes the central service read it again.
        /// </summary>
        internal static void DesarConfiguracio(ConfiguracioDorreVelData dades, ConfiguracioCentralService central)
        {
            // Stamped before serializing so the file records it; this also changes the caller's
            // object.
            dades.UltimaModificacio = DateTime.Now;
            // Creates the parent folder so the first save on a fresh machine does not fail.
            Directory.CreateDirectory(Path.GetDirectoryName(central.RutaFitxerConfiguracio));
            File.WriteAllText(central.RutaFitxerConfiguracio, JsonSerializer.Serialize(dades, OpcionsJson));
            // Called only after the write completes, so the service reloads the new contents.
            central.Recarregar();
        }

        /// <summary>
        /// Each subfolder of the seasons root counts as a season, so a zip with no folder beside it
        /// is not listed. A missing root gives an empty list.
        /// </summary>
        internal static List<TemporadaDetectada> DetectarTemporades(ConfiguracioDorreVelData dades)
        {
            if (!Directory.Exists(dades.CarpetaTemporades))
                return new List<TemporadaDetectada>();

            return Directory.GetDirectories(dades.CarpetaTemporades)
                .Select(ruta => new TemporadaDetectada
                {
                    Nom = Path.GetFileName(ruta),
                    Ruta = ruta,
                    EstructuraCompleta = SubcarpetesArxiu.All(s => Directory.Exists(Path.Combine(ruta, s))),
                    EsActiva = Path.GetFileName(ruta) == dades.TemporadaActiva.Trim(),
                    Tancada = File.Exists(ruta + ".zip")
                })
                .OrderBy(t => t.Nom)
                .ToList();
        }

        /// <summary>
        /// Copies the data, exports and logos folders into the active season's folder, then writes
        /// the season's zip beside it with every copied file and the manifest describing them.
        /// </summary>
        internal static ResultatArxiuTemporada ArxivarTemporada(ConfiguracioDorreVelData dades)
        {
            // The trimmed name here matches the one used by DetectarTemporades and the manifest.
            var carpeta = Path.Combine(dades.CarpetaTemporades, dades.TemporadaActiva.Trim());
            // Copying adds to the folder: files left from an earlier archive stay, and same-named
            // ones are overwritten. The manifest below lists everything in the folder, leftovers
            // included.
            CopiarCarpeta(dades.CarpetaDades, Path.Combine(carpeta, SubcarpetesArxiu[0]));
            CopiarCarpeta(dades.CarpetaExports, Path.Combine(carpeta, SubcarpetesArxiu[1]));
            CopiarCarpeta(dades.CarpetaLogos, Path.Combine(carpeta, SubcarpetesArxiu[2]));

            var manifest = new ManifestArxiuTemporada
            {
                VersioManifest = 1,
                CreatEl = DateTime.UtcNow,
                Temporada = dades.TemporadaActiva.Trim(),
                CarpetaDadesOrigen = dades.CarpetaDades,
                CarpetaExportsOrigen = dades.CarpetaExports,
                CarpetaLogosOrigen = dades.CarpetaLogos
            };

            // Sorting by full path keeps the manifest and the zip entries in the same order on
            // every run.
            foreach (var fitxer in Directory.GetFiles(carpeta, "*", SearchOption.AllDirectories).Order())
            {
                var info = new FileInfo(fitxer);
                manifest.Fitxers.Add(new EntradaManifestArxiu
                {
                    RutaRelativa = Path.GetRelativePath(carpeta, fitxer).Replace('\\', '/'),
                    MidaBytes = info.Length,
                    Sha256 = CalcularSha256(fitxer),
                    ModificatUtc = info.LastWriteTimeUtc
                });
            }

            // The totals cover the copied files only, not the manifest itself.
            manifest.TotalFitxers = manifest.Fitxers.Count;
            manifest.TotalBytes = manifest.Fitxers.Sum(f => f.MidaBytes);

            // The zip sits beside the season folder rather than inside it, so the file scan above
            // never picks it up.
            var rutaZip = carpeta + ".zip";
            // ZipFile.Open in Create mode fails when the file exists, so an earlier zip is removed
            // first. File.Delete does nothing if there is none.
            File.Delete(rutaZip);

            using (var zip = ZipFile.Open(rutaZip, ZipArchiveMode.Create))
            {
                foreach (var entrada in manifest.Fitxers)
                    zip.CreateEntryFromFile(Path.Combine(carpeta, entrada.RutaRelativa), entrada.RutaRelativa);

                // The manifest is the last entry. Its writer is disposed before the archive, which
                // flushes the JSON before the zip is finalized.
                using var escriptor = new StreamWriter(zip.CreateEntry(NomManifestArxiu).Open());
                escriptor.Write(JsonSerializer.Serialize(manifest, OpcionsJson));
            }

            // Reopening the finished zip counts what was actually written: 40 files give 41
            // entries, counting the manifest.
            using var zipLlegit = ZipFile.OpenRead(rutaZip);

            return new ResultatArxiuTemporada
            {
                RutaCarpeta = carpeta,
                RutaZip = rutaZip,
                TotalFitxers = manifest.TotalFitxers,
                TotalBytes = manifest.TotalBytes,
                HashZip = CalcularSha256(rutaZip),
                TotalEntradesZip = zipLlegit.Entries.Count
            };
        }

        /// <summary>
        /// The destination is created even when the source is missing. Every archived season
        /// therefore has all three subfolders and shows as complete. Relative paths keep the
        /// source's subfolder layout.
        /// </summary>
        private static void CopiarCarpeta(string origen, string desti)
        {
            Directory.CreateDirectory(desti);

            if (!Directory.Exists(origen))
                return;

            foreach (var fitxer in Directory.GetFiles(origen, "*", SearchOption.AllDirectories))
            {
                var copia = Path.Combine(desti, Path.GetRelativePath(origen, fitxer));
                Directory.CreateDirectory(Path.GetDirectoryName(copia));
                File.Copy(fitxer, copia, true);
            }
        }

        /// <summary>
        /// Streams the file through SHA-256 and returns 64 lowercase hex characters.
        /// </summary>
        private static string CalcularSha256(string ruta)
        {
            using var fitxer = File.OpenRead(ruta);
            return Convert.ToHexStringLower(SHA256.HashData(fitxer));
        }

        /// <summary>
        /// The member names double as the Disciplina strings stored in each action mapping.
        /// </summary>
        private enum PestanyaConfiguracio
        {
            Comuna,
            Pista,
            Platja
        }

        /// <summary>
        /// Property names are the JSON keys; any key the file lacks keeps the initializer's value
        /// here.
        /// </summary>
        internal sealed class ConfiguracioDorreVelData
        {
            public string CarpetaDades { get; set; } = ConfiguracioCentralService.CarpetaDadesPerDefecte;
            public string CarpetaObs { get; set; } = ConfiguracioCentralService.CarpetaObsPerDefecte;
            public string CarpetaLogos { get; set; } = ConfiguracioCentralService.CarpetaLogosPerDefecte;
            public string CarpetaExports { get; set; } = ConfiguracioCentralService.CarpetaExportsPerDefecte;
            public string CarpetaTemporades { get; set; } = ConfiguracioCentralService.CarpetaTemporadesPerDefecte;
            public string IpPcPrincipal { get; set; } = "192.168.88.10";
            public int PortServidorDorreVel { get; set; } = 5116;
            public bool CompanionActivat { get; set; }
            public string IpCompanion { get; set; } = "192.168.1.36";
            public int PortCompanion { get; set; } = 8000;
            public string UrlFormulariDadesClubs { get; set; } = "";
            public string AssumpteCorreuClubsCatala { get; set; } = "Dades de l'equip per a la retransmissió";
            public string TextCorreuClubsCatala { get; set; } = "Bon dia,\r\n\r\nDes de Canal Esportiu Demo estem preparant la retransmissió dels vostres partits i necessitem actualitzar les dades de l'equip.\r\n\r\nUs agrairem que completeu aquest formulari:\r\n{ENLLAÇ_FORMULARI}\r\n\r\nHi podeu indicar la plantilla, els dorsals, les posicions, el cos tècnic i l'escut del club.\r\n\r\nMoltes gràcies per la col·laboració.\r\n\r\nJordi\r\nCanal Esportiu Demo";
            public string TextWhatsAppClubsCatala { get; set; } = "Bon dia! Des de Canal Esportiu Demo estem actualitzant les dades dels equips per preparar les retransmissions. Ens podeu completar aquest formulari, si us plau?\r\n\r\n{ENLLAÇ_FORMULARI}\r\n\r\nMoltes gràcies!";
            public string AssumpteCorreuClubsCastella { get; set; } = "Datos del equipo para la retransmisión";
            public string TextCorreuClubsCastella { get; set; } = "Buenos días:\r\n\r\nDesde Canal Esportiu Demo estamos preparando la retransmisión de vuestros partidos y necesitamos actualizar los datos del equipo.\r\n\r\nOs agradeceríamos que completarais este formulario:\r\n{ENLLAÇ_FORMULARI}\r\n\r\nPodéis indicar la plantilla, los dorsales, las posiciones, el cuerpo técnico y el escudo del club.\r\n\r\nMuchas gracias por vuestra colaboración.\r\n\r\nJordi\r\nCanal Esportiu Demo";
            public string TextWhatsAppClubsCastella { get; set; } = "¡Buenos días! Desde Canal Esportiu Demo estamos actualizando los datos de los equipos para preparar las retransmisiones. ¿Podéis completar este formulario, por favor?\r\n\r\n{ENLLAÇ_FORMULARI}\r\n\r\n¡Muchas gracias!";
            public string TemporadaActiva { get; set; } = "2026-2027";
            /// <summary>
            /// Overwritten with the save time by DesarConfiguracio.
            /// </summary>
            public DateTime UltimaModificacio { get; set; } = DateTime.Now;
            /// <summary>
            /// Each instance gets its own freshly built default map.
            /// </summary>
            public List<CompanionActionMapping> MapaAccionsCompanion { get; set; } = CrearMapaAccionsPerDefecte();
        }

        /// <summary>
        /// TotalFitxers counts the archived files, while TotalEntradesZip also includes the
        /// manifest, so on success they differ by one.
        /// </summary>
        internal sealed class ResultatArxiuTemporada
        {
            public string RutaCarpeta { get; set; } = "";
            public string RutaZip { get; set; } = "";
            public int TotalFitxers { get; set; }
            public long TotalBytes { get; set; }
            public string HashZip { get; set; } = "";
            public int TotalEntradesZip { get; set; }
        }

        /// <summary>
        /// Serialized as the manifest entry; ArxivarTemporada sets VersioManifest to 1, and CreatEl
        /// is in UTC.
        /// </summary>
        internal sealed class ManifestArxiuTemporada
        {
            public int VersioManifest { get; set; }
            public DateTime CreatEl { get; set; }
            public string Temporada { get; set; } = "";
            public string CarpetaDadesOrigen { get; set; } = "";
            public string CarpetaExportsOrigen { get; set; } = "";
            public string CarpetaLogosOrigen { get; set; } = "";
            public int TotalFitxers { get; set; }
            public long TotalBytes { get; set; }
            public List<EntradaManifestArxiu> Fitxers { get; set; } = new List<EntradaManifestArxiu>();
        }

        /// <summary>
        /// One archived file: its path relative to the season folder, which is also its zip entry
        /// name, together with its size, hash and write time.
        /// </summary>
        internal sealed class EntradaManifestArxiu
        {
            public string RutaRelativa { get; set; } = "";
            public long MidaBytes { get; set; }
            public string Sha256 { get; set; } = "";
            public DateTime ModificatUtc { get; set; }
        }

        /// <summary>
        /// One season subfolder with its status flags as computed by DetectarTemporades.
        /// </summary>
        internal sealed class TemporadaDetectada
        {
            public string Nom { get; set; } = "";
            public string Ruta { get; set; } = "";
            public bool EstructuraCompleta { get; set; }
            public bool EsActiva { get; set; }
            public bool Tancada { get; set; }
        }

        /// <summary>
        /// Disciplina holds a PestanyaConfiguracio name, and Pagina, Fila and Columna place the
        /// button. A mapping built without them sits at page 1, row 0, column 0.
        /// </summary>
        internal sealed class CompanionActionMapping
        {
            public string Id { get; set; } = "";
            public string Nom { get; set; } = "";
            public string Disciplina { get; set; } = "Comuna";
            public int Pagina { get; set; } = 1;
            public int Fila { get; set; }
            public int Columna { get; set; }
            public bool Actiu { get; set; } = true;
        }
    }
}
