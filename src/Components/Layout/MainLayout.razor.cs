/*
 * Wraps each page that uses this layout in an app container with a fixed DEMO badge that always
 * shows, and adds a branded header and a limits banner except on the /directe screen. The route
 * check reads the current URI on every render, so moving between a normal page and the live screen
 * changes the surrounding chrome on the next render without any stored state.
 */
using Microsoft.AspNetCore.Components;

namespace ZenriNex.Components.Layout;

public class MainLayout : LayoutComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// True when the current path is /directe or anything below it, ignoring case. Trailing slashes
    /// are trimmed first, so /Directe/ becomes /Directe and matches, while /directes fails both
    /// tests.
    /// </summary>
    private bool EsPantallaDirecte
    {
        get
        {
            var path = new Uri(Navigation.Uri).AbsolutePath.TrimEnd('/');
            return path.Equals("/directe", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/directe/", StringComparison.OrdinalIgnoreCase);
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dorrevel-app");
        __builder.AddMarkupContent(2, "<div class=\"norvomex-badge\" title=\"Versió limitada a 2 equips i 1 partit\">\n        DEMO\n    </div>");
        // The header and banner are left out on the live screen, so only the badge sits above the
        // page body.
        if (!EsPantallaDirecte)
        {
            __builder.AddMarkupContent(3, "<header class=\"dorrevel-global-header\"><a class=\"dorrevel-global-brand\" href=\"/\"><img src=\"/Imatges/vr-simbol-web.png\" alt=\"Demo Broadcast Studio\">\r\n\r\n                <div class=\"dorrevel-global-brand-text\"><strong>DorreVel</strong>\r\n                    <span>Gestió de partits · DEMO</span></div></a></header>");
            __builder.AddMarkupContent(4, "<div class=\"norvomex-limit-banner\">\n            VERSIÓ DEMO · Màxim global: 2 equips i 1 partit entre Pista i Platja.\n            Pots eliminar-los per tornar a fer proves.\n        </div>");
        }
        __builder.OpenElement(5, "main");
        // The base class is always present. The modifier is added only on the live screen;
        // otherwise a trailing space is left, which browsers ignore.
        __builder.AddAttribute(6, "class", "dorrevel-global-content " + (EsPantallaDirecte ? "dorrevel-global-content--directe" : ""));
        __builder.AddContent(7, Body);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\n\n");
        // The badge and banner styles come after the container, so they apply on every page that
        // uses this layout.
        __builder.AddMarkupContent(9, "<style>\n    .norvomex-badge {\n        position: fixed;\n        top: 10px;\n        right: 12px;\n        z-index: 10000;\n        padding: 7px 13px;\n        border: 2px solid #ffcf33;\n        border-radius: 999px;\n        background: #171717;\n        color: #ffcf33;\n        font-weight: 900;\n        letter-spacing: .12em;\n        box-shadow: 0 4px 16px rgba(0, 0, 0, .35);\n        pointer-events: none;\n    }\n\n    .norvomex-limit-banner {\n        padding: 8px 72px 8px 16px;\n        background: #ffcf33;\n        color: #171717;\n        text-align: center;\n        font-weight: 850;\n        letter-spacing: .01em;\n    }\n</style>");
    }
}
