/*
 * Renders the dialog shown while the interactive connection to the server is lost, plus the module
 * script that drives it. Every state message is already in the markup. Which message is visible
 * depends on the -visible classes working with the script and the styles, not on this component.
 */
using Microsoft.AspNetCore.Components;

namespace ZenriNex.Components.Layout;

public class ReconnectModal : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "script");
        __builder.AddAttribute(1, "type", "module");
        // The source comes from Assets, which turns the relative path into the URL the app serves
        // that file under.
        __builder.AddAttribute(2, "src", Assets["Components/Layout/ReconnectModal.razor.js"]);
        // The same valueless attribute is on every element here, so styles scoped with it match
        // the script tag and every part of the dialog.
        __builder.AddAttribute(3, "b-b25el68ay0");
        __builder.CloseElement();
        __builder.AddMarkupContent(4, "\n\n");
        // The countdown span and both buttons have ids so script can find them. The retry button
        // shows only in the failed state, while resume shows in both the pause and resume-failed
        // states.
        __builder.AddMarkupContent(5, "<dialog id=\"components-reconnect-modal\" data-nosnippet b-b25el68ay0><div class=\"components-reconnect-container\" b-b25el68ay0><div class=\"components-rejoining-animation\" aria-hidden=\"true\" b-b25el68ay0><div b-b25el68ay0></div>\n            <div b-b25el68ay0></div></div>\n        <p class=\"components-reconnect-first-attempt-visible\" b-b25el68ay0>\n            Reconnectant amb DorreVel...\n        </p>\n        <p class=\"components-reconnect-repeated-attempt-visible\" b-b25el68ay0>\n            No s’ha pogut reconnectar. Nou intent d’aquí a <span id=\"components-seconds-to-next-attempt\" b-b25el68ay0></span> segons.\n        </p>\n        <p class=\"components-reconnect-failed-visible\" b-b25el68ay0>\n            No s’ha pogut recuperar la connexió.<br b-b25el68ay0>Torna-ho a provar o recarrega la pàgina.\n        </p>\n        <button id=\"components-reconnect-button\" class=\"components-reconnect-failed-visible\" b-b25el68ay0>\n            Tornar-ho a provar\n        </button>\n        <p class=\"components-pause-visible\" b-b25el68ay0>\n            La sessió ha quedat pausada.\n        </p>\n        <p class=\"components-resume-failed-visible\" b-b25el68ay0>\n            No s’ha pogut reprendre la sessió.<br b-b25el68ay0>Torna-ho a provar o recarrega la pàgina.\n        </p>\n        <button id=\"components-resume-button\" class=\"components-pause-visible components-resume-failed-visible\" b-b25el68ay0>\n            Reprendre\n        </button></div></dialog>");
    }
}
