/*
 * Plain data models for referees, beach-volleyball categories, teams and players, each with
 * settable properties and non-null string defaults. The computed properties derive display names
 * and roster completeness from other fields each time they are read, so they always match the
 * current values. A beach team refers to its category both by text and by a numeric id, and the
 * two are not kept in step here.
 */
namespace ZenriNex.Models
{
    public class Arbitre
    {
        public int Id { get; set; }
        public string Nom { get; set; } = "";
        public string Cognoms { get; set; } = "";
        public string Tractament { get; set; } = "Sr./Sra.";
        public string Observacions { get; set; } = "";
        public bool Actiu { get; set; } = true;
        /// <summary>
        /// Trim drops the joining space when one part is empty, so Nom "Anna" with empty Cognoms
        /// gives "Anna".
        /// </summary>
        public string NomComplet => $"{Nom} {Cognoms}".Trim();
    }
    public class CategoriaPlatja
    {
        public int Id { get; set; }
        public string Nom { get; set; } = "";
        public FormatPlatja Format { get; set; } = FormatPlatja.DosContraDos;
        public string Genere { get; set; } = "";
        public string FranjaEdat { get; set; } = "";
        public bool Activa { get; set; } = true;
        public string Observacions { get; set; } = "";

        /// <summary>
        /// Joins the non-blank parts in a fixed order: name, gender, age band, then format. For
        /// example, Nom "Sub-16", a blank Genere, FranjaEdat "U16" and 2×2 give "Sub-16 · U16 · 2 ×
        /// 2".
        /// </summary>
        public string NomComplet
        {
            get
            {
                var peces = new List<string>();

                if (!string.IsNullOrWhiteSpace(Nom))
                    peces.Add(Nom.Trim());

                if (!string.IsNullOrWhiteSpace(Genere))
                    peces.Add(Genere.Trim());

                if (!string.IsNullOrWhiteSpace(FranjaEdat))
                    peces.Add(FranjaEdat.Trim());

                // Any format other than QuatreContraQuatre is shown as 2 × 2, so the label always
                // has at least this part even when every text field is blank.
                peces.Add(Format == FormatPlatja.QuatreContraQuatre ? "4 × 4" : "2 × 2");

                return string.Join(" · ", peces);
            }
        }
    }
    public class Equip
    {
        public string CodiEquip { get; set; } = "";
        public string NomEquip { get; set; } = "";
        public string Categoria { get; set; } = "";
        public string Competicio { get; set; } = "";
        public string RutaEscut { get; set; } = "";
        public List<JugadorEquip> Jugadors { get; set; } = new();
        public List<StaffEquip> StaffTecnic { get; set; } = new();
    }
    public class EquipPlatja
    {
        public int Id { get; set; }
        public string CodiEquip { get; set; } = "";
        public string NomEquip { get; set; } = "";
        public FormatPlatja Format { get; set; } = FormatPlatja.DosContraDos;
        public string Categoria { get; set; } = "";
        /// <summary>
        /// Defaults to 0, separate from the Categoria text above.
        /// </summary>
        public int CategoriaId { get; set; } = 0;
        public string Club { get; set; } = "";
        public string Pais { get; set; } = "";
        public string RutaEscut { get; set; } = "";
        public string RutaFotoEquip { get; set; } = "";
        public bool Actiu { get; set; } = true;
        public string Observacions { get; set; } = "";
        public List<JugadorPlatja> Jugadors { get; set; } = new();
        public List<StaffPlatja> Staff { get; set; } = new();
        /// <summary>
        /// Four players are required for QuatreContraQuatre and two for every other format.
        /// </summary>
        public int NombreJugadorsReglamentaris
            => Format == FormatPlatja.QuatreContraQuatre ? 4 : 2;
        /// <summary>
        /// Counts only active players, and more than the required number still counts as complete:
        /// 3 active in 2×2 passes, 1 active plus 2 inactive does not.
        /// </summary>
        public bool PlantillaCompleta
            => Jugadors.Count(j => j.Actiu) >= NombreJugadorsReglamentaris;
    }
    public class JugadorEquip
    {
        public int Numero { get; set; }
        public bool EsCapita { get; set; }
        public string Nom { get; set; } = "";
        public string Cognoms { get; set; } = "";
        public string Dorsal { get; set; } = "";
        public string Posicio { get; set; } = "";
        public bool Actiu { get; set; } = true;
    }

    public class JugadorPlatja
    {
        public int Id { get; set; }

        public string Nom { get; set; } = "";

        public string Cognoms { get; set; } = "";

        /// <summary>
        /// Same trimming rule as Arbitre.NomComplet.
        /// </summary>
        public string NomComplet => $"{Nom} {Cognoms}".Trim();

        public string Dorsal { get; set; } = "";

        public bool Actiu { get; set; } = true;

        public string RutaFoto { get; set; } = "";

        public string Observacions { get; set; } = "";

        public bool EsCapita { get; set; }
    }

    public class JugadorPresentacio
    {
        /// <summary>
        /// Numero is text here, unlike the int Numero of JugadorEquip.
        /// </summary>
        public string Numero { get; set; } = "";
        public string Nom { get; set; } = "";
        public bool EsCapita { get; set; }
    }
}
