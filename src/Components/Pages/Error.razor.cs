/*
 * Error page code-behind that finds a request identifier for display.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;

namespace ZenriNex.Components.Pages;

public partial class Error : ComponentBase
{
    [CascadingParameter]
    private HttpContext? HttpContext { get; set; }

    private string? RequestId { get; set; }

    private bool ShowRequestId => !string.IsNullOrEmpty(RequestId);

    /// <summary>
    /// The current Activity ID wins, and the HttpContext trace identifier is the fallback; both may
    /// be null.
    /// </summary>
    protected override void OnInitialized() =>
        RequestId = System.Diagnostics.Activity.Current?.Id ?? HttpContext?.TraceIdentifier;
}
