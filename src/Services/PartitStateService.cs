using System.Globalization;
using System.Text;
using System.Text.Json;
using ZenriNex.Models;

namespace ZenriNex.Services;

/// <summary>
/// Fields of Directe's panic modal, applied at once by PartitStateService.AplicarPanic. Counters
/// mean what the live page shows (timeouts and substitutions already used in the set).
/// </summary>
public sealed class DadesPanicPartit
{
    public int PuntsLocal { get; set; }
    public int PuntsVisitant { get; set; }
    public int SetsLocal { get; set; }
    public int SetsVisitant { get; set; }
    public bool ServeiLocal { get; set; } = true;
    public bool LocalALesquerra { get; set; } = true;
    public bool PartitIniciat { get; set; } = true;
    public bool PartitAcabat { get; set; }
    /// <summary>"HH:mm:ss" of today; blank keeps the time already known.</summary>
    public string HoraIniciPartit { get; set; } = "";
    public string HoraIniciSet { get; set; } = "";
    public int TempsMortsLocal { get; set; }
    public int TempsMortsVisitant { get; set; }
    public int CanvisLocal { get; set; }
    public int CanvisVisitant { get; set; }
    public int ErrorsServeiLocalSet { get; set; }
    public int ErrorsServeiVisitantSet { get; set; }
    public int ErrorsServeiLocalTotal { get; set; }
    public int ErrorsServeiVisitantTotal { get; set; }
    public int GrogaLocal { get; set; }
    public int VermellaLocal { get; set; }
    public int ExpulsioLocal { get; set; }
    public int DesqualificacioLocal { get; set; }
    public int GrogaVisitant { get; set; }
    public int VermellaVisitant { get; set; }
    public int ExpulsioVisitant { get; set; }
    public int DesqualificacioVisitant { get; set; }
    /// <summary>Results of the finished sets in order ("25 - 20"); blank entries are skipped.</summary>
    public List<string> ResultatsSets { get; set; } = [];
    public string Observacions { get; set; } = "";
    /// <summary>When set, PistaLocal/PistaVisitant (positions 1..6, players without liberos) become the court.</summary>
    public bool AplicarRotacio { get; set; }
    public bool ProcessarLliures { get; set; } = true;
    public Dictionary<int, string> PistaLocal { get; set; } = new();
    public Dictionary<int, string> PistaVisitant { get; set; } = new();
}

