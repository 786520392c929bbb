using Microsoft.AspNetCore.Components;

namespace QuanoRia.Royalty.Client.Shared.Components
{
    /// <summary>
    /// Sends a visitor who is not signed in to the login page.
    /// </summary>
    public class RedirectToLogin : ComponentBase
    {
        [Inject] private NavigationManager _navigationManager { get; set; }

        protected override void OnInitialized()
        {
            _navigationManager.NavigateTo("account/login", false, true);
        }
    }
}
