/*
 * Code-behind for a dialog that collects the reason for denying the store adjustment passed in as
 * a parameter.
 */
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.Constants.Messages;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using QuanoRia.Royalty.Client.Services.Interfaces;

namespace QuanoRia.Royalty.Client.Pages.Franchises.Partials
{
    public partial class DenyAdjustment
    {
        #region Parameters
        [Parameter]
        public StoreAdjustmentViewModel _StoreAdjustmentModel { get; set; } = new StoreAdjustmentViewModel();

        #endregion

        #region local variable
        string _denyComment { get; set; } = string.Empty;
        #endregion
        /// <summary>
        /// This method is to Deny Adjusment
        /// </summary>
        void DenyAdjust()
        {
            // An empty comment keeps the dialog open and shows a warning toast. Otherwise the
            // dialog closes and hands the comment back as its result to the code that opened it.
            if (string.IsNullOrEmpty(_denyComment))
            {
                _toastService.ShowWarning(ErrorMessages.DenyAdjustmentValidationMessage);
            }
            else
            {
                _DialogService.Close(_denyComment);
            }
        }
    }
}