/// <summary>
/// The loaded indoor match, one for the whole process: the main PC and every remote profile see
/// and move the same score, rotation, substitutions and liberos. Players are named by a key
/// "dorsal\nNOM COGNOMS" (see ObtenirTextCanviJugador). Each change is one undoable action; after
/// it the OBS files are rewritten, the match events are notified and OnStateChanged is raised.
/// </summary>
public sealed class PartitStateService(
    ConfiguracioCentralService configuracioCentral,
    DadesDorreVelService dades,
    ObsService obs,
    EsdevenimentsDorreVelService esdeveniments)
{
    private const string ModeAuto = "AUTO";
    private const string ModeRecepcio = "REC";
    private const string ModeDefensa = "DEF";
    private const string ModeSense = "SENSE";
    private const string ModeManual = "MANUAL";
    private const string LliureRecepcio = "Lliure recepció";
    private const string LliureDefensa = "Lliure defensa";

    private static readonly ReglamentPartit Reglament = ReglamentPartit.Crear(ModalitatPartit.Pista);

    private readonly object bloqueig = new();
    private readonly Stack<(string Accio, string Estat)> desfer = new();
    private readonly List<string> historial = [];
    private readonly List<string> liniesPendents = [];
    private readonly List<(EsdevenimentDorreVel, ContextEsdevenimentDorreVel)> avisosPendents = [];

    private Partit? partit;
    private Equip? equipLocal;
    private Equip? equipVisitant;
    private Estat estat = new();

    public event Action? OnStateChanged;

    /// <summary>One team's live data; part of the snapshot that Desfer restores.</summary>
    private sealed class EstatEquip
    {
        public int Punts { get; set; }
        public int Sets { get; set; }
        public int TempsMorts { get; set; }
        public int Canvis { get; set; }
        public int ErrorsServeiSet { get; set; }
        public int ErrorsServeiTotal { get; set; }
        public int Groga { get; set; }
        public int Vermella { get; set; }
        public int Expulsio { get; set; }
        public int Desqualificacio { get; set; }
        /// <summary>Players on court by position, index 0 unused.</summary>
        public string[] Pista { get; set; } = ["", "", "", "", "", "", ""];
        /// <summary>The six the set started with; a player in it is a starter of the set.</summary>
        public string[] SextetSet { get; set; } = ["", "", "", "", "", "", ""];
        /// <summary>Substitution pairs of the set, both ways: starter to substitute and back.</summary>
        public Dictionary<string, string> Parelles { get; set; } = new();
        public List<string> Lliures { get; set; } = [];
        /// <summary>Injured liberos, out for the rest of the match.</summary>
        public List<string> LliuresBloquejats { get; set; } = [];
        /// <summary>The player the libero on court stands for.</summary>
        public string Reemplacat { get; set; } = "";
        public string ModeLliure { get; set; } = ModeAuto;
        public string LliureManual { get; set; } = "";
    }

    private sealed class Estat
    {
        public EstatEquip Local { get; set; } = new();
        public EstatEquip Visitant { get; set; } = new();
        public int NumeroSet { get; set; } = 1;
        public bool ServeiLocal { get; set; } = true;
        public bool ServeiInicialSetLocal { get; set; } = true;
        public bool LocalALesquerra { get; set; } = true;
        public bool CanviCampFet { get; set; }
        public bool SextetInicialConfigurat { get; set; }
        public bool PartitIniciat { get; set; }
        public bool PartitAcabat { get; set; }
        public DateTime? IniciPartit { get; set; }
        public DateTime? FinalPartit { get; set; }
        public DateTime? IniciSet { get; set; }
        public List<string> ResultatsSets { get; set; } = [];
        public List<string> DuradesSets { get; set; } = [];
        public string UltimMovimentLliure { get; set; } = "";
        public string Observacions { get; set; } = "";
    }

    // ---- What the pages read ----

    public bool PartitCarregat => partit != null;
    public int IdPartit => partit?.Id ?? 0;
    public string NomEquipLocal => equipLocal?.NomEquip ?? "";
    public string NomEquipVisitant => equipVisitant?.NomEquip ?? "";
    public string LogoEquipLocalSrc => LogoSrc(equipLocal);
    public string LogoEquipVisitantSrc => LogoSrc(equipVisitant);

    public bool SextetInicialConfigurat => estat.SextetInicialConfigurat;
    public bool PartitIniciat => estat.PartitIniciat;
    public bool PartitAcabat => estat.PartitAcabat;
    public bool PotFerAccionsDePartit => PartitCarregat && estat.PartitIniciat && !estat.PartitAcabat;
    public bool PotDesfer => desfer.Count > 0;

    public int PuntsLocal => estat.Local.Punts;
    public int PuntsVisitant => estat.Visitant.Punts;
    public int SetsLocal => estat.Local.Sets;
    public int SetsVisitant => estat.Visitant.Sets;
    public int NumeroSetActual => estat.NumeroSet;
    public bool ServeiLocal => estat.ServeiLocal;
    public bool LocalALesquerra => estat.LocalALesquerra;
    public int TempsMortsLocal => estat.Local.TempsMorts;
    public int TempsMortsVisitant => estat.Visitant.TempsMorts;
    public int CanvisLocal => estat.Local.Canvis;
    public int CanvisVisitant => estat.Visitant.Canvis;
    public int ErrorsServeiLocal => estat.Local.ErrorsServeiSet;
    public int ErrorsServeiVisitant => estat.Visitant.ErrorsServeiSet;
    public int ErrorsServeiLocalTotal => estat.Local.ErrorsServeiTotal;
    public int ErrorsServeiVisitantTotal => estat.Visitant.ErrorsServeiTotal;
    public int GrogaLocal => estat.Local.Groga;
    public int VermellaLocal => estat.Local.Vermella;
    public int ExpulsioLocal => estat.Local.Expulsio;
    public int DesqualificacioLocal => estat.Local.Desqualificacio;
    public int GrogaVisitant => estat.Visitant.Groga;
    public int VermellaVisitant => estat.Visitant.Vermella;
    public int ExpulsioVisitant => estat.Visitant.Expulsio;
    public int DesqualificacioVisitant => estat.Visitant.Desqualificacio;

    /// <summary>Players on court by position 1..6 (index 0 unused), liberos included.</summary>
    public IReadOnlyList<string> PistaLocal => estat.Local.Pista;
    public IReadOnlyList<string> PistaVisitant => estat.Visitant.Pista;
    public IReadOnlyList<string> ResultatsSets => estat.ResultatsSets;
    /// <summary>Actions of the loaded match, newest first.</summary>
    public IReadOnlyList<string> Historial
    {
        get
        {
            lock (bloqueig)
                return [.. historial];
        }
    }
    public string Observacions => estat.Observacions;

    public string HoraIniciPartitText => estat.IniciPartit?.ToString("HH:mm:ss") ?? "";
    public string HoraFinalPartitText => estat.FinalPartit?.ToString("HH:mm:ss") ?? "";
    public string HoraIniciSetText => estat.IniciSet?.ToString("HH:mm:ss") ?? "";
    public string DuradaPartitText => Durada(estat.IniciPartit, estat.FinalPartit);
    public string DuradaSetActualText => Durada(estat.IniciSet, estat.PartitAcabat ? estat.FinalPartit : null);

    public string ModeLliureLocal => estat.Local.ModeLliure;
    public string ModeLliureVisitant => estat.Visitant.ModeLliure;
    public string LliureManualLocal => estat.Local.LliureManual;
    public string LliureManualVisitant => estat.Visitant.LliureManual;
    public string LliureLocalEnPistaText => LliureEnPista(estat.Local);
    public string LliureVisitantEnPistaText => LliureEnPista(estat.Visitant);
    public string LliureLocalActiuPrevistText => LliurePrevist(true);
    public string LliureVisitantActiuPrevistText => LliurePrevist(false);
    public string UltimMovimentLliure => estat.UltimMovimentLliure;

    /// <summary>A player key as the court boxes show it (dorsal over name).</summary>
    public string ObtenirTextPistaJugador(string jugador) => jugador ?? "";

    /// <summary>A player key on one line, "7 - NOM COGNOMS".</summary>
    public string ObtenirTextCanviJugador(string jugador) => (jugador ?? "").Replace("\n", " - ");

    /// <summary>True when the key is a libero of either team (the court box is painted apart).</summary>
    public bool EsJugadorLliureVisual(string jugador) =>
        !string.IsNullOrEmpty(jugador) && (estat.Local.Lliures.Contains(jugador) || estat.Visitant.Lliures.Contains(jugador));

    /// <summary>The regular player at a position, the one the libero stands for when the libero is there.</summary>
    public string ObtenirJugadorBaseRotacioPanic(bool local, int posicio)
    {
        var equip = Equip(local);
        var jugador = posicio is >= 1 and <= 6 ? equip.Pista[posicio] : "";
        return equip.Lliures.Contains(jugador) ? equip.Reemplacat : jugador;
    }

    /// <summary>The team's active players that are not liberos: the choices for the starting six and the panic rotation.</summary>
    public List<string> ObtenirOpcionsSextet(bool local) =>
        Jugadors(local).Select(Clau).Where(j => !Equip(local).Lliures.Contains(j)).ToList();

    /// <summary>The team's liberos still allowed to play (an injured, reassigned libero is out).</summary>
    public List<string> ObtenirOpcionsLliures(bool local)
    {
        var equip = Equip(local);
        return equip.Lliures.Where(l => !equip.LliuresBloquejats.Contains(l)).ToList();
    }

    /// <summary>Players off court, and not in the set's starting six, who may be named the new libero when a libero is injured.</summary>
    public List<string> ObtenirOpcionsNouLliure(bool local) => Banqueta(local).Where(j => !Equip(local).SextetSet.Contains(j)).ToList();

    /// <summary>Bench players who may replace the player at position 1..6 under the pairing rule and the six-per-set limit.</summary>
    public List<string> ObtenirOpcionsEntrada(bool local, int posicio)
    {
        var equip = Equip(local);
        if (!PotFerAccionsDePartit || posicio is < 1 or > 6 || equip.Canvis >= Reglament.MaxCanvisPerEquipISet)
            return [];

        var surt = equip.Pista[posicio];
        if (string.IsNullOrEmpty(surt) || equip.Lliures.Contains(surt))
            return [];

        // A substitute goes back out only for the starter it replaced; a starter who came back
        // leaves no more in the set; a starter without a pair takes who has not played the set.
        if (equip.Parelles.TryGetValue(surt, out var parella))
            return equip.SextetSet.Contains(surt) ? [] : [parella];

        return Banqueta(local).Where(j => !equip.Parelles.ContainsKey(j)).ToList();
    }

    // ---- Loading ----

    /// <summary>
    /// Loads a match with the squads given (kept until unloaded) and starts a fresh live state;
    /// loading the match already in play again keeps its live state.
    /// </summary>
    public void CarregarPartit(Partit partit, Equip local, Equip visitant)
    {
        lock (bloqueig)
        {
            bool mateixPartit = this.partit?.Id == partit.Id && !estat.PartitAcabat;
            this.partit = partit;
            equipLocal = local;
            equipVisitant = visitant;
            if (!mateixPartit)
            {
                estat = new Estat();
                estat.Local.Lliures = Jugadors(true).Where(EsLliurePerPosicio).Select(Clau).ToList();
                estat.Visitant.Lliures = Jugadors(false).Where(EsLliurePerPosicio).Select(Clau).ToList();
                desfer.Clear();
                historial.Clear();
                historial.Add(AmbHora($"Partit carregat: {local.NomEquip} - {visitant.NomEquip}"));
            }
        }

        Publicar([]);
    }

    /// <summary>Unloads the match; the pages go back to "no match loaded".</summary>
    public void TancarPartitCarregat()
    {
        lock (bloqueig)
        {
            partit = null;
            equipLocal = null;
            equipVisitant = null;
            estat = new Estat();
            desfer.Clear();
            historial.Clear();
        }

        Publicar([]);
    }

    // ---- Before the start ----

    /// <summary>Sets both sixes (position 1..6 to player key), first server and local side, before the start or at 0-0; returns "" or why not.</summary>
    public string ConfigurarSextetInicial(IReadOnlyDictionary<int, string> sextetLocal, IReadOnlyDictionary<int, string> sextetVisitant, bool serveiLocal, bool localALesquerra)
    {
        var error = "No hi ha cap partit carregat.";
        Aplicar(() =>
        {
            var local = ValidarSextet(true, sextetLocal);
            var visitant = ValidarSextet(false, sextetVisitant);
            if (estat.PartitAcabat || (estat.PartitIniciat && estat.Local.Punts + estat.Visitant.Punts > 0))
                error = "El sextet només es pot canviar abans de començar o entre sets (0-0).";
            else if (local == null || visitant == null)
                error = "Cal triar sis jugadors diferents (sense lliures) per a cada equip.";
            else
            {
                PosarSextet(estat.Local, local);
                PosarSextet(estat.Visitant, visitant);
                estat.ServeiLocal = estat.ServeiInicialSetLocal = serveiLocal;
                estat.LocalALesquerra = localALesquerra;
                estat.SextetInicialConfigurat = true;
                Anotar($"Sextet inicial configurat · servei {NomEquip(serveiLocal)}");
                RecalcularLliures();
                error = "";
            }
            return error == "";
        });
        return error;
    }

    /// <summary>Starts the match once the starting six is set; the match and set clocks start now.</summary>
    public bool ComencarPartit() => Aplicar(() =>
    {
        if (!estat.SextetInicialConfigurat || estat.PartitIniciat || estat.PartitAcabat)
            return false;

        estat.PartitIniciat = true;
        estat.IniciPartit = estat.IniciSet = DateTime.Now;
        Anotar($"Partit començat · serveix {NomEquip(estat.ServeiLocal)}");
        RecalcularLliures();
        Avisar(EsdevenimentDorreVel.IniciPartit, null);
        return true;
    });

    /// <summary>Sets who serves and the local team's side (configuration modal), without rotating.</summary>
    public bool ConfigurarServeiICamp(bool serveiLocal, bool localALesquerra) => Aplicar(() =>
    {
        if (estat.PartitAcabat)
            return false;

        estat.ServeiLocal = serveiLocal;
        estat.LocalALesquerra = localALesquerra;
        if (estat.Local.Punts + estat.Visitant.Punts == 0)
            estat.ServeiInicialSetLocal = serveiLocal;
        Anotar($"Configuració: servei {NomEquip(serveiLocal)}, local a {(localALesquerra ? "l'esquerra" : "la dreta")}");
        RecalcularLliures();
        return true;
    });

    /// <summary>Gives the serve to the other team without rotating (a correction).</summary>
    public bool CanviarServeiManual() => Aplicar(() =>
    {
        if (!PotFerAccionsDePartit)
            return false;

        estat.ServeiLocal = !estat.ServeiLocal;
        Anotar($"Servei corregit: serveix {NomEquip(estat.ServeiLocal)}");
        RecalcularLliures();
        return true;
    });

    // ---- Rallies ----

    /// <summary>A rally won by the local team: serve, rotation, end of set and match, side change and liberos follow.</summary>
    public void SumarPuntLocal() => SumarPunt(true);

    /// <summary>A rally won by the visiting team, as SumarPuntLocal.</summary>
    public void SumarPuntVisitant() => SumarPunt(false);

    /// <summary>Takes a point off (a correction): serve and rotation stay; use Desfer to take back a whole rally.</summary>
    public void RestarPuntLocal() => RestarPunt(true);

    /// <summary>Takes a point off the visiting team, as RestarPuntLocal.</summary>
    public void RestarPuntVisitant() => RestarPunt(false);

    /// <summary>
    /// The receiving team winning the rally takes the serve and rotates; the set ends at 25 (15 in
    /// the fifth) with two clear points, the match at three sets; sides change between sets and at
    /// 8 in the fifth.
    /// </summary>
    private void SumarPunt(bool local) => Aplicar(() =>
    {
        if (!PotFerAccionsDePartit)
            return false;

        var guanya = Equip(local);
        var perd = Equip(!local);
        guanya.Punts++;
        estat.IniciSet ??= DateTime.Now;
        Anotar($"Punt {NomEquip(local)} ({estat.Local.Punts}-{estat.Visitant.Punts})");

        if (estat.ServeiLocal != local)
        {
            estat.ServeiLocal = local;
            var primer = guanya.Pista[1];
            for (int p = 1; p < 6; p++)
                guanya.Pista[p] = guanya.Pista[p + 1];
            guanya.Pista[6] = primer;
            Anotar($"Rotació {NomEquip(local)}: serveix {ObtenirTextCanviJugador(guanya.Pista[1])}");
        }

        int objectiu = Reglament.ObtenirPuntsObjectiu(estat.NumeroSet);
        if (guanya.Punts >= objectiu && guanya.Punts - perd.Punts >= 2)
        {
            TancarSet(local);
            return true;
        }

        int canviCamp = Reglament.ObtenirIntervalCanviCamp(estat.NumeroSet);
        if (canviCamp > 0 && !estat.CanviCampFet && Math.Max(guanya.Punts, perd.Punts) == canviCamp)
        {
            estat.CanviCampFet = true;
            estat.LocalALesquerra = !estat.LocalALesquerra;
            Anotar($"Canvi de camp als {canviCamp} punts");
        }

        RecalcularLliures();

        // Only the team that won the rally can newly reach set or match point, so it is announced once.
        if (guanya.Punts + 1 >= objectiu && guanya.Punts + 1 - perd.Punts >= 2)
        {
            bool matchPoint = guanya.Sets + 1 >= Reglament.SetsPerGuanyar;
            Avisar(matchPoint
                ? (local ? EsdevenimentDorreVel.MatchPointLocal : EsdevenimentDorreVel.MatchPointVisitant)
                : (local ? EsdevenimentDorreVel.SetPointLocal : EsdevenimentDorreVel.SetPointVisitant), local);
        }
        return true;
    });

    private void TancarSet(bool local)
    {
        var guanyador = Equip(local);
        guanyador.Sets++;
        var resultat = $"{estat.Local.Punts} - {estat.Visitant.Punts}";
        estat.ResultatsSets.Add(resultat);
        estat.DuradesSets.Add(Durada(estat.IniciSet, DateTime.Now));
        Anotar($"Set {estat.NumeroSet} per a {NomEquip(local)}: {resultat} (sets {estat.Local.Sets}-{estat.Visitant.Sets})");
        Avisar(local ? EsdevenimentDorreVel.SetGuanyatLocal : EsdevenimentDorreVel.SetGuanyatVisitant, local, resultat);
        Avisar(EsdevenimentDorreVel.FinalSet, local, resultat);

        if (guanyador.Sets >= Reglament.SetsPerGuanyar)
        {
            estat.PartitAcabat = true;
            estat.FinalPartit = DateTime.Now;
            Anotar($"Partit acabat: {NomEquipLocal} {estat.Local.Sets} - {estat.Visitant.Sets} {NomEquipVisitant}");
            Avisar(local ? EsdevenimentDorreVel.PartitGuanyatLocal : EsdevenimentDorreVel.PartitGuanyatVisitant, local, string.Join(", ", estat.ResultatsSets));
            Avisar(EsdevenimentDorreVel.FinalPartit, local, string.Join(", ", estat.ResultatsSets));
            return;
        }

        // The next set starts from the six the last one started with, on the other side, served by
        // the team that received first in the last one; CONFIGURAR SEXTET can change it at 0-0.
        foreach (var equip in new[] { estat.Local, estat.Visitant })
        {
            equip.Punts = equip.TempsMorts = equip.Canvis = equip.ErrorsServeiSet = 0;
            equip.Parelles.Clear();
            equip.Pista = [.. equip.SextetSet];
            equip.Reemplacat = "";
        }
        estat.NumeroSet++;
        estat.LocalALesquerra = !estat.LocalALesquerra;
        estat.ServeiLocal = estat.ServeiInicialSetLocal = !estat.ServeiInicialSetLocal;
        estat.CanviCampFet = false;
        estat.IniciSet = null;
        Anotar($"Set {estat.NumeroSet}: canvi de camp, serveix {NomEquip(estat.ServeiLocal)}");
        RecalcularLliures();
    }

    private void RestarPunt(bool local) => Aplicar(() =>
    {
        var equip = Equip(local);
        if (!PotFerAccionsDePartit || equip.Punts == 0)
            return false;

        equip.Punts--;
        Anotar($"Punt restat a {NomEquip(local)} ({estat.Local.Punts}-{estat.Visitant.Punts})");
        return true;
    });

    /// <summary>A timeout for the team; refused past the two of each set. Returns whether it was granted.</summary>
    public bool DemanarTempsMort(bool local) => Aplicar(() =>
    {
        var equip = Equip(local);
        if (!PotFerAccionsDePartit || equip.TempsMorts >= Reglament.TempsMortsPerEquipISet)
            return false;

        equip.TempsMorts++;
        Anotar($"Temps mort {NomEquip(local)} ({equip.TempsMorts}/{Reglament.TempsMortsPerEquipISet})");
        Avisar(local ? EsdevenimentDorreVel.TempsMortLocal : EsdevenimentDorreVel.TempsMortVisitant, local, equip.TempsMorts.ToString());
        return true;
    });

    /// <summary>Card counters of each team (warning, penalty, expulsion, disqualification); they only count.</summary>
    public void AfegirGrogaLocal() => Comptar(true, "Avís (groga)", e => e.Groga++);
    public void AfegirVermellaLocal() => Comptar(true, "Penalització (vermella)", e => e.Vermella++);
    public void AfegirExpulsioLocal() => Comptar(true, "Expulsió", e => e.Expulsio++);
    public void AfegirDesqualificacioLocal() => Comptar(true, "Desqualificació", e => e.Desqualificacio++);
    public void AfegirGrogaVisitant() => Comptar(false, "Avís (groga)", e => e.Groga++);
    public void AfegirVermellaVisitant() => Comptar(false, "Penalització (vermella)", e => e.Vermella++);
    public void AfegirExpulsioVisitant() => Comptar(false, "Expulsió", e => e.Expulsio++);
    public void AfegirDesqualificacioVisitant() => Comptar(false, "Desqualificació", e => e.Desqualificacio++);

    /// <summary>Counts a local service error (set and match) and notifies it; the point itself is given with SumarPuntVisitant.</summary>
    public void AfegirErrorServeiLocal() => AfegirErrorServei(true);

    /// <summary>Counts a visiting service error, as AfegirErrorServeiLocal.</summary>
    public void AfegirErrorServeiVisitant() => AfegirErrorServei(false);

    private void AfegirErrorServei(bool local) => Aplicar(() =>
    {
        if (!PotFerAccionsDePartit)
            return false;

        var equip = Equip(local);
        equip.ErrorsServeiSet++;
        equip.ErrorsServeiTotal++;
        Anotar($"Error de servei {NomEquip(local)} ({equip.ErrorsServeiSet} al set)");
        Avisar(local ? EsdevenimentDorreVel.ErrorServeiLocal : EsdevenimentDorreVel.ErrorServeiVisitant, local, equip.ErrorsServeiSet.ToString(), equip.ErrorsServeiTotal.ToString());
        return true;
    });

    private void Comptar(bool local, string text, Action<EstatEquip> sumar) => Aplicar(() =>
    {
        if (!PotFerAccionsDePartit)
            return false;

        sumar(Equip(local));
        Anotar($"{text} {NomEquip(local)}");
        return true;
    });

    // ---- Substitutions ----

    /// <summary>Single (surt2 = 0) or double substitution of positions surt1/surt2 by entra1/entra2, each from ObtenirOpcionsEntrada; else refused.</summary>
    public bool EfectuarCanvi(bool local, int surt1, string entra1, int surt2, string entra2) => Aplicar(() =>
    {
        var equip = Equip(local);
        bool doble = surt2 > 0;
        if (!ObtenirOpcionsEntrada(local, surt1).Contains(entra1))
            return false;
        if (doble && (surt2 == surt1 || entra2 == entra1 || equip.Canvis + 2 > Reglament.MaxCanvisPerEquipISet
                      || !ObtenirOpcionsEntrada(local, surt2).Contains(entra2)))
            return false;

        FerCanvi(local, surt1, entra1);
        if (doble)
            FerCanvi(local, surt2, entra2);
        RecalcularLliures();
        return true;
    });

    private void FerCanvi(bool local, int posicio, string entra)
    {
        var equip = Equip(local);
        var surt = equip.Pista[posicio];
        equip.Pista[posicio] = entra;
        equip.Canvis++;
        equip.Parelles.TryAdd(surt, entra);
        equip.Parelles.TryAdd(entra, surt);
        Anotar($"Canvi {NomEquip(local)} P{posicio}: surt {ObtenirTextCanviJugador(surt)}, entra {ObtenirTextCanviJugador(entra)} ({equip.Canvis}/{Reglament.MaxCanvisPerEquipISet})");
    }

    // ---- Liberos ----

    /// <summary>AUTO: the reception libero while the team receives, the defence libero while it serves.</summary>
    public void PosarModeLliureAuto(bool local) => PosarModeLliure(local, ModeAuto, "");

    /// <summary>Always the libero marked "Lliure recepció" (or the first one).</summary>
    public void ForcarLliureRecepcio(bool local) => PosarModeLliure(local, ModeRecepcio, "");

    /// <summary>Always the libero marked "Lliure defensa" (or the first one).</summary>
    public void ForcarLliureDefensa(bool local) => PosarModeLliure(local, ModeDefensa, "");

    /// <summary>No libero: the one on court leaves and none comes in.</summary>
    public void PosarModeLliureSense(bool local) => PosarModeLliure(local, ModeSense, "");

    /// <summary>Always the libero chosen (a key from ObtenirOpcionsLliures); "" goes back to AUTO.</summary>
    public void TriarLliureManual(bool local, string lliure) =>
        PosarModeLliure(local, string.IsNullOrEmpty(lliure) ? ModeAuto : ModeManual, lliure ?? "");

    private void PosarModeLliure(bool local, string mode, string lliure) => Aplicar(() =>
    {
        var equip = Equip(local);
        if (mode == ModeManual && !ObtenirOpcionsLliures(local).Contains(lliure))
            return false;

        equip.ModeLliure = mode;
        equip.LliureManual = lliure;
        Anotar($"Lliure {NomEquip(local)}: mode {mode}{(lliure == "" ? "" : " " + ObtenirTextCanviJugador(lliure))}");
        RecalcularLliures();
        return true;
    });

    /// <summary>Injured libero out for the match, a player off court (ObtenirOpcionsNouLliure) libero instead; returns "" or why not.</summary>
    public string ReassignarLliure(bool local, string lliureLesionat, string nouLliure, string observacions)
    {
        var error = "No hi ha cap partit carregat.";
        Aplicar(() =>
        {
            var equip = Equip(local);
            if (!PotFerAccionsDePartit)
                error = "La reassignació només es pot fer amb el partit en joc.";
            else if (!ObtenirOpcionsLliures(local).Contains(lliureLesionat) || !ObtenirOpcionsNouLliure(local).Contains(nouLliure))
                error = "Tria el lliure lesionat i un jugador que no sigui a pista.";
            else
            {
                equip.LliuresBloquejats.Add(lliureLesionat);
                equip.Lliures.Add(nouLliure);
                int posicio = Array.IndexOf(equip.Pista, lliureLesionat);
                if (posicio > 0)
                    equip.Pista[posicio] = nouLliure;
                if (equip.LliureManual == lliureLesionat)
                    equip.LliureManual = nouLliure;

                var text = $"Reassignació de lliure {NomEquip(local)} (set {estat.NumeroSet}): {ObtenirTextCanviJugador(lliureLesionat)} lesionat, nou lliure {ObtenirTextCanviJugador(nouLliure)}";
                estat.UltimMovimentLliure = text;
                estat.Observacions = (estat.Observacions + Environment.NewLine + AmbHora(text) +
                                      (string.IsNullOrWhiteSpace(observacions) ? "" : ". " + observacions.Trim())).Trim();
                Anotar(text);
                RecalcularLliures();
                Avisar(EsdevenimentDorreVel.ReassignacioLliure, local, ObtenirTextCanviJugador(lliureLesionat), ObtenirTextCanviJugador(nouLliure), observacions ?? "");
                error = "";
            }
            return error == "";
        });
        return error;
    }

    /// <summary>
    /// Places the libero the mode asks for: it stands for the back-row (P5, P6, or P1 while the
    /// team receives) player marked "Central", leaves when it would reach the front row or serve,
    /// and is swapped when the mode asks for the other libero.
    /// </summary>
    private void RecalcularLliures()
    {
        if (!estat.PartitIniciat || estat.PartitAcabat)
            return;

        foreach (var local in new[] { true, false })
        {
            var equip = Equip(local);
            bool serveix = estat.ServeiLocal == local;
            var previst = LliurePrevist(local);
            var lliure = LliureEnPista(equip);
            int posicio = Array.IndexOf(equip.Pista, lliure);

            if (lliure != "")
            {
                if (previst != "" && (posicio is 5 or 6 || (posicio == 1 && !serveix)))
                {
                    if (previst != lliure)
                    {
                        equip.Pista[posicio] = previst;
                        MourLliure($"{NomEquip(local)}: entra el lliure {ObtenirTextCanviJugador(previst)} per {ObtenirTextCanviJugador(lliure)} (P{posicio})");
                    }
                    continue;
                }

                equip.Pista[posicio] = equip.Reemplacat;
                MourLliure($"{NomEquip(local)}: surt el lliure {ObtenirTextCanviJugador(lliure)}, torna {ObtenirTextCanviJugador(equip.Reemplacat)} (P{posicio})");
                equip.Reemplacat = "";
            }

            if (previst == "")
                continue;

            foreach (var p in serveix ? new[] { 5, 6 } : new[] { 5, 6, 1 })
            {
                var jugador = Jugadors(local).FirstOrDefault(j => Clau(j) == equip.Pista[p]);
                if (jugador != null && string.Equals(jugador.Posicio, "Central", StringComparison.OrdinalIgnoreCase))
                {
                    equip.Reemplacat = equip.Pista[p];
                    equip.Pista[p] = previst;
                    MourLliure($"{NomEquip(local)}: entra el lliure {ObtenirTextCanviJugador(previst)} per {ObtenirTextCanviJugador(equip.Reemplacat)} (P{p})");
                    break;
                }
            }
        }
    }

    private void MourLliure(string text)
    {
        estat.UltimMovimentLliure = text;
        Anotar(text);
    }

    private string LliurePrevist(bool local)
    {
        var equip = Equip(local);
        var opcions = ObtenirOpcionsLliures(local);
        if (equip.ModeLliure == ModeSense || opcions.Count == 0)
            return "";
        if (equip.ModeLliure == ModeManual)
            return opcions.Contains(equip.LliureManual) ? equip.LliureManual : "";

        bool defensa = equip.ModeLliure == ModeDefensa || (equip.ModeLliure == ModeAuto && estat.ServeiLocal == local);
        var tipus = defensa ? LliureDefensa : LliureRecepcio;
        return opcions.FirstOrDefault(l => string.Equals(Jugadors(local).FirstOrDefault(j => Clau(j) == l)?.Posicio, tipus, StringComparison.OrdinalIgnoreCase))
               ?? opcions[0];
    }

    private static string LliureEnPista(EstatEquip equip) =>
        equip.Pista.Skip(1).FirstOrDefault(equip.Lliures.Contains) ?? "";

    // ---- Panic and undo ----

    /// <summary>Sets the whole live state from the panic modal's fields (positions too with AplicarRotacio); returns "" or why not.</summary>
    public string AplicarPanic(DadesPanicPartit dadesPanic)
    {
        var error = "No hi ha cap partit carregat.";
        Aplicar(() =>
        {
            var d = dadesPanic;
            int sets = Reglament.SetsPerGuanyar;
            var comptadors = new[] { d.PuntsLocal, d.PuntsVisitant, d.ErrorsServeiLocalSet, d.ErrorsServeiVisitantSet, d.ErrorsServeiLocalTotal, d.ErrorsServeiVisitantTotal, d.GrogaLocal, d.VermellaLocal, d.ExpulsioLocal, d.DesqualificacioLocal, d.GrogaVisitant, d.VermellaVisitant, d.ExpulsioVisitant, d.DesqualificacioVisitant };
            var local = d.AplicarRotacio ? ValidarSextet(true, d.PistaLocal) : null;
            var visitant = d.AplicarRotacio ? ValidarSextet(false, d.PistaVisitant) : null;

            if (comptadors.Any(v => v < 0) || Fora(d.SetsLocal, sets) || Fora(d.SetsVisitant, sets)
                || Fora(d.TempsMortsLocal, Reglament.TempsMortsPerEquipISet) || Fora(d.TempsMortsVisitant, Reglament.TempsMortsPerEquipISet)
                || Fora(d.CanvisLocal, Reglament.MaxCanvisPerEquipISet) || Fora(d.CanvisVisitant, Reglament.MaxCanvisPerEquipISet))
                error = "Hi ha valors fora de rang (sets fins a 3, temps morts fins a 2, canvis fins a 6, cap valor negatiu).";
            else if (!LlegirHora(d.HoraIniciPartit, out var iniciPartit) || !LlegirHora(d.HoraIniciSet, out var iniciSet))
                error = "Les hores han de tenir el format HH:mm:ss.";
            else if (d.AplicarRotacio && (local == null || visitant == null))
                error = "Per reconstruir la pista cal triar sis jugadors diferents (sense lliures) per a cada equip.";
            else
            {
                PosarPanic(estat.Local, d.PuntsLocal, d.SetsLocal, d.TempsMortsLocal, d.CanvisLocal, d.ErrorsServeiLocalSet, d.ErrorsServeiLocalTotal, d.GrogaLocal, d.VermellaLocal, d.ExpulsioLocal, d.DesqualificacioLocal);
                PosarPanic(estat.Visitant, d.PuntsVisitant, d.SetsVisitant, d.TempsMortsVisitant, d.CanvisVisitant, d.ErrorsServeiVisitantSet, d.ErrorsServeiVisitantTotal, d.GrogaVisitant, d.VermellaVisitant, d.ExpulsioVisitant, d.DesqualificacioVisitant);
                estat.NumeroSet = d.PartitAcabat ? Math.Max(1, d.SetsLocal + d.SetsVisitant) : d.SetsLocal + d.SetsVisitant + 1;
                estat.ServeiLocal = d.ServeiLocal;
                if (d.PuntsLocal + d.PuntsVisitant == 0)
                    estat.ServeiInicialSetLocal = d.ServeiLocal;
                estat.LocalALesquerra = d.LocalALesquerra;
                estat.PartitIniciat = d.PartitIniciat;
                estat.PartitAcabat = d.PartitAcabat;
                estat.IniciPartit = iniciPartit ?? (d.PartitIniciat ? estat.IniciPartit ?? DateTime.Now : null);
                estat.IniciSet = iniciSet ?? (d.PartitIniciat ? estat.IniciSet : null);
                estat.FinalPartit = d.PartitAcabat ? estat.FinalPartit ?? DateTime.Now : null;
                estat.ResultatsSets = d.ResultatsSets.Where(r => !string.IsNullOrWhiteSpace(r)).Select(r => r.Trim()).ToList();
                estat.Observacions = d.Observacions?.Trim() ?? "";
                int canviCamp = Reglament.ObtenirIntervalCanviCamp(estat.NumeroSet);
                estat.CanviCampFet = canviCamp > 0 && Math.Max(d.PuntsLocal, d.PuntsVisitant) >= canviCamp;
                if (local != null && visitant != null)
                {
                    // Once the sixes are configured, only the court is rebuilt: the set's starting
                    // six and its substitution pairs stay.
                    foreach (var (equip, pista) in new[] { (estat.Local, local), (estat.Visitant, visitant) })
                    {
                        if (estat.SextetInicialConfigurat)
                        {
                            equip.Pista = [.. pista];
                            equip.Reemplacat = "";
                        }
                        else
                            PosarSextet(equip, pista);
                    }
                    estat.SextetInicialConfigurat = true;
                }

                Anotar($"Pànic: estat corregit a {d.PuntsLocal}-{d.PuntsVisitant}, sets {d.SetsLocal}-{d.SetsVisitant}");
                if (!d.AplicarRotacio || d.ProcessarLliures)
                    RecalcularLliures();
                error = "";
            }
            return error == "";
        });
        return error;
    }

    private static bool Fora(int valor, int maxim) => valor < 0 || valor > maxim;

    private static void PosarPanic(EstatEquip equip, int punts, int sets, int tempsMorts, int canvis, int errorsSet, int errorsTotal, int groga, int vermella, int expulsio, int desqualificacio)
    {
        equip.Punts = punts;
        equip.Sets = sets;
        equip.TempsMorts = tempsMorts;
        equip.Canvis = canvis;
        equip.ErrorsServeiSet = errorsSet;
        equip.ErrorsServeiTotal = errorsTotal;
        equip.Groga = groga;
        equip.Vermella = vermella;
        equip.Expulsio = expulsio;
        equip.Desqualificacio = desqualificacio;
    }

    /// <summary>Takes back the last action of any kind (rally, timeout, card, substitution, libero, configuration, panic).</summary>
    public void Desfer()
    {
        lock (bloqueig)
        {
            if (desfer.Count == 0)
                return;

            var (accio, copia) = desfer.Pop();
            estat = JsonSerializer.Deserialize<Estat>(copia)!;
            historial.Insert(0, AmbHora("Desfet: " + accio));
        }

        Publicar([]);
    }

    // ---- Presentation and export ----

    /// <summary>Stores on the match each team's starting six (of the current set) and liberos for the presentation; returns "" or why not.</summary>
    public string GuardarAlineacionsPresentacio()
    {
        lock (bloqueig)
        {
            if (partit == null)
                return "No hi ha cap partit carregat.";
            if (!estat.SextetInicialConfigurat)
                return "Cal configurar primer el sextet inicial.";

            try
            {
                var desat = dades.BuscarPartitPerId(partit.Id) ?? partit;
                desat.SextetPresentacioLocal = Presentacio(true, estat.Local.SextetSet.Skip(1));
                desat.SextetPresentacioVisitant = Presentacio(false, estat.Visitant.SextetSet.Skip(1));
                desat.LliuresPresentacioLocal = Presentacio(true, ObtenirOpcionsLliures(true));
                desat.LliuresPresentacioVisitant = Presentacio(false, ObtenirOpcionsLliures(false));
                desat.PresentacioSextetActualitzatEl = DateTime.Now;
                dades.GuardarPartit(desat);
                partit = desat;
            }
            catch (InvalidOperationException ex)
            {
                return ex.Message;
            }
        }

        return "";
    }

    /// <summary>Writes the summary, history and observations TXT in Exports/partit_NNN and, once the match has ended, stores it as finished; returns the message.</summary>
    public string ExportarResum()
    {
        string carpeta;
        List<(EsdevenimentDorreVel, ContextEsdevenimentDorreVel)> avisos;
        lock (bloqueig)
        {
            if (partit == null)
                return "No hi ha cap partit carregat.";

            carpeta = Path.Combine(configuracioCentral.Actual.CarpetaExports, $"partit_{partit.Id:000}");
            try
            {
                var resultat = $"{NomEquipLocal} {estat.Local.Sets} - {estat.Visitant.Sets} {NomEquipVisitant}";
                var desat = dades.BuscarPartitPerId(partit.Id) ?? partit;
                if (estat.PartitAcabat)
                {
                    desat.Finalitzat = true;
                    desat.DataFinalitzacio = DateTime.Now;
                    desat.ResultatFinal = resultat;
                    desat.ResultatsSetsFinals = string.Join(", ", estat.ResultatsSets);
                    desat.DuradaFinal = DuradaPartitText;
                }
                desat.RutaResumExportat = carpeta;
                partit = desat;

                Directory.CreateDirectory(carpeta);
                File.WriteAllText(Path.Combine(carpeta, "resum_partit.txt"), TextResum(resultat));
                File.WriteAllText(Path.Combine(carpeta, "historial_accions.txt"), string.Join(Environment.NewLine, historial.AsEnumerable().Reverse()));
                File.WriteAllText(Path.Combine(carpeta, "observacions_partit.txt"),
                    $"OBSERVACIONS DEL PARTIT{Environment.NewLine}{desat.Observacions}{Environment.NewLine}{Environment.NewLine}" +
                    $"OBSERVACIONS DEL DIRECTE{Environment.NewLine}{estat.Observacions}{Environment.NewLine}");
                dades.GuardarPartit(desat);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
            {
                return "No s'ha pogut exportar el resum: " + ex.Message;
            }

            historial.Insert(0, AmbHora("Resum exportat a " + carpeta));
            avisosPendents.Clear();
            Avisar(EsdevenimentDorreVel.ExportarResumPartit, null, carpeta);
            avisos = [.. avisosPendents];
        }

        Publicar(avisos);
        return "Resum exportat a " + carpeta;
    }

    private string TextResum(string resultat)
    {
        var p = partit!;
        var text = new StringBuilder();
        text.AppendLine("RESUM DEL PARTIT");
        text.AppendLine($"{NomEquipLocal} - {NomEquipVisitant}");
        text.AppendLine($"Partit {p.Id:000} · {p.Competicio} · {p.Categoria} · Jornada {p.Jornada}");
        text.AppendLine($"Data: {p.Data:dd/MM/yyyy} {p.Hora} · Pavelló: {p.Pavello}");
        text.AppendLine($"Àrbitres: {p.ArbitrePrincipalNom} / {p.ArbitreSecundariNom} · Anotador: {p.AnotadorNom}");
        text.AppendLine();
        text.AppendLine($"Resultat: {resultat}{(estat.PartitAcabat ? "" : " (partit no acabat)")}");
        for (int i = 0; i < estat.ResultatsSets.Count; i++)
            text.AppendLine($"Set {i + 1}: {estat.ResultatsSets[i]}{(i < estat.DuradesSets.Count ? $" ({estat.DuradesSets[i]})" : "")}");
        text.AppendLine($"Inici: {HoraIniciPartitText} · Final: {HoraFinalPartitText} · Durada: {DuradaPartitText}");
        text.AppendLine();
        text.AppendLine($"{"",-24}{"LOCAL",-10}VISITANT");
        text.AppendLine($"{"Errors de servei",-24}{estat.Local.ErrorsServeiTotal,-10}{estat.Visitant.ErrorsServeiTotal}");
        text.AppendLine($"{"Avisos (groga)",-24}{estat.Local.Groga,-10}{estat.Visitant.Groga}");
        text.AppendLine($"{"Penalitzacions",-24}{estat.Local.Vermella,-10}{estat.Visitant.Vermella}");
        text.AppendLine($"{"Expulsions",-24}{estat.Local.Expulsio,-10}{estat.Visitant.Expulsio}");
        text.AppendLine($"{"Desqualificacions",-24}{estat.Local.Desqualificacio,-10}{estat.Visitant.Desqualificacio}");
        return text.ToString();
    }

    // ---- Helpers ----

    /// <summary>
    /// Runs one action under the lock: a snapshot is kept for Desfer when it returns true, the lines
    /// it noted go to the history, and afterwards OBS, events and OnStateChanged follow.
    /// </summary>
    private bool Aplicar(Func<bool> accio)
    {
        List<(EsdevenimentDorreVel, ContextEsdevenimentDorreVel)> avisos;
        lock (bloqueig)
        {
            if (partit == null)
                return false;

            var copia = JsonSerializer.Serialize(estat);
            liniesPendents.Clear();
            avisosPendents.Clear();
            if (!accio())
                return false;

            desfer.Push((liniesPendents.FirstOrDefault() ?? "", copia));
            foreach (var linia in liniesPendents)
                historial.Insert(0, AmbHora(linia));
            avisos = [.. avisosPendents];
        }

        Publicar(avisos);
        return true;
    }

    private void Publicar(List<(EsdevenimentDorreVel Esdeveniment, ContextEsdevenimentDorreVel Context)> avisos)
    {
        EscriureObs();
        foreach (var avis in avisos)
            esdeveniments.Notificar(avis.Esdeveniment, avis.Context);
        OnStateChanged?.Invoke();
    }

    private void Anotar(string text) => liniesPendents.Add(text);

    private void Avisar(EsdevenimentDorreVel esdeveniment, bool? local, string valor1 = "", string valor2 = "", string observacions = "")
    {
        avisosPendents.Add((esdeveniment, new ContextEsdevenimentDorreVel
        {
            IdPartit = partit?.Id ?? 0,
            Disciplina = "Pista",
            Equip = local == null ? "" : local.Value ? "Local" : "Visitant",
            NomEquip = local == null ? "" : NomEquip(local.Value),
            EquipLocal = NomEquipLocal,
            EquipVisitant = NomEquipVisitant,
            PuntsLocal = estat.Local.Punts,
            PuntsVisitant = estat.Visitant.Punts,
            SetsLocal = estat.Local.Sets,
            SetsVisitant = estat.Visitant.Sets,
            NumeroSet = estat.NumeroSet,
            Marcador = $"{estat.Local.Punts}-{estat.Visitant.Punts}",
            Resultat = $"{estat.Local.Sets}-{estat.Visitant.Sets}",
            Valor1 = valor1,
            Valor2 = valor2,
            Observacions = observacions,
        }));
    }

    /// <summary>One TXT per value OBS shows; the names are listed in the README.</summary>
    /// <summary>Under the lock, so two devices acting at once can't leave the older values on disk.</summary>
    private void EscriureObs()
    {
        lock (bloqueig)
        {
            var fitxers = new Dictionary<string, string>
            {
                ["equip_local.txt"] = NomEquipLocal,
                ["equip_visitant.txt"] = NomEquipVisitant,
                ["punts_local.txt"] = estat.Local.Punts.ToString(),
                ["punts_visitant.txt"] = estat.Visitant.Punts.ToString(),
                ["sets_local.txt"] = estat.Local.Sets.ToString(),
                ["sets_visitant.txt"] = estat.Visitant.Sets.ToString(),
                ["set_actual.txt"] = estat.NumeroSet.ToString(),
                ["servei_local.txt"] = PartitCarregat && estat.ServeiLocal ? "●" : "",
                ["servei_visitant.txt"] = PartitCarregat && !estat.ServeiLocal ? "●" : "",
                ["temps_morts_local.txt"] = estat.Local.TempsMorts.ToString(),
                ["temps_morts_visitant.txt"] = estat.Visitant.TempsMorts.ToString(),
            };
            for (int set = 1; set <= Reglament.NombreMaximSets; set++)
                fitxers[$"resultat_set_{set}.txt"] = estat.ResultatsSets.Count >= set ? estat.ResultatsSets[set - 1] : "";
            obs.EscriurePista(fitxers);
        }
    }

    private EstatEquip Equip(bool local) => local ? estat.Local : estat.Visitant;

    private string NomEquip(bool local) => local ? NomEquipLocal : NomEquipVisitant;

    private List<JugadorEquip> Jugadors(bool local) =>
        ((local ? equipLocal : equipVisitant)?.Jugadors ?? []).Where(j => j.Actiu).ToList();

    /// <summary>Active regular players off court (the one a libero stands for counts as on court).</summary>
    private List<string> Banqueta(bool local)
    {
        var equip = Equip(local);
        return ObtenirOpcionsSextet(local).Where(j => !equip.Pista.Contains(j) && j != equip.Reemplacat).ToList();
    }

    private static string Clau(JugadorEquip jugador) =>
        $"{jugador.Dorsal.Trim()}\n{$"{jugador.Nom} {jugador.Cognoms}".Trim()}";

    private static bool EsLliurePerPosicio(JugadorEquip jugador) =>
        jugador.Posicio.StartsWith("Lliure", StringComparison.OrdinalIgnoreCase);

    /// <summary>Positions 1..6 as an array (index 0 empty), or null unless six different players of the team's regular ones.</summary>
    private string[]? ValidarSextet(bool local, IReadOnlyDictionary<int, string> sextet)
    {
        var jugadors = Enumerable.Range(1, 6).Select(p => sextet.TryGetValue(p, out var j) ? j ?? "" : "").ToList();
        var opcions = ObtenirOpcionsSextet(local);
        return jugadors.All(opcions.Contains) && jugadors.Distinct().Count() == 6 ? ["", .. jugadors] : null;
    }

    private static void PosarSextet(EstatEquip equip, string[] sextet)
    {
        equip.Pista = [.. sextet];
        equip.SextetSet = [.. sextet];
        equip.Parelles.Clear();
        equip.Reemplacat = "";
    }

    private List<JugadorPresentacio> Presentacio(bool local, IEnumerable<string> claus) =>
        claus.Select(c => Jugadors(local).FirstOrDefault(j => Clau(j) == c))
            .Where(j => j != null)
            .Select(j => new JugadorPresentacio { Numero = j!.Dorsal, Nom = $"{j.Nom} {j.Cognoms}".Trim(), EsCapita = j.EsCapita })
            .ToList();

    /// <summary>As Equips builds it: http(s) and rooted paths as they are, any other path by its file name under /logos/.</summary>
    private static string LogoSrc(Equip? equip)
    {
        var ruta = (equip?.RutaEscut ?? "").Trim().Replace("\\", "/");
        if (ruta == "" || ruta.StartsWith('/') || ruta.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || ruta.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return ruta;
        return "/logos/" + ruta.Split('/').Last();
    }

    private static bool LlegirHora(string text, out DateTime? hora)
    {
        hora = null;
        if (string.IsNullOrWhiteSpace(text))
            return true;
        if (!TimeSpan.TryParseExact(text.Trim(), [@"hh\:mm\:ss", @"hh\:mm"], CultureInfo.InvariantCulture, out var temps))
            return false;
        hora = DateTime.Today + temps;
        return true;
    }

    private static string Durada(DateTime? inici, DateTime? fi) =>
        inici == null ? "00:00:00" : ((fi ?? DateTime.Now) - inici.Value).ToString(@"hh\:mm\:ss");

    private static string AmbHora(string text) => $"{DateTime.Now:HH:mm:ss} · {text}";
}
