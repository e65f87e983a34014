/*
 * Keeps a newest-first history of up to 200 scoring events, saved as indented JSON in the data
 * folder, and maps each event kind to a Companion action id. Both Notificar and NotificarAsync
 * look up the action, build a record holding a trimmed copy of the caller's context, insert it
 * into the history, rewrite the file, and then start the action and raise OnEsdeveniment (in
 * different orders). One lock guards the history list. Records handed out through Historial or to
 * subscribers are always copies, so callers cannot change what is stored. File errors are
 * swallowed, so events keep flowing without persistence.
 */
using System.Text.Json;

namespace ZenriNex.Services;

public sealed class ContextEsdevenimentDorreVel
{
    public int IdPartit { get; set; }

    public string Disciplina { get; set; } = "";

    public string Equip { get; set; } = "";

    public string NomEquip { get; set; } = "";

    public string EquipLocal { get; set; } = "";

    public string EquipVisitant { get; set; } = "";

    public int PuntsLocal { get; set; }

    public int PuntsVisitant { get; set; }

    public int SetsLocal { get; set; }

    public int SetsVisitant { get; set; }

    public int NumeroSet { get; set; }

    public string Marcador { get; set; } = "";

    public string Resultat { get; set; } = "";

    public string Valor1 { get; set; } = "";

    public string Valor2 { get; set; } = "";

    public string Observacions { get; set; } = "";

    /// <summary>
    /// Copies field by field. Every member is an int or a string, so the copy shares no mutable
    /// state with the original.
    /// </summary>
    public ContextEsdevenimentDorreVel Copiar()
    {
        return new ContextEsdevenimentDorreVel
        {
            IdPartit = IdPartit,
            Disciplina = Disciplina,
            Equip = Equip,
            NomEquip = NomEquip,
            EquipLocal = EquipLocal,
            EquipVisitant = EquipVisitant,
            PuntsLocal = PuntsLocal,
            PuntsVisitant = PuntsVisitant,
            SetsLocal = SetsLocal,
            SetsVisitant = SetsVisitant,
            NumeroSet = NumeroSet,
            Marcador = Marcador,
            Resultat = Resultat,
            Valor1 = Valor1,
            Valor2 = Valor2,
            Observacions = Observacions,
        };
    }
}

public sealed class RegistreEsdevenimentDorreVel
{
    public string Id { get; set; } = "";

    public DateTime DataHora { get; set; } = DateTime.Now;

    public EsdevenimentDorreVel Esdeveniment { get; set; }

    /// <summary>
    /// Empty when the event kind has no mapped action.
    /// </summary>
    public string AccioCompanionId { get; set; } = "";

    public ContextEsdevenimentDorreVel Context { get; set; } = new();
}

public sealed class EsdevenimentsDorreVelService
{
    /// <summary>
    /// The cap applies to memory and to the saved file alike, because the file is written from this
    /// list. On load, only the 200 newest entries are kept.
    /// </summary>
    private const int MaxEsdevenimentsEnMemoria = 200;

