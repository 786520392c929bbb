/*
 * Code-behind for a Blazor partial that gets a store id and a list of store adjustments from its
 * host, with the parent StoreDetails cascaded down. It offers two UI helpers: opening a billing
 * file download in a new browser tab and showing a Radzen tooltip on an element.
 */
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.Constants.Routes;
using MoreLinq.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;

namespace QuanoRia.Royalty.Client.Pages.Franchises.Partials
{
    public partial class AdjustmentHistory
    {
        #region Cascading Params
        [CascadingParameter]
        public StoreDetails? _Parent { get; set; }

        #endregion
        #region Parameters

        [Parameter]
        public int _StoreId { get; set; } = 0;

        [Parameter]
        public List<StoreAdjustmentViewModel> _storeAdjusts { get; set; } = new List<StoreAdjustmentViewModel>();

        #endregion

        #region Download File
        private async Task DownloadFile(int billingFileId)
        {
            // Runs in the browser and opens the download endpoint with the file id appended (id 42
            // gives the endpoint path followed by /42) in a new tab; the let assignment keeps eval
            // from returning the window object.
            await _jsRuntime.InvokeVoidAsync("eval", $"let _discard_ = open(`{FranchisesEndPoints.DownloadFile}/{billingFileId}`, `_blank`)");
        }
        #endregion

        private void ShowTooltip(ElementReference elementReference, string text, TooltipOptions? options = null)
        {
            tooltipService.Open(elementReference, text, options);
        }
    }
}
