/*
 * Holds a profile's remote-session state and the result of asking to reserve that session. Lliure
 * builds the unoccupied state for a profile, with an empty id and device name and no times.
 */
using ZenriNex.Models;

namespace ZenriNex.Services
{
    public sealed record ResultatReservaSessio(bool Autoritzat,
        string? Missatge,
        EstatSessioRemota Sessio);
    public sealed record EstatSessioRemota(PerfilDorreVel Perfil,
        bool Ocupada,
        string? IdSessio,
        string? NomDispositiu,
        DateTimeOffset? IniciUtc,
        DateTimeOffset? DarreraActivitatUtc)
    {
        public static EstatSessioRemota Lliure(PerfilDorreVel perfil)
        {
            return new EstatSessioRemota(perfil,
                false,
                "",
                "",
                null,
                null);
        }
    }
}
