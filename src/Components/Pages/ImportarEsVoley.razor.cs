/*
 * Blazor page that reads a team sheet from a URL through the importer service, lets the user
 * review and edit it, and saves it as a team through the data service. Analitzar fills Resultat,
 * supplies a code when the sheet has none and looks for a matching stored team in EquipExistent.
 * GenerarCodi and Guardar repeat that lookup whenever the code may have changed. Saving needs a
 * complete result and, if a match exists, ConfirmarSubstitucio set to true. Missatge and
 * TipusMissatge carry the outcome of each step, and access requires both a master profile and the
 * principal PC.
 */
using Microsoft.AspNetCore.Components;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    public partial class ImportarEsVoley : ComponentBase
    {
        /// <summary>
        /// Bound from the "perfil" query parameter. PerfilActual resolves it again on every read,
        /// so nothing about the profile is cached in the component.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "perfil")]
        public string? Perfil { get; set; }

        [Inject]
        private DispositiuClientService DispositiuClient { get; set; } = default!;

        [Inject]
        private PerfilDorreVelService PerfilService { get; set; } = default!;

        [Inject]
        private DadesDorreVelService DadesService { get; set; } = default!;

        [Inject]
        private ImportacioEquipEsVoleyService Importador { get; set; } = default!;

        private PerfilDorreVel PerfilActual =>
            PerfilService.ObtenirPerfil(Perfil);

        private bool EsPcPrincipal =>
            DispositiuClient.EsPcPrincipal;

        /// <summary>
        /// Both checks must pass, so a master profile on any other device is refused.
        /// </summary>
        private bool AccesAutoritzat =>
            PerfilService.EsMaster(PerfilActual) && EsPcPrincipal;

        private const string UrlProva =
            "https://esvoley.es/voleibol/competiciones-femeninas/" +
            "superliga-2-femenina/equipos/equip-de-prova";

        /// <summary>
        /// Initialised to UrlProva and read by Analitzar as the page to import.
        /// </summary>
        private string Url { get; set; } = UrlProva;

        private string Missatge { get; set; } = "";

        /// <summary>
        /// This code only ever sets it to "ok" or "error".
        /// </summary>
        private string TipusMissatge { get; set; } = "ok";

        /// <summary>
        /// Set for the whole duration of the import call and cleared in the finally block,
        /// including after an early return or an exception.
        /// </summary>
        private bool Analitzant { get; set; }

        private ResultatImportacioEquipEsVoley? Resultat { get; set; }

        private Equip? EquipExistent { get; set; }

        private bool ConfirmarSubstitucio { get; set; }

        /// <summary>
        /// Example: a correct result with all four fields filled, a matched stored team and no
        /// confirmation gives false. Ticking the confirmation turns it true. With no match, the
        /// confirmation is not needed.
        /// </summary>
        private bool PotGuardar =>
            Resultat?.Correcte == true &&
            !string.IsNullOrWhiteSpace(Resultat.Equip.NomEquip) &&
            !string.IsNullOrWhiteSpace(Resultat.Equip.CodiEquip) &&
            !string.IsNullOrWhiteSpace(Resultat.Equip.Categoria) &&
            !string.IsNullOrWhiteSpace(Resultat.Equip.Competicio) &&
            (
                EquipExistent == null ||
                ConfirmarSubstitucio
            );

        private async Task Analitzar()
        {
            // State from any previous analysis is cleared before the await, so a failed run leaves
            // no stale result, match or confirmation behind.
            Analitzant = true;
            Missatge = "";
            Resultat = null;
            EquipExistent = null;
            ConfirmarSubstitucio = false;

            try
            {
                Resultat =
                    await Importador
                        .LlegirEquipAsync(Url);

                // On failure Resultat stays set with Correcte false, which keeps PotGuardar false.
                // The return still runs the finally block.
                if (!Resultat.Correcte)
                {
                    Missatge = Resultat.Error;
                    TipusMissatge = "error";
                    return;
                }

                // A blank code is generated from the name before the lookup, so the lookup sees
                // the same code that would be saved.
                if (string.IsNullOrWhiteSpace(
                    Resultat.Equip.CodiEquip))
                {
                    Resultat.Equip.CodiEquip =
                        DadesService.GenerarCodiEquip(
                            Resultat.Equip.NomEquip);
                }

                ActualitzarEquipExistent();

                Missatge =
                    "Fitxa llegida: " +
                    $"{Resultat.Equip.Jugadors.Count} jugador/es i " +
                    $"{Resultat.Equip.StaffTecnic.Count} " +
                    "membre/s del staff. Encara no s’ha guardat res.";

                TipusMissatge = "ok";
            }
            catch (Exception ex)
            {
                Missatge =
                    "No s’ha pogut analitzar la fitxa: " +
                    ex.Message;

                TipusMissatge = "error";
            }
            finally
            {
                Analitzant = false;
            }
        }

        /// <summary>
        /// The regenerated code may point to a different stored team, so any earlier confirmation
        /// is dropped before the match is looked up again.
        /// </summary>
        private void GenerarCodi()
        {
            if (Resultat == null)
                return;

            Resultat.Equip.CodiEquip =
                DadesService
                    .GenerarCodiEquip(
                        Resultat.Equip.NomEquip);

            ConfirmarSubstitucio = false;

            ActualitzarEquipExistent();
        }

        /// <summary>
        /// Matching by code and name is left to BuscarEquip. A null result from it means no
        /// existing team.
        /// </summary>
        private void ActualitzarEquipExistent()
        {
            if (Resultat == null)
            {
                EquipExistent = null;
                return;
            }

            EquipExistent =
                DadesService
                    .BuscarEquip(
                        Resultat.Equip.CodiEquip,
                        Resultat.Equip.NomEquip);
        }

        private void Guardar()
        {
            if (Resultat == null)
                return;

            // The code and name can be edited in the form after analysis, and editing them does
            // not refresh the match. Looking it up again here means a newly colliding team sets
            // EquipExistent, and a confirmation given for another team is cleared, so PotGuardar
            // fails until this replacement is confirmed.
            var codiConfirmat = EquipExistent?.CodiEquip;
            ActualitzarEquipExistent();

            if (EquipExistent?.CodiEquip != codiConfirmat)
                ConfirmarSubstitucio = false;

            if (!PotGuardar)
            {
                Missatge =
                    "Revisa les dades obligatòries i confirma " +
                    "la substitució si l’equip ja existeix.";

                TipusMissatge = "error";
                return;
            }

            try
            {
                // The save uses a trimmed copy, so Resultat.Equip keeps the values exactly as
                // edited.
                var equip =
                    CopiarEquip(Resultat.Equip);

                // A confirmed replacement keeps the matched team's code, so the save replaces it
                // instead of adding a second team under a newly generated code.
                if (EquipExistent != null)
                    equip.CodiEquip = EquipExistent.CodiEquip;

                // L’escut encara no es copia automàticament.
                equip.RutaEscut = "";

                DadesService
                    .GuardarEquip(equip);

                // Worked out from the match found before saving, because EquipExistent is
                // overwritten just below.
                var accio =
                    EquipExistent == null
                        ? "creat"
                        : "substituït";

                Missatge =
                    $"✅ Equip {accio} correctament: " +
                    $"{equip.NomEquip} ({equip.CodiEquip}).";

                TipusMissatge = "ok";

                // After a save the stored team now exists, so EquipExistent is filled and the
                // confirmation is cleared. A second Guardar is blocked until the replacement is
                // confirmed again.
                EquipExistent =
                    DadesService
                        .BuscarEquip(
                            equip.CodiEquip,
                            equip.NomEquip);

                ConfirmarSubstitucio = false;
            }
            catch (Exception ex)
            {
                Missatge =
                    "No s’ha pogut guardar l’equip: " +
                    ex.Message;

                TipusMissatge = "error";
            }
        }

        /// <summary>
        /// Url and TipusMissatge are kept, so the same address can be analysed again straight away.
        /// </summary>
        private void Netejar()
        {
            Resultat = null;
            EquipExistent = null;
            ConfirmarSubstitucio = false;
            Missatge = "";
        }

        /// <summary>
        /// Builds a new team with new player and staff objects. Strings are trimmed, null strings
        /// become "", and null lists become empty lists. Numero, Actiu and EsCapita are copied
        /// unchanged.
        /// </summary>
        private static Equip CopiarEquip(
            Equip origen)
        {
            return new Equip
            {
                CodiEquip =
                    origen.CodiEquip?.Trim() ?? "",

                NomEquip =
                    origen.NomEquip?.Trim() ?? "",

                Categoria =
                    origen.Categoria?.Trim() ?? "",

                Competicio =
                    origen.Competicio?.Trim() ?? "",

                RutaEscut = "",

                Jugadors =
                    (origen.Jugadors ??
                        new List<JugadorEquip>())
                    .Select(j => new JugadorEquip
                    {
                        Numero = j.Numero,
                        Nom = j.Nom?.Trim() ?? "",
                        Cognoms =
                            j.Cognoms?.Trim() ?? "",
                        Dorsal =
                            j.Dorsal?.Trim() ?? "",
                        Posicio =
                            j.Posicio?.Trim() ?? "",
                        Actiu = j.Actiu,
                        EsCapita = j.EsCapita
                    })
                    .ToList(),

                StaffTecnic =
                    (origen.StaffTecnic ??
                        new List<StaffEquip>())
                    .Select(s => new StaffEquip
                    {
                        Numero = s.Numero,
                        Nom = s.Nom?.Trim() ?? "",
                        Cognoms =
                            s.Cognoms?.Trim() ?? "",
                        Carrec =
                            s.Carrec?.Trim() ?? "",
                        Observacions =
                            s.Observacions?.Trim() ?? "",
                        Actiu = s.Actiu
                    })
                    .ToList()
            };
        }
    }
}
