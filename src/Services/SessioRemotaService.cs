/*
 * Makes sure each remote profile is held by at most one device session. A shared
 * SessioRemotaService keeps the reservations behind a lock. Each SessioRemotaClientService
 * reserves through it under its own generated session id and frees whatever it holds when
 * disposed. Changes are raised as events from the shared service, and each client relays them to
 * its own listeners.
 */
using ZenriNex.Models;

namespace ZenriNex.Services;

/// <summary>
/// One for the process: each remote profile (CONTROL TOTAL, MARCADOR, CANVIS) is held by at most
/// one device session at a time.
/// </summary>
public sealed class SessioRemotaService
{
    /// <summary>
    /// Only these profiles are in the dictionary, so Reservar rejects any other profile.
    /// </summary>
    private static readonly PerfilDorreVel[] PerfilsRemots =
        [PerfilDorreVel.ControlTotal, PerfilDorreVel.Marcador, PerfilDorreVel.Canvis];

    private readonly object bloqueig = new();
    /// <summary>
    /// Every profile starts in the state returned by EstatSessioRemota.Lliure.
    /// </summary>
    private readonly Dictionary<PerfilDorreVel, EstatSessioRemota> sessions =
        PerfilsRemots.ToDictionary(p => p, EstatSessioRemota.Lliure);

    /// <summary>
    /// Raised only after the lock is released, and only when some state actually changed.
    /// </summary>
    public event Action? OnCanvi;

    public static string NomPerfil(PerfilDorreVel perfil) => perfil switch
    {
        PerfilDorreVel.ControlTotal => "CONTROL TOTAL",
        PerfilDorreVel.Marcador => "MARCADOR",
        PerfilDorreVel.Canvis => "CANVIS",
        _ => "MASTER"
    };

    public IReadOnlyList<EstatSessioRemota> ObtenirEstat()
    {
        lock (bloqueig)
            return PerfilsRemots.Select(p => sessions[p]).ToList();
    }

    public ResultatReservaSessio Reservar(PerfilDorreVel perfil, string idSessio, string nomDispositiu)
    {
        ResultatReservaSessio resultat;
        lock (bloqueig)
        {
            if (!sessions.TryGetValue(perfil, out var actual))
                return new ResultatReservaSessio(false, $"El perfil {NomPerfil(perfil)} no es reserva des d'un dispositiu remot.", EstatSessioRemota.Lliure(perfil));

            // The same session may reserve its own profile again. That refreshes the last-seen
            // time and keeps the recorded start time.
            if (actual.Ocupada && actual.IdSessio != idSessio)
                return new ResultatReservaSessio(false, $"El perfil {NomPerfil(perfil)} ja està en ús a {actual.NomDispositiu}.", actual);

            var ara = DateTimeOffset.UtcNow;
            // The earlier IniciUtc is kept when it has a value. Otherwise the start time is now.
            var estat = new EstatSessioRemota(perfil, true, idSessio, nomDispositiu, actual.IniciUtc ?? ara, ara);
            sessions[perfil] = estat;
            resultat = new ResultatReservaSessio(true, null, estat);
        }

        OnCanvi?.Invoke();
        return resultat;
    }

    public void Alliberar(string idSessio)
    {
        bool canviat = false;
        lock (bloqueig)
        {
            // The loop enumerates the fixed array, not the dictionary, so entries can be replaced
            // inside it. Every profile held by this id is freed.
            foreach (var perfil in PerfilsRemots.Where(p => sessions[p].Ocupada && sessions[p].IdSessio == idSessio))
            {
                sessions[perfil] = EstatSessioRemota.Lliure(perfil);
                canviat = true;
            }
        }

        if (canviat)
            OnCanvi?.Invoke();
    }
}

/// <summary>
/// One for each browser circuit: holds this device's reservation and frees it when the circuit
/// ends.
/// </summary>
public sealed class SessioRemotaClientService : IDisposable
{
    private readonly SessioRemotaService sessions;

    public SessioRemotaClientService(SessioRemotaService sessions)
    {
        this.sessions = sessions;
        // This subscription is removed in Dispose.
        sessions.OnCanvi += QuanCanviaServei;
    }

    /// <summary>
    /// Each client instance gets its own id, which the shared service uses to tell sessions apart.
    /// </summary>
    public string IdSessio { get; } = Guid.NewGuid().ToString();
    public bool Inicialitzada { get; private set; }
    public bool Autoritzada { get; private set; }
    public PerfilDorreVel? PerfilReservat { get; private set; }
    public string? Missatge { get; private set; }

    public event Action? OnCanvi;

    public ResultatReservaSessio Reservar(PerfilDorreVel perfil, string nomDispositiu)
    {
        // Switching to another profile frees the previous one first. If the new reservation is
        // then refused, the client holds nothing.
        if (PerfilReservat is { } anterior && anterior != perfil)
            sessions.Alliberar(IdSessio);

        var resultat = sessions.Reservar(perfil, IdSessio, nomDispositiu);
        Inicialitzada = true;
        Autoritzada = resultat.Autoritzat;
        PerfilReservat = resultat.Autoritzat ? perfil : null;
        Missatge = resultat.Missatge;
        OnCanvi?.Invoke();
        return resultat;
    }

    private void QuanCanviaServei() => OnCanvi?.Invoke();

    public void Dispose()
    {
        // Unsubscribing stops the shared service from calling into a client that has already been
        // disposed.
        sessions.OnCanvi -= QuanCanviaServei;
        // This frees every profile still held under this id, and does nothing if there are none.
        sessions.Alliberar(IdSessio);
    }
}
