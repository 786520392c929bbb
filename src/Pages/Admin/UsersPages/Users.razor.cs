/*
 * Admin users page. On load it fetches the signed-in user's data, sends anyone without admin pages
 * to the root, and otherwise loads all users into the grid. Adding a user and editing a user's
 * store access run as modal dialogs. The add dialog returns the new user, which is appended to the
 * grid. The store dialog gets brands and stores fetched fresh each time it opens.
 */
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Auth;
using QuanoRia.Royalty.Shared.ViewModels.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace QuanoRia.Royalty.Client.Pages.Admin.UsersPages
{
    /// <summary>
    /// The users grid, where Add User and each user's store access open as dialogs.
    /// </summary>
    [Authorize]
    public partial class Users
    {
        [Inject] DialogService _DialogService { get; set; }
        [Inject] IAuthService _authService { get; set; }
        [Inject] IFranchisesService _franServices { get; set; }
        [Inject] Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] NavigationManager _navigationManager { get; set; }
        [Inject] CustomAuthStateProvider _stateProvider { get; set; }

        private List<UserViewModel> _users = new();
        private bool _isLoading = true;
        public UserApplicationData _loggedUser { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            _loggedUser = await _stateProvider.GetLoggedUserData(showToast: false);
            if (!_loggedUser.HasAdminPages)
            {
                // Returning here leaves _isLoading true and _users empty while the navigation
                // takes over.
                _navigationManager.NavigateTo("/", false);
                return;
            }
            var response = await _authService.GetUsers();
            if (response.Success)
                _users = response.Data;
            else
                _toastService.ShowError(response.Message);
            _isLoading = false;
        }

        private async Task OpenAddUser()
        {
            // The dialog gets the current list. Only a UserViewModel result adds a row; closing
            // the dialog without one changes nothing.
            var result = await _DialogService.OpenAsync<AddUser>("Add User", new Dictionary<string, object>
                {
                    { "_userSessionId", _loggedUser.UserId },
                    { "_userList", _users },
                }, new DialogOptions { Width = "60%", Resizable = false, Draggable = false, CloseDialogOnOverlayClick = false, ShowClose = true });
            // A new list, so the grid notices the added row.
            if (result is UserViewModel user)
                _users = new List<UserViewModel>(_users) { user };
        }

        private async Task OpenManageStores(UserViewModel user)
        {
            var brands = await _franServices.GetBrandsStores();
            var stores = await _franServices.GetStores();
            // The dialog applies store access itself, and nothing here updates _users afterwards.
            await _DialogService.OpenAsync<ManageStoresAccess>($"{user.Username} - Stores", new Dictionary<string, object>
                {
                    { "_userIdPermisions", user.UserId },
                    { "_userId", _loggedUser.UserId },
                    { "_localPermission", user.LocalPermissions },
                    { "_brands", brands.Data },
                    { "_stores", stores.Data },
                }, new DialogOptions { Width = "80%", Resizable = false, Draggable = false, CloseDialogOnOverlayClick = false, ShowClose = true });
        }
    }
}
