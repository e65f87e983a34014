using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ZenriNex.Models;
using ZenriNex.Services;

namespace ZenriNex.Components.Pages
{
    public partial class Directe : ComponentBase, IDisposable
    {
    }
}
