/*
 * Renders a Blazor page that lists beach-volleyball categories from DadesPlatjaService and edits
 * one of them at a time through a separate working copy held in categoriaEditant. OnInitialized
 * loads the list and opens either the first entry or a blank one. Clicking a card copies that
 * entry into the editor, and the form's change handlers write straight into the copy. Saving
 * checks the copy, gives a new entry an Id from the service, stores it, reloads the list and
 * reselects the saved entry. Deleting reloads the list and falls back to the first entry or a
 * blank one. Every handler sets a message that the next render shows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    /// <summary>
    /// The page answers at /platja/categories. The nested attribute applied on the next line sets
    /// interactive server rendering, which the click and change handlers below need in order to
    /// reach this instance.
    /// </summary>
    [Route("/platja/categories")]
    [CategoriesPlatja.ModeServidorInteractiu]
    public class CategoriesPlatja : ComponentBase
    {
        // =========================
        //  INJECTORS
        // =========================

        [Inject] private DadesPlatjaService DadesPlatja { get; set; } = default!;

        // =========================
        //  ESTAT LOCAL
        // =========================

        private List<CategoriaPlatja> categories = new();
        /// <summary>
        /// Working copy behind the editor form. Every value assigned to it comes from
        /// CrearCategoriaBuida or CopiarCategoria, so it is never one of the objects in categories,
        /// and form edits leave the loaded entries untouched. An Id of 0 or below marks an entry
        /// that has not been saved yet. The view tests this with Id &gt; 0 and the handlers with Id
        /// &lt;= 0.
        /// </summary>
        private CategoriaPlatja categoriaEditant = CrearCategoriaBuida();

        /// <summary>
        /// Text of the banner above the layout; an empty or whitespace value hides the banner.
        /// After construction, MostrarMissatge is the only method that sets it.
        /// </summary>
        private string missatge = "";
        /// <summary>
        /// Appended to the banner's class list. The styles have rules for "error" and "success"
        /// only, so "info" gets the plain .message-box look.
        /// </summary>
        private string tipusMissatge = "info";

        // =========================
        //  PROPIETATS DE VISTA
        // =========================

        private string NomFormatActual =>
            categoriaEditant.Format == FormatPlatja.QuatreContraQuatre
                ? "4 × 4"
                : "2 × 2";

        /// <summary>
        /// Subtitle of the preview card. It takes the gender and then the age band, each only when
        /// not blank, then the format label, and joins them with " · ". With Genere "Femení",
        /// FranjaEdat " " and format QuatreContraQuatre the result is "Femení · 4 × 4". With both
        /// fields blank it is just "2 × 2" or "4 × 4". Any format other than QuatreContraQuatre
        /// reads as "2 × 2".
        /// </summary>
        private string TextDescriptiuCategoria
        {
            get
            {
                var parts = new List<string>();

                if (!string.IsNullOrWhiteSpace(categoriaEditant.Genere))
                {
                    parts.Add(categoriaEditant.Genere);
                }

                if (!string.IsNullOrWhiteSpace(categoriaEditant.FranjaEdat))
                {
                    parts.Add(categoriaEditant.FranjaEdat);
                }

                // The format label is always added, so the subtitle is never empty.
                parts.Add(NomFormatActual);

                return string.Join(" · ", parts);
            }
        }

        // =========================
        //  CICLE DE VIDA
        // =========================

        protected override void OnInitialized()
        {
            // The list is loaded first because the choice of what to open depends on how many
            // entries it holds.
            CarregarCategories();

            // With at least one entry, the editor opens on a copy of the first one, which also
            // sets an "Editant: ..." message. An empty list opens a blank form with "Nova
            // categoria preparada." instead. Either way the banner is visible from the first
            // render.
            if (categories.Count > 0)
            {
                EditarCategoria(categories[0]);
            }
            else
            {
                CrearCategoriaNova();
            }
        }

        // =========================
        //  VISTA
        // =========================

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Builds the whole page by hand. The integer in each call is a sequence number the
            // renderer uses to match frames between renders. Each number stands for one fixed
            // position in this method, so a new element needs a number not used elsewhere here,
            // and an existing number must stay with its element.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-wrapper");

            // Capçalera
            builder.OpenElement(2, "header");
            builder.AddAttribute(3, "class", "page-header");
            // Fixed markup goes in as raw HTML through AddMarkupContent. Values taken from data go
            // through AddContent, which renders them as text, so a category name containing <
            // shows exactly as typed.
            builder.AddMarkupContent(4,
                "<div><div class=\"app-kicker\">DORREVEL NEXTGEN · VÒLEI PLATJA</div>\n"
                + "            <h1>Categories de platja</h1>\n"
                + "            <p>\n                Defineix les categories que després podràs assignar als equips i als partits\n"
                + "                de platja.\n            </p></div>\n\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "top-actions");
            builder.AddMarkupContent(7, "<a class=\"btn-secondary\" href=\"/platja\">Tornar a Platja</a>\n            ");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "btn-main");
            // Replaces whatever is in the editor, unsaved changes included, with a blank category.
            // No confirmation is asked.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearCategoriaNova));
            builder.AddMarkupContent(12, "\n                + Nova categoria\n            ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The banner is rendered only while missatge holds visible text. A failed validation,
            // for example, gives it the class "message-box error".
            if (!string.IsNullOrWhiteSpace(missatge))
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "message-box " + tipusMissatge);
                builder.AddContent(15, missatge);
                builder.CloseElement();
            }

            // Two-column layout: the card list in an aside and the editor in a section. Below
            // 1000px wide the styles stack them and the list stops being sticky.
            builder.OpenElement(16, "main");
            builder.AddAttribute(17, "class", "layout");

            // Llista de categories
            builder.OpenElement(18, "aside");
            builder.AddAttribute(19, "class", "category-list");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "list-header");
            builder.OpenElement(22, "div");
            builder.AddMarkupContent(23, "<h2>Categories</h2>\n                    ");
            builder.OpenElement(24, "span");
            // Shows the length of the last loaded list, inactive entries included, for example "3
            // registrades".
            builder.AddContent(25, categories.Count);
            builder.AddContent(26, " registrades");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n\n                ");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "btn-icon");
            builder.AddAttribute(31, "title", "Actualitzar");
            // Reloads the list only. The editor copy and the current message stay as they are. If
            // the reloaded list no longer holds the entry being edited, the form keeps it and no
            // card is highlighted.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CarregarCategories));
            builder.AddMarkupContent(33, "\n                    ↻\n                ");
            builder.CloseElement();
            builder.CloseElement();

            // An empty list shows a prompt whose button does the same as the header's "+ Nova
            // categoria".
            if (categories.Count == 0)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "empty-state");
                builder.AddMarkupContent(36, "<div class=\"empty-icon\">🏷️</div>\n                    ");
                builder.AddMarkupContent(37, "<h3>Encara no hi ha categories</h3>\n                    ");
                builder.AddMarkupContent(38, "<p>\n                        Crea la primera categoria de vòlei platja.\n                    </p>\n                    ");
                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "type", "button");
                builder.AddAttribute(41, "class", "btn-main");
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearCategoriaNova));
                builder.AddMarkupContent(43, "\n                        Crear la primera categoria\n                    ");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "cards-list");

                // One clickable card per loaded entry, in the order the service returned them. The
                // same sequence numbers repeat on every pass of the loop and no key is set, so the
                // renderer pairs cards by position between renders.
                foreach (var categoria in categories)
                {
                    // A card is highlighted when its Id matches the editor's Id, but only if that
                    // Id is positive. A blank editor (Id 0) therefore never highlights a card,
                    // even if a loaded entry also has Id 0.
                    var seleccionada =
                        categoriaEditant.Id == categoria.Id && categoria.Id > 0;

                    builder.OpenElement(46, "button");
                    builder.AddAttribute(47, "type", "button");
                    builder.AddAttribute(48, "class", "category-card " + (seleccionada ? "selected" : ""));
                    // The lambda captures this pass's categoria, because a foreach variable is new
                    // on each iteration. Clicking copies that entry into the editor and drops
                    // unsaved changes in the form without warning.
                    builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditarCategoria(categoria)));

                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, "class", "category-card-top");
                    builder.OpenElement(52, "span");
                    builder.AddAttribute(53, "class", "format-badge");
                    // The badge applies the NomFormatActual rule to this entry instead of the
                    // editor copy: only QuatreContraQuatre reads as "4 × 4".
                    builder.AddContent(54, categoria.Format == FormatPlatja.QuatreContraQuatre ? "4 × 4" : "2 × 2");
                    builder.CloseElement();
                    builder.AddMarkupContent(55, "\n\n                                ");
                    builder.OpenElement(56, "span");
                    // The dot is green or grey depending on Activa, through the status-dot.active
                    // and status-dot.inactive rules in the styles.
                    builder.AddAttribute(57, "class", "status-dot " + (categoria.Activa ? "active" : "inactive"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(58, "\n\n                            ");
                    builder.OpenElement(59, "strong");
                    // Card text comes from the loaded entry, not the editor copy. Typed but
                    // unsaved changes do not appear on the card until a save reloads the list.
                    builder.AddContent(60, categoria.Nom);
                    builder.CloseElement();

                    builder.AddMarkupContent(61, "\n\n                            ");
                    builder.OpenElement(62, "span");
                    // Blank gender and age band get placeholder wording on the card, whereas the
                    // preview subtitle leaves them out.
                    builder.AddContent(63, string.IsNullOrWhiteSpace(categoria.Genere) ? "Sense gènere" : categoria.Genere);
                    builder.CloseElement();

                    builder.AddMarkupContent(64, "\n\n                            ");
                    builder.OpenElement(65, "small");
                    builder.AddContent(66, string.IsNullOrWhiteSpace(categoria.FranjaEdat) ? "Sense franja d'edat" : categoria.FranjaEdat);
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(67, "\n\n        ");

            // Editor
            builder.OpenElement(68, "section");
            builder.AddAttribute(69, "class", "editor");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "editor-title");
            builder.OpenElement(72, "div");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "section-kicker");
            // The 000 format pads the Id to at least three digits: Id 7 shows "CATEGORIA 007", Id
            // 42 "CATEGORIA 042", and Id 1234 stays "CATEGORIA 1234". Any Id of 0 or below shows
            // "NOVA CATEGORIA".
            builder.AddContent(75, categoriaEditant.Id > 0 ? $"CATEGORIA {categoriaEditant.Id:000}" : "NOVA CATEGORIA");
            builder.CloseElement();
            builder.AddMarkupContent(76, "\n                    ");
            builder.OpenElement(77, "h2");
            // For a saved entry the heading shows the copy's name. It follows the name field after
            // each change event, before anything is saved.
            builder.AddContent(78, categoriaEditant.Id > 0 ? categoriaEditant.Nom : "Crea una categoria de platja");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(79, "\n\n                ");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "editor-title-actions");

            // Eliminar is rendered only for an entry with a positive Id. EliminarCategoriaActual
            // applies the same test again.
            if (categoriaEditant.Id > 0)
            {
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "type", "button");
                builder.AddAttribute(84, "class", "btn-danger");
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EliminarCategoriaActual));
                builder.AddMarkupContent(86, "\n                            Eliminar\n                        ");
                builder.CloseElement();
            }

            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "type", "button");
            builder.AddAttribute(89, "class", "btn-secondary");
            // Netejar resets the editor to a blank category, the same as "+ Nova categoria".
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearCategoriaNova));
            builder.AddMarkupContent(91, "\n                        Netejar\n                    ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(92, "\n\n            ");

            // 01 · Dades de la categoria
            builder.OpenElement(93, "section");
            builder.AddAttribute(94, "class", "form-section");
            builder.AddMarkupContent(95,
                "<div class=\"section-heading\"><span class=\"section-number\">01</span>\n"
                + "                    <div><h3>Dades de la categoria</h3>\n"
                + "                        <p>Nom, format, gènere i franja d'edat.</p></div></div>\n\n                ");
            // Two-column form grid. Fields with the "wide" class span both columns, and below
            // 720px the grid becomes a single column.
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "form-grid");

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "field wide");
            builder.AddMarkupContent(100, "<label>Nom de la categoria *</label>\n                        ");
            builder.OpenElement(101, "input");
            builder.AddAttribute(102, "type", "text");
            builder.AddAttribute(103, "placeholder", "Ex: Sènior, Sub-19, Open...");
            // Each text field pairs a value attribute with an onchange binder. The browser reports
            // the value when the field is committed or loses focus, not on each keystroke, and the
            // binder writes it into categoriaEditant before the re-render. SetUpdatesAttributeName
            // names the attribute the binder keeps in step, so the renderer accounts for edits
            // made in the browser.
            builder.AddAttribute(104, "value", BindConverter.FormatValue(categoriaEditant.Nom));
            builder.AddAttribute(105, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => categoriaEditant.Nom = valor, categoriaEditant.Nom));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(106, "\n\n                    ");

            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "field");
            builder.AddMarkupContent(109, "<label>Format *</label>\n                        ");
            builder.OpenElement(110, "select");
            // The select shows the format's integer value, and its options carry "2" and "4". The
            // choice goes through CanviarFormat rather than a binder, so it takes effect only when
            // the chosen text parses as an integer that FormatPlatja defines.
            builder.AddAttribute(111, "value", (int)categoriaEditant.Format);
            builder.AddAttribute(112, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, CanviarFormat));
            builder.OpenElement(113, "option");
            builder.AddAttribute(114, "value", "2");
            builder.AddMarkupContent(115, "2 × 2");
            builder.CloseElement();
            builder.AddMarkupContent(116, "\n                            ");
            builder.OpenElement(117, "option");
            builder.AddAttribute(118, "value", "4");
            builder.AddMarkupContent(119, "4 × 4");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(120, "\n\n                    ");

            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "field");
            builder.AddMarkupContent(123, "<label>Gènere</label>\n                        ");
            builder.OpenElement(124, "select");
            builder.AddAttribute(125, "value", BindConverter.FormatValue(categoriaEditant.Genere));
            // Gender is bound as plain text. The first option is given an attribute with no value,
            // so its value is empty, and choosing "Sense especificar" stores an empty string. The
            // preview subtitle skips that empty value, and two categories both left unspecified
            // compare as equal in the duplicate check.
            builder.AddAttribute(126, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => categoriaEditant.Genere = valor, categoriaEditant.Genere));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(127, "option");
            builder.AddAttribute(128, "value");
            builder.AddContent(129, "Sense especificar");
            builder.CloseElement();
            builder.AddMarkupContent(130, "\n                            ");
            builder.OpenElement(131, "option");
            builder.AddAttribute(132, "value", "Masculí");
            builder.AddMarkupContent(133, "Masculí");
            builder.CloseElement();
            builder.AddMarkupContent(134, "\n                            ");
            builder.OpenElement(135, "option");
            builder.AddAttribute(136, "value", "Femení");
            builder.AddMarkupContent(137, "Femení");
            builder.CloseElement();
            builder.AddMarkupContent(138, "\n                            ");
            builder.OpenElement(139, "option");
            builder.AddAttribute(140, "value", "Mixt");
            builder.AddContent(141, "Mixt");
            builder.CloseElement();
            builder.AddMarkupContent(142, "\n                            ");
            builder.OpenElement(143, "option");
            builder.AddAttribute(144, "value", "Obert");
            builder.AddContent(145, "Obert");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(146, "\n\n                    ");

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "field");
            builder.AddMarkupContent(149, "<label>Franja d'edat</label>\n                        ");
            builder.OpenElement(150, "input");
            builder.AddAttribute(151, "type", "text");
            builder.AddAttribute(152, "placeholder", "Ex: Sènior, Sub-21, Sub-19...");
            builder.AddAttribute(153, "value", BindConverter.FormatValue(categoriaEditant.FranjaEdat));
            // The age band is free text with no fixed list, so "Sub-19" and "Sub 19" are stored
            // and compared as different bands.
            builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => categoriaEditant.FranjaEdat = valor, categoriaEditant.FranjaEdat));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(155, "\n\n                    ");

            builder.OpenElement(156, "label");
            builder.AddAttribute(157, "class", "check-field");
            builder.OpenElement(158, "input");
            builder.AddAttribute(159, "type", "checkbox");
            builder.AddAttribute(160, "checked", BindConverter.FormatValue(categoriaEditant.Activa));
            // The checkbox binds through its checked attribute with a bool binder. Unticking it
            // changes only the copy: the save bar's Activa/Inactiva text updates at once, while
            // the card's dot waits for a save.
            builder.AddAttribute(161, "onchange", EventCallback.Factory.CreateBinder(this, (bool valor) => categoriaEditant.Activa = valor, categoriaEditant.Activa));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(162, "\n                        ");
            builder.AddMarkupContent(163,
                "<span><strong>Categoria activa</strong>\n"
                + "                            <small>Disponible per assignar a equips i partits.</small></span>");
            builder.CloseElement();
            builder.AddMarkupContent(164, "\n\n                    ");

            builder.OpenElement(165, "div");
            builder.AddAttribute(166, "class", "field wide");
            builder.AddMarkupContent(167, "<label>Observacions</label>\n                        ");
            builder.OpenElement(168, "textarea");
            builder.AddAttribute(169, "rows", "4");
            builder.AddAttribute(170, "placeholder", "Regles o informació específica...");
            builder.AddAttribute(171, "value", BindConverter.FormatValue(categoriaEditant.Observacions));
            // Observacions is saved with the rest of the entry but is not shown anywhere else on
            // the page.
            builder.AddAttribute(172, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => categoriaEditant.Observacions = valor, categoriaEditant.Observacions));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(173, "\n\n            ");

            // 02 · Vista prèvia
            builder.OpenElement(174, "section");
            builder.AddAttribute(175, "class", "form-section");
            builder.AddMarkupContent(176,
                "<div class=\"section-heading\"><span class=\"section-number\">02</span>\n"
                + "                    <div><h3>Vista prèvia</h3>\n"
                + "                        <p>Identificació final de la categoria.</p></div></div>\n\n                ");
            // The preview reads only the editor copy, so it reflects each committed change before
            // anything is saved.
            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "preview-card");
            builder.AddMarkupContent(179, "<div class=\"preview-icon\">🏷️</div>\n\n                    ");
            builder.OpenElement(180, "div");
            builder.OpenElement(181, "span");
            builder.AddAttribute(182, "class", "format-badge");
            builder.AddContent(183, NomFormatActual);
            builder.CloseElement();
            builder.AddMarkupContent(184, "\n                        ");
            builder.OpenElement(185, "h3");
            // A blank name shows the placeholder "Nom de la categoria" in the preview, but the
            // save is still refused until a name is entered.
            builder.AddContent(186, string.IsNullOrWhiteSpace(categoriaEditant.Nom) ? "Nom de la categoria" : categoriaEditant.Nom);
            builder.CloseElement();
            builder.AddMarkupContent(187, "\n                        ");
            builder.OpenElement(188, "p");
            builder.AddContent(189, TextDescriptiuCategoria);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(190, "\n\n            ");

            // Barra de desat
            builder.OpenElement(191, "div");
            builder.AddAttribute(192, "class", "save-bar");
            builder.OpenElement(193, "div");
            builder.OpenElement(194, "strong");
            // Summarises the copy's format and active state, for example "4 × 4 · Inactiva".
            builder.AddContent(195, NomFormatActual);
            builder.AddMarkupContent(196, " · ");
            builder.AddContent(197, categoriaEditant.Activa ? "Activa" : "Inactiva");
            builder.CloseElement();
            builder.AddMarkupContent(198, "\n                    ");
            builder.OpenElement(199, "span");
            // Uses the same three-digit padding as the editor heading: Id 12 reads "Editant la
            // categoria 012".
            builder.AddContent(200, categoriaEditant.Id > 0 ? $"Editant la categoria {categoriaEditant.Id:000}" : "Nova categoria encara no desada");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(201, "\n\n                ");
            builder.OpenElement(202, "button");
            builder.AddAttribute(203, "type", "button");
            builder.AddAttribute(204, "class", "btn-main save-button");
            builder.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarCategoriaActual));
            builder.AddMarkupContent(206, "\n                    💾 DESAR CATEGORIA\n                ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(207, "\n\n");
            // The page's styles are emitted as raw markup at the end of every render. They include
            // :root and body rules, so while this page is shown they also set the colours and
            // background of the whole document.
            builder.AddMarkupContent(208, EstilsPagina);
        }

        // =========================
        //  CARREGA I SELECCIÓ
        // =========================

        private void CarregarCategories()
        {
            // Replaces the list with whatever the service returns. It leaves the editor copy and
            // the message alone, so each caller decides what to select afterwards. It also serves
            // directly as the ↻ handler.
            categories = DadesPlatja.CarregarCategories();
        }

        private void CrearCategoriaNova()
        {
            // Builds a new blank object each time, so typing in the new form cannot change any
            // loaded entry.
            categoriaEditant = CrearCategoriaBuida();

            MostrarMissatge(
                "Nova categoria preparada.",
                "info");
        }

        private void EditarCategoria(
            CategoriaPlatja categoria)
        {
            // Copying keeps form edits away from the card list, and from the entries the duplicate
            // check compares against, until the user saves.
            categoriaEditant =
                CopiarCategoria(categoria);

            // The message uses the copy's name, which CopiarCategoria turns from null into "". An
            // entry with no name therefore gives "Editant: ".
            MostrarMissatge(
                "Editant: "
                + categoriaEditant.Nom,
                "info");
        }

        private void CanviarFormat(
            ChangeEventArgs e)
        {
            // Reads the chosen option's value as text. A null value makes TryParse fail, and the
            // handler returns without changing anything.
            var valor =
                e.Value?.ToString();

            // There are two checks: the text must be an integer, and that integer must be a
            // defined FormatPlatja member. For "4" the cast goes ahead only if FormatPlatja has a
            // member with value 4. Otherwise, as for "abc", the format stays as it was and no
            // message is shown.
            if (!int.TryParse(
                    valor,
                    out int format))
            {
                return;
            }

            if (!Enum.IsDefined(
                    typeof(FormatPlatja),
                    format))
            {
                return;
            }

            // Only the copy changes; the card badge keeps the stored format until a save.
            categoriaEditant.Format =
                (FormatPlatja)format;
        }

        // =========================
        //  DESAR / ESBORRAR
        // =========================

        private void GuardarCategoriaActual()
        {
            // The steps run in a fixed order: validate, assign an Id if the entry is new, save,
            // reload, reselect. A validation failure stops before anything reaches the service,
            // and the form keeps its input.
            var errorValidacio =
                ValidarCategoriaActual();

            if (!string.IsNullOrWhiteSpace(
                    errorValidacio))
            {
                MostrarMissatge(
                    errorValidacio,
                    "error");

                return;
            }

            try
            {
                // A new entry gets its Id from the service before the save, so GuardarCategoria
                // receives the object with the generated Id already set.
                if (categoriaEditant.Id <= 0)
                {
                    categoriaEditant.Id =
                        DadesPlatja
                            .GenerarNouIdCategoria();
                }

                DadesPlatja.GuardarCategoria(
                    categoriaEditant);

                // The saved Id is kept so the reloaded list can be searched for the same entry.
                var idDesat =
                    categoriaEditant.Id;

                CarregarCategories();

                // Reselecting gives the editor a fresh copy of the entry as the service now
                // returns it, so the card and the form show the same data. If no loaded entry has
                // that Id, the editor keeps the object that was just saved.
                var seleccionada =
                    categories.FirstOrDefault(
                        c => c.Id == idDesat);

                if (seleccionada != null)
                {
                    categoriaEditant =
                        CopiarCategoria(
                            seleccionada);
                }

                // The success message names whatever the editor holds at this point, which is the
                // reselected copy when one was found.
                MostrarMissatge(
                    "✅ Categoria "
                    + categoriaEditant.Nom
                    + " desada correctament.",
                    "success");
            }
            catch (Exception ex)
            {
                // This one message covers any exception from generating the Id, saving or
                // reloading, and shows the exception's text. The editor keeps what the user typed.
                MostrarMissatge(
                    "⚠️ No s'ha pogut desar la categoria: "
                    + ex.Message,
                    "error");
            }
        }

        private void EliminarCategoriaActual()
        {
            // An unsaved entry has nothing to delete; the Eliminar button is not rendered in that
            // case either.
            if (categoriaEditant.Id <= 0)
            {
                return;
            }

            try
            {
                // The name is read before deleting because the steps below replace
                // categoriaEditant, and the final message must still name the entry that was
                // removed.
                var nom =
                    categoriaEditant.Nom;

                DadesPlatja.EsborrarCategoria(
                    categoriaEditant.Id);

                CarregarCategories();

                // After the delete, the editor moves to the first remaining entry or to a blank
                // one. The message that EditarCategoria or CrearCategoriaNova sets here is
                // overwritten by the success message below.
                if (categories.Count > 0)
                {
                    EditarCategoria(
                        categories[0]);
                }
                else
                {
                    CrearCategoriaNova();
                }

                MostrarMissatge(
                    "Categoria "
                    + nom
                    + " eliminada.",
                    "success");
            }
            catch (Exception ex)
            {
                // The same wording covers a failure in EsborrarCategoria and a failure in the
                // reload that follows it.
                MostrarMissatge(
                    "⚠️ No s'ha pogut eliminar la categoria: "
                    + ex.Message,
                    "error");
            }
        }

        // =========================
        //  VALIDACIÓ
        // =========================

        private string ValidarCategoriaActual()
        {
            // Returns the first problem found as a message, or an empty string when the copy may
            // be saved; the caller treats any non-blank result as a failure. The name is checked
            // first, so a name made only of spaces is refused before the duplicate check trims
            // anything.
            if (string.IsNullOrWhiteSpace(
                    categoriaEditant.Nom))
            {
                return "⚠️ Cal indicar el nom de la categoria.";
            }

            // A duplicate is another category (different Id) with the same format, name, gender
            // and age band, each compared after trimming and ignoring case with ordinal rules. For
            // example, "Sènior " and "sènior" match, but "Senior" and "Sènior" do not, because
            // accents are not folded. Activa and Observacions play no part. A new category has Id
            // 0, so it is compared against every loaded entry whose Id is not 0. A null field in
            // the stored file counts as "", as it does in the editor copy.
            bool categoriaDuplicada =
                categories.Any(c =>
                    c.Id != categoriaEditant.Id
                    && c.Format == categoriaEditant.Format
                    && string.Equals(
                        (c.Nom ?? "").Trim(),
                        categoriaEditant.Nom.Trim(),
                        StringComparison.OrdinalIgnoreCase)
                    && string.Equals(
                        (c.Genere ?? "").Trim(),
                        categoriaEditant.Genere.Trim(),
                        StringComparison.OrdinalIgnoreCase)
                    && string.Equals(
                        (c.FranjaEdat ?? "").Trim(),
                        categoriaEditant.FranjaEdat.Trim(),
                        StringComparison.OrdinalIgnoreCase));

            // Nothing else restricts the name: a unique name is saved exactly as typed,
            // surrounding spaces included.
            if (categoriaDuplicada)
            {
                return "⚠️ Ja existeix una categoria igual amb aquest format.";
            }

            return "";
        }

        // =========================
        //  HELPERS
        // =========================

        private void MostrarMissatge(
            string text,
            string tipus)
        {
            // Sets both parts of the banner together. There is no explicit StateHasChanged here
            // because the handlers run through EventCallbacks bound to this component, which
            // re-render it after each event.
            missatge = text;
            tipusMissatge = tipus;
        }

        /// <summary>
        /// Defaults for a new entry. Id 0 marks it as unsaved. The strings are empty rather than
        /// null, so the form and the Trim calls in ValidarCategoriaActual can use them directly.
        /// The format starts at DosContraDos and the entry starts active. The method is static so
        /// the field initializer can call it.
        /// </summary>
        private static CategoriaPlatja CrearCategoriaBuida()
        {
            return new CategoriaPlatja
            {
                Id = 0,
                Nom = "",
                Format = FormatPlatja.DosContraDos,
                Genere = "",
                FranjaEdat = "",
                Activa = true,
                Observacions = ""
            };
        }

        /// <summary>
        /// Builds a new object field by field and turns null strings into "", so the editor copy
        /// never holds null text. Id, Format and Activa are copied unchanged.
        /// </summary>
        private static CategoriaPlatja CopiarCategoria(
            CategoriaPlatja categoria)
        {
            return new CategoriaPlatja
            {
                Id = categoria.Id,
                Nom = categoria.Nom ?? "",
                Format = categoria.Format,
                Genere = categoria.Genere ?? "",
                FranjaEdat = categoria.FranjaEdat ?? "",
                Activa = categoria.Activa,
                Observacions =
                    categoria.Observacions ?? ""
            };
        }

        // =========================
        //  MODE DE RENDERITZAT
        // =========================

        private sealed class ModeServidorInteractiuAttribute : RenderModeAttribute
        {
            /// <summary>
            /// Overriding Mode with RenderMode.InteractiveServer is what gives the page applying
            /// this attribute a live server connection for its events.
            /// </summary>
            public override IComponentRenderMode Mode =>
                RenderMode.InteractiveServer;
        }

        // =========================
        //  ESTILS
        // =========================

        internal const string EstilsPagina =
            """
            <style>
                :root {
                    --panel: rgba(12,25,42,.94);
                    --line: rgba(255,255,255,.12);
                    --text: #f8fafc;
                    --muted: #9fb0c7;
                    --sand: #fbbf24;
                    --orange: #f97316;
                    --sea: #0ea5e9;
                    --success: #34d399;
                    --danger: #fb7185;
                }

                body {
                    margin: 0;
                    background:
                        radial-gradient(circle at 85% 0%,rgba(245,158,11,.18),transparent 33%),
                        radial-gradient(circle at 5% 10%,rgba(14,165,233,.18),transparent 34%),
                        linear-gradient(135deg,#07111f,#030712);
                    color: var(--text);
                    font-family: system-ui,-apple-system,BlinkMacSystemFont,"Segoe UI",sans-serif;
                }

                button,input,select,textarea {
                    font: inherit;
                }

                .page-wrapper {
                    min-height: 100vh;
                    box-sizing: border-box;
                    padding: clamp(22px,4vw,48px);
                }

                .page-header {
                    display: flex;
                    justify-content: space-between;
                    align-items: flex-end;
                    gap: 28px;
                    margin-bottom: 24px;
                }

                .app-kicker,.section-kicker {
                    color: var(--sand);
                    font-size: .78rem;
                    font-weight: 950;
                    letter-spacing: .17em;
                }

                .page-header h1 {
                    margin: 7px 0 8px;
                    font-size: clamp(2.5rem,5vw,4.8rem);
                    line-height: 1;
                }

                .page-header p {
                    max-width: 760px;
                    margin: 0;
                    color: var(--muted);
                    font-size: 1.05rem;
                    line-height: 1.5;
                }

                .top-actions,.editor-title-actions {
                    display: flex;
                    gap: 10px;
                    flex-wrap: wrap;
                }

                .btn-main,.btn-secondary,.btn-danger,.btn-icon {
                    border: 0;
                    border-radius: 15px;
                    padding: 13px 17px;
                    font-weight: 950;
                    text-decoration: none;
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    cursor: pointer;
                }

                .btn-main {
                    background: linear-gradient(135deg,var(--sand),var(--orange) 55%,var(--sea));
                    color: white;
                    box-shadow: 0 15px 38px rgba(249,115,22,.2);
                }

                .btn-secondary {
                    background: rgba(255,255,255,.075);
                    border: 1px solid var(--line);
                    color: #dbeafe;
                }

                .btn-danger {
                    background: rgba(251,113,133,.15);
                    border: 1px solid rgba(251,113,133,.34);
                    color: #fecdd3;
                }

                .btn-icon {
                    width: 42px;
                    height: 42px;
                    padding: 0;
                    background: rgba(255,255,255,.08);
                    color: white;
                    font-size: 1.25rem;
                }

                .message-box {
                    margin-bottom: 20px;
                    padding: 13px 16px;
                    border-radius: 14px;
                    border: 1px solid rgba(14,165,233,.3);
                    background: rgba(14,165,233,.1);
                    color: #d8f3ff;
                    font-weight: 800;
                }

                .message-box.error {
                    border-color: rgba(251,113,133,.42);
                    background: rgba(251,113,133,.12);
                    color: #fecdd3;
                }

                .message-box.success {
                    border-color: rgba(52,211,153,.36);
                    background: rgba(52,211,153,.1);
                    color: #bbf7d0;
                }

                .layout {
                    display: grid;
                    grid-template-columns: 330px minmax(0,1fr);
                    gap: 20px;
                    align-items: start;
                }

                .category-list,.editor {
                    border: 1px solid var(--line);
                    border-radius: 24px;
                    background: var(--panel);
                    box-shadow: 0 24px 70px rgba(0,0,0,.24);
                }

                .category-list {
                    position: sticky;
                    top: 18px;
                    padding: 18px;
                }

                .list-header {
                    display: flex;
                    align-items: center;
                    justify-content: space-between;
                    gap: 12px;
                    margin-bottom: 14px;
                }

                .list-header h2 {
                    margin: 0;
                    font-size: 1.35rem;
                }

                .list-header span {
                    display: block;
                    margin-top: 3px;
                    color: var(--muted);
                    font-size: .82rem;
                }

                .cards-list {
                    display: grid;
                    gap: 10px;
                    max-height: calc(100vh - 210px);
                    overflow: auto;
                    padding-right: 4px;
                }

                .category-card {
                    width: 100%;
                    display: flex;
                    flex-direction: column;
                    align-items: flex-start;
                    gap: 5px;
                    padding: 14px;
                    border: 1px solid var(--line);
                    border-radius: 16px;
                    background: rgba(255,255,255,.035);
                    color: white;
                    text-align: left;
                    cursor: pointer;
                }

                .category-card:hover,.category-card.selected {
                    border-color: rgba(245,158,11,.68);
                    background: linear-gradient(135deg,rgba(245,158,11,.13),rgba(14,165,233,.08));
                }

                .category-card-top {
                    width: 100%;
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                }

                .category-card span,.category-card small {
                    color: var(--muted);
                }

                .format-badge {
                    display: inline-flex;
                    width: fit-content;
                    padding: 5px 8px;
                    border-radius: 999px;
                    background: rgba(245,158,11,.16);
                    border: 1px solid rgba(245,158,11,.35);
                    color: #fde68a !important;
                    font-size: .72rem;
                    font-weight: 950;
                }

                .status-dot {
                    width: 9px;
                    height: 9px;
                    border-radius: 50%;
                }

                .status-dot.active {
                    background: var(--success);
                    box-shadow: 0 0 12px rgba(52,211,153,.7);
                }

                .status-dot.inactive {
                    background: #64748b;
                }

                .empty-state {
                    padding: 28px 12px 16px;
                    text-align: center;
                }

                .empty-icon {
                    font-size: 3.4rem;
                }

                .empty-state h3 {
                    margin: 10px 0 7px;
                }

                .empty-state p {
                    margin: 0 0 18px;
                    color: var(--muted);
                }

                .editor {
                    padding: clamp(20px,3vw,32px);
                }

                .editor-title {
                    display: flex;
                    justify-content: space-between;
                    align-items: flex-start;
                    gap: 18px;
                    margin-bottom: 8px;
                }

                .editor-title h2 {
                    margin: 5px 0 0;
                    font-size: clamp(1.75rem,3vw,2.6rem);
                }

                .form-section {
                    padding: 24px 0;
                    border-top: 1px solid var(--line);
                }

                .section-heading {
                    display: flex;
                    gap: 13px;
                    align-items: center;
                    margin-bottom: 18px;
                }

                .section-number {
                    width: 38px;
                    height: 38px;
                    border-radius: 13px;
                    background: linear-gradient(135deg,rgba(245,158,11,.22),rgba(14,165,233,.18));
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    color: #fde68a;
                    font-size: .78rem;
                    font-weight: 1000;
                }

                .section-heading h3 {
                    margin: 0;
                    font-size: 1.24rem;
                }

                .section-heading p {
                    margin: 3px 0 0;
                    color: var(--muted);
                    font-size: .9rem;
                }

                .form-grid {
                    display: grid;
                    grid-template-columns: repeat(2,minmax(0,1fr));
                    gap: 14px;
                }

                .field {
                    display: flex;
                    flex-direction: column;
                    gap: 7px;
                }

                .field.wide {
                    grid-column: 1 / -1;
                }

                label {
                    color: var(--muted);
                    font-size: .82rem;
                    font-weight: 850;
                }

                input,select,textarea {
                    box-sizing: border-box;
                    width: 100%;
                    padding: 12px 13px;
                    border: 1px solid var(--line);
                    border-radius: 12px;
                    outline: none;
                    background: rgba(0,0,0,.22);
                    color: white;
                }

                input:focus,select:focus,textarea:focus {
                    border-color: rgba(245,158,11,.7);
                }

                textarea {
                    resize: vertical;
                }

                .check-field {
                    min-height: 50px;
                    box-sizing: border-box;
                    display: flex;
                    align-items: center;
                    gap: 10px;
                    padding: 10px 12px;
                    border: 1px solid var(--line);
                    border-radius: 13px;
                    background: rgba(255,255,255,.045);
                    color: white;
                }

                .check-field input {
                    width: auto;
                }

                .check-field span {
                    display: flex;
                    flex-direction: column;
                }

                .check-field strong {
                    color: white;
                }

                .check-field small {
                    color: var(--muted);
                }

                .preview-card {
                    display: grid;
                    grid-template-columns: 100px 1fr;
                    gap: 20px;
                    align-items: center;
                    padding: 20px;
                    border: 1px solid rgba(245,158,11,.28);
                    border-radius: 20px;
                    background: linear-gradient(135deg,rgba(245,158,11,.1),rgba(14,165,233,.08));
                }

                .preview-icon {
                    height: 100px;
                    border-radius: 18px;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    background: rgba(0,0,0,.2);
                    font-size: 3rem;
                }

                .preview-card h3 {
                    margin: 9px 0 5px;
                    font-size: 1.6rem;
                }

                .preview-card p {
                    margin: 0;
                    color: var(--muted);
                }

                .save-bar {
                    position: sticky;
                    bottom: 14px;
                    z-index: 5;
                    display: flex;
                    align-items: center;
                    justify-content: space-between;
                    gap: 18px;
                    margin-top: 8px;
                    padding: 15px 17px;
                    border: 1px solid rgba(245,158,11,.32);
                    border-radius: 18px;
                    background: rgba(7,17,31,.94);
                    backdrop-filter: blur(14px);
                    box-shadow: 0 18px 55px rgba(0,0,0,.35);
                }

                .save-bar > div {
                    display: flex;
                    flex-direction: column;
                    gap: 3px;
                }

                .save-bar span {
                    color: var(--muted);
                    font-size: .86rem;
                }

                .save-button {
                    min-width: 210px;
                }

                @media (max-width: 1000px) {
                    .layout {
                        grid-template-columns: 1fr;
                    }

                    .category-list {
                        position: static;
                    }

                    .cards-list {
                        max-height: none;
                        grid-template-columns: repeat(2,minmax(0,1fr));
                    }
                }

                @media (max-width: 720px) {
                    .page-header,.editor-title,.save-bar {
                        align-items: stretch;
                        flex-direction: column;
                    }

                    .form-grid,.cards-list,.preview-card {
                        grid-template-columns: 1fr;
                    }

                    .field.wide {
                        grid-column: auto;
                    }

                    .save-button {
                        width: 100%;
                    }
                }
            </style>
            """;
    }
}
