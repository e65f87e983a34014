using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    public partial class ImportarEquips : ComponentBase
    {
        [Parameter]
        [SupplyParameterFromQuery(Name = "perfil")]
        public string? Perfil { get; set; }

        [Inject]
        private DispositiuClientService DispositiuClient { get; set; } = default!;

        [Inject]
        private PerfilDorreVelService PerfilService { get; set; } = default!;

        [Inject]
        private DadesDorreVelService DadesService { get; set; } = default!;

        private const long MaxFitxerBytes = 10 * 1024 * 1024;

        /// <summary>
        /// The same check as ImportarEsVoley: MASTER, and on the main PC.
        /// </summary>
        private bool AccesAutoritzat =>
            PerfilService.EsMaster(PerfilService.ObtenirPerfil(Perfil)) &&
            DispositiuClient.EsPcPrincipal;

        private string Missatge { get; set; } = "";

        private string TipusMissatge { get; set; } = "ok";

        private bool Desat { get; set; }

        /// <summary>
        /// The team read from the workbook, shown for review; null until a file is read and again
        /// after it is saved, so one read can't be saved twice.
        /// </summary>
        private Equip? EquipLlegit { get; set; }

        private async Task SeleccionarFitxer(InputFileChangeEventArgs e)
        {
            EquipLlegit = null;
            Desat = false;

            try
            {
                // ClosedXML needs a seekable stream; the browser's isn't.
                using var copia = new MemoryStream();
                await e.File.OpenReadStream(MaxFitxerBytes).CopyToAsync(copia);
                copia.Position = 0;

                EquipLlegit = LlegirEquip(copia);

                Missatge =
                    $"Fitxer llegit: {EquipLlegit.Jugadors.Count} jugador/es i " +
                    $"{EquipLlegit.StaffTecnic.Count} membre/s del staff. Encara no s’ha guardat res.";
                TipusMissatge = "ok";
            }
            catch (Exception ex)
            {
                Missatge = "No s’ha pogut llegir el fitxer: " + ex.Message;
                TipusMissatge = "error";
            }
        }

        private void Guardar()
        {
            if (EquipLlegit == null)
                return;

            EquipLlegit.NomEquip = EquipLlegit.NomEquip?.Trim() ?? "";

            if (string.IsNullOrWhiteSpace(EquipLlegit.NomEquip))
            {
                Missatge = "⚠️ Cal posar un nom d’equip.";
                TipusMissatge = "error";
                return;
            }

            try
            {
                EquipLlegit.CodiEquip = DadesService.GenerarCodiEquip(EquipLlegit.NomEquip);
                DadesService.GuardarEquip(EquipLlegit);

                Missatge =
                    $"✅ Equip creat correctament: {EquipLlegit.NomEquip} ({EquipLlegit.CodiEquip}). " +
                    "Completa’n la categoria, la competició i l’escut a Equips.";
                TipusMissatge = "ok";
                Desat = true;
                EquipLlegit = null;
            }
            catch (Exception ex)
            {
                Missatge = "No s’ha pogut guardar l’equip: " + ex.Message;
                TipusMissatge = "error";
            }
        }

        private void Netejar()
        {
            EquipLlegit = null;
            Missatge = "";
        }

        /// <summary>
        /// Reads a team from an .xlsx: the players from the first worksheet, the staff from an
        /// optional one named Staff, each with a header row whose columns are found by title
        /// (case and accents aside). The team's name starts as the first worksheet's name.
        /// Throws when the first sheet has no Nom column or no player rows.
        /// </summary>
        internal static Equip LlegirEquip(Stream fitxer)
        {
            using var llibre = new XLWorkbook(fitxer);
            var fullJugadors = llibre.Worksheet(1);

            var equip = new Equip { NomEquip = fullJugadors.Name.Trim() };

            foreach (var fila in LlegirFiles(fullJugadors))
            {
                // A missing number takes the next one and a blank shirt number the list number,
                // as the /equips editor does.
                var numero = Numero(fila, "num.", equip.Jugadors.Select(j => j.Numero));
                var dorsal = Text(fila, "dorsal");

                equip.Jugadors.Add(new JugadorEquip
                {
                    Numero = numero,
                    Nom = Text(fila, "nom"),
                    Cognoms = Text(fila, "cognoms"),
                    Dorsal = dorsal == "" ? numero.ToString() : dorsal,
                    Posicio = Text(fila, "posicio"),
                    EsCapita = Normalitzar(Text(fila, "capita/ana")) is "si" or "x" or "1"
                });
            }

            if (equip.Jugadors.Count == 0)
                throw new InvalidOperationException("el primer full no té cap jugador/a.");

            if (llibre.TryGetWorksheet("Staff", out var fullStaff))
            {
                foreach (var fila in LlegirFiles(fullStaff))
                {
                    equip.StaffTecnic.Add(new StaffEquip
                    {
                        Numero = Numero(fila, "num.", equip.StaffTecnic.Select(s => s.Numero)),
                        Nom = Text(fila, "nom"),
                        Cognoms = Text(fila, "cognoms"),
                        Carrec = Text(fila, "carrec"),
                        Observacions = Text(fila, "observacions")
                    });
                }
            }

            return equip;
        }

        /// <summary>
        /// Each row under the header as its cells' text by normalised title; rows without a name
        /// are skipped.
        /// </summary>
        private static IEnumerable<Dictionary<string, string>> LlegirFiles(IXLWorksheet full)
        {
            var capcalera = full.FirstRowUsed();

            var columnes = capcalera?.CellsUsed()
                .ToDictionary(c => c.Address.ColumnNumber, c => Normalitzar(c.GetString()))
                ?? new Dictionary<int, string>();

            if (!columnes.ContainsValue("nom"))
                throw new InvalidOperationException($"el full «{full.Name}» no té cap columna «Nom».");

            return full.RowsUsed()
                .Where(r => r.RowNumber() > capcalera!.RowNumber())
                .Select(r => columnes
                    .GroupBy(c => c.Value)
                    .ToDictionary(g => g.Key, g => r.Cell(g.First().Key).GetFormattedString().Trim()))
                .Where(f => f["nom"] != "");
        }

        private static string Text(Dictionary<string, string> fila, string columna) =>
            fila.TryGetValue(columna, out var valor) ? valor : "";

        private static int Numero(Dictionary<string, string> fila, string columna, IEnumerable<int> usats) =>
            int.TryParse(Text(fila, columna), out var numero) && numero > 0
                ? numero
                : usats.DefaultIfEmpty(0).Max() + 1;

        /// <summary>Lower case, without accents or surrounding spaces.</summary>
        private static string Normalitzar(string text)
        {
            var resultat = new StringBuilder();
            foreach (var c in text.Trim().Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    resultat.Append(char.ToLowerInvariant(c));
            }
            return resultat.ToString();
        }
    }
}
