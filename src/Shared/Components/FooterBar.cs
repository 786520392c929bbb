/*
 * Renders a fixed footer as raw markup at sequence 0, with the year taken from the browser's local
 * clock.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace QuanoRia.Royalty.Client.Shared.Components
{
    /// <summary>
    /// Page footer of the signed-in layout.
    /// </summary>
    public class FooterBar : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, $"<footer class=\"main-footer text-center py-2\"><strong>Royalty Management</strong> &copy; {DateTime.Now.Year}</footer>");
        }
    }
}
