namespace ZenriNex.Services;

/// <summary>
/// Writes the TXT files that OBS reads, one file per value, in the indoor and beach folders.
/// </summary>
public sealed class ObsService(ConfiguracioCentralService configuracioCentral)
{
    public string CarpetaObsPista => configuracioCentral.CarpetaObsPista;
    public string CarpetaObsPlatja => configuracioCentral.CarpetaObsPlatja;

    public void EscriurePista(IReadOnlyDictionary<string, string> fitxers) => Escriure(CarpetaObsPista, fitxers);

    public void EscriurePlatja(IReadOnlyDictionary<string, string> fitxers) => Escriure(CarpetaObsPlatja, fitxers);

    private static void Escriure(string carpeta, IReadOnlyDictionary<string, string> fitxers)
    {
        try
        {
            Directory.CreateDirectory(carpeta);
            foreach (var (nom, contingut) in fitxers)
                File.WriteAllText(Path.Combine(carpeta, nom), contingut ?? "");
        }
        catch (IOException)
        {
            // A locked or missing OBS folder must not stop the match; the diagnostic page reports it.
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
