/*
 * Keeps a live match page in sync with the shared EstatPlatja state. It copies the initial serve
 * and side at startup, re-renders whenever the state raises OnStateChanged, and sends both
 * settings back through ConfigurarInici on each change.
 */
using System;

namespace ZenriNex.Components.Pages
{
    public partial class DirectePlatja : IDisposable
    {
        /// <summary>
        /// A finished match takes precedence, so it shows FINALITZAT even if PartitIniciat is still
        /// true.
        /// </summary>
        private string TextEstatPartit => EstatPlatja.PartitAcabat
            ? "FINALITZAT"
            : EstatPlatja.PartitIniciat
                ? "EN DIRECTE"
                : "PREPARAT";

        // ===== CONFIGURACIÓ INICIAL =====
        private bool serveiInicialLocal = true;
        private bool localInicialEsquerra = true;

        protected override void OnInitialized()
        {
            serveiInicialLocal = EstatPlatja.ServeiLocal;
            localInicialEsquerra = EstatPlatja.LocalALesquerra;

            // Unsubscribed in Dispose; otherwise the shared state would keep invoking this
            // component after it is gone.
            EstatPlatja.OnStateChanged += GestionarCanviEstat;
        }

        private void GestionarCanviEstat()
        {
            // InvokeAsync runs the re-render on this component's dispatcher, even if the event
            // fires elsewhere.
            InvokeAsync(StateHasChanged);
        }

        private void ConfigurarServei(bool local)
        {
            serveiInicialLocal = local;

            // Both values are sent each time, so the unchanged setting keeps its local copy.
            EstatPlatja.ConfigurarInici(
                serveiInicialLocal,
                localInicialEsquerra
            );
        }

        private void ConfigurarCamp(bool localEsquerra)
        {
            localInicialEsquerra = localEsquerra;

            EstatPlatja.ConfigurarInici(
                serveiInicialLocal,
                localInicialEsquerra
            );
        }

        private void TancarPartit()
        {
            EstatPlatja.TancarPartitCarregat();

            // Torna a la pàgina de la taula de partits
            Navegacio.NavigateTo("/platja/partits");
        }

        public void Dispose()
        {
            EstatPlatja.OnStateChanged -= GestionarCanviEstat;
        }
    }
}
