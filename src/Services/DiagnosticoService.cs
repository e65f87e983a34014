/*
 * Runs a one-shot health check of the local setup and returns every finding as one sorted report.
 * ExecutarAsync first runs the file, folder, process, audio and session checks one after another,
 * then starts four network probes together and waits for all of them. Each check turns its own
 * failures into a result instead of throwing, using one of the four helpers Correcte, Avis, Error
 * or Informatiu. The Companion action map is read from the configuration file once per run and
 * shared by the configuration-file check and the Companion probe. Process and audio-device
 * detection run only on Windows; elsewhere they report an informational entry.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace ZenriNex.Services;

public sealed class DiagnosticoService
{
    /// <summary>
    /// Supplies the current settings, the configuration file path, the data folder and both TXT
    /// folders read by the checks.
    /// </summary>
    private readonly ConfiguracioCentralService configuracioCentral;
    /// <summary>
    /// Queried only by ComprovarSessionsRemotes for the state of each remote profile.
    /// </summary>
    private readonly SessioRemotaService sessionsRemotes;

    public DiagnosticoService(
        ConfiguracioCentralService configuracioCentral,
        SessioRemotaService sessionsRemotes)
    {
        this.configuracioCentral = configuracioCentral;
        this.sessionsRemotes = sessionsRemotes;
    }

    /// <summary>
    /// The cancellation token reaches only the four network probes; the synchronous checks before
    /// them always run to completion. The start time is taken before the first check and the end
    /// time after sorting, so the report spans the whole run.
    /// </summary>
    public async Task<InformeDiagnosticoDorreVel> ExecutarAsync(CancellationToken cancellationToken = default)
    {
        var inici = DateTimeOffset.Now;
        var resultats = new List<ResultatDiagnosticoDorreVel>();
        // Read once so every check in this run sees the same settings, even if the configuration
        // changes meanwhile.
        var configuracio = configuracioCentral.Actual;
        // Parsed before both of its users so the file is read only once per run.
        var mapa = LlegirMapaCompanion();

        resultats.Add(ComprovarFitxerConfiguracio(mapa));
        resultats.Add(ComprovarIpPcPrincipal(configuracio.IpPcPrincipal));
        resultats.Add(ComprovarSessionsRemotes());
        resultats.Add(ComprovarProcesObs());
        resultats.Add(ComprovarXR18());
        resultats.Add(ComprovarCarpeta("CARPETES", "Dades de DorreVel", configuracio.CarpetaDades));
        resultats.Add(ComprovarCarpeta("CARPETES", "Logos", configuracio.CarpetaLogos));
        resultats.Add(ComprovarCarpeta("CARPETES", "Exports", configuracio.CarpetaExports));
        resultats.Add(ComprovarCarpeta("CARPETES", "Històric de temporades", configuracio.CarpetaTemporades));
        resultats.Add(ComprovarCarpetaObs("OBS · PISTA", configuracioCentral.CarpetaObsPista));
        resultats.Add(ComprovarCarpetaObs("OBS · PLATJA", configuracioCentral.CarpetaObsPlatja));
        resultats.Add(ComprovarHistorialEsdeveniments());
        resultats.Add(ComprovarEspaiLliure(configuracio.CarpetaDades));

        // Each probe catches its own exceptions, including cancellation, so WhenAll yields one
        // result per probe rather than faulting. The wait is bounded by the slowest probe: each
        // HTTP client times out after 2 s and the ping after 1.2 s.
        var proves = await Task.WhenAll(
            ComprovarServidorLocalAsync(configuracio.PortServidorDorreVel, cancellationToken),
            ComprovarAccesRemotAsync(configuracio.IpPcPrincipal, configuracio.PortServidorDorreVel, cancellationToken),
            ComprovarCompanionAsync(configuracio, mapa, cancellationToken),
            ComprovarRouterAsync(cancellationToken));

        resultats.AddRange(proves);
        // Example: a "XARXA" entry (rank 1) sorts before a "CARPETES" entry (rank 6), and within
        // "CARPETES" "Dades de DorreVel" comes before "Exports" because names are compared
        // ignoring case. Categories missing from OrdreCategoria rank 99 and go last.
        var ordenats = resultats
            .OrderBy(x => OrdreCategoria(x.Categoria))
            .ThenBy(x => x.Nom, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new InformeDiagnosticoDorreVel(inici, DateTimeOffset.Now, ordenats);
    }

    /// <summary>
    /// The missing-path and missing-file cases are tested here before the parse result, because
    /// LlegirMapaCompanion also reports JsonValid false for a missing file and would otherwise give
    /// a less specific message.
    /// </summary>
    private ResultatDiagnosticoDorreVel ComprovarFitxerConfiguracio(DadesMapaCompanion mapa)
    {
        var ruta = configuracioCentral.RutaFitxerConfiguracio;
        if (string.IsNullOrWhiteSpace(ruta))
            return Error("CONFIGURACIÓ", "Fitxer central", "No hi ha cap ruta de configuració definida.", "DorreVel necessita configuracio_dorrevel.json per conservar les rutes i la xarxa.");

        if (!File.Exists(ruta))
            return Error("CONFIGURACIÓ", "Fitxer central", "No s'ha trobat el JSON de configuració.", ruta);

        if (!mapa.JsonValid)
            return Error("CONFIGURACIÓ", "Fitxer central", "El JSON existeix però no es pot llegir correctament.", mapa.Error, ruta);

        return Correcte(
            "CONFIGURACIÓ",
            "Fitxer central",
            "JSON llegit correctament.",
            $"Mapa Companion: {mapa.Total} accions, {mapa.Actives} actives.",
            ruta);
    }

    /// <summary>
    /// A match needs the configured text to equal a local IPv4 string exactly, apart from letter
    /// case. A hostname or a value with surrounding spaces therefore reports Error even when it
    /// points at this PC.
    /// </summary>
    private static ResultatDiagnosticoDorreVel ComprovarIpPcPrincipal(string ipConfigurada)
    {
        try
        {
            var adreces = ObtenirAdrecesIpv4Locals();
            var coincidencia = adreces.Any(ip => string.Equals(ip, ipConfigurada, StringComparison.OrdinalIgnoreCase));
            var detall = adreces.Count == 0
                ? "No s'ha detectat cap IPv4 activa."
                : "IPv4 detectades: " + string.Join(", ", adreces);

            return coincidencia
                ? Correcte("XARXA", "IP del PC principal", $"La IP configurada {ipConfigurada} està assignada a aquest PC.", detall, ipConfigurada)
                : Error("XARXA", "IP del PC principal", $"La IP configurada {ipConfigurada} no apareix entre les adreces actives.", detall, ipConfigurada);
        }
        catch (Exception ex)
        {
            return Error("XARXA", "IP del PC principal", "No s'han pogut enumerar les adreces de xarxa.", ex.Message, ipConfigurada);
        }
    }

    /// <summary>
    /// Any successful query gives Correcte whatever the occupancy; occupied profiles appear only in
    /// the detail text. The value has the form "ocupades/total", for example "1/3".
    /// </summary>
    private ResultatDiagnosticoDorreVel ComprovarSessionsRemotes()
    {
        try
        {
            var sessions = sessionsRemotes.ObtenirEstat();
            var ocupades = sessions.Where(x => x.Ocupada).ToList();
            var detall = ocupades.Count == 0
                ? "Control Total, Marcador i Canvis estan lliures."
                : "Actives: " + string.Join(", ", ocupades.Select(x => $"{SessioRemotaService.NomPerfil(x.Perfil)} · {x.NomDispositiu}"));

            return Correcte(
                "REMOT",
                "Sessions remotes",
                $"{ocupades.Count} de {sessions.Count} perfils ocupats.",
                detall,
                $"{ocupades.Count}/{sessions.Count}");
        }
        catch (Exception ex)
        {
            return Error("REMOT", "Sessions remotes", "No s'ha pogut consultar el gestor de sessions.", ex.Message);
        }
    }

    /// <summary>
    /// Both process names are searched and their counts added together. A missing process is only a
    /// warning, not an error.
    /// </summary>
    private static ResultatDiagnosticoDorreVel ComprovarProcesObs()
    {
        if (!OperatingSystem.IsWindows())
        {
            return Informatiu(
                "OBS",
                "Programa OBS",
                "La detecció automàtica del procés només s'executa a Windows.",
                "Les carpetes TXT sí que s'han comprovat igualment.");
        }

        try
        {
            var processos = Process.GetProcessesByName("obs64")
                .Concat(Process.GetProcessesByName("obs"))
                .ToList();

            try
            {
                return processos.Count > 0
                    ? Correcte("OBS", "Programa OBS", "OBS està obert en aquest PC.", $"Processos detectats: {processos.Count}.", "EN EXECUCIÓ")
                    : Avis("OBS", "Programa OBS", "OBS no està obert ara mateix.", "No és un error si el diagnòstic s'ha executat fora d'una retransmissió.", "ATURAT");
            }
            finally
            {
                // Runs after the result expression has been evaluated, so every Process handle is
                // released whichever branch is returned.
                foreach (var process in processos) process.Dispose();
            }
        }
        catch (Exception ex)
        {
            return Avis("OBS", "Programa OBS", "No s'ha pogut consultar el procés d'OBS.", ex.Message);
        }
    }

    /// <summary>
    /// Input and output device names are pooled and de-duplicated ignoring case, because one
    /// interface usually shows up once as an input and once as an output. No match gives a warning,
    /// not an error.
    /// </summary>
    private static ResultatDiagnosticoDorreVel ComprovarXR18()
    {
        if (!OperatingSystem.IsWindows())
        {
            return Informatiu(
                "ÀUDIO",
                "Behringer XR18",
                "La detecció USB de l'XR18 només està disponible a Windows.",
                "No s'ha modificat cap dispositiu d'àudio.");
        }

        try
        {
            var dispositius = EnumerarDispositiusAudioWindows()
                .Where(EsNomXR18)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (dispositius.Count == 0)
            {
                return Avis(
                    "ÀUDIO",
                    "Behringer XR18",
                    "Windows no mostra cap dispositiu d'àudio identificable com a XR18.",
                    "Comprova el cable USB, l'encesa i el controlador. Alguns drivers poden mostrar un nom diferent.",
                    "NO DETECTADA");
            }

            return Correcte(
                "ÀUDIO",
                "Behringer XR18",
                "L'XR18 apareix entre els dispositius d'àudio de Windows.",
                string.Join(" · ", dispositius),
                "DETECTADA");
        }
        catch (Exception ex)
        {
            return Avis("ÀUDIO", "Behringer XR18", "No s'ha pogut completar la detecció USB de l'XR18.", ex.Message);
        }
    }

    /// <summary>
    /// A missing folder is reported and never created. An existing folder passes only if
    /// ProvarEscripturaTemporal can really create and delete a file in it.
    /// </summary>
    private static ResultatDiagnosticoDorreVel ComprovarCarpeta(string categoria, string nom, string? ruta)
    {
        if (string.IsNullOrWhiteSpace(ruta))
            return Error(categoria, nom, "La ruta està buida.", "Revisa-la al panell de configuració.");

        if (!Directory.Exists(ruta))
            return Error(categoria, nom, "La carpeta no existeix.", ruta, ruta);

        var prova = ProvarEscripturaTemporal(ruta);
        return prova.Correcta
            ? Correcte(categoria, nom, "La carpeta existeix i permet escriure.", "La prova temporal s'ha creat i eliminat correctament.", ruta)
            : Error(categoria, nom, "La carpeta existeix però DorreVel no hi pot escriure.", prova.Error, ruta);
    }

    /// <summary>
    /// A blank path and a missing folder share one message. Only .txt files directly inside the
    /// folder are counted. The newest file is chosen by UTC write time but displayed in local time.
    /// </summary>
    private static ResultatDiagnosticoDorreVel ComprovarCarpetaObs(string nom, string ruta)
    {
        if (string.IsNullOrWhiteSpace(ruta) || !Directory.Exists(ruta))
            return Error("OBS", nom, "La carpeta de TXT no existeix.", ruta, ruta);

        var prova = ProvarEscripturaTemporal(ruta);
        if (!prova.Correcta)
            return Error("OBS", nom, "La carpeta existeix però DorreVel no hi pot escriure.", prova.Error, ruta);

        try
        {
            var fitxers = new DirectoryInfo(ruta)
                .EnumerateFiles("*.txt", SearchOption.TopDirectoryOnly)
                .ToList();

            if (fitxers.Count == 0)
            {
                return Avis("OBS", nom, "La carpeta és accessible però encara no conté cap TXT.", "Carrega o mou el marcador per generar els fitxers.", ruta);
            }

            var darrer = fitxers.OrderByDescending(x => x.LastWriteTimeUtc).First();
            return Correcte(
                "OBS",
                nom,
                $"{fitxers.Count} fitxers TXT accessibles.",
                $"Darrer: {darrer.Name} · {darrer.LastWriteTime:dd/MM/yyyy HH:mm:ss}",
                ruta);
        }
        catch (Exception ex)
        {
            return Error("OBS", nom, "No s'han pogut llegir els TXT.", ex.Message, ruta);
        }
    }

    /// <summary>
    /// The history file sits in the current data folder. If it is absent the result is
    /// informational, not an error. A JSON array is counted; any other JSON value kind gives a
    /// warning, and a read or parse failure gives an error.
    /// </summary>
    private ResultatDiagnosticoDorreVel ComprovarHistorialEsdeveniments()
    {
        var ruta = Path.Combine(configuracioCentral.CarpetaDades, "esdeveniments_dorrevel.json");
        if (!File.Exists(ruta))
        {
            return Informatiu(
                "CORE",
                "Historial d'esdeveniments",
                "Encara no existeix cap historial persistent.",
                "Es crearà quan el CORE registri els primers esdeveniments.",
                ruta);
        }

        try
        {
            using var json = JsonDocument.Parse(File.ReadAllText(ruta));
            var nombre = json.RootElement.ValueKind == JsonValueKind.Array
                ? json.RootElement.GetArrayLength()
                : 0;

            return json.RootElement.ValueKind == JsonValueKind.Array
                ? Correcte("CORE", "Historial d'esdeveniments", $"JSON vàlid amb {nombre} registres.", "El Monitor d'Esdeveniments el pot recuperar després de reiniciar.", ruta)
                : Avis("CORE", "Historial d'esdeveniments", "El fitxer existeix però no conté una llista JSON.", "Revisa el Monitor d'Esdeveniments.", ruta);
        }
        catch (Exception ex)
        {
            return Error("CORE", "Historial d'esdeveniments", "No es pot llegir l'historial persistent.", ex.Message, ruta);
        }
    }

    /// <summary>
    /// The drive comes from the root of the data path. A relative path has no root and yields a
    /// warning. Bytes are divided by 1024 three times: 1,610,612,736 bytes gives 1.5 GB, which is
    /// below the 2 GB threshold and so gives a warning.
    /// </summary>
    private static ResultatDiagnosticoDorreVel ComprovarEspaiLliure(string ruta)
    {
        try
        {
            var arrel = Path.GetPathRoot(ruta);
            if (string.IsNullOrWhiteSpace(arrel))
                return Avis("CARPETES", "Espai lliure", "No s'ha pogut determinar la unitat de dades.", ruta);

            var unitat = new DriveInfo(arrel);
            var gigabytes = unitat.AvailableFreeSpace / 1024d / 1024d / 1024d;

            return gigabytes >= 2
                ? Correcte("CARPETES", "Espai lliure", $"{gigabytes:N1} GB disponibles a {unitat.Name}.", "Espai suficient per a dades, TXT i exports.", unitat.Name)
                : Avis("CARPETES", "Espai lliure", $"Només queden {gigabytes:N1} GB disponibles a {unitat.Name}.", "Convé alliberar espai abans d'una retransmissió.", unitat.Name);
        }
        catch (Exception ex)
        {
            return Avis("CARPETES", "Espai lliure", "No s'ha pogut consultar l'espai lliure.", ex.Message);
        }
    }

    /// <summary>
    /// Uses loopback, so it tests the server independently of the network settings. A success
    /// status alone is not enough: the body must mention DorreVel, so a different program listening
    /// on the same port is reported as an error.
    /// </summary>
    private static async Task<ResultatDiagnosticoDorreVel> ComprovarServidorLocalAsync(int port, CancellationToken cancellationToken)
    {
        var url = $"http://127.0.0.1:{port}/health";
        try
        {
            using var client = CrearClientCurt();
            using var resposta = await client.GetAsync(url, cancellationToken);
            var contingut = await resposta.Content.ReadAsStringAsync(cancellationToken);
            // A success status alone is not enough: the body must mention DorreVel, so a different
            // program listening on the same port is reported as an error.
            var valid = resposta.IsSuccessStatusCode && contingut.Contains("DorreVel", StringComparison.OrdinalIgnoreCase);

            return valid
                ? Correcte("XARXA", "Servidor DorreVel local", $"DorreVel respon correctament al port {port}.", "L'endpoint /health ha confirmat l'aplicació.", url)
                : Error("XARXA", "Servidor DorreVel local", $"El port {port} respon, però no confirma DorreVel.", $"Resposta HTTP {(int)resposta.StatusCode}.", url);
        }
        catch (Exception ex)
        {
            return Error("XARXA", "Servidor DorreVel local", $"DorreVel no respon al port local {port}.", MissatgeConnexio(ex), url);
        }
    }

    /// <summary>
    /// Goes through the configured IP rather than loopback, so it exercises the same address that
    /// remote devices use. Any success status passes and the body is not inspected.
    /// </summary>
    private static async Task<ResultatDiagnosticoDorreVel> ComprovarAccesRemotAsync(string ip, int port, CancellationToken cancellationToken)
    {
        var url = $"http://{ip}:{port}/acces-operador";
        try
        {
            using var client = CrearClientCurt();
            using var resposta = await client.GetAsync(url, cancellationToken);
            return resposta.IsSuccessStatusCode
                ? Correcte("REMOT", "Accés des de la xarxa local", "La pàgina d'accessos remots respon a la IP configurada.", "Els QR poden utilitzar aquesta adreça des d'iPad, tauleta o mòbil.", url)
                : Error("REMOT", "Accés des de la xarxa local", "La ruta remota respon amb error.", $"Resposta HTTP {(int)resposta.StatusCode}.", url);
        }
        catch (Exception ex)
        {
            return Error("REMOT", "Accés des de la xarxa local", "No es pot obrir DorreVel mitjançant la IP configurada.", "Revisa la IP, el Wi-Fi/LAN i el tallafoc de Windows. " + MissatgeConnexio(ex), url);
        }
    }

    /// <summary>
    /// The IP and port fallbacks are resolved before the enabled check, so even a disabled result
    /// shows a URL. A port outside 1 to 65535, such as 0, becomes 8000, and a blank IP uses a fixed
    /// fallback address.
    /// </summary>
    private static async Task<ResultatDiagnosticoDorreVel> ComprovarCompanionAsync(
        ConfiguracioCentralDorreVel configuracio,
        DadesMapaCompanion mapa,
        CancellationToken cancellationToken)
    {
        var ip = string.IsNullOrWhiteSpace(configuracio.IpCompanion) ? "192.168.1.36" : configuracio.IpCompanion.Trim();
        var port = configuracio.PortCompanion is >= 1 and <= 65535 ? configuracio.PortCompanion : 8000;
        var url = $"http://{ip}:{port}/";

        if (!configuracio.CompanionActivat)
        {
            return Informatiu(
                "COMPANION",
                "Servidor Companion",
                "Companion està desactivat a la configuració de DorreVel.",
                $"Mapa disponible: {mapa.Total} accions, {mapa.Actives} actives.",
                url);
        }

        // An unreadable map gives an error without any network request.
        if (!mapa.JsonValid)
            return Error("COMPANION", "Servidor Companion", "Companion està activat però el mapa no es pot llegir.", mapa.Error, url);

        // Any HTTP response counts as Companion responding: the status code is only shown, never
        // tested, and only a thrown exception or a timeout gives an error. A reachable server with
        // zero active actions gives a warning.
        try
        {
            using var client = CrearClientCurt();
            using var resposta = await client.GetAsync(url, cancellationToken);

            if (mapa.Actives == 0)
            {
                return Avis(
                    "COMPANION",
                    "Servidor Companion",
                    "Companion respon, però no hi ha cap acció activa al mapa.",
                    $"Resposta HTTP {(int)resposta.StatusCode} · {mapa.Total} accions configurades.",
                    url);
            }

            return Correcte(
                "COMPANION",
                "Servidor Companion",
                "Companion respon a la IP i el port configurats.",
                $"Resposta HTTP {(int)resposta.StatusCode} · {mapa.Actives} de {mapa.Total} accions actives.",
                url);
        }
        catch (Exception ex)
        {
            return Error("COMPANION", "Servidor Companion", "Companion està activat però no respon.", MissatgeConnexio(ex), url);
        }
    }

    /// <summary>
    /// Pings the first IPv4 gateway found. Having no gateway is an error, but a failed or
    /// unanswered ping is only a warning. The token is checked once before the ping and is not
    /// passed to SendPingAsync.
    /// </summary>
    private static async Task<ResultatDiagnosticoDorreVel> ComprovarRouterAsync(CancellationToken cancellationToken)
    {
        var passarella = ObtenirPassarellaIpv4();
        if (string.IsNullOrWhiteSpace(passarella))
        {
            return Error(
                "XARXA",
                "Router / passarel·la",
                "No s'ha detectat cap passarel·la IPv4 activa.",
                "Comprova la connexió Ethernet o Wi-Fi amb el MikroTik.");
        }

        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var ping = new Ping();
            var resposta = await ping.SendPingAsync(passarella, timeout: 1200);
            return resposta.Status == IPStatus.Success
                ? Correcte("XARXA", "Router / passarel·la", $"La passarel·la {passarella} respon.", $"Temps de resposta: {resposta.RoundtripTime} ms.", passarella)
                : Avis("XARXA", "Router / passarel·la", $"S'ha detectat {passarella}, però no respon al ping.", $"Estat: {resposta.Status}. El router pot bloquejar ICMP encara que la xarxa funcioni.", passarella);
        }
        catch (Exception ex)
        {
            return Avis("XARXA", "Router / passarel·la", $"S'ha detectat {passarella}, però no s'ha pogut completar el ping.", MissatgeConnexio(ex), passarella);
        }
    }

    /// <summary>
    /// Produces three outcomes. A missing file or a read or parse failure gives JsonValid false
    /// with a message. Valid JSON without a MapaAccionsCompanion array gives valid with 0 actions.
    /// Otherwise it counts the array entries. An entry is active only when Actiu is the JSON
    /// literal true, so "true" as a string or 1 does not count. Property names are matched ignoring
    /// case.
    /// </summary>
    private DadesMapaCompanion LlegirMapaCompanion()
    {
        var ruta = configuracioCentral.RutaFitxerConfiguracio;
        if (string.IsNullOrWhiteSpace(ruta) || !File.Exists(ruta))
            return new DadesMapaCompanion(false, 0, 0, "No s'ha trobat el fitxer de configuració.");

        try
        {
            using var json = JsonDocument.Parse(File.ReadAllText(ruta));
            if (!TryObtenirPropietat(json.RootElement, "MapaAccionsCompanion", out var mapa) || mapa.ValueKind != JsonValueKind.Array)
                return new DadesMapaCompanion(true, 0, 0, "");

            var total = 0;
            var actives = 0;
            foreach (var element in mapa.EnumerateArray())
            {
                total++;
                if (TryObtenirPropietat(element, "Actiu", out var actiu) && actiu.ValueKind == JsonValueKind.True)
                    actives++;
            }

            return new DadesMapaCompanion(true, total, actives, "");
        }
        catch (Exception ex)
        {
            return new DadesMapaCompanion(false, 0, 0, ex.Message);
        }
    }

    /// <summary>
    /// The GUID in "N" format makes the file name unique, and CreateNew fails rather than
    /// overwriting an existing file. A single byte is written and flushed to disk so that the write
    /// reaches the device, not just a buffer. A failure at any step, including the final delete,
    /// returns false with the exception message.
    /// </summary>
    private static ResultatProvaEscriptura ProvarEscripturaTemporal(string carpeta)
    {
        var ruta = Path.Combine(carpeta, $".dorrevel_diagnostic_{Guid.NewGuid():N}.tmp");
        try
        {
            using (var stream = new FileStream(ruta, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.WriteByte(1);
                stream.Flush(flushToDisk: true);
            }

            File.Delete(ruta);
            return new ResultatProvaEscriptura(true, "");
        }
        catch (Exception ex)
        {
            // Removes a partly created file after a failed write; a failure here is ignored so
            // that the original error is still the one reported.
            try
            {
                if (File.Exists(ruta)) File.Delete(ruta);
            }
            catch
            {
                // No bloquegem el diagnòstic per una neteja temporal fallida.
            }

            return new ResultatProvaEscriptura(false, ex.Message);
        }
    }

    /// <summary>
    /// A new client is created for each probe and disposed by its caller. When the 2 s timeout
    /// expires the request throws a cancellation exception, which MissatgeConnexio turns into the
    /// timeout message.
    /// </summary>
    private static HttpClient CrearClientCurt()
    {
        return new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(2)
        };
    }

    private static List<string> ObtenirAdrecesIpv4Locals()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(x => x.OperationalStatus == OperationalStatus.Up
                     && x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                     && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
            .SelectMany(x => x.GetIPProperties().UnicastAddresses)
            .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(x => x.Address.ToString())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static string ObtenirPassarellaIpv4()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(x => x.OperationalStatus == OperationalStatus.Up
                     && x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                     && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
            .SelectMany(x => x.GetIPProperties().GatewayAddresses)
            .Select(x => x.Address)
            .Where(x => x.AddressFamily == AddressFamily.InterNetwork && !IPAddress.Any.Equals(x))
            .Select(x => x.ToString())
            .FirstOrDefault() ?? "";
    }

    /// <summary>
    /// Tries an exact-name lookup first, then scans for the first property whose name matches
    /// ignoring case, in document order. Any element that is not an object returns false, and
    /// propietat is left at its default value.
    /// </summary>
    private static bool TryObtenirPropietat(JsonElement element, string nom, out JsonElement propietat)
    {
        if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(nom, out propietat))
            return true;

        if (element.ValueKind == JsonValueKind.Object)
        {
            foreach (var candidata in element.EnumerateObject())
            {
                if (string.Equals(candidata.Name, nom, StringComparison.OrdinalIgnoreCase))
                {
                    propietat = candidata.Value;
                    return true;
                }
            }
        }

        propietat = default;
        return false;
    }

    /// <summary>
    /// Cancellation, including the HttpClient timeout, is reported as a fixed timeout message; any
    /// other exception passes its own message through.
    /// </summary>
    private static string MissatgeConnexio(Exception ex)
    {
        if (ex is TaskCanceledException || ex is OperationCanceledException)
            return "Temps d'espera esgotat.";

        return ex.Message;
    }

    /// <summary>
    /// The keys must match the category strings used by the checks exactly, accents included, or
    /// those entries fall to rank 99.
    /// </summary>
    private static int OrdreCategoria(string categoria)
    {
        return categoria switch
        {
            "CONFIGURACIÓ" => 0,
            "XARXA" => 1,
            "REMOT" => 2,
            "OBS" => 3,
            "COMPANION" => 4,
            "ÀUDIO" => 5,
            "CARPETES" => 6,
            "CORE" => 7,
            _ => 99
        };
    }

    /// <summary>
    /// These four builders differ only in the state they assign; valor defaults to an empty string
    /// when a check has no single value to show.
    /// </summary>
    private static ResultatDiagnosticoDorreVel Correcte(string categoria, string nom, string resum, string detall, string valor = "")
        => new(categoria, nom, EstatDiagnosticoDorreVel.Correcte, resum, detall, valor);

    private static ResultatDiagnosticoDorreVel Avis(string categoria, string nom, string resum, string detall, string valor = "")
        => new(categoria, nom, EstatDiagnosticoDorreVel.Avis, resum, detall, valor);

    private static ResultatDiagnosticoDorreVel Error(string categoria, string nom, string resum, string detall, string valor = "")
        => new(categoria, nom, EstatDiagnosticoDorreVel.Error, resum, detall, valor);

    private static ResultatDiagnosticoDorreVel Informatiu(string categoria, string nom, string resum, string detall, string valor = "")
        => new(categoria, nom, EstatDiagnosticoDorreVel.Informatiu, resum, detall, valor);

    /// <summary>
    /// Case-insensitive substring tests, so any device name that contains one of the three
    /// fragments counts as a match.
    /// </summary>
    private static bool EsNomXR18(string nom)
    {
        return nom.Contains("XR18", StringComparison.OrdinalIgnoreCase)
            || nom.Contains("X AIR", StringComparison.OrdinalIgnoreCase)
            || nom.Contains("X-AIR", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Device indexes run from 0 to the count minus 1. A nonzero return from a capabilities call
    /// means that device could not be queried, so it is skipped. Inputs are listed before outputs,
    /// and duplicates are kept here because ComprovarXR18 removes them.
    /// </summary>
    private static List<string> EnumerarDispositiusAudioWindows()
    {
        var resultat = new List<string>();

        var entrades = waveInGetNumDevs();
        for (uint i = 0; i < entrades; i++)
        {
            if (waveInGetDevCaps(new UIntPtr(i), out var capacitats, (uint)Marshal.SizeOf<WaveInCaps>()) != 0)
                continue;

            if (!string.IsNullOrWhiteSpace(capacitats.NomProducte))
                resultat.Add(capacitats.NomProducte.Trim());
        }

        var sortides = waveOutGetNumDevs();
        for (uint i = 0; i < sortides; i++)
        {
            if (waveOutGetDevCaps(new UIntPtr(i), out var capacitats, (uint)Marshal.SizeOf<WaveOutCaps>()) != 0)
                continue;

            if (!string.IsNullOrWhiteSpace(capacitats.NomProducte))
                resultat.Add(capacitats.NomProducte.Trim());
        }

        return resultat;
    }

    /// <summary>
    /// The winmm entry points are used only on the Windows branch of ComprovarXR18.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveInGetNumDevs")]
    private static extern uint waveInGetNumDevs();

    [DllImport("winmm.dll", EntryPoint = "waveOutGetNumDevs")]
    private static extern uint waveOutGetNumDevs();

    /// <summary>
    /// The W entry points are bound with a Unicode character set so that the device names are
    /// marshalled as UTF-16.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveInGetDevCapsW", CharSet = CharSet.Unicode)]
    private static extern uint waveInGetDevCaps(nuint idDispositiu, out WaveInCaps capacitats, uint midaCapacitats);

    [DllImport("winmm.dll", EntryPoint = "waveOutGetDevCapsW", CharSet = CharSet.Unicode)]
    private static extern uint waveOutGetDevCaps(nuint idDispositiu, out WaveOutCaps capacitats, uint midaCapacitats);

    /// <summary>
    /// Sequential layout mirrors the Windows input capabilities structure. The name is a fixed
    /// 32-character inline buffer, and the marshalled size of this struct is passed to the call so
    /// the API knows how much it may fill.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WaveInCaps
    {
        public ushort IdFabricant;
        public ushort IdProducte;
        public uint VersioControlador;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string? NomProducte;

        public uint Formats;
        public ushort Canals;
        public ushort Reservat;
    }

    /// <summary>
    /// Same layout as WaveInCaps, plus the trailing Compatibilitat field required by the output
    /// capabilities structure, so it has its own marshalled size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WaveOutCaps
    {
        public ushort IdFabricant;
        public ushort IdProducte;
        public uint VersioControlador;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string? NomProducte;

        public uint Formats;
        public ushort Canals;
        public ushort Reservat;
        public uint Compatibilitat;
    }

    /// <summary>
    /// Error holds the reason when JsonValid is false and is empty otherwise. Total and Actives are
    /// 0 whenever the map could not be read.
    /// </summary>
    private sealed record DadesMapaCompanion(bool JsonValid, int Total, int Actives, string Error);
    /// <summary>
    /// Error is empty when Correcta is true, and otherwise holds the message of the exception that
    /// stopped the write test.
    /// </summary>
    private sealed record ResultatProvaEscriptura(bool Correcta, string Error);
}
