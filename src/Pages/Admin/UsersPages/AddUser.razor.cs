/*
 * Renders, in hand-written render-tree code, a Radzen form for creating a user, and closes the
 * hosting Radzen dialog with the result. Every input binds to the single _UserModel instance.
 * OnInitialized wraps that instance in an EditContext before the first render. Each field-change
 * notification compares the model with a default-constructed baseline to enable or disable Submit.
 * On submit, the creator id from the route is stamped on the data and sent to the auth service.
 * Success closes the dialog with the returned data; failure leaves it open and shows the error as
 * a toast.
 */
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Constants.Auth;
using QuanoRia.Royalty.Shared.ViewModels.Security;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;

namespace QuanoRia.Royalty.Client.Pages.Admin.UsersPages
{
    /// <summary>
    /// The route segment binds to the _userSessionId parameter by name, and the int constraint
    /// rejects non-numeric segments.
    /// </summary>
    [Route("/admin/adduser/{_userSessionId:int}")]
    public class AddUser : ComponentBase
    {
        #region Injections
        [Inject] DialogService _DialogService { get; set; }
        [Inject] IAuthService _authService { get; set; }
        [Inject] Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] NavigationManager _navigationManager { get; set; }
        [Inject] Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
        [Inject] CustomAuthStateProvider _stateProvider { get; set; }
        [Inject] Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }
        #endregion

        #region Variables
        private UserViewModel _UserModel = new UserViewModel();
        /// <summary>
        /// Baseline for change detection; it is never filled, so "changed" means differing from a
        /// freshly constructed UserViewModel.
        /// </summary>
        private UserViewModel _UserOriginalModel = new UserViewModel();
        /// <summary>
        /// True means nothing differs from the baseline, so the Submit button starts disabled. It
        /// is bound directly to "Disabled".
        /// </summary>
        private bool _inputsUnchanged { get; set; } = true;
        /// <summary>
        /// Created in OnInitialized and handed to the form together with _UserModel, so both refer
        /// to the same model instance.
        /// </summary>
        private EditContext _editContext;
        #endregion

        #region Params
        [Parameter] public int _userSessionId { get; set; }
        /// <summary>
        /// Existing users checked by ValidateUser; it defaults to an empty list, so every username
        /// passes when the parent supplies none.
        /// </summary>
        [Parameter] public List<UserViewModel> _userList { get; set; } = new();
        #endregion

        #region Layout
        /// <summary>
        /// The five OpenElement calls for the wrapping divs are matched by the five CloseElement
        /// calls after the form component.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-body");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-12");

            builder.OpenComponent<RadzenTemplateForm<UserViewModel>>(10);
            builder.AddAttribute(11, "id", "frmAddUser");
            builder.AddAttribute(12, "EditContext", _editContext);
            builder.AddAttribute(13, "Data", _UserModel);
            // Radzen calls this only after the form's validators pass, so HandleRegistration runs
            // on valid data.
            builder.AddAttribute(14, "Submit", EventCallback.Factory.Create<UserViewModel>(this, HandleRegistration));
            builder.AddAttribute(15, "autocomplete", "off");
            // The EditContext argument is ignored; BuildFormContent reads _UserModel directly.
            builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The sequence numbers here are fixed literals, and AddTextField and AddValidator open
        /// their own regions, so their inner numbering restarts at 0 without clashing with the
        /// numbers used here.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-row mb-3");
            AddTextField(builder, 2, "TxtUsername", "User Name:", _UserModel.Username,
                value => _UserModel.Username = value, () => _UserModel.Username,
                validators =>
                {
                    AddValidator<RadzenRequiredValidator>(validators, 0, "TxtUsername", "User name field is required", "position: absolute");
                    // The custom validator passes when ValidateUser returns true, so the message
                    // shows only for a name already in _userList.
                    AddValidator<RadzenCustomValidator>(validators, 1, "TxtUsername", "User name already exists in our Database", null, () => ValidateUser(_UserModel.Username));
                });
            AddTextField(builder, 3, "TxtEmail", "Email address:", _UserModel.Email,
                value => _UserModel.Email = value, () => _UserModel.Email,
                validators =>
                {
                    AddValidator<RadzenEmailValidator>(validators, 0, "TxtEmail", "Please, provide a valid email address", "position: absolute");
                    AddValidator<RadzenRequiredValidator>(validators, 1, "TxtEmail", "Email field is required", "position: absolute");
                });
            builder.CloseElement();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "form-row mb-3");
            AddTextField(builder, 6, "TxtFirstName", "First Name:", _UserModel.FirstName,
                value => _UserModel.FirstName = value, () => _UserModel.FirstName,
                validators => AddValidator<RadzenRequiredValidator>(validators, 0, "TxtFirstName", "First name field is required", "position: absolute"));
            AddTextField(builder, 7, "TxtLastName", "Last Name:", _UserModel.LastName,
                value => _UserModel.LastName = value, () => _UserModel.LastName,
                validators => AddValidator<RadzenRequiredValidator>(validators, 0, "TxtLastName", "Last name field is required", "position: absolute"));
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "form-row mb-3");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "form-group col-md-6");
            builder.AddMarkupContent(12, "<label for=\"ChkLocalPermission\">Local Permissions:</label>");
            builder.OpenComponent<RadzenCheckBox<bool>>(13);
            builder.AddAttribute(14, "Name", "ChkLocalPermission");
            builder.AddAttribute(15, "Value", _UserModel.LocalPermissions);
            // Writing straight into _UserModel lets EditContext_OnFieldChanged see the new value
            // when it compares against the baseline.
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _UserModel.LocalPermissions = value));
            builder.AddAttribute(17, "ValueExpression", (Expression<Func<bool>>)(() => _UserModel.LocalPermissions));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "form-group col-md-6");
            builder.AddMarkupContent(20, "<label for=\"ddAdminPages\">Admin Pages:</label>");
            builder.OpenComponent<RadzenDropDown<int?>>(21);
            // Items expose Name for display and Value for the stored int?. Clearing the selection
            // sets AllowAdminPages back to null, which the required validator below then rejects.
            builder.AddAttribute(22, "Data", UserAdminPagesPermissions.Permissions);
            builder.AddAttribute(23, "TextProperty", "Name");
            builder.AddAttribute(24, "ValueProperty", "Value");
            builder.AddAttribute(25, "Name", "ddAdminPages");
            builder.AddAttribute(26, "AllowClear", true);
            builder.AddAttribute(27, "Placeholder", "Select a level of access");
            builder.AddAttribute(28, "AllowFiltering", true);
            builder.AddAttribute(29, "class", "w-100");
            builder.AddAttribute(30, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddAttribute(31, "AllowVirtualization", true);
            builder.AddAttribute(32, "Value", _UserModel.AllowAdminPages);
            builder.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _UserModel.AllowAdminPages = value));
            builder.AddAttribute(34, "ValueExpression", (Expression<Func<int?>>)(() => _UserModel.AllowAdminPages));
            builder.CloseComponent();
            // Added straight into the column div after the dropdown, using this method's own
            // sequence space rather than a validators fragment.
            AddValidator<RadzenRequiredValidator>(builder, 35, "ddAdminPages", "Admin Pages field is required", "position: absolute");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenComponent<RadzenButton>(36);
            builder.AddAttribute(37, "ButtonType", ButtonType.Submit);
            builder.AddAttribute(38, "Text", "Submit");
            // Re-evaluated on each render, so the button follows the latest result of
            // EditContext_OnFieldChanged.
            builder.AddAttribute(39, "Disabled", _inputsUnchanged);
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(40);
            builder.AddAttribute(41, "ButtonType", ButtonType.Button);
            builder.AddAttribute(42, "ButtonStyle", ButtonStyle.Success);
            builder.AddAttribute(43, "Text", "Cancel");
            // Closing with null lets the dialog's opener tell a cancel apart from a successful
            // registration, which closes with the returned data.
            builder.AddAttribute(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => _DialogService.Close(null)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each call gets its own region keyed by sequence, so calls passing 2, 3, 6 and 7 can
        /// reuse inner numbers 0 to 9. The validators fragment is rendered inside the same column
        /// div, after the text box.
        /// </summary>
        private void AddTextField(RenderTreeBuilder builder, int sequence, string name, string label, string value,
            Action<string> setValue, Expression<Func<string>> valueExpression, RenderFragment validators)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group col-md-6");
            // The red asterisk is always rendered, so each field built here is marked as required.
            builder.AddMarkupContent(2, $"<label for=\"{name}\">{label}<b class=\"text-danger\">*</b></label>");
            builder.OpenComponent<RadzenTextBox>(3);
            builder.AddAttribute(4, "Name", name);
            builder.AddAttribute(5, "class", "form-control");
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.AddContent(9, validators);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The optional Validator and Style attributes are added only when supplied. Their fixed
        /// sequence numbers 2 and 4 keep the Text attribute at 3 whether or not they are present.
        /// </summary>
        private static void AddValidator<TValidator>(RenderTreeBuilder builder, int sequence, string component, string text,
            string? style = null, Func<bool>? validator = null) where TValidator : IComponent
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TValidator>(0);
            builder.AddAttribute(1, "Component", component);
            if (validator != null)
                builder.AddAttribute(2, "Validator", validator);
            builder.AddAttribute(3, "Text", text);
            if (style != null)
                builder.AddAttribute(4, "Style", style);
            builder.CloseComponent();
            builder.CloseRegion();
        }
        #endregion

        protected override void OnInitialized()
        {
            _editContext = new EditContext(_UserModel);
            // Subscribing here, before any render, ensures the first edit already updates
            // _inputsUnchanged.
            _editContext.OnFieldChanged += EditContext_OnFieldChanged;
            base.OnInitialized();
        }

        /// <summary>
        /// Checks Username, FirstName, LastName, Email, AllowAdminPages and LocalPermissions in
        /// order and stops at the first difference. Submit stays enabled while any of them differs
        /// from the baseline. If an edit returns every field to its baseline value, the method
        /// falls through and disables Submit again.
        /// </summary>
        private void EditContext_OnFieldChanged(object? sender, FieldChangedEventArgs e)
        {
            if (_UserOriginalModel.Username != _UserModel.Username)
            {
                _inputsUnchanged = false;
                return;
            }
            else if (_UserOriginalModel.FirstName != _UserModel.FirstName)
            {
                _inputsUnchanged = false;
                return;
            }
            else if (_UserOriginalModel.LastName != _UserModel.LastName)
            {
                _inputsUnchanged = false;
                return;
            }
            else if (_UserOriginalModel.Email != _UserModel.Email)
            {
                _inputsUnchanged = false;
                return;
            }
            else if (_UserOriginalModel.AllowAdminPages != _UserModel.AllowAdminPages)
            {
                _inputsUnchanged = false;
                return;
            }
            else if (_UserOriginalModel.LocalPermissions != _UserModel.LocalPermissions)
            {
                _inputsUnchanged = false;
                return;
            }

            _inputsUnchanged = true;
        }

        private bool ValidateUser(string username)
        {
            // Both sides are upper-cased, so "alice" typed against an existing "Alice" compares
            // "ALICE" to "ALICE" and returns false. A null username compares unequal to every
            // entry and passes, leaving emptiness to the required validator.
            return !_userList.Any(e => e.Username.ToUpper().Equals(username?.ToUpper()));
        }

        async Task HandleRegistration(UserViewModel _formData)
        {
            // The creator is taken from the route parameter, not from any form input.
            _formData.CreatedBy = _userSessionId;
            var response = await _authService.RegisterUser(_formData);
            if (response.Success)
            {
                // The dialog is closed before the toast is shown, and response.Data becomes the
                // dialog's result for the caller.
                _DialogService.Close(response.Data);
                _toastService.ShowSuccess("User registerd successfully.");
            }
            else
                _toastService.ShowError(response.Message);
        }
    }
}
