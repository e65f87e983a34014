using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text.Json;

using ClosedXML.Excel;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using QRCoder;

using ZenriNex.Models;
using ZenriNex.Services;

#pragma warning disable CS0414
#pragma warning disable CS0649
#pragma warning disable CS8618
#pragma warning disable CS8602
#pragma warning disable CS8625
#pragma warning disable CS8632

namespace ZenriNex.Components.Pages
{
    [Route("/configuracio")]
    public partial class Configuracio : ComponentBase
    {
        private enum PestanyaConfiguracio
        {
            Comuna,
            Pista,
            Platja
        }

        private sealed class ConfiguracioDorreVelData
        {
            /// <summary>
            /// Folder defaults come from ConfiguracioCentralService so this page and the central
            /// service start from the same paths.
            /// </summary>
            public string CarpetaDades { get; set; } = ConfiguracioCentralService.CarpetaDadesPerDefecte;
            public string CarpetaObs { get; set; } = ConfiguracioCentralService.CarpetaObsPerDefecte;
            public string CarpetaLogos { get; set; } = ConfiguracioCentralService.CarpetaLogosPerDefecte;
            public string CarpetaExports { get; set; } = ConfiguracioCentralService.CarpetaExportsPerDefecte;
            public string CarpetaTemporades { get; set; } = ConfiguracioCentralService.CarpetaTemporadesPerDefecte;
            /// <summary>
            /// These addresses and ports are only the initial values; a loaded settings file
            /// replaces them.
            /// </summary>
            public string IpPcPrincipal { get; set; } = "192.168.88.10";
            public int PortServidorDorreVel { get; set; } = 5116;
            public string IpCompanion { get; set; } = "192.168.1.36";
            public int PortCompanion { get; set; } = 8000;
            public string UrlFormulariDadesClubs { get; set; } = "";
            public string AssumpteCorreuClubsCatala { get; set; } = "Dades de l'equip per a la retransmissió";
            /// <summary>
            /// The {ENLLAÇ_FORMULARI} token marks where the club form link goes; the four message
            /// templates below use the same token and it must stay spelled identically in all of
            /// them.
            /// </summary>
            public string TextCorreuClubsCatala { get; set; } = "Bon dia,\r\n\r\nDes de Canal Esportiu Demo estem preparant la retransmissió dels vostres partits i necessitem actualitzar les dades de l'equip.\r\n\r\nUs agrairem que completeu aquest formulari:\r\n{ENLLAÇ_FORMULARI}\r\n\r\nHi podeu indicar la plantilla, els dorsals, les posicions, el cos tècnic i l'escut del club.\r\n\r\nMoltes gràcies per la col·laboració.\r\n\r\nJordi\r\nCanal Esportiu Demo";
            public string TextWhatsAppClubsCatala { get; set; } = "Bon dia! Des de Canal Esportiu Demo estem actualitzant les dades dels equips per preparar les retransmissions. Ens podeu completar aquest formulari, si us plau?\r\n\r\n{ENLLAÇ_FORMULARI}\r\n\r\nMoltes gràcies!";
            public string AssumpteCorreuClubsCastella { get; set; } = "Datos del equipo para la retransmisión";
            public string TextCorreuClubsCastella { get; set; } = "Buenos días:\r\n\r\nDesde Canal Esportiu Demo estamos preparando la retransmisión de vuestros partidos y necesitamos actualizar los datos del equipo.\r\n\r\nOs agradeceríamos que completarais este formulario:\r\n{ENLLAÇ_FORMULARI}\r\n\r\nPodéis indicar la plantilla, los dorsales, las posiciones, el cuerpo técnico y el escudo del club.\r\n\r\nMuchas gracias por vuestra colaboración.\r\n\r\nJordi\r\nCanal Esportiu Demo";
            public string TextWhatsAppClubsCastella { get; set; } = "¡Buenos días! Desde Canal Esportiu Demo estamos actualizando los datos de los equipos para preparar las retransmisiones. ¿Podéis completar este formulario, por favor?\r\n\r\n{ENLLAÇ_FORMULARI}\r\n\r\n¡Muchas gracias!";
            public string TemporadaActiva { get; set; } = "2026-2027";
            public DateTime UltimaModificacio { get; set; } = DateTime.Now;
            /// <summary>
            /// Each new instance starts with the layout from CrearMapaAccionsPerDefecte, so a
            /// deserialized settings file that omits this property keeps the default deck layout
            /// instead of an empty list.
            /// </summary>
            public List<CompanionActionMapping> MapaAccionsCompanion { get; set; } = CrearMapaAccionsPerDefecte();
        }

        /// <summary>
        /// Result of archiving one season, covering both the copied folder and the zip built from
        /// it.
        /// </summary>
        private sealed class ResultatArxiuTemporada
        {
            public string RutaCarpeta { get; set; } = "";
            public string RutaZip { get; set; } = "";
            public int TotalFitxers { get; set; }
            public long TotalBytes { get; set; }
            public string HashZip { get; set; } = "";
            /// <summary>
            /// Counted separately from TotalFitxers because the zip may hold entries beyond the
            /// archived files.
            /// </summary>
            public int TotalEntradesZip { get; set; }
        }

        /// <summary>
        /// Describes the contents of a season archive: one entry per file with its size, hash and
        /// modification time, so the archive can be compared file by file against the folders it
        /// came from.
        /// </summary>
        private sealed class ManifestArxiuTemporada
        {
            public int VersioManifest { get; set; }
            public DateTime CreatEl { get; set; }
            public string Temporada { get; set; } = "";
            public string CarpetaDadesOrigen { get; set; } = "";
            public string CarpetaExportsOrigen { get; set; } = "";
            public string CarpetaLogosOrigen { get; set; } = "";
            /// <summary>
            /// TotalFitxers and TotalBytes summarize the Fitxers list; they should match its count
            /// and the sum of MidaBytes.
            /// </summary>
            public int TotalFitxers { get; set; }
            public long TotalBytes { get; set; }
            public List<EntradaManifestArxiu> Fitxers { get; set; } = new List<EntradaManifestArxiu>();
        }

        private sealed class EntradaManifestArxiu
        {
            public string RutaRelativa { get; set; } = "";
            public long MidaBytes { get; set; }
            public string Sha256 { get; set; } = "";
            /// <summary>
            /// Stored in UTC so comparisons do not depend on the machine's time zone.
            /// </summary>
            public DateTime ModificatUtc { get; set; }
        }

        private sealed class TemporadaDetectada
        {
            public string Nom { get; set; } = "";
            public string Ruta { get; set; } = "";
            /// <summary>
            /// EstructuraCompleta, EsActiva and Tancada are independent flags; a season can be both
            /// active and incomplete.
            /// </summary>
            public bool EstructuraCompleta { get; set; }
            public bool EsActiva { get; set; }
            public bool Tancada { get; set; }
        }

        /// <summary>
        /// Places one action on a deck button by page, row and column.
        /// </summary>
        private sealed class CompanionActionMapping
        {
            public string Id { get; set; } = "";
            public string Nom { get; set; } = "";
            /// <summary>
            /// Holds a PestanyaConfiguracio name as text, so it must match one of those enum member
            /// names.
            /// </summary>
            public string Disciplina { get; set; } = "Comuna";
            public int Pagina { get; set; } = 1;
            public int Fila { get; set; }
            public int Columna { get; set; }
            public bool Actiu { get; set; } = true;
        }
    }
}
