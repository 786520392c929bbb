/*
 * Collects a sales adjustment for one store and fiscal week inside a Radzen dialog. The current
 * total net sales is shown read-only. The user enters either an adjustment amount or the final
 * total, and CalculateAdjustment fills in the other. OnInitializedAsync prepares the model passed
 * in, filling a new record from the parameters and resetting an approved one. On submit,
 * HandleRegistration saves the model through the franchises service, then UploadFile starts the
 * upload of any support document that passed the checks in OnChange. The dialog closes with the
 * saved data, either straight after saving or, when an upload starts, from OnComplete or the
 * upload's Error handler; Cancel closes it with null.
 */
#region snippet_Usings
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Blazored.Toast.Services;
using QuanoRia.Royalty.Shared;
using System.Text.Json;
using System.Net.Http;
using Blazored.LocalStorage;
using QuanoRia.Royalty.Client.Services;
using Messages = QuanoRia.Royalty.Shared.Constants.Messages;
using QuanoRia.Royalty.Shared.Constants.Permission;
using QuanoRia.Royalty.Shared.ViewModels;
using Microsoft.JSInterop;

#endregion

namespace QuanoRia.Royalty.Client.Pages.Franchises.Partials
{
    public partial class StoreAdjustments : ComponentBase
    {
        /// <summary>
        /// Renders the dialog form in three parts: a row with the read-only net sales, the
        /// adjustment and total fields, and help text; a card holding the support document upload
        /// and a comments box; and the Submit and Cancel buttons.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "col-12");
            __builder.OpenComponent<Radzen.Blazor.RadzenTemplateForm<QuanoRia.Royalty.Shared.ViewModels.Franchises.StoreAdjustmentViewModel>>(2);
            __builder.AddAttribute(3, "class", "p-3");
            // The form edits the _StoreAdjustmentModel instance directly, and Submit hands that
            // same model to HandleRegistration.
            __builder.AddAttribute(4, "Data", _StoreAdjustmentModel);
            __builder.AddAttribute(5, "Submit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<QuanoRia.Royalty.Shared.ViewModels.Franchises.StoreAdjustmentViewModel>(this, HandleRegistration));
            __builder.AddAttribute(6, "autocomplete", "off");
            // Returning false for key code 13 cancels the Enter key's default action inside the
            // form, so pressing Enter in a field does not submit it.
            __builder.AddAttribute(7, "onkeydown", "return event.keyCode !== 13");
            __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) =>
            {
                __builder2.OpenElement(9, "fieldset");

                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "class", "row");

                __builder2.OpenElement(12, "div");
                __builder2.AddAttribute(13, "class", "col-md-6");

                __builder2.AddMarkupContent(14, "<label for=\"ddUsers\">Total Net Sales:<b class=\"text-danger\">*</b></label>\r\n                    ");
                // All three amount fields use format c2, which shows a currency value with two
                // decimals, and hide the up/down buttons.
                __builder2.OpenComponent<Radzen.Blazor.RadzenNumeric<decimal>>(15);
                __builder2.AddAttribute(16, "Name", "TxtTotalNetSales");
                __builder2.AddAttribute(17, "class", "form-control my-2");
                __builder2.AddAttribute(18, "ShowUpDown", false);
                __builder2.AddAttribute(19, "Format", "c2");
                __builder2.AddAttribute(20, "Placeholder", "Enter the adjustment value");
                __builder2.AddAttribute(21, "InputAttributes", new Dictionary<string, dynamic> { { "aria-label", "enter value" } });
                __builder2.AddAttribute(22, "Disabled", true);
                // The value shown is the _totalNetSales parameter. The field is always disabled,
                // so the user cannot change it here.
                __builder2.AddAttribute(23, "Value", _totalNetSales);
                __builder2.AddAttribute(24, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Decimal>(this, __value => _totalNetSales = __value));
                __builder2.AddAttribute(25, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.Decimal>>)(() => _totalNetSales));
                __builder2.CloseComponent();

                __builder2.AddMarkupContent(26, "\r\n                    ");

