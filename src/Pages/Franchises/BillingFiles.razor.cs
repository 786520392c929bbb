/*
 * Shows a store's billing-period files as a grid with download and delete actions, plus an upload
 * area that appears only while the period is open and the page is editable. Files picked in the
 * Radzen upload are checked in OnChange against a combined 10 MB limit and an extension list
 * before the Upload button shows. Sending them is deferred until UploadFile runs. The upload URL
 * carries store, fiscal year, period, week and user ids. After a successful upload or delete, the
 * cascading StoreDetails parent is asked to reload files through GetFiles, and downloads open the
 * file endpoint in a new browser tab through JavaScript.
 */
#nullable disable
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuanoRia.Royalty.Shared.Constants.Permission;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Client.Services;
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using Constants = QuanoRia.Royalty.Shared.Constants;
using Encoding = System.Text.Encoding;
using Blazored.Toast.Configuration;
using QuanoRia.Royalty.Shared;
using System.Net.Http;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;

namespace QuanoRia.Royalty.Client.Pages.Franchises
{
    /// <summary>
    /// The markup is built by hand in BuildRenderTree, so each sequence number below is a fixed
    /// constant that Blazor uses to match elements between renders.
    /// </summary>
    public class BillingFiles : ComponentBase
    {
        [Inject] private DialogService DialogService { get; set; }
        [Inject] private IFranchisesService _franchisesServices { get; set; }
        [Inject] private IAuthService _authService { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private CustomAuthStateProvider _stateProvider { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        /// <summary>
        /// The parent must be present whenever an upload or delete succeeds, because both paths
        /// then await its GetFiles.
        /// </summary>
        [CascadingParameter] public StoreDetails _Parent { get; set; }
        [Parameter] public int _StoreId { get; set; }
        [Parameter] public int _UserId { get; set; }
        /// <summary>
        /// Its year, period and week are read while building the upload URL, so it has to be set
        /// whenever the upload area renders.
        /// </summary>
        [Parameter] public GetSalesByFiscalPeriodRequest _BillingPeriod { get; set; }
        [Parameter] public bool _ReadOnlyPage { get; set; }
        /// <summary>
        /// These rows feed the grid and are also the baseline for the 10 MB total in
        /// ValidateFileSize.
        /// </summary>
        [Parameter] public List<BillingFileViewModel> _billingFiles { get; set; } = new();
        /// <summary>
        /// Defaults to true, so the upload area and actions column stay hidden unless the parent
        /// passes false.
        /// </summary>
        [Parameter] public bool _periodClosed { get; set; } = true;

        #region Properties
        BillingFileRequest _requestFiles = new();
        /// <summary>
        /// One request object is reused for every delete, and DeleteFile overwrites all five of its
        /// fields from the chosen row before each call.
        /// </summary>
        DeleteBillingFileRequest _requestDeleteFile = new();
        #endregion

        /// <summary>
        /// Captured only when the upload area renders, and UploadFile, OnChange and OnComplete all
        /// depend on it.
        /// </summary>
        private RadzenUpload _uploadField;
        /// <summary>
        /// Drives the Upload button's visibility. OnChange sets it once a valid selection remains,
        /// and a successful upload resets it.
        /// </summary>
        private bool _selectedFile;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 px-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cards");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body p-0");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");

            // The upload area and the actions column both use this same condition.
            if (!_periodClosed && !_ReadOnlyPage)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "col-md-12");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "form-group");
                builder.AddMarkupContent(12, "<label for=\"fuBillingPeriod\">Upload file:</label>");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "col-md-12 px-0");

                builder.OpenComponent<RadzenUpload>(15);
                // With Auto off, picking a file does not send it; sending starts only when
                // UploadFile calls Upload.
                builder.AddAttribute(16, "Auto", false);
                builder.AddAttribute(17, "Accept", "image/*,application/pdf");
                builder.AddAttribute(18, "Change", EventCallback.Factory.Create<UploadChangeEventArgs>(this, OnChange));
                builder.AddAttribute(19, "Complete", EventCallback.Factory.Create<UploadCompleteEventArgs>(this, OnComplete));
                // An HTTP error status ends the upload here instead of in OnComplete.
                builder.AddAttribute(24, "Error", EventCallback.Factory.Create<UploadErrorEventArgs>(this, args => _toastService.ShowWarning(Constants.Messages.ErrorMessages.GenericError)));
                // Path segments go in the order store/year/period/week/user. For example, store
                // 12, period 3, week 2 and user 7 give .../12/{year}/3/2/7.
                builder.AddAttribute(20, "Url", $"{FranchisesEndPoints.UploadBillingFile}/{_StoreId}/{_BillingPeriod.year}/{_BillingPeriod.period}/{_BillingPeriod.week}/{_UserId}");
                builder.AddAttribute(21, "class", "w-100");
                builder.AddAttribute(22, "id", "fuBillingPeriod");
                builder.AddComponentReferenceCapture(23, value => _uploadField = (RadzenUpload)value);
                builder.CloseComponent();

                builder.OpenComponent<RadzenButton>(25);
                builder.AddAttribute(26, "Text", "Upload");
                builder.AddAttribute(27, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, UploadFile));
                builder.AddAttribute(28, "class", "ml-3");
                // The button stays hidden until OnChange finds a valid selection.
                builder.AddAttribute(29, "Visible", _selectedFile);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "col-12");
            builder.OpenComponent<RadzenDataGrid<BillingFileViewModel>>(32);
            builder.AddAttribute(33, "Data", _billingFiles);
            builder.AddAttribute(34, "class", "");
            builder.AddAttribute(35, "GridLines", DataGridGridLines.Both);
            builder.AddAttribute(36, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<BillingFileViewModel>>(37);
                columns.AddAttribute(38, "Property", "FileName");
                columns.AddAttribute(39, "Title", "File Name");
                columns.AddAttribute(40, "Width", "90px");
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<BillingFileViewModel>>(42);
                columns.AddAttribute(43, "Property", "FileSize");
                columns.AddAttribute(44, "Title", "File Size");
                columns.AddAttribute(45, "Width", "30px");
                columns.AddAttribute(46, "Template", (RenderFragment<BillingFileViewModel>)(data => cell =>
                {
                    // Raw byte counts are formatted for display by Utils.BytesToString.
                    cell.AddContent(47, Utils.BytesToString(data.FileSize));
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<BillingFileViewModel>>(49);
                columns.AddAttribute(50, "Property", "BillingPeriodFileId");
                columns.AddAttribute(51, "Title", "Actions");
                columns.AddAttribute(52, "CssClass", "text-center");
                columns.AddAttribute(53, "Width", "75px");
                columns.AddAttribute(54, "Visible", !_periodClosed && !_ReadOnlyPage);
                columns.AddAttribute(55, "Template", (RenderFragment<BillingFileViewModel>)(data => cell =>
                {
                    // Each action has two buttons: an icon-only one shown on the smallest screens
                    // and a labelled one shown from the sm breakpoint up, switched by the
                    // rz-display classes.
                    cell.OpenComponent<RadzenButton>(56);
                    cell.AddAttribute(57, "class", "rz-display-inline-block rz-display-sm-none");
                    cell.AddAttribute(58, "ButtonStyle", ButtonStyle.Info);
                    cell.AddAttribute(59, "Icon", "get_app");
                    cell.AddAttribute(60, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadFile(data.BillingPeriodFileId)));
                    cell.CloseComponent();

                    cell.OpenComponent<RadzenButton>(62);
                    cell.AddAttribute(63, "class", "rz-display-none rz-display-sm-inline-block");
                    cell.AddAttribute(64, "ButtonStyle", ButtonStyle.Info);
                    cell.AddAttribute(65, "Icon", "get_app");
                    cell.AddAttribute(66, "Text", "Download");
                    cell.AddAttribute(67, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadFile(data.BillingPeriodFileId)));
                    cell.CloseComponent();

                    cell.OpenComponent<RadzenButton>(69);
                    cell.AddAttribute(70, "class", "rz-display-inline-block rz-display-sm-none");
                    cell.AddAttribute(71, "ButtonStyle", ButtonStyle.Danger);
                    cell.AddAttribute(72, "Icon", "delete_forever");
                    cell.AddAttribute(73, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteFile(data)));
                    cell.CloseComponent();

                    cell.OpenComponent<RadzenButton>(75);
                    cell.AddAttribute(76, "class", "rz-display-none rz-display-sm-inline-block");
                    cell.AddAttribute(77, "ButtonStyle", ButtonStyle.Danger);
                    cell.AddAttribute(78, "Icon", "delete_forever");
                    cell.AddAttribute(79, "Text", "Delete");
                    cell.AddAttribute(80, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteFile(data)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Does nothing when no file is selected. Any exception from the upload call is shown as a
        /// warning toast instead of propagating.
        /// </summary>
        private async Task UploadFile()
        {
            try
            {
                if (_uploadField.HasValue)
                {
                    await _uploadField.Upload();
                }
            }
            catch (Exception e)
            {
                _toastService.ShowWarning(e.Message);
            }
        }

        /// <summary>
        /// Validation stops at the first bad file and clears the whole selection, not just that
        /// file. The size check runs first, so a file that breaks both rules gets the size message.
        /// </summary>
        private async Task OnChange(UploadChangeEventArgs args)
        {
            foreach (var file in args.Files)
            {
                if (!ValidateFileSize(file))
                {
                    _toastService.ShowWarning(Constants.Messages.ErrorMessages.FileSizesExceed);
                    await _uploadField.ClearFiles();
                    break;
                }
                if (!ValidateFileType(file))
                {
                    _toastService.ShowWarning(Constants.Messages.ErrorMessages.FileTypeNotAllowed);
                    await _uploadField.ClearFiles();
                    break;
                }
            }

            // After ClearFiles, HasValue is false and this is skipped, so a rejected selection
            // never turns the button on.
            if (_uploadField.HasValue)
            {
                _selectedFile = true;
            }
        }

        /// <summary>
        /// Radzen calls this with the server's raw response text once the upload finishes. That
        /// text is parsed as a ServiceResponse with case-insensitive property names.
        /// </summary>
        private async Task OnComplete(UploadCompleteEventArgs args)
        {
            try
            {
                ServiceResponse<BillingFileViewModel> uploadResult = new ServiceResponse<BillingFileViewModel>();
                uploadResult.Data = new BillingFileViewModel();
                uploadResult = JsonSerializer.Deserialize<ServiceResponse<BillingFileViewModel>>(args.RawResponse, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // On success the picker is cleared, the parent reloads the list and the button is
                // hidden again. Otherwise the server's message is shown.
                if (uploadResult.Success)
                {
                    await _uploadField.ClearFiles();

                    await _Parent.GetFiles();
                    _selectedFile = false;
                }
                else
                {
                    _toastService.ShowWarning(uploadResult.Message);
                }
            }
            catch (Exception e)
            {
                _toastService.ShowWarning(e.Message);
            }
        }

        async Task DownloadFile(int billingFileId)
        {
            // A JavaScript template literal opens the download endpoint in a new tab. For example,
            // id 45 opens .../45, and the returned window is assigned to a throwaway variable.
            await _jsRuntime.InvokeVoidAsync("eval", $"let _discard_ = open(`{FranchisesEndPoints.DownloadFile}/{billingFileId}`, `_blank`)");
        }

        /// <summary>
        /// The request is filled from the row's own store and fiscal fields, not from the component
        /// parameters. It is sent only after the user confirms.
        /// </summary>
        async Task DeleteFile(BillingFileViewModel billingFile)
        {
            _requestDeleteFile.billingFile = billingFile.BillingPeriodFileId;
            _requestDeleteFile.store = billingFile.StoreId;
            _requestDeleteFile.year = billingFile.FiscalYear;
            _requestDeleteFile.period = billingFile.FiscalPeriod;
            _requestDeleteFile.week = billingFile.FiscalWeek;            

            // Confirm returns a nullable bool, so comparing with true treats a dialog closed
            // without choosing as No.
            if (await DialogService.Confirm("Are you sure to delete the '" + billingFile.FileName + "' file?", "Billing File", new ConfirmOptions() { OkButtonText = "Yes", CancelButtonText = "No" }) == true)
            {
                var deleteResult = await _franchisesServices.DeleteBillingFile(_requestDeleteFile);
                if (deleteResult.Success)
                {
                    _toastService.ShowSuccess(Constants.Messages.SuccessMessages.FileDeleted);
                    // The parent reloads the list only after a successful delete; a failure shows
                    // the service's message instead.
                    await _Parent.GetFiles();
                }
                else
                {
                    _toastService.ShowWarning(deleteResult.Message);
                }
            }
        }

        /// <summary>
        /// Adds the new file's bytes to the sizes of all files already listed, converts to
        /// megabytes and rejects anything over 10. For example, 6 MB already stored plus a 5 MB
        /// file gives 11, which is rejected. Each file in a selection is measured against the
        /// stored total alone, not together with the other new files.
        /// </summary>
        private bool ValidateFileSize(Radzen.FileInfo _file)
        {
            Boolean isValid = true;
            var total = _billingFiles.Sum(s => s.FileSize) + _file.Size;
            Double MB_Checked = Utils.ConvertBytesToMegabytes(total);
            Console.WriteLine(MB_Checked);
            if (MB_Checked > 10)
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// DirectoryInfo is used only to pull the extension out of the file name. The dot is
        /// stripped and the rest is trimmed and lowercased before it is looked up in
        /// FileTypeAllowed.AllowedTypes, so "Scan.PDF" is matched as "pdf".
        /// </summary>
        private bool ValidateFileType(Radzen.FileInfo _file)
        {
            Boolean isValid = true;
            DirectoryInfo extensionFile = new DirectoryInfo(_file.Name);

            // A count of zero means no allowed entry matched the extension.
            if (FileTypeAllowed.AllowedTypes.Where(w => w.FileExtension == extensionFile.Extension.Replace(".", "").Trim().ToLower()).Count() == 0)
            {
                isValid = false;
                return isValid;
            }
            return isValid;
        }
    }
}
