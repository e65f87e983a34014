/*
 * Monitors two things on one Blazor page: the event history kept by the events service, and the
 * .txt files in the OBS folder of the selected discipline. On initialization it subscribes to the
 * events service and to both match state services, copies the history, reads the OBS files and
 * starts a loop that rereads the files and re-renders once per second. Every callback and tick
 * goes through InvokeAsync, so the lists and timestamp change on the component's render context.
 * Filters and searches are applied through computed properties each time the page reads them.
 * DisposeAsync undoes the subscriptions and stops the loop before disposing the token source.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    [Route("/monitor-esdeveniments")]
    public partial class MonitorEsdeveniments
    : ComponentBase,
      IAsyncDisposable
    {
        /// <summary>
        /// Cancelled in DisposeAsync to end the refresh loop, and disposed only after the loop task
        /// has been awaited.
        /// </summary>
        private readonly CancellationTokenSource cancelActualitzacio = new();
        /// <summary>
        /// Kept so DisposeAsync can wait for the loop to finish.
        /// </summary>
        private Task? tascaActualitzacio;

        /// <summary>
        /// Uses a 24-hour clock, e.g. "Darrera lectura: 14:05:09".
        /// </summary>
        private string HoraDarreraLectura => $"Darrera lectura: {DarreraLectura:HH:mm:ss}";

        /// <summary>
        /// Only an exact, case-sensitive "Platja" selects the beach folder, so the default "Pista"
        /// and any other value read the court folder.
        /// </summary>
        private string CarpetaObsActual =>
            DisciplinaObs == "Platja"
                ? Obs.CarpetaObsPlatja
                : Obs.CarpetaObsPista;

        private string NomPartitPista =>
            EstatPista.PartitCarregat
                ? $"{EstatPista.NomEquipLocal} vs {EstatPista.NomEquipVisitant}"
                : "Cap partit carregat";

        private string NomPartitPlatja =>
            EstatPlatja.PartitCarregat
                ? $"{EstatPlatja.EquipLocal} vs {EstatPlatja.EquipVisitant}"
                : "Cap partit carregat";

        /// <summary>
        /// The court set number is derived from sets already won. With sets at 2–1 the set in play
        /// is 2+1+1 = 4. A dash is shown when no match is loaded or the match has finished.
        /// </summary>
        private string NumeroSetPista =>
            !EstatPista.PartitCarregat || EstatPista.PartitAcabat
                ? "–"
                : (EstatPista.SetsLocal + EstatPista.SetsVisitant + 1).ToString();

        /// <summary>
        /// Beach takes the set number from the state service's own counter instead of deriving it
        /// from sets won.
        /// </summary>
        private string NumeroSetPlatja =>
            !EstatPlatja.PartitCarregat || EstatPlatja.PartitAcabat
                ? "–"
                : EstatPlatja.NumeroSetActual.ToString();

        /// <summary>
        /// A blank search shows every file. Otherwise the trimmed term is matched
        /// case-insensitively against the file name or the prepared content, which is single-line
        /// and capped at 260 characters, so text beyond that cannot be found.
        /// </summary>
        private IEnumerable<FitxerObsMonitor> FitxersObsFiltrats =>
            FitxersObs.Where(x =>
                string.IsNullOrWhiteSpace(CercaObs)
                || x.Nom.Contains(CercaObs.Trim(), StringComparison.OrdinalIgnoreCase)
                || x.Contingut.Contains(CercaObs.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Recomputed on every access from the current Registres, DisciplinaFiltre and
        /// CercaEsdeveniments.
        /// </summary>
        private IEnumerable<RegistreEsdevenimentDorreVel> RegistresFiltrats =>
            Registres.Where(CoincideixFiltreEsdeveniment);

        /// <summary>
        /// Each subscription here must be matched by an unsubscription in DisposeAsync, or the
        /// services keep calling into this component after it is gone.
        /// </summary>
        protected override void OnInitialized()
        {
            Esdeveniments.OnEsdeveniment += QuanArribaEsdeveniment;
            EstatPista.OnStateChanged += QuanCanviaEstat;
            EstatPlatja.OnStateChanged += QuanCanviaEstat;

            // The spread creates a new list, so the page enumerates its own snapshot rather than
            // the service's collection.
            Registres = [.. Esdeveniments.Historial];

            CarregarFitxersObs();

            // Not awaited: the loop runs for the page's lifetime, and its task is stored so
            // disposal can wait for it.
            tascaActualitzacio = BucleActualitzacioAsync(cancelActualitzacio.Token);
        }

        private async Task BucleActualitzacioAsync(CancellationToken cancellationToken)
        {
            // The using disposes the timer when the loop exits, including on cancellation.
            using var temporitzador = new PeriodicTimer(TimeSpan.FromSeconds(1));

            try
            {
                // Cancelling the token makes WaitForNextTickAsync throw
                // OperationCanceledException, which the catch below swallows so the task ends
                // without a fault.
                while (await temporitzador.WaitForNextTickAsync(cancellationToken))
                {
                    // The folder read runs inside InvokeAsync, so FitxersObs and DarreraLectura
                    // never change while a render is in progress.
                    await InvokeAsync(() =>
                    {
                        CarregarFitxersObs();
                        StateHasChanged();
                    });
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// The argument is ignored: the whole history is copied again so the list matches the
        /// service, rather than appending one entry.
        /// </summary>
        private void QuanArribaEsdeveniment(RegistreEsdevenimentDorreVel registre)
        {
            // Fire-and-forget; the returned task is discarded and not observed.
            _ = InvokeAsync(() =>
            {
                Registres = [.. Esdeveniments.Historial];
                StateHasChanged();
            });
        }

        private void QuanCanviaEstat()
        {
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Switching discipline reloads at once instead of waiting up to a second for the next
        /// tick.
        /// </summary>
        private void MostrarObsPista()
        {
            DisciplinaObs = "Pista";
            CarregarFitxersObs();
        }

        private void MostrarObsPlatja()
        {
            DisciplinaObs = "Platja";
            CarregarFitxersObs();
        }

        private void MostrarTotsElsEsdeveniments() => DisciplinaFiltre = "Totes";

        private void MostrarEsdevenimentsPista() => DisciplinaFiltre = "Pista";

        private void MostrarEsdevenimentsPlatja() => DisciplinaFiltre = "Platja";

        /// <summary>
        /// Refreshes both the history and the OBS files in one step.
        /// </summary>
        private void RefrescarManualment()
        {
            Registres = [.. Esdeveniments.Historial];
            CarregarFitxersObs();
        }

        /// <summary>
        /// Builds a new list and assigns it to FitxersObs only after the whole folder scan
        /// succeeds. A folder-level failure empties the list and sets ErrorObs. A failure on one
        /// file only drops that file.
        /// </summary>
        private void CarregarFitxersObs()
        {
            var carpeta = CarpetaObsActual;
            var lectura = new List<FitxerObsMonitor>();

            try
            {
                // Creates the folder if it is missing, so enumeration does not throw on first use.
                // If the folder already exists, this does nothing.
                Directory.CreateDirectory(carpeta);

                foreach (var ruta in Directory.EnumerateFiles(
                             carpeta,
                             "*.txt",
                             SearchOption.TopDirectoryOnly))
                {
                    // A file that cannot be opened or read is left out of this pass and tried
                    // again on the next tick.
                    try
                    {
                        // Sharing ReadWrite and Delete lets the read proceed while another process
                        // has the file open for writing, or deletes or renames it.
                        using var flux = new FileStream(
                            ruta,
                            FileMode.Open,
                            FileAccess.Read,
                            FileShare.ReadWrite | FileShare.Delete);

                        using var lector = new StreamReader(flux);
                        var contingut = lector.ReadToEnd();

                        // EsBuit is computed from the raw text, so a file containing only
                        // whitespace counts as empty, and Contingut shows "(buit)".
                        lectura.Add(new FitxerObsMonitor
                        {
                            Nom = Path.GetFileName(ruta),
                            Contingut = PrepararContingut(contingut),
                            EsBuit = string.IsNullOrWhiteSpace(contingut),
                            Modificat = File.GetLastWriteTime(ruta)
                        });
                    }
                    catch
                    {
                    }
                }

                // Sorted case-insensitively by name, so the order stays stable between ticks.
                FitxersObs = [.. lectura.OrderBy(x => x.Nom, StringComparer.OrdinalIgnoreCase)];
                ErrorObs = "";
            }
            catch (Exception ex)
            {
                FitxersObs = [];
                ErrorObs = "No s'ha pogut llegir la carpeta d'OBS: " + ex.Message;
            }

            // Stamped on failure as well, so it shows the last attempt, not the last successful
            // read.
            DarreraLectura = DateTime.Now;
        }

        /// <summary>
        /// Turns the file text into one display line, with line breaks shown as an arrow marker and
        /// the length capped at 260 characters.
        /// </summary>
        private static string PrepararContingut(string contingut)
        {
            if (string.IsNullOrWhiteSpace(contingut))
                return "(buit)";

            // CRLF is replaced first; otherwise "\r\n" would produce two markers. Trim also
            // removes the padding spaces of a marker at either end.
            var text = contingut
                .Replace("\r\n", " ↵ ")
                .Replace("\n", " ↵ ")
                .Replace("\r", " ↵ ")
                .Trim();

            // Example: a 300-character text keeps its first 257 characters plus "...", which makes
            // exactly 260.
            return text.Length <= 260
                ? text
                : text[..257] + "...";
        }

        /// <summary>
        /// Applies the discipline filter first, then the free-text search.
        /// </summary>
        private bool CoincideixFiltreEsdeveniment(RegistreEsdevenimentDorreVel registre)
        {
            // "Totes" turns off the discipline filter. Otherwise the comparison ignores case, so
            // "pista" matches "Pista", and records with no discipline are excluded.
            if (DisciplinaFiltre != "Totes"
                && !string.Equals(registre.Context.Disciplina,
                                  DisciplinaFiltre,
                                  StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(CercaEsdeveniments))
                return true;

            var consulta = CercaEsdeveniments.Trim();

            // Joins the event's enum name (not the Catalan label) and the context fields with
            // spaces, with null fields becoming empty. A term that contains a space can therefore
            // match across two adjacent fields.
            return string.Join(
                    " ",
                    registre.Esdeveniment,
                    registre.AccioCompanionId,
                    registre.Context.Disciplina,
                    registre.Context.Equip,
                    registre.Context.NomEquip,
                    registre.Context.EquipLocal,
                    registre.Context.EquipVisitant,
                    registre.Context.Resultat,
                    registre.Context.Valor1,
                    registre.Context.Valor2,
                    registre.Context.Observacions
                )
                .Contains(consulta, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Asks through the browser's confirm dialog. Cancelling returns false and leaves
        /// everything unchanged. After clearing, the list is copied again from the service.
        /// </summary>
        private async Task NetejarHistorialAsync()
        {
            var confirmacio = await JS.InvokeAsync<bool>(
                "confirm",
                "Vols esborrar l'historial tècnic d'esdeveniments? Aquesta acció no afecta el partit ni els TXT d'OBS.");

            if (!confirmacio)
                return;

            Esdeveniments.NetejarHistorial();
            Registres = [.. Esdeveniments.Historial];
        }

        /// <summary>
        /// Precedence matters: a finished match shows FINALITZAT whatever the value of iniciat.
        /// </summary>
        private static string TextEstat(bool carregat, bool iniciat, bool acabat)
        {
            if (!carregat)
                return "SENSE PARTIT";

            if (acabat)
                return "FINALITZAT";

            if (!iniciat)
                return "PREPARAT";

            return "EN JOC";
        }

        /// <summary>
        /// Follows the same precedence as TextEstat; the two must be kept in step so label and
        /// style agree.
        /// </summary>
        private static string ClasseEstat(bool carregat, bool iniciat, bool acabat)
        {
            if (!carregat)
                return "empty";

            if (acabat)
                return "finished";

            if (!iniciat)
                return "ready";

            return "playing";
        }

        /// <summary>
        /// Records without a discipline are labelled CORE.
        /// </summary>
        private static string TextDisciplina(RegistreEsdevenimentDorreVel registre)
        {
            return string.IsNullOrWhiteSpace(registre.Context.Disciplina)
                ? "CORE"
                : registre.Context.Disciplina.ToUpperInvariant();
        }

        /// <summary>
        /// Enum members not listed fall back to their identifier name.
        /// </summary>
        private static string TextEsdeveniment(
            EsdevenimentDorreVel esdeveniment)
        {
            return esdeveniment switch
            {
                EsdevenimentDorreVel.IniciPartit => "Inici de partit",
                EsdevenimentDorreVel.FinalSet => "Final de set",
                EsdevenimentDorreVel.FinalPartit => "Final de partit",
                EsdevenimentDorreVel.ExportarResumPartit => "Exportació del resum",

                EsdevenimentDorreVel.TempsMortLocal => "Temps mort local",
                EsdevenimentDorreVel.TempsMortVisitant => "Temps mort visitant",
                EsdevenimentDorreVel.SetPointLocal => "Set point local",
                EsdevenimentDorreVel.SetPointVisitant => "Set point visitant",
                EsdevenimentDorreVel.MatchPointLocal => "Match point local",
                EsdevenimentDorreVel.MatchPointVisitant => "Match point visitant",
                EsdevenimentDorreVel.SetGuanyatLocal => "Set guanyat local",
                EsdevenimentDorreVel.SetGuanyatVisitant => "Set guanyat visitant",
                EsdevenimentDorreVel.PartitGuanyatLocal => "Partit guanyat local",
                EsdevenimentDorreVel.PartitGuanyatVisitant => "Partit guanyat visitant",

                EsdevenimentDorreVel.CanviSimpleLocal => "Canvi simple local",
                EsdevenimentDorreVel.CanviDobleLocal => "Canvi doble local",
                EsdevenimentDorreVel.CanviSimpleVisitant => "Canvi simple visitant",
                EsdevenimentDorreVel.CanviDobleVisitant => "Canvi doble visitant",
                EsdevenimentDorreVel.ErrorServeiLocal => "Error de servei local",
                EsdevenimentDorreVel.ErrorServeiVisitant => "Error de servei visitant",
                EsdevenimentDorreVel.ReassignacioLliure => "Reassignació de lliure",
                EsdevenimentDorreVel.CanviCampPlatja => "Canvi de camp de platja",

                EsdevenimentDorreVel.MillorJugada => "Millor jugada",
                EsdevenimentDorreVel.PuntMurri => "Punt murri",
                EsdevenimentDorreVel.MomentClau => "Moment clau",
                EsdevenimentDorreVel.Darrers10Punts => "Darrers 10 punts",

                _ => esdeveniment.ToString()
            };
        }

        /// <summary>
        /// Events not listed get an empty class, meaning no extra styling.
        /// </summary>
        private static string ClasseEsdeveniment(
            EsdevenimentDorreVel esdeveniment)
        {
            return esdeveniment switch
            {
                EsdevenimentDorreVel.FinalSet
                    or EsdevenimentDorreVel.FinalPartit
                    or EsdevenimentDorreVel.SetPointLocal
                    or EsdevenimentDorreVel.SetPointVisitant
                    or EsdevenimentDorreVel.MatchPointLocal
                    or EsdevenimentDorreVel.MatchPointVisitant
                    => "important",

                EsdevenimentDorreVel.SetGuanyatLocal
                    or EsdevenimentDorreVel.SetGuanyatVisitant
                    or EsdevenimentDorreVel.PartitGuanyatLocal
                    or EsdevenimentDorreVel.PartitGuanyatVisitant
                    => "score-event",

                EsdevenimentDorreVel.CanviSimpleLocal
                    or EsdevenimentDorreVel.CanviDobleLocal
                    or EsdevenimentDorreVel.CanviSimpleVisitant
                    or EsdevenimentDorreVel.CanviDobleVisitant
                    or EsdevenimentDorreVel.ReassignacioLliure
                    or EsdevenimentDorreVel.CanviCampPlatja
                    => "production",

                _ => ""
            };
        }

        /// <summary>
        /// Checks the same four fields that DetallRegistre joins; keep the two lists aligned.
        /// </summary>
        private static bool TeDetall(RegistreEsdevenimentDorreVel registre)
        {
            return !string.IsNullOrWhiteSpace(registre.Context.Resultat)
                   || !string.IsNullOrWhiteSpace(registre.Context.Valor1)
                   || !string.IsNullOrWhiteSpace(registre.Context.Valor2)
                   || !string.IsNullOrWhiteSpace(registre.Context.Observacions);
        }

        /// <summary>
        /// Blank fields are skipped. For example, Resultat "25-23" and Observacions "revisió" with
        /// both values blank gives "25-23 · revisió".
        /// </summary>
        private static string DetallRegistre(RegistreEsdevenimentDorreVel registre)
        {
            return string.Join(
                " · ",
                new[]
                {
                    registre.Context.Resultat,
                    registre.Context.Valor1,
                    registre.Context.Valor2,
                    registre.Context.Observacions
                }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }

        private static string TextAccioCompanion(
            RegistreEsdevenimentDorreVel registre)
        {
            return string.IsNullOrWhiteSpace(registre.AccioCompanionId)
                ? "Sense acció vinculada"
                : registre.AccioCompanionId;
        }

        /// <summary>
        /// The active state comes from the service's EsActiu for the event type, not from the
        /// action id itself.
        /// </summary>
        private string ClasseCompanion(RegistreEsdevenimentDorreVel registre)
        {
            if (string.IsNullOrWhiteSpace(registre.AccioCompanionId))
                return "none";

            return Esdeveniments.EsActiu(registre.Esdeveniment)
                ? "active"
                : "inactive";
        }

        private string TextEstatCompanion(RegistreEsdevenimentDorreVel registre)
        {
            if (string.IsNullOrWhiteSpace(registre.AccioCompanionId))
                return "NO APLICA";

            return Esdeveniments.EsActiu(registre.Esdeveniment)
                ? "ACCIÓ ACTIVA"
                : "ACCIÓ NO ACTIVA";
        }

        /// <summary>
        /// Unsubscribes first so no new renders are queued. It then cancels and awaits the loop,
        /// and disposes the token source only after that, so the loop never sees a disposed token.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Esdeveniments.OnEsdeveniment -= QuanArribaEsdeveniment;
            EstatPista.OnStateChanged -= QuanCanviaEstat;
            EstatPlatja.OnStateChanged -= QuanCanviaEstat;

            cancelActualitzacio.Cancel();

            if (tascaActualitzacio is not null)
            {
                try
                {
                    // The loop already swallows its own cancellation; this catch covers a
                    // cancellation that still surfaces from the task.
                    await tascaActualitzacio;
                }
                catch (OperationCanceledException)
                {
                }
            }

            cancelActualitzacio.Dispose();
        }

        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        [Inject]
        private PartitPlatjaStateService EstatPlatja { get; set; } = default!;

        [Inject]
        private PartitStateService EstatPista { get; set; } = default!;

        [Inject]
        private ObsService Obs { get; set; } = default!;

        [Inject]
        private EsdevenimentsDorreVelService Esdeveniments { get; set; } = default!;

        /// <summary>
        /// Always replaced by a new copy of the service history, never modified in place.
        /// </summary>
        private List<RegistreEsdevenimentDorreVel> Registres { get; set; } = [];

        private List<FitxerObsMonitor> FitxersObs { get; set; } = [];

        /// <summary>
        /// Set to "Pista" or "Platja" by MostrarObsPista and MostrarObsPlatja.
        /// </summary>
        private string DisciplinaObs { get; set; } = "Pista";

        /// <summary>
        /// Set to "Totes", "Pista" or "Platja" by the three filter methods.
        /// </summary>
        private string DisciplinaFiltre { get; set; } = "Totes";

        private string CercaObs { get; set; } = "";

        private string CercaEsdeveniments { get; set; } = "";

        private string ErrorObs { get; set; } = "";

        /// <summary>
        /// Holds the construction time until the first folder read replaces it.
        /// </summary>
        private DateTime DarreraLectura { get; set; } = DateTime.Now;

        /// <summary>
        /// A read-only snapshot of one OBS text file, taken during one folder read.
        /// </summary>
        private sealed class FitxerObsMonitor
        {
            public string Nom { get; init; } = "";

            public string Contingut { get; init; } = "";

            public bool EsBuit { get; init; }

            public DateTime Modificat { get; init; }
        }
    }
}
