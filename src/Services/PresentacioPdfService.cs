/*
 * Builds a match presentation PDF from a Partit and saves it under the exports folder. GenerarPdf
 * writes the protocol paragraphs and then both lineups through one Pagina. Pagina wraps the text,
 * tracks the vertical position and opens A4 pages only when something is drawn. A static
 * constructor installs a process-wide font resolver that maps every family to the DejaVu Sans
 * files on disk, so PdfSharp can measure and embed the text.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using ZenriNex.Models;

namespace ZenriNex.Services;

/// <summary>
/// Writes the match presentation as a PDF with what the preparation page previews: the protocol
/// text and the two lineups. One file per match, in the exports folder's Presentacions, so a new
/// one replaces the last.
/// </summary>
public sealed class PresentacioPdfService(ConfiguracioCentralService configuracioCentral)
{
    private const double Marge = 50;
    /// <summary>
    /// Gives 495 points of line width: the A4 page is 595 points wide, less a 50-point margin on
    /// each side.
    /// </summary>
    private const double AmpladaText = 595 - 2 * Marge;

    /// <summary>
    /// This runs once, before the first instance is used, and sets PdfSharp's global resolver for
    /// the whole process.
    /// </summary>
    static PresentacioPdfService() => GlobalFontSettings.FontResolver = new FontsDejaVu();

    public string CarpetaPresentacions => Path.Combine(configuracioCentral.Actual.CarpetaExports, "Presentacions");

    /// <summary>
    /// Returns the path of the PDF written.
    /// </summary>
    public string GenerarPdf(Partit partit)
    {
        Directory.CreateDirectory(CarpetaPresentacions);
        // The Id is padded to three digits, so match 7 gives presentacio_partit_007.pdf. A second
        // export of the same match overwrites that file.
        var ruta = Path.Combine(CarpetaPresentacions, $"presentacio_partit_{partit.Id:000}.pdf");

        using var document = new PdfDocument();
        document.Info.Title = $"Presentació {partit.EquipLocal} - {partit.EquipVisitant}";
        // Disposing the Pagina ends drawing on the last page before Save runs.
        using (var pagina = new Pagina(document))
        {
            pagina.Escriure("Presentació del partit", 18, true);
            pagina.Escriure($"{partit.EquipLocal} - {partit.EquipVisitant} · ID {partit.Id:000}", 11, false, 14);

            // The protocol, with the same text and defaults as the page's "Vista del protocol".
            pagina.Escriure("3 MINUTS ABANS", 11, true);
            // Text replaces a blank venue or round with the placeholder dots or underscores.
            pagina.Escriure($"Benvinguts al pavelló de {Text(partit.Pavello, "...........................")}. Esperem que gaudiu del partit de la {Text(partit.Jornada, "___")} jornada que està a punt de començar entre {partit.EquipLocal} i {partit.EquipVisitant}.");
            pagina.Escriure(PresentacioEquip(partit.EquipVisitant, partit.CapitaVisitantDorsal, partit.CapitaVisitantNom, partit.EntrenadorVisitantNom));
            pagina.Escriure(PresentacioEquip(partit.EquipLocal, partit.CapitaLocalDorsal, partit.CapitaLocalNom, partit.EntrenadorLocalNom));
            pagina.Escriure("QUAN LA PERSONA RESPONSABLE DE L'ARBITRATGE VA AL CENTRE", 11, true);
            // The extra 18 points after this paragraph separate the protocol from the lineups.
            pagina.Escriure($"L'equip arbitral del partit està format per: arbitratge principal, {Persona(partit.ArbitrePrincipalTractament, partit.ArbitrePrincipalNom)}; segon arbitratge, {Persona(partit.ArbitreSecundariTractament, partit.ArbitreSecundariNom)}; i anotació, {Persona(partit.AnotadorTractament, partit.AnotadorNom)}.", 11, false, 18);

            // The visiting team first, as on the page.
            pagina.Escriure("Sextets", 14, true);
            EscriureAlineacio(pagina, partit.EquipVisitant, partit.SextetPresentacioVisitant, partit.LliuresPresentacioVisitant);
            EscriureAlineacio(pagina, partit.EquipLocal, partit.SextetPresentacioLocal, partit.LliuresPresentacioLocal);
        }

        document.Save(ruta);
        return ruta;
    }

    private static void EscriureAlineacio(Pagina pagina, string nomEquip, IEnumerable<JugadorPresentacio> sextet, IEnumerable<JugadorPresentacio> lliures)
    {
        pagina.Escriure("- Per Part del: " + nomEquip, 12, true);
        pagina.Escriure("SEXTET INICIAL", 9, true);
        // Ordenar sorts the players by the digits in their number, so "7" comes before "12".
        foreach (var jugador in Ordenar(sextet))
            pagina.Fila(jugador);
        pagina.Escriure("LLIURES", 9, true);
        var lliuresOrdenats = Ordenar(lliures);
        // If no libero is declared, a note is written in place of an empty list.
        if (lliuresOrdenats.Count == 0)
            pagina.Escriure("Sense lliure declarat", 11, false, 2);
        foreach (var jugador in lliuresOrdenats)
            pagina.Fila(jugador);
        // An empty line at size 6 adds 6 × 1.35 = 8.1 points plus the default 8 points after it,
        // which spaces one team from the next.
        pagina.Escriure("", 6);
    }

    private static string PresentacioEquip(string nomEquip, string? dorsal, string? capita, string? entrenador) =>
        $"- Per Part del: {nomEquip}. Amb el número {Text(dorsal, "-")}, {Text(capita, "PENDENT")}, que exerceix la capitania de l'equip. L'equip està dirigit per {Text(entrenador, "PENDENT")}.";

    // The same rules as PresentacioPartit's, whose helpers are private to the page.
    private static IReadOnlyList<JugadorPresentacio> Ordenar(IEnumerable<JugadorPresentacio> jugadors) =>
        jugadors.OrderBy(j => OrdreNumero(j.Numero)).ThenBy(j => j.Numero).ThenBy(j => j.Nom).ToList();

    /// <summary>
    /// Only the digits are kept, so "10A" sorts as 10. An empty, null or digit-free number, or one
    /// too long for an int, gets int.MaxValue and sorts last. Ties are then broken by the raw
    /// number text and then by name.
    /// </summary>
    private static int OrdreNumero(string numero) =>
        int.TryParse(new string((numero ?? "").Where(char.IsDigit).ToArray()), out var valor) ? valor : int.MaxValue;

    /// <summary>
    /// Blank or whitespace input gives the default. Any other value is trimmed.
    /// </summary>
    private static string Text(string? valor, string defecte) => string.IsNullOrWhiteSpace(valor) ? defecte : valor.Trim();

    /// <summary>
    /// A title of "Sense tractament", in any letter case, is dropped. A blank title leaves a
    /// leading space, which the final Trim removes. For example, ("Dr", null) gives "Dr PENDENT".
    /// </summary>
    private static string Persona(string? tractament, string? nom) => ((string.Equals(tractament, "Sense tractament", StringComparison.OrdinalIgnoreCase) ? "" : Text(tractament, "") + " ") + Text(nom, "PENDENT")).Trim();

    /// <summary>
    /// A4 pages written top-down; a line that would pass the bottom margin starts a new page.
    /// </summary>
    private sealed class Pagina(PdfDocument document) : IDisposable
    {
        private XGraphics? grafics;
        /// <summary>
        /// This is the top of the next line, measured in points from the top of the current page.
        /// </summary>
        private double y;

        public void Escriure(string text, double mida = 11, bool negreta = false, double espaiDespres = 8)
        {
            var font = new XFont("DejaVu Sans", mida, negreta ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            var linia = "";
            // Words are added to the line one at a time until the next word would make it wider
            // than AmpladaText. The line is then drawn and that word starts a new line. Each word
            // is kept whole.
            foreach (var paraula in text.Split(' '))
            {
                var prova = linia.Length == 0 ? paraula : linia + " " + paraula;
                // The first word of a line is never measured, so this check cannot draw an empty
                // line.
                if (linia.Length > 0 && Grafics().MeasureString(prova, font).Width > AmpladaText)
                {
                    Linia(linia, font);
                    prova = paraula;
                }
                linia = prova;
            }
            Linia(linia, font);
            y += espaiDespres;
        }

        /// <summary>
        /// A lineup row: the number in its own column, then the name, with (C) for the captain.
        /// </summary>
        public void Fila(JugadorPresentacio jugador)
        {
            var font = new XFont("DejaVu Sans", 11, XFontStyleEx.Regular);
            // The number is drawn without advancing y, so the name below lands on the same row, 40
            // points to the right.
            Linia(Text(jugador.Numero, "-"), font, Marge, false);
            Linia(Text(jugador.Nom, "Jugador pendent") + (jugador.EsCapita ? " (C)" : ""), font, Marge + 40);
            y += 2;
        }

        private void Linia(string text, XFont font, double x = Marge, bool avancar = true)
        {
            // Line height is 1.35 × the font size: 14.85 points at size 11.
            var alcada = font.Size * 1.35;
            // Past the bottom margin (842 − 50 = 792) the current page's graphics are closed. The
            // next Grafics() call then adds a new page and resets y.
            if (y + alcada > 842 - Marge)
                Dispose();
            // Grafics() runs before y is read as an argument, so after a page break the text uses
            // the reset y. The y + size term places the baseline one font size below the top of
            // the line.
            Grafics().DrawString(text, font, XBrushes.Black, x, y + font.Size);
            if (avancar)
                y += alcada;
        }

        public void Dispose()
        {
            // Setting grafics to null makes the next drawing call open a new page.
            grafics?.Dispose();
            grafics = null;
        }

        private XGraphics Grafics()
        {
            if (grafics == null)
            {
                grafics = XGraphics.FromPdfPage(document.AddPage());
                y = Marge;
            }
            return grafics;
        }
    }

    /// <summary>
    /// Every family resolves to the machine's DejaVu Sans (package fonts-dejavu-core).
    /// </summary>
    private sealed class FontsDejaVu : IFontResolver
    {
        /// <summary>
        /// The family name and italic flag are ignored. Only bold chooses between the two faces.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new(bold ? "DejaVuSans-Bold" : "DejaVuSans");

        /// <summary>
        /// This reads the .ttf named after the face chosen above from the system DejaVu folder.
        /// </summary>
        public byte[] GetFont(string faceName) =>
            File.ReadAllBytes(Path.Combine("/usr/share/fonts/truetype/dejavu", faceName + ".ttf"));
    }
}
