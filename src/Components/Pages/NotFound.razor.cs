/*
 * Renders a fixed 404 page at "/not-found" inside the main layout. It sets the browser tab title
 * through the PageTitle component, then writes a prebuilt HTML card and a style block into the
 * output as raw markup. The component has no parameters or state, so every render produces
 * identical output.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenriNex.Components.Layout;

namespace ZenriNex.Components.Pages
{
    [Layout(typeof(MainLayout))]
    [Route("/not-found")]
    public class NotFound : ComponentBase
    {
        /// <summary>
        /// Handed to PageTitle as markup content, so any HTML in this text would be parsed rather
        /// than shown literally.
        /// </summary>
        private const string PageTitleText = "Pàgina no trobada — DorreVel";

        /// <summary>
        /// Written out as raw markup with no encoding; its class names must match the selectors in
        /// StyleMarkup.
        /// </summary>
        private const string CardMarkup =
            "<section class=\"not-found-page\"><div class=\"not-found-card\"><div class=\"not-found-code\">404</div>\n" +
            "        <h1>Pàgina no trobada</h1>\n" +
            "        <p>L’adreça no existeix o ja no està disponible.</p>\n" +
            "        <a href=\"/\">Tornar a l’inici</a></div></section>\n\n";

        /// <summary>
        /// The style block is emitted after the card. The section's min-height subtracts 79px from
        /// the viewport height; for example, on a 900px-tall viewport the section is at least 821px
        /// tall.
        /// </summary>
        private const string StyleMarkup =
            "<style>\n" +
            "    .not-found-page {\n" +
            "        min-height: calc(100vh - 79px);\n" +
            "        display: grid;\n" +
            "        place-items: center;\n" +
            "        padding: 28px;\n" +
            "        background: linear-gradient(135deg,#07111f,#050b16);\n" +
            "        color: #f4f7fb;\n" +
            "    }\n" +
            "\n" +
            "    .not-found-card {\n" +
            "        width: min(560px, 100%);\n" +
            "        padding: 32px;\n" +
            "        text-align: center;\n" +
            "        border: 1px solid rgba(255,255,255,.12);\n" +
            "        border-radius: 24px;\n" +
            "        background: rgba(8,20,37,.94);\n" +
            "    }\n" +
            "\n" +
            "    .not-found-code {\n" +
            "        font-size: clamp(3rem, 10vw, 6rem);\n" +
            "        font-weight: 950;\n" +
            "        line-height: 1;\n" +
            "        background: linear-gradient(135deg,#f9166f,#7c2dff 48%,#1557e8);\n" +
            "        -webkit-background-clip: text;\n" +
            "        background-clip: text;\n" +
            "        color: transparent;\n" +
            "    }\n" +
            "\n" +
            "    .not-found-card h1 {\n" +
            "        margin: 12px 0 8px;\n" +
            "    }\n" +
            "\n" +
            "    .not-found-card p {\n" +
            "        color: #aebed1;\n" +
            "    }\n" +
            "\n" +
            "    .not-found-card a {\n" +
            "        display: inline-flex;\n" +
            "        margin-top: 12px;\n" +
            "        padding: 12px 18px;\n" +
            "        border-radius: 13px;\n" +
            "        color: white;\n" +
            "        text-decoration: none;\n" +
            "        font-weight: 900;\n" +
            "        background: linear-gradient(135deg,#f9166f,#7c2dff 48%,#1557e8);\n" +
            "    }\n" +
            "</style>";

        /// <summary>
        /// The render tree is built by hand. Sequence numbers 0 to 5 are fixed constants that the
        /// renderer's diffing uses to match frames across renders, so edits should keep them unique
        /// and in source order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The ChildContent fragment gets its own builder, so sequence 2 belongs to the title's
            // subtree rather than this one.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddMarkupContent(2, PageTitleText)));
            builder.CloseComponent();
            // A whitespace-only gap between the title component and the card markup.
            builder.AddMarkupContent(3, "\n\n");
            builder.AddMarkupContent(4, CardMarkup);
            builder.AddMarkupContent(5, StyleMarkup);
        }
    }
}
