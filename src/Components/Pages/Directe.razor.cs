using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZenriNex.Components.Pages
{
    [Route("/directe")]                        // ? NOVA RUTA PER A LA VISTA DE DIRECTE
    public partial class Directe : ComponentBase, IDisposable
    {
        // ?? CONTROL DEL MODAL DE CONFIGURACIÓ
        private bool mostrarModalConfiguracio = false;

        /// <summary>
        /// Nullable because the duration timer exists only while it runs; it is a
        /// System.Threading.Timer, so its callback fires on a pool thread, not the render thread.
        /// </summary>
        private System.Threading.Timer? timerDurada;

        private bool mostrarModalPanic = false;
        private int panicPuntsLocal = 0;
        private int panicPuntsVisitant = 0;
        private int panicSetsLocal = 0;
        private int panicSetsVisitant = 0;
        private bool panicPartitAcabat = false;
        /// <summary>
        /// Timeout counters start at 2 rather than 0, unlike the other panic fields.
        /// </summary>
        private int panicTempsMortsLocal = 2;
        private int panicTempsMortsVisitant = 2;
        private int panicCanvisLocal = 0;
        private int panicCanvisVisitant = 0;
        private int panicErrorsServeiLocalSet = 0;
        private int panicErrorsServeiVisitantSet = 0;
        private int panicErrorsServeiLocalTotal = 0;
        private int panicErrorsServeiVisitantTotal = 0;
        private int panicGrogaLocal = 0;
        private int panicVermellaLocal = 0;
        private int panicExpulsioLocal = 0;
        private int panicDesqualificacioLocal = 0;
        private int panicGrogaVisitant = 0;
        private int panicVermellaVisitant = 0;
        private int panicExpulsioVisitant = 0;
        private int panicDesqualificacioVisitant = 0;
        /// <summary>
        /// When set, applying the panic correction also applies a rotation.
        /// </summary>
        private bool panicAplicarRotacio = false;

        // ?? MODAL REASSIGNACIÓ DE GUARISME / ARBITRE
        private bool mostrarModalReassignacio = false;
        private bool reassignacioAutoritzacioArbitral = false;
        private bool reassignacioSamarretaContrastada = false;
        private bool mostrarModalSextet;
        /// <summary>
        /// Each flag enables the double-substitution fields for one team; dobleLocal pairs with
        /// surtLocal1/surtLocal2, dobleVisitant with surtVisitant1/surtVisitant2.
        /// </summary>
        private bool dobleLocal, dobleVisitant;
        private int surtLocal1, surtLocal2;
        private int surtVisitant1, surtVisitant2;

        /// <summary>
        /// Set on disposal so late timer callbacks can tell the component is gone.
        /// </summary>
        private bool componentDisposat = false;
    }
}
