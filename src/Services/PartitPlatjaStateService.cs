/*
 * Holds one live beach match for the whole process and changes it only through Executar. Executar
 * runs each action under one lock, rewrites the beach OBS files and then raises OnStateChanged.
 * Scoring actions first push a snapshot for undo, then update points, serve and sides. Reaching
 * the set target with a two-point lead closes the set, and reaching the sets needed ends the match
 * and saves it. Events go out through the events service with the score as it stands at that
 * moment. CarregarPartit must come before ComencarPartit, which must come before any scoring,
 * timeout or undo.
 */
using System.Text;
using ZenriNex.Models;

namespace ZenriNex.Services;

/// <summary>
/// The live beach match, one for the process: the main PC and the remote scoreboard see and change
/// the same state. Rules come from ReglamentPartit (2 × 2 and 4 × 4 alike); every change rewrites
/// the beach OBS files and raises OnStateChanged, and the end of the match saves the result and a
/// summary.
/// </summary>
public sealed class PartitPlatjaStateService(
    DadesPlatjaService dadesPlatja,
    ObsService obs,
    EsdevenimentsDorreVelService esdeveniments,
    ConfiguracioCentralService configuracioCentral)
{
    /// <summary>
    /// Discipline name put into every event context.
    /// </summary>
    private const string Disciplina = "Platja";

    /// <summary>
    /// Set targets, side-change intervals, timeouts per set and the sets needed all come from these
    /// beach rules, looked up by set number where they take one.
    /// </summary>
    private readonly ReglamentPartit reglament = ReglamentPartit.Crear(ModalitatPartit.Platja);
    /// <summary>
    /// Guards all match state: every public change goes through Executar, and the list getters copy
    /// under it.
    /// </summary>
    private readonly object bloqueig = new();
    /// <summary>
    /// Newest entry first, since AfegirHistorial inserts at the front; DesarFinal reverses it for
    /// the exported file.
    /// </summary>
    private readonly List<string> historial = new();
    /// <summary>
    /// Finished sets in order; the set in play is added only when TancarSet closes it.
    /// </summary>
    private readonly List<SetJugat> setsJugats = new();
    /// <summary>
    /// One snapshot per undoable action, pushed before the change it undoes.
    /// </summary>
    private readonly Stack<Instantani> desfer = new();

    private PartitPlatja? partit;
    private EquipPlatja? equipLocal;
    private EquipPlatja? equipVisitant;
    /// <summary>
    /// iniciPartit is set once at the start, iniciSet again at each set close, and fiPartit when
    /// the match ends.
    /// </summary>
    private DateTime? iniciPartit;
    private DateTime? iniciSet;
    private DateTime? fiPartit;

    public event Action? OnStateChanged;

    public bool PartitCarregat => partit is not null;
    public int IdPartit => partit?.Id ?? 0;
    public bool PartitIniciat { get; private set; }
    public bool PartitAcabat { get; private set; }
    /// <summary>
    /// Scoring, timeouts and undo need a loaded, started, unfinished match, so nothing can be
    /// changed once the last set is won.
    /// </summary>
    public bool PotFerAccions => PartitCarregat && PartitIniciat && !PartitAcabat;
    public bool PotDesfer => PotFerAccions && desfer.Count > 0;

    /// <summary>
    /// Prefers the loaded team's name, then the name stored on the match, then empty.
    /// </summary>
    public string EquipLocal => equipLocal?.NomEquip ?? partit?.EquipLocal ?? "";
    public string EquipVisitant => equipVisitant?.NomEquip ?? partit?.EquipVisitant ?? "";
    /// <summary>
    /// Only active players, copied into a new list on each read.
    /// </summary>
    public IReadOnlyList<JugadorPlatja> JugadorsLocal => equipLocal?.Jugadors.Where(j => j.Actiu).ToList() ?? [];
    public IReadOnlyList<JugadorPlatja> JugadorsVisitant => equipVisitant?.Jugadors.Where(j => j.Actiu).ToList() ?? [];
    public DateTime Data => partit?.Data ?? DateTime.Today;
    public string Hora => partit?.Hora ?? "";
    public string Categoria => partit?.Categoria ?? "";
    public string Ubicacio => partit?.Ubicacio ?? "";
    /// <summary>
    /// Any format other than 4 × 4 is shown as 2 × 2.
    /// </summary>
    public string NomFormat => partit?.Format == FormatPlatja.QuatreContraQuatre ? "4 × 4" : "2 × 2";

    public int PuntsLocal { get; private set; }
    public int PuntsVisitant { get; private set; }
    public int SetsLocal { get; private set; }
    public int SetsVisitant { get; private set; }
    public int NumeroSetActual { get; private set; } = 1;
    /// <summary>
    /// Defaults until ConfigurarInici sets them; Reiniciar puts them back.
    /// </summary>
    public bool ServeiLocal { get; private set; } = true;
    public bool LocalALesquerra { get; private set; } = true;
    public int TempsMortsLocal { get; private set; }
    public int TempsMortsVisitant { get; private set; }
    public string UltimExportPartit { get; private set; } = "";

    public int TempsMortsMaximsPerEquipISet => reglament.TempsMortsPerEquipISet;
    /// <summary>
    /// Read by set number, so each set gets the target the rules give for it.
    /// </summary>
    public int PuntsObjectiuSetActual => reglament.ObtenirPuntsObjectiu(NumeroSetActual);
    /// <summary>
    /// A value of 0 or below turns automatic side changes off.
    /// </summary>
    public int IntervalCanviCampActual => reglament.ObtenirIntervalCanviCamp(NumeroSetActual);

    /// <summary>"21-19" per finished set, in order.</summary>
    public IReadOnlyList<string> ResultatsSets
    {
        // Copied under the lock so callers never enumerate the live list.
        get { lock (bloqueig) return setsJugats.Select(s => s.Resultat).ToList(); }
    }

    /// <summary>Newest first.</summary>
    public IReadOnlyList<string> Historial
    {
        get { lock (bloqueig) return historial.ToList(); }
    }

    /// <summary>
    /// Both durations read 00:00:00 before the start and stop at fiPartit once the match ends.
    /// </summary>
    public string DuradaPartitText => TextDurada(iniciPartit);
    public string DuradaSetActualText => TextDurada(iniciSet);

    /// <summary>
    /// Loading the match already in play (same id, not finished) keeps its score and only refreshes
    /// the details; any other match starts from a clean state.
    /// </summary>
    public void CarregarPartit(PartitPlatja nouPartit, EquipPlatja local, EquipPlatja visitant) => Executar(() =>
    {
        // A finished match with the same id is not kept; it is loaded afresh like any other.
        var mateixPartit = partit is not null && partit.Id == nouPartit.Id && !PartitAcabat;
        if (!mateixPartit)
        {
            // Reiniciar clears the history too, so the load line is added after it.
            Reiniciar();
            AfegirHistorial($"Partit carregat: {local.NomEquip} vs {visitant.NomEquip}");
        }

        // Set in both cases, so reloading the running match refreshes names, players and details
        // without touching the score.
        partit = nouPartit;
        equipLocal = local;
        equipVisitant = visitant;
    });

    public void ConfigurarInici(bool serveiLocal, bool localEsquerra) => Executar(() =>
    {
        // Serve and sides can be chosen only before the start.
        if (!PartitCarregat || PartitIniciat)
            return;

        ServeiLocal = serveiLocal;
        LocalALesquerra = localEsquerra;
    });

    public void ComencarPartit() => Executar(() =>
    {
        if (!PartitCarregat || PartitIniciat)
            return;

        PartitIniciat = true;
        // Both clocks start together; no snapshot is taken, so the start itself cannot be undone.
        iniciPartit = iniciSet = DateTime.Now;
        AfegirHistorial($"▶ Inici del partit · serveix {NomEquip(ServeiLocal)}");
        Notificar(EsdevenimentDorreVel.IniciPartit, null);
    });

    /// <summary>
    /// Goes through Executar, so the OBS files are rewritten with empty names and zero scores.
    /// </summary>
    public void TancarPartitCarregat() => Executar(Reiniciar);

    public void SumarPuntLocal() => Executar(() => SumarPunt(true));
    public void SumarPuntVisitant() => Executar(() => SumarPunt(false));
    public void RestarPuntLocal() => Executar(() => RestarPunt(true));
    public void RestarPuntVisitant() => Executar(() => RestarPunt(false));
    public void DemanarTempsMortLocal() => Executar(() => DemanarTempsMort(true));
    public void DemanarTempsMortVisitant() => Executar(() => DemanarTempsMort(false));

    public void CanviarServeiManual() => Executar(() =>
    {
        if (!PartitCarregat || PartitAcabat)
            return;

        // Before the start this is setup, so an undo step is kept only once the match is running.
        if (PartitIniciat)
            DesarInstantani("Canvi manual de servei");
        ServeiLocal = !ServeiLocal;
        AfegirHistorial($"Canvi manual de servei · serveix {NomEquip(ServeiLocal)}");
    });

    public void CanviarCampManual() => Executar(() =>
    {
        if (!PartitCarregat || PartitAcabat)
            return;

        if (PartitIniciat)
            DesarInstantani("Canvi manual de camp");
        LocalALesquerra = !LocalALesquerra;
        AfegirHistorial($"Canvi manual de camp · {EquipLocal} a la {(LocalALesquerra ? "esquerra" : "dreta")}");
    });

    public void Desfer() => Executar(() =>
    {
        // PotDesfer also requires an unfinished match, so the point that ends the match cannot be
        // undone.
        if (!PotDesfer)
            return;

        // Restores every scoring field, finished sets and set clock included: undoing a point that
        // made 21-19 brings back 20-19 in that set, with its timeouts.
        var anterior = desfer.Pop();
        PuntsLocal = anterior.PuntsLocal;
        PuntsVisitant = anterior.PuntsVisitant;
        SetsLocal = anterior.SetsLocal;
        SetsVisitant = anterior.SetsVisitant;
        NumeroSetActual = anterior.NumeroSet;
        ServeiLocal = anterior.ServeiLocal;
        LocalALesquerra = anterior.LocalALesquerra;
        TempsMortsLocal = anterior.TempsMortsLocal;
        TempsMortsVisitant = anterior.TempsMortsVisitant;
        setsJugats.Clear();
        setsJugats.AddRange(anterior.Sets);
        iniciSet = anterior.IniciSet;
        // History is not rolled back; the undo adds its own line with the restored score.
        AfegirHistorial($"↶ Desfet: {anterior.Accio} · {Marcador}");
    });

    private void SumarPunt(bool local)
    {
        if (!PotFerAccions)
            return;

        // The snapshot and both set-point flags are taken before the score changes, so undo and
        // the set-point events compare with the prior state.
        DesarInstantani($"Punt {NomEquip(local)}");
        var bolaLocalAbans = BolaDeSet(true);
        var bolaVisitantAbans = BolaDeSet(false);

        if (local)
            PuntsLocal++;
        else
            PuntsVisitant++;

        // The team that wins the rally serves next.
        ServeiLocal = local;
        AfegirHistorial($"Punt {NomEquip(local)} · {Marcador}");

        var punts = local ? PuntsLocal : PuntsVisitant;
        var rival = local ? PuntsVisitant : PuntsLocal;
        // With a target of 21, 21-19 closes the set, 21-20 does not, and 22-20 does.
        if (punts >= PuntsObjectiuSetActual && punts - rival >= 2)
        {
            // Returning at once means the winning point triggers no side change or set-point
            // event.
            TancarSet(local);
            return;
        }

        var interval = IntervalCanviCampActual;
        // The total of both sides decides: with an interval of 7, sides change at 7, 14, 21 and so
        // on points in the set.
        if (interval > 0 && (PuntsLocal + PuntsVisitant) % interval == 0)
        {
            LocalALesquerra = !LocalALesquerra;
            AfegirHistorial($"🔁 Canvi de camp ({PuntsLocal + PuntsVisitant} punts) · {EquipLocal} a la {(LocalALesquerra ? "esquerra" : "dreta")}");
            Notificar(EsdevenimentDorreVel.CanviCampPlatja, null);
        }

        // Events fire only when a team gains set point: with target 21, going 20-19, 20-20, 21-20
        // notifies the home side twice.
        if (BolaDeSet(true) && !bolaLocalAbans)
            NotificarBola(true);
        if (BolaDeSet(false) && !bolaVisitantAbans)
            NotificarBola(false);
    }

    private void RestarPunt(bool local)
    {
        // A side with no points cannot lose one, so scores never go below zero.
        if (!PotFerAccions || (local ? PuntsLocal : PuntsVisitant) <= 0)
            return;

        DesarInstantani($"Punt restat {NomEquip(local)}");
        // Taking off the point that brought a side change takes the change back too, so scoring it
        // again changes sides once.
        var interval = IntervalCanviCampActual;
        // Checked on the total before the decrement: with an interval of 7 at 4-3, removing a
        // point flips sides back, and scoring to 7 again flips them once more.
        if (interval > 0 && (PuntsLocal + PuntsVisitant) % interval == 0)
            LocalALesquerra = !LocalALesquerra;
        if (local)
            PuntsLocal--;
        else
            PuntsVisitant--;
        AfegirHistorial($"−1 {NomEquip(local)} · {Marcador}");
    }

    private void DemanarTempsMort(bool local)
    {
        // Stops at the per-set limit; TancarSet resets both counts for the next set.
        if (!PotFerAccions || (local ? TempsMortsLocal : TempsMortsVisitant) >= TempsMortsMaximsPerEquipISet)
            return;

        DesarInstantani($"Temps mort {NomEquip(local)}");
        if (local)
            TempsMortsLocal++;
        else
            TempsMortsVisitant++;
        AfegirHistorial($"⏱ Temps mort {NomEquip(local)} · {Marcador}");
        Notificar(local ? EsdevenimentDorreVel.TempsMortLocal : EsdevenimentDorreVel.TempsMortVisitant, local);
    }

    private void TancarSet(bool guanyaLocal)
    {
        var ara = DateTime.Now;
        // The set's duration runs from iniciSet, or counts as zero if that is unset.
        var set = new SetJugat(PuntsLocal, PuntsVisitant, ara - (iniciSet ?? ara));
        setsJugats.Add(set);

        if (guanyaLocal)
            SetsLocal++;
        else
            SetsVisitant++;
        AfegirHistorial($"🏁 Set {NumeroSetActual} per a {NomEquip(guanyaLocal)}: {set.Resultat}");

        // When either side reaches the sets needed the match ends, and the last set's points stay
        // on the board instead of resetting.
        if (Math.Max(SetsLocal, SetsVisitant) >= reglament.SetsPerGuanyar)
        {
            PartitAcabat = true;
            fiPartit = ara;
            AfegirHistorial($"🏆 Partit per a {NomEquip(guanyaLocal)} · {SetsLocal}-{SetsVisitant}");
            // Win event, then final event, both carrying the final score, then the save.
            Notificar(guanyaLocal ? EsdevenimentDorreVel.PartitGuanyatLocal : EsdevenimentDorreVel.PartitGuanyatVisitant, guanyaLocal);
            Notificar(EsdevenimentDorreVel.FinalPartit, null);
            DesarFinal();
            return;
        }

        // Sent before the reset below, so their context carries the finished set's score and
        // number.
        Notificar(guanyaLocal ? EsdevenimentDorreVel.SetGuanyatLocal : EsdevenimentDorreVel.SetGuanyatVisitant, guanyaLocal);
        Notificar(EsdevenimentDorreVel.FinalSet, null);

        // Next set starts at 0-0 with fresh timeouts; serve stays with the set winner and sides
        // are left as they are.
        NumeroSetActual++;
        PuntsLocal = PuntsVisitant = 0;
        TempsMortsLocal = TempsMortsVisitant = 0;
        iniciSet = ara;
    }

    /// <summary>
    /// Saves the result on the match and exports the summary beside the other exports; a failure
    /// leaves UltimExportPartit empty and a line in the history, and the live page warns of it.
    /// </summary>
    private void DesarFinal()
    {
        // Nothing to save without a loaded match.
        if (partit is null)
            return;

        try
        {
            // For match id 7 the folder is Partit_007_ followed by the end time as
            // yyyyMMdd_HHmmss, under Platja in the exports folder.
            var carpeta = Path.Combine(configuracioCentral.Actual.CarpetaExports, "Platja",
                $"Partit_{partit.Id:000}_{fiPartit:yyyyMMdd_HHmmss}");
            Directory.CreateDirectory(carpeta);
            File.WriteAllText(Path.Combine(carpeta, "resum_partit.txt"), TextResum());
            // Reversed to write oldest first; the confirmation line added below comes after this
            // write and is not in the file.
            File.WriteAllLines(Path.Combine(carpeta, "historial_accions.txt"), Enumerable.Reverse(historial));

            partit.Finalitzat = true;
            partit.DataFinalitzacio = fiPartit;
            partit.ResultatFinal = $"{SetsLocal}-{SetsVisitant}";
            partit.ResultatsSetsFinals = string.Join(", ", setsJugats.Select(s => s.Resultat));
            partit.DuradaFinal = DuradaPartitText;
            partit.RutaResumExportat = carpeta;
            // The result fields are set first so the saved match carries them.
            dadesPlatja.GuardarPartit(partit);

            // Set only after the files and the saved match both succeed; any exception leaves it
            // empty.
            UltimExportPartit = carpeta;
            AfegirHistorial($"✓ Resultat i resum desats a {carpeta}");
        }
        catch (Exception ex)
        {
            AfegirHistorial("⚠ No s'ha pogut desar el resultat final: " + ex.Message);
        }
    }

    private string TextResum()
    {
        var text = new StringBuilder();
        text.AppendLine($"DorreVel · {reglament.NomModalitat} · {NomFormat}");
        text.AppendLine($"{EquipLocal} vs {EquipVisitant}");
        text.AppendLine($"{Data:dd/MM/yyyy} {Hora} · {(string.IsNullOrWhiteSpace(Categoria) ? "Sense categoria" : Categoria)} · {Ubicacio}");
        text.AppendLine($"Resultat: {SetsLocal}-{SetsVisitant}");
        for (int i = 0; i < setsJugats.Count; i++)
            text.AppendLine($"Set {i + 1}: {setsJugats[i].Resultat} ({setsJugats[i].Durada:hh\\:mm\\:ss})");
        text.AppendLine($"Durada: {DuradaPartitText}");
        return text.ToString();
    }

    /// <summary>
    /// A team has set point when one more rally wins it the set.
    /// </summary>
    private bool BolaDeSet(bool local)
    {
        var punts = local ? PuntsLocal : PuntsVisitant;
        var rival = local ? PuntsVisitant : PuntsLocal;
        // With target 21, 20-19 and 21-20 count and 20-20 does not, since the team must lead for
        // one more point to give a two-point margin.
        return punts + 1 >= PuntsObjectiuSetActual && punts > rival;
    }

    private void NotificarBola(bool local)
    {
        // Match point when the team is one set short of the sets needed, so winning this set wins
        // the match.
        var dePartit = (local ? SetsLocal : SetsVisitant) == reglament.SetsPerGuanyar - 1;
        var esdeveniment = dePartit
            ? local ? EsdevenimentDorreVel.MatchPointLocal : EsdevenimentDorreVel.MatchPointVisitant
            : local ? EsdevenimentDorreVel.SetPointLocal : EsdevenimentDorreVel.SetPointVisitant;
        AfegirHistorial($"{(dePartit ? "Pilota de partit" : "Pilota de set")} {NomEquip(local)} · {Marcador}");
        Notificar(esdeveniment, local);
    }

    private void Notificar(EsdevenimentDorreVel esdeveniment, bool? local)
    {
        // Equip is Local, Visitant or empty when the event belongs to neither side; scores are
        // read as they stand at call time.
        esdeveniments.Notificar(esdeveniment, new ContextEsdevenimentDorreVel
        {
            IdPartit = partit?.Id ?? 0,
            Disciplina = Disciplina,
            Equip = local is null ? "" : local.Value ? "Local" : "Visitant",
            NomEquip = local is null ? "" : NomEquip(local.Value),
            EquipLocal = EquipLocal,
            EquipVisitant = EquipVisitant,
            PuntsLocal = PuntsLocal,
            PuntsVisitant = PuntsVisitant,
            SetsLocal = SetsLocal,
            SetsVisitant = SetsVisitant,
            NumeroSet = NumeroSetActual,
            Marcador = Marcador,
            Resultat = $"{SetsLocal}-{SetsVisitant}",
        });
    }

    private void Executar(Action accio)
    {
        lock (bloqueig)
        {
            // The OBS files are rewritten after every action, even when its guard returns early
            // without changing anything.
            accio();
            EscriureObs();
        }

        // Raised after the lock is released, so handlers run without holding it.
        OnStateChanged?.Invoke();
    }

    /// <summary>
    /// One TXT per value in the beach OBS folder; the README lists them.
    /// </summary>
    private void EscriureObs()
    {
        var fitxers = new Dictionary<string, string>
        {
            ["equip_local.txt"] = EquipLocal,
            ["equip_visitant.txt"] = EquipVisitant,
            ["punts_local.txt"] = PuntsLocal.ToString(),
            ["punts_visitant.txt"] = PuntsVisitant.ToString(),
            ["sets_local.txt"] = SetsLocal.ToString(),
            ["sets_visitant.txt"] = SetsVisitant.ToString(),
            ["set_actual.txt"] = NumeroSetActual.ToString(),
            ["servei.txt"] = PartitCarregat ? NomEquip(ServeiLocal) : "",
            ["temps_morts_local.txt"] = TempsMortsLocal.ToString(),
            ["temps_morts_visitant.txt"] = TempsMortsVisitant.ToString(),
        };
        // One file per possible set, empty for sets not played, so an undo or reset clears a set's
        // file again.
        for (int i = 0; i < reglament.NombreMaximSets; i++)
            fitxers[$"set_{i + 1}.txt"] = i < setsJugats.Count ? setsJugats[i].Resultat : "";

        obs.EscriurePlatja(fitxers);
    }

    /// <summary>
    /// Back to an empty board: no match, scores and clocks cleared, serve and left side to home,
    /// history and undo emptied.
    /// </summary>
    private void Reiniciar()
    {
        partit = null;
        equipLocal = equipVisitant = null;
        PartitIniciat = PartitAcabat = false;
        PuntsLocal = PuntsVisitant = SetsLocal = SetsVisitant = 0;
        TempsMortsLocal = TempsMortsVisitant = 0;
        NumeroSetActual = 1;
        ServeiLocal = LocalALesquerra = true;
        iniciPartit = iniciSet = fiPartit = null;
        UltimExportPartit = "";
        setsJugats.Clear();
        historial.Clear();
        desfer.Clear();
    }

    /// <summary>
    /// Sets are copied into an array so later changes to setsJugats do not alter the snapshot.
    /// </summary>
    private void DesarInstantani(string accio) =>
        desfer.Push(new Instantani(accio, PuntsLocal, PuntsVisitant, SetsLocal, SetsVisitant, NumeroSetActual,
            ServeiLocal, LocalALesquerra, TempsMortsLocal, TempsMortsVisitant, setsJugats.ToArray(), iniciSet));

    /// <summary>
    /// Inserted at the front with a local-time stamp, keeping the newest entry first.
    /// </summary>
    private void AfegirHistorial(string text) => historial.Insert(0, $"[{DateTime.Now:HH:mm:ss}] {text}");

    private string NomEquip(bool local) => local ? EquipLocal : EquipVisitant;

    /// <summary>
    /// Points of the set in play, home first.
    /// </summary>
    private string Marcador => $"{PuntsLocal}-{PuntsVisitant}";

    /// <summary>
    /// Counts up to fiPartit once the match has ended, otherwise up to now.
    /// </summary>
    private string TextDurada(DateTime? inici) =>
        inici is null ? "00:00:00" : ((fiPartit ?? DateTime.Now) - inici.Value).ToString(@"hh\:mm\:ss");

    /// <summary>
    /// One finished set with its final points and how long it lasted.
    /// </summary>
    private sealed record SetJugat(int PuntsLocal, int PuntsVisitant, TimeSpan Durada)
    {
        public string Resultat => $"{PuntsLocal}-{PuntsVisitant}";
    }

    /// <summary>
    /// The state before one action, so Desfer can put it back whole (a set-winning point included).
    /// </summary>
    private sealed record Instantani(string Accio, int PuntsLocal, int PuntsVisitant, int SetsLocal, int SetsVisitant,
        int NumeroSet, bool ServeiLocal, bool LocalALesquerra, int TempsMortsLocal, int TempsMortsVisitant,
        SetJugat[] Sets, DateTime? IniciSet);
}