                __builder2.AddMarkupContent(27, "<label for=\"ddUsers\">Adjustment:<b class=\"text-danger\">*</b></label>\r\n                    ");
                __builder2.OpenComponent<Radzen.Blazor.RadzenNumeric<System.Nullable<decimal>>>(28);
                __builder2.AddAttribute(29, "Name", "TxtAdjustAmount");
                __builder2.AddAttribute(30, "class", "form-control my-2");
                __builder2.AddAttribute(31, "ShowUpDown", false);
                __builder2.AddAttribute(32, "Format", "c2");
                // Each Change on this field runs OnAdjustFieldChange. That method recomputes the
                // total from this amount and locks or unlocks the total field.
                __builder2.AddAttribute(33, "Change", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, (System.Nullable<decimal> args) => { OnAdjustFieldChange(args); }));
                __builder2.AddAttribute(34, "Placeholder", "Enter the adjustment value");
                __builder2.AddAttribute(35, "InputAttributes", new Dictionary<string, dynamic> { { "aria-label", "enter value" } });
                // _disableAdjust is true while the total field holds a value, so only one of the
                // two amounts can be typed at a time.
                __builder2.AddAttribute(36, "Disabled", _disableAdjust);
                __builder2.AddAttribute(37, "Value", _StoreAdjustmentModel.AdjustmentAmount);
                __builder2.AddAttribute(38, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, __value => _StoreAdjustmentModel.AdjustmentAmount = __value));
                __builder2.AddAttribute(39, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.Nullable<System.Decimal>>>)(() => _StoreAdjustmentModel.AdjustmentAmount));
                __builder2.CloseComponent();

                __builder2.AddMarkupContent(40, "\r\n                    ");

                __builder2.AddMarkupContent(41, "<label for=\"ddUsers\">Total Adjusted Amount:<b class=\"text-danger\">*</b></label>\r\n                    ");
                __builder2.OpenComponent<Radzen.Blazor.RadzenNumeric<System.Nullable<decimal>>>(42);
                __builder2.AddAttribute(43, "Name", "TxtTotalAdjust");
                __builder2.AddAttribute(44, "class", "form-control my-2");
                __builder2.AddAttribute(45, "ShowUpDown", false);
                __builder2.AddAttribute(46, "Format", "c2");
                // Mirrors the adjustment field: OnTotalFieldChange derives the adjustment from
                // this total and sets _disableAdjust.
                __builder2.AddAttribute(47, "Change", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, (System.Nullable<decimal> args) => { OnTotalFieldChange(args); }));
                __builder2.AddAttribute(48, "Placeholder", "Enter the total adjustment value");
                __builder2.AddAttribute(49, "InputAttributes", new Dictionary<string, dynamic> { { "aria-label", "enter value" } });
                __builder2.AddAttribute(50, "Disabled", _disableTotal);
                __builder2.AddAttribute(51, "Value", _StoreAdjustmentModel.TotalAdjustment);
                __builder2.AddAttribute(52, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Decimal>>(this, __value => _StoreAdjustmentModel.TotalAdjustment = __value));
                __builder2.AddAttribute(53, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.Nullable<System.Decimal>>>)(() => _StoreAdjustmentModel.TotalAdjustment));
                __builder2.CloseComponent();

                __builder2.CloseElement(); // div
                __builder2.AddMarkupContent(54, "\r\n                ");
                __builder2.AddMarkupContent(55, "<div class=\"col-md-6\"><label>This is the total of the values we have on file from polling or your previous entries.</label>\r\n                    <label class=\"w-100\"></label>\r\n                    <label>Enter the amount by which you would like to adjust the Total.</label>\r\n                    <label class=\"w-100 text-bold\">OR</label>\r\n                    <label>Enter the Final amount you\'d like to see.</label>\r\n                    <label>The system will calculate the missing value.</label></div>");
                __builder2.CloseElement(); // div
                __builder2.CloseElement(); // div

                __builder2.AddMarkupContent(56, "\r\n\r\n        ");

                __builder2.OpenElement(57, "div");
                __builder2.AddAttribute(58, "class", "card my-2");

                __builder2.OpenElement(59, "div");
                __builder2.AddAttribute(60, "class", "card-body");

                __builder2.OpenElement(61, "div");
                __builder2.AddAttribute(62, "class", "row");

                __builder2.OpenElement(63, "div");
                __builder2.AddAttribute(64, "class", "col-12");

                __builder2.OpenElement(65, "div");
                __builder2.AddAttribute(66, "class", "form-row");

                __builder2.OpenElement(67, "div");
                __builder2.AddAttribute(68, "class", "form-group col-md-6");

                __builder2.AddMarkupContent(69, "<label for=\"ddUsers\">Support Document:</label>\r\n                                ");
                __builder2.OpenElement(70, "div");
                __builder2.AddAttribute(71, "class", "col-md-12");
                __builder2.OpenComponent<Radzen.Blazor.RadzenUpload>(72);
                // With Auto off, a chosen file waits in the control until UploadFile calls Upload
                // after a successful save.
                __builder2.AddAttribute(73, "Auto", false);
                // Accept only filters the browser's file picker. OnChange still checks each file's
                // size and extension against FileTypeAllowed.
                __builder2.AddAttribute(74, "Accept", "image/*,application/pdf");
                __builder2.AddAttribute(75, "Change", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Radzen.UploadChangeEventArgs>(this, args => OnChange(args)));
                __builder2.AddAttribute(76, "Complete", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Radzen.UploadCompleteEventArgs>(this, OnComplete));
                // An HTTP error status ends the upload here instead of in OnComplete: warned, and
                // the saved model goes back to the opener as after a refused upload.
                __builder2.AddAttribute(104, "Error", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Radzen.UploadErrorEventArgs>(this, args => { _toastService.ShowWarning(Messages.ErrorMessages.GenericError); _DialogService.Close(_StoreAdjustmentModel); }));
                // The upload address is rebuilt on every render from the store, year, period and
                // week parameters.
                __builder2.AddAttribute(77, "Url", $"{QuanoRia.Royalty.Shared.Constants.Routes.FranchisesEndPoints.UploadAdjustFile}/{_store}/{_year}/{_period}/{_week}");
                __builder2.AddAttribute(78, "class", "w-100");
                __builder2.AddAttribute(79, "id", "fuAdjustPeriod");
                // The captured reference fills _uploadField, which OnChange, OnComplete and
                // UploadFile all use. It is null until this component has rendered.
                __builder2.AddComponentReferenceCapture(80, (__value) => {
_uploadField = (Radzen.Blazor.RadzenUpload)__value;
                }
                );
                __builder2.CloseComponent();
                __builder2.CloseElement(); // div

                __builder2.CloseElement(); // div

                __builder2.AddMarkupContent(81, "\r\n                            ");

                __builder2.OpenElement(82, "div");
                __builder2.AddAttribute(83, "class", "form-group col-md-6");

                __builder2.AddMarkupContent(84, "<label for=\"ddUsers\">Comments:</label>\r\n                                ");
                __builder2.OpenElement(85, "div");
                __builder2.AddAttribute(86, "class", "col-md-12");
                __builder2.OpenComponent<Radzen.Blazor.RadzenTextArea>(87);
                __builder2.AddAttribute(88, "Rows", 5);
                __builder2.AddAttribute(89, "Cols", 50);
                __builder2.AddAttribute(90, "class", "w-100");
                __builder2.AddAttribute(91, "Value", _StoreAdjustmentModel.Commentary);
                __builder2.AddAttribute(92, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, __value => _StoreAdjustmentModel.Commentary = __value));
                __builder2.AddAttribute(93, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<System.String>>)(() => _StoreAdjustmentModel.Commentary));
                __builder2.CloseComponent();
                __builder2.CloseElement(); // div

                __builder2.CloseElement(); // div

                __builder2.CloseElement(); // div

                __builder2.CloseElement(); // div
                __builder2.CloseElement(); // div

                __builder2.CloseElement(); // div
                __builder2.CloseElement(); // div
                __builder2.AddMarkupContent(94, "\r\n        ");
                __builder2.OpenComponent<Radzen.Blazor.RadzenButton>(95);
                // As a submit button it submits the surrounding form, which leads to
                // HandleRegistration.
                __builder2.AddAttribute(96, "ButtonType", Radzen.ButtonType.Submit);
                __builder2.AddAttribute(97, "Text", "Submit");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(98, "\r\n        ");
                __builder2.OpenComponent<Radzen.Blazor.RadzenButton>(99);
                __builder2.AddAttribute(100, "ButtonType", Radzen.ButtonType.Button);
                __builder2.AddAttribute(101, "ButtonStyle", Radzen.ButtonStyle.Danger);
                __builder2.AddAttribute(102, "Text", "Cancel");
                // Closing with null tells the opener nothing was saved. The success paths close
                // with the model instead.
                __builder2.AddAttribute(103, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, args => { _DialogService.Close(null); }));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();

            __builder.CloseElement(); // div
        }

        #region Properties

        #region Parameters

        /// <summary>
        /// Supplied by the opener and edited in place. OnInitializedAsync fills or resets it, and
        /// the same instance is returned when a started upload ends. It defaults to an empty model
        /// when the parameter is not supplied.
        /// </summary>
        [Parameter]
        public StoreAdjustmentViewModel _StoreAdjustmentModel { get; set; } = new StoreAdjustmentViewModel();

        [Parameter]
        public int _year { get; set; }

        [Parameter]
        public int _period { get; set; }

        [Parameter]
        public int _week { get; set; }

        /// <summary>
        /// Written to CreatedBy when a new record is initialized, and again on every submit.
        /// </summary>
        [Parameter]
        public int _userId { get; set; }

        [Parameter]
        public int _store { get; set; }

        /// <summary>
        /// Shown in the read-only field. It is copied into the model's TotalNetSales for new
        /// records and for approved records being re-entered.
        /// </summary>
        [Parameter]
        public decimal _totalNetSales { get; set; }

        #endregion

        #region Injects

        /// <summary>
        /// Used to close the dialog that hosts this component, passing back either a model or null.
        /// </summary>
        [Inject]
        private DialogService _DialogService { get; set; }

        [Inject]
        private IFranchisesService _franchisesServices { get; set; }

        [Inject]
        private IAuthService _authService { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private CustomAuthStateProvider _stateProvider { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Set by the component reference capture in the markup. It is null before the first
        /// render.
        /// </summary>
        private RadzenUpload _uploadField;
        private RadzenRequiredValidator _totalAdjustValidator;
        private RadzenRequiredValidator _adjustValidator;
        /// <summary>
        /// Starts as the upload endpoint constant. After a successful save, HandleRegistration
        /// replaces it with that endpoint followed by the new adjustment id.
        /// </summary>
        private string _uploadURL = QuanoRia.Royalty.Shared.Constants.Routes.FranchisesEndPoints.UploadAdjustFile ?? "";
        /// <summary>
        /// Becomes true in OnChange when the control still holds a file, and false again in
        /// OnComplete after a successful upload.
        /// </summary>
        private bool _selectedFile = false;
        /// <summary>
        /// These two flags lock the opposite amount field. Each one is set by the other field's
        /// change handler, so a null amount unlocks the other field.
        /// </summary>
        private bool _disableAdjust = false;
        private bool _disableTotal = false;

        #endregion

        #endregion 

        #region Events

        /// <summary>
        /// Page base method, we are setting the initial adjustment values here.
        /// </summary>
        /// <returns></returns>
        protected override async Task OnInitializedAsync()
        {

            // An AdjustmentId of 0 marks a new record. It takes its net sales, fiscal year, week,
            // period, creator and store from the parameters.
            if (_StoreAdjustmentModel.AdjustmentId == 0)
            {
                _StoreAdjustmentModel.TotalNetSales = _totalNetSales;
                _StoreAdjustmentModel.FiscalYear = _year;
                _StoreAdjustmentModel.FiscalWeek = _week;
                _StoreAdjustmentModel.FiscalPeriod = _period;
                _StoreAdjustmentModel.CreatedBy = _userId;
                _StoreAdjustmentModel.StoreId = _store;
            }
            else
            {
                // An existing adjustment with IsApproved not 0 is reset so the form no longer
                // refers to the stored record: AdjustmentId goes back to 0, BillingPeriodFileId is
                // cleared, and TotalNetSales takes the current parameter. Unapproved adjustments
                // keep their stored values.
                if (_StoreAdjustmentModel.IsApproved != 0)
                {
                    _StoreAdjustmentModel.AdjustmentId = 0;
                    _StoreAdjustmentModel.BillingPeriodFileId = null;
                    _StoreAdjustmentModel.TotalNetSales = _totalNetSales;
                }
            }

            //Initial caculation
            CalculateAdjustment(1);
            // Awaiting an unfinished task lets Blazor render once with the values prepared above,
            // then render again when this method finishes.
            await Task.Delay(100);
        }


        /// <summary>
        /// Event to OnChange the upload control.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private async Task OnChange(UploadChangeEventArgs args)
        {
            // Each selected file is checked for size first and type second.
            foreach (var file in args.Files)
            {
                bool isValidSize = ValidateFileSize(file);
                bool isValidType = ValidateFileType(file);
                // The first failure shows one warning, clears every file from the control and ends
                // the loop. A bad file therefore also discards any good files chosen with it.
                if (!isValidSize)
                {
                    _toastService.ShowWarning(Messages.ErrorMessages.FileSizesExceed);
                    await _uploadField.ClearFiles();
                    break;
                }
                if (!isValidType)
                {
                    _toastService.ShowWarning(Messages.ErrorMessages.FileTypeNotAllowed);
                    await _uploadField.ClearFiles();
                    break;
                }
            }


            // _selectedFile is only set to true here. It is not set back to false in this method.
            if (_uploadField.HasValue) _selectedFile = true;
        }


        /// <summary>
        /// Event raised when the upload completes; clears the files or shows the returned error.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private async Task OnComplete(UploadCompleteEventArgs args)
        {
            try
            {
                ServiceResponse<StoreAdjustmentViewModel> _result = new ServiceResponse<StoreAdjustmentViewModel>();
                _result.Data = new StoreAdjustmentViewModel();
                // RawResponse is the body returned by the upload endpoint. Property names are
                // matched without regard to case, and the result replaces the object built just
                // above.
                _result = System.Text.Json.JsonSerializer.Deserialize<ServiceResponse<StoreAdjustmentViewModel>>(args.RawResponse, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                // On success the uploaded file is removed from the control. On failure the
                // server's message is shown as a warning and the file stays selected.
                if (_result.Success)
                {
                    await _uploadField.ClearFiles();
                    _selectedFile = false;
                }
                else
                {
                    _toastService.ShowWarning(_result.Message);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the response is shown as a warning, for example a body
                // that is not valid JSON or one that deserializes to null. The dialog still closes
                // below.
                _toastService.ShowWarning(ex.Message);
            }
            // The upload has landed or was refused (warned above): the saved model goes back to
            // the opener now.
            _DialogService.Close(_StoreAdjustmentModel);
        }

        /// <summary>
        /// Helper to validate files.
        /// </summary>
        /// <param name="_file"></param>
        /// <returns></returns>
        private bool ValidateFileSize(Radzen.FileInfo _file)
        {
            bool r = true;

            // The megabyte figure comes from Utils.ConvertBytesToMegabytes.
            double fileSizeMb = Utils.ConvertBytesToMegabytes(_file.Size);

            // The test is strictly greater than 10, so a file of exactly 10 MB passes and anything
            // above fails.
            if (fileSizeMb > 10)
            {
                r = false;
            }
            return r;
        }

        /// <summary>
        /// Helper to check MIME types
        /// </summary>
        /// <param name="_file"></param>
        /// <returns></returns>
        private bool ValidateFileType(Radzen.FileInfo _file)
        {
            bool r = true;

            // DirectoryInfo is used only for its Extension property, which is the text from the
            // last dot of the name. For "Receipt.PDF" it gives ".PDF", which becomes "pdf" once
            // dots are removed and the text is trimmed and lowercased.
            DirectoryInfo info = new DirectoryInfo(_file.Name);

            // The type is valid when at least one AllowedTypes entry has exactly this
            // FileExtension. The comparison is case-sensitive, so an entry only matches when it is
            // stored in lowercase.
            int validMime = FileTypeAllowed.AllowedTypes.Where(w => w.FileExtension == (info.Extension.Replace(".", "").Trim().ToLower())).Count();
            if (validMime == 0)
            {
                r = false;
            }
            return r;
        }

        /// <summary>
        /// Event to save the record in the database and to upload the file.
        /// </summary>
        /// <param name="_formData"></param>
        /// <returns></returns>
        async Task HandleRegistration(StoreAdjustmentViewModel _formData)
        {
            // Entering either amount fills the other through CalculateAdjustment, so this check
            // fails when neither was entered. The dialog then stays open and nothing is saved.
            if (_formData.AdjustmentAmount == null || _formData.TotalAdjustment == null )
            {
                _toastService.ShowError("You must complete one of the amounts fields.");
                return;
            }

            // ShowLoading is a page script called through JS interop. This call passes false and a
            // wait message; the call at the end of the method passes true and an empty message.
            await _jsRuntime.InvokeVoidAsync("ShowLoading", false, $"Please wait, until we process your request.");
            // CreatedBy is set to the current user and DateCreated to the local clock just before
            // sending, overwriting any values set during initialization.
            _formData.CreatedBy = _userId;
            _formData.DateCreated = DateTime.Now;
            // SaveAdjustment sends the whole form model. Its response decides whether the upload
            // starts and the dialog closes.
            ServiceResponse<StoreAdjustmentViewModel> response = await _franchisesServices.SaveAdjustment(_formData);

            if (response.Success)
            {
                // The model takes the id the server assigned. It stays the same object: a new one
                // would make the form rebuild its fields and drop the upload under way.
                _StoreAdjustmentModel.AdjustmentId = response.Data.AdjustmentId;
                _uploadURL = $"{QuanoRia.Royalty.Shared.Constants.Routes.FranchisesEndPoints.UploadAdjustFile}/{_StoreAdjustmentModel.AdjustmentId}";
                // UploadFile returns true only when a file was selected and Upload did not throw.
                // The success message below therefore appears before a started upload has
                // finished.
                var uploading = await UploadFile();

                _toastService.ShowSuccess($"Adjustment registerd successfully.");
                // The saved model goes back to the opener: with a file, once its upload completes
                // (OnComplete). Cancel closes with null, so the caller can tell the two outcomes
                // apart.
                if (!uploading)
                    _DialogService.Close(response.Data);
            }
            else
            {
                // After a failed save the dialog stays open with the entered values, so the user
                // can submit again.
                _toastService.ShowError(Messages.ErrorMessages.GenericError);
            }
            // This runs after both a successful and a failed save. When an upload was started, it
            // runs before that upload ends.
            await _jsRuntime.InvokeVoidAsync("ShowLoading", true, "");
        }


        /// <summary>
        /// Starts the upload of the selected file; true when it was started, so OnComplete follows.
        /// </summary>
        async Task<bool> UploadFile()
        {
            try {
                //check if a file was selected
                if (_uploadField.HasValue == true)
                {
                    // Upload sends the selected file to the control's Url, and closing the dialog
                    // moves to OnComplete or the Error handler.
                    await _uploadField.Upload();
                    return true;
                }
            }
            catch(Exception ex)
            {
                // An exception is shown as a warning and the method returns false, so
                // HandleRegistration closes the dialog itself with the saved data.
                _toastService.ShowWarning(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Event to the adjust field has changed.
        /// </summary>
        /// <param name="amount"></param>
        private void OnAdjustFieldChange(decimal? amount)
        {
            // Storing the amount before calling CalculateAdjustment ensures the recomputed total
            // uses the value passed by this Change event.
            _StoreAdjustmentModel.AdjustmentAmount = amount;
            CalculateAdjustment(1);
            // Typing an adjustment locks the total field. Clearing the adjustment sets the total
            // to null and unlocks the field.
            _disableTotal = (amount != null) ? true : false;
        }


        /// <summary>
        /// Event to total field has changed
        /// </summary>
        /// <param name="amount"></param>
        private void OnTotalFieldChange(decimal? amount)
        {
            _StoreAdjustmentModel.TotalAdjustment = amount;
            CalculateAdjustment(2);
            // Typing a total locks the adjustment field. Clearing the total sets the adjustment to
            // null and unlocks the field.
            _disableAdjust = (amount != null) ? true : false;
        }


        /// <summary>
        /// Logic to calculate the missing amount from the Net sales and the edited field.
        /// </summary>
        /// <param name="fieldEdited"></param>
        private void CalculateAdjustment(int fieldEdited)
        {
            // The base figure is the model's TotalNetSales, not the parameter shown in the
            // read-only field. The two are equal whenever OnInitializedAsync has copied the
            // parameter into the model.
            decimal _totalNetsSales = _StoreAdjustmentModel.TotalNetSales;
            if (fieldEdited == 1)
            {
                // A fieldEdited of 1 derives the total from the adjustment. With TotalNetSales
                // 1000 and an adjustment of -150, TotalAdjustment becomes 850; a null adjustment
                // makes the total null.
                _StoreAdjustmentModel.TotalAdjustment = _StoreAdjustmentModel.AdjustmentAmount == null
                                                           ? null
                                                           : _totalNetsSales + _StoreAdjustmentModel.AdjustmentAmount;
            }
            else
            {
                // Any other fieldEdited value derives the adjustment from the total. A total of
                // 1200 against TotalNetSales 1000 gives an adjustment of 200, and a total of 900
                // gives -100.
                _StoreAdjustmentModel.AdjustmentAmount = _StoreAdjustmentModel.TotalAdjustment == null
                                                           ? null
                                                           : _StoreAdjustmentModel.TotalAdjustment - _totalNetsSales;
            }
        }

        private async Task DownloadFile(int fileId)
        {
            // Opens the download endpoint for fileId in a new browser tab through JavaScript eval.
            // The result of open is bound with let, so the evaluated script yields undefined and
            // no window object is sent back through interop.
            await _jsRuntime.InvokeVoidAsync("eval", $"let _discard_ = open(`{QuanoRia.Royalty.Shared.Constants.Routes.FranchisesEndPoints.DownloadAdjustFile}/{fileId}`, `_blank`)");
        }
        #endregion
    }
}