    /// <summary>
    /// Case-insensitive property names let files with different casing of property names still
    /// load.
    /// </summary>
    private static readonly JsonSerializerOptions OpcionsJson = new JsonSerializerOptions
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
    };

    private readonly CompanionService companionService;

    private readonly ConfiguracioCentralService configuracioCentral;

    private readonly object bloqueig = new object();

    /// <summary>
    /// Index 0 is the most recent record.
    /// </summary>
    private readonly List<RegistreEsdevenimentDorreVel> historial = new List<RegistreEsdevenimentDorreVel>();

    /// <summary>
    /// Each handler gets its own copy of the record. An exception in one handler is swallowed so
    /// that the remaining handlers still run.
    /// </summary>
    public event Action<RegistreEsdevenimentDorreVel>? OnEsdeveniment;

    public EsdevenimentsDorreVelService(
        CompanionService companionService,
        ConfiguracioCentralService configuracioCentral
    )
    {
        this.companionService = companionService;
        this.configuracioCentral = configuracioCentral;

        // Loaded at construction, so Historial already holds earlier events before the first new
        // one arrives.
        CarregarHistorial();
    }

    public IReadOnlyList<RegistreEsdevenimentDorreVel> Historial
    {
        get
        {
            lock (bloqueig)
            {
                // Returns deep copies taken under the lock, so the caller gets a snapshot that
                // later events do not change.
                return historial.Select(CopiarRegistre).ToList().AsReadOnly();
            }
        }
    }

    private string RutaHistorial
    {
        get { return Path.Combine(configuracioCentral.CarpetaDades, "esdeveniments_dorrevel.json"); }
    }

    /// <summary>
    /// The record is stored and saved first, then the action is started without waiting, and
    /// subscribers are told last. An unmapped event is still recorded and published.
    /// </summary>
    public void Notificar(EsdevenimentDorreVel esdeveniment, ContextEsdevenimentDorreVel? context = null)
    {
        var accioId = ObtenirAccioCompanion(esdeveniment);

        var registre = CrearRegistre(esdeveniment, accioId, context);

        Registrar(registre);

        if (!string.IsNullOrWhiteSpace(accioId))
        {
            companionService.ExecutarAccioSenseEsperar(accioId);
        }

        NotificarSubscriptors(registre);
    }

    /// <summary>
    /// Subscribers are told before the Companion call is awaited, so they do not wait on it.
    /// Returns false without calling Companion when the event has no mapped action; otherwise
    /// returns Companion's result.
    /// </summary>
    public async Task<bool> NotificarAsync(
        EsdevenimentDorreVel esdeveniment,
        ContextEsdevenimentDorreVel? context = null,
        CancellationToken cancellationToken = default
    )
    {
        var accioId = ObtenirAccioCompanion(esdeveniment);

        var registre = CrearRegistre(esdeveniment, accioId, context);

        Registrar(registre);

        NotificarSubscriptors(registre);

        if (string.IsNullOrWhiteSpace(accioId))
        {
            return false;
        }

        return await companionService.ExecutarAccioAsync(accioId, cancellationToken);
    }

    /// <summary>
    /// True only when the event has a mapping and Companion reports that action as active.
    /// </summary>
    public bool EsActiu(EsdevenimentDorreVel esdeveniment)
    {
        var accioId = ObtenirAccioCompanion(esdeveniment);

        return !string.IsNullOrWhiteSpace(accioId) && companionService.AccioActiva(accioId);
    }

    /// <summary>
    /// Clearing and then saving leaves an empty JSON array in the file.
    /// </summary>
    public void NetejarHistorial()
    {
        lock (bloqueig)
        {
            historial.Clear();
        }

        DesarHistorial();
    }

    private RegistreEsdevenimentDorreVel CrearRegistre(
        EsdevenimentDorreVel esdeveniment,
        string accioId,
        ContextEsdevenimentDorreVel? context
    )
    {
        // Working on a copy means trimming does not touch the caller's object, and later changes
        // by the caller do not alter the record.
        var neteja = context?.Copiar() ?? new ContextEsdevenimentDorreVel();

        NormalitzarContext(neteja);

        return new RegistreEsdevenimentDorreVel
        {
            Id = Guid.NewGuid().ToString("N"),
            DataHora = DateTime.Now,
            Esdeveniment = esdeveniment,
            AccioCompanionId = accioId,
            Context = neteja,
        };
    }

    private void Registrar(RegistreEsdevenimentDorreVel registre)
    {
        lock (bloqueig)
        {
            // Stores its own copy, so the registre passed on to subscribers can never reach the
            // stored entry.
            historial.Insert(0, CopiarRegistre(registre));

            if (historial.Count > MaxEsdevenimentsEnMemoria)
            {
                // For example, the insert that raises the count to 201 calls RemoveRange(200, 1),
                // which drops the oldest entry from the end.
                historial.RemoveRange(MaxEsdevenimentsEnMemoria, historial.Count - MaxEsdevenimentsEnMemoria);
            }
        }

        // Called after the lock is released; DesarHistorial takes the lock again itself. Every
        // event rewrites the whole file.
        DesarHistorial();
    }

    private void NotificarSubscriptors(RegistreEsdevenimentDorreVel registre)
    {
        // Reading the event into a local once means the null check and the invocation see the same
        // delegate, even if handlers are removed meanwhile.
        var subscriptors = OnEsdeveniment;

        if (subscriptors == null)
        {
            return;
        }

        foreach (var subscriptor in subscriptors.GetInvocationList().Cast<Action<RegistreEsdevenimentDorreVel>>())
        {
            try
            {
                subscriptor(CopiarRegistre(registre));
            }
            catch
            {
                // Un component visual concret no ha de trencar els altres.
            }
        }
    }

    /// <summary>
    /// A missing file, null JSON, or a read or parse failure leaves the history empty. The lock is
    /// held only while the list is replaced, not while the file is read.
    /// </summary>
    private void CarregarHistorial()
    {
        try
        {
            if (!File.Exists(RutaHistorial))
            {
                return;
            }

            var json = File.ReadAllText(RutaHistorial);
            var registres = JsonSerializer.Deserialize<List<RegistreEsdevenimentDorreVel>>(json, OpcionsJson);

            if (registres == null)
            {
                return;
            }

            lock (bloqueig)
            {
                historial.Clear();
                // Drops null entries and sorts by DataHora, newest first, so the order in the file
                // does not matter. Then keeps at most 200 and normalizes each record in place.
                historial.AddRange(
                    registres
                        .Where(x => x != null)
                        .OrderByDescending(x => x.DataHora)
                        .Take(MaxEsdevenimentsEnMemoria)
                        .Select(NormalitzarRegistre)
                );
            }
        }
        catch
        {
            // Si l'arxiu no es llegeix, DorreVel continua funcionant sense historial.
        }
    }

    private void DesarHistorial()
    {
        try
        {
            var carpeta = Path.GetDirectoryName(RutaHistorial);

            if (!string.IsNullOrWhiteSpace(carpeta))
            {
                Directory.CreateDirectory(carpeta);
            }

            List<RegistreEsdevenimentDorreVel> copia;

            // The copy and the write share the lock, so two saves never share the temp file and an
            // older copy never replaces a newer one.
            lock (bloqueig)
            {
                copia = historial.Select(CopiarRegistre).ToList();

                var json = JsonSerializer.Serialize(copia, OpcionsJson);

                // The JSON is written to a temporary file that then replaces the target. A write
                // that fails part way leaves the previous history file untouched.
                var tempPath = RutaHistorial + ".tmp";

                File.WriteAllText(tempPath, json);
                File.Move(tempPath, RutaHistorial, true);
            }
        }
        catch
        {
            // La història no ha de paralitzar el cronometratge.
        }
    }

    private static RegistreEsdevenimentDorreVel NormalitzarRegistre(RegistreEsdevenimentDorreVel registre)
    {
        // A blank id gets a new one; any other id is trimmed.
        registre.Id = string.IsNullOrWhiteSpace(registre.Id) ? Guid.NewGuid().ToString("N") : registre.Id.Trim();

        registre.AccioCompanionId = registre.AccioCompanionId?.Trim() ?? "";

        // A context missing from the JSON becomes an empty context, so later code never sees a
        // null Context.
        registre.Context ??= new ContextEsdevenimentDorreVel();

        NormalitzarContext(registre.Context);

        return registre;
    }

    /// <summary>
    /// Trims every string field and turns nulls into "". The numeric fields are left as they are.
    /// </summary>
    private static void NormalitzarContext(ContextEsdevenimentDorreVel context)
    {
        context.Disciplina = context.Disciplina?.Trim() ?? "";
        context.Equip = context.Equip?.Trim() ?? "";
        context.NomEquip = context.NomEquip?.Trim() ?? "";
        context.EquipLocal = context.EquipLocal?.Trim() ?? "";
        context.EquipVisitant = context.EquipVisitant?.Trim() ?? "";
        context.Marcador = context.Marcador?.Trim() ?? "";
        context.Resultat = context.Resultat?.Trim() ?? "";
        context.Valor1 = context.Valor1?.Trim() ?? "";
        context.Valor2 = context.Valor2?.Trim() ?? "";
        context.Observacions = context.Observacions?.Trim() ?? "";
    }

    private static RegistreEsdevenimentDorreVel CopiarRegistre(RegistreEsdevenimentDorreVel registre)
    {
        return new RegistreEsdevenimentDorreVel
        {
            Id = registre.Id,
            DataHora = registre.DataHora,
            Esdeveniment = registre.Esdeveniment,
            AccioCompanionId = registre.AccioCompanionId,
            Context = (registre.Context ?? new ContextEsdevenimentDorreVel()).Copiar(),
        };
    }

    /// <summary>
    /// Public and static, so callers can check a mapping without an instance. Any kind not listed
    /// returns "", which Notificar, NotificarAsync and EsActiu treat as "no Companion call".
    /// </summary>
    public static string ObtenirAccioCompanion(EsdevenimentDorreVel esdeveniment)
    {
        return esdeveniment switch
        {
            EsdevenimentDorreVel.IniciPartit => AccionsCompanionDorreVel.IniciPartit,
            EsdevenimentDorreVel.FinalSet => AccionsCompanionDorreVel.FinalSet,
            EsdevenimentDorreVel.FinalPartit => AccionsCompanionDorreVel.FinalPartit,

            EsdevenimentDorreVel.ExportarResumPartit => AccionsCompanionDorreVel.ExportarResumPartit,

            EsdevenimentDorreVel.TempsMortLocal => AccionsCompanionDorreVel.TempsMortLocal,
            EsdevenimentDorreVel.TempsMortVisitant => AccionsCompanionDorreVel.TempsMortVisitant,

            EsdevenimentDorreVel.SetPointLocal => AccionsCompanionDorreVel.SetPointLocal,
            EsdevenimentDorreVel.SetPointVisitant => AccionsCompanionDorreVel.SetPointVisitant,

            EsdevenimentDorreVel.MatchPointLocal => AccionsCompanionDorreVel.MatchPointLocal,
            EsdevenimentDorreVel.MatchPointVisitant => AccionsCompanionDorreVel.MatchPointVisitant,

            EsdevenimentDorreVel.SetGuanyatLocal => AccionsCompanionDorreVel.SetGuanyatLocal,
            EsdevenimentDorreVel.SetGuanyatVisitant => AccionsCompanionDorreVel.SetGuanyatVisitant,

            EsdevenimentDorreVel.PartitGuanyatLocal => AccionsCompanionDorreVel.PartitGuanyatLocal,
            EsdevenimentDorreVel.PartitGuanyatVisitant => AccionsCompanionDorreVel.PartitGuanyatVisitant,

            EsdevenimentDorreVel.CanviSimpleLocal => AccionsCompanionDorreVel.CanviSimpleLocal,
            EsdevenimentDorreVel.CanviDobleLocal => AccionsCompanionDorreVel.CanviDobleLocal,
            EsdevenimentDorreVel.CanviSimpleVisitant => AccionsCompanionDorreVel.CanviSimpleVisitant,
            EsdevenimentDorreVel.CanviDobleVisitant => AccionsCompanionDorreVel.CanviDobleVisitant,

            EsdevenimentDorreVel.ErrorServeiLocal => AccionsCompanionDorreVel.ErrorServeiLocal,
            EsdevenimentDorreVel.ErrorServeiVisitant => AccionsCompanionDorreVel.ErrorServeiVisitant,

            EsdevenimentDorreVel.ReassignacioLliure => AccionsCompanionDorreVel.ReassignacioLliure,

            EsdevenimentDorreVel.CanviCampPlatja => AccionsCompanionDorreVel.CanviCampPlatja,

            EsdevenimentDorreVel.MillorJugada => AccionsCompanionDorreVel.MillorJugada,

            EsdevenimentDorreVel.PuntMurri => AccionsCompanionDorreVel.PuntMurri,

            EsdevenimentDorreVel.MomentClau => AccionsCompanionDorreVel.MomentClau,

            EsdevenimentDorreVel.Darrers10Punts => AccionsCompanionDorreVel.Darrers10Punts,

            _ => "",
        };
    }
}
