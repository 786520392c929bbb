/*
 * Renders one comment editor for a store's billing week: a Radzen text area and a save button,
 * both locked when the period is closed or the page is read-only. The parent passes in the
 * existing comments, the store, the user and the year, period and week. OnParametersSetAsync picks
 * which comment to edit, and SaveComment stamps that comment with the parent's values, sends it
 * through the franchises service and swaps in the returned record. The text area and the save path
 * share the _commentDefault instance, so typed text stays there until it is saved.
 */
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using Blazored.Toast;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.Constants;
using Microsoft.JSInterop;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Client.Services;
using System.Linq.Expressions;
using Radzen;
using Radzen.Blazor;

namespace QuanoRia.Royalty.Client.Pages.Franchises
{
    public class CommentsBillingPeriod : ComponentBase
    {
        [Parameter]
        public int _StoreId { get; set; }
        [Parameter]
        public int _UserId { get; set; }
        [Parameter]
        public List<CommentsBillingPeriodViewModel> _comments { get; set; } = new List<CommentsBillingPeriodViewModel>();
        [Parameter]
        public CommentsBillingRequest _commentPeriod { get; set; } 
        [Parameter]
        public bool _ReadOnlyPage { get; set; } 

        [Parameter]
        public bool _periodClosed { get; set; } = true;

        [Inject]
        IFranchisesService _franchisesServices { get; set; }
        [Inject]
        IAuthService _authService { get; set; }
        [Inject]
        IToastService _toastService { get; set; }
        [Inject]
        NavigationManager _navigationManager { get; set; }
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private CustomAuthStateProvider _stateProvider { get; set; }
        [Inject]
        IJSRuntime _jsRuntime { get; set; }

        /// <summary>
        /// The working comment: the text area writes into it and SaveComment sends it.
        /// </summary>
        CommentsBillingPeriodViewModel _commentDefault = new CommentsBillingPeriodViewModel();
        /// <summary>
        /// The last list loaded, compared by reference, not by content: if the parent passes the
        /// same instance again, the typed text is kept, while a new list with equal contents still
        /// reloads the box.
        /// </summary>
        List<CommentsBillingPeriodViewModel> _shownComments;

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

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "col-12");
            builder.OpenComponent<RadzenTextArea>(10);
            builder.AddAttribute(11, "Rows", 5);
            builder.AddAttribute(12, "Cols", 50);
            // The button's Visible flag below is the exact inverse of this, so the button shows
            // only while the text area is editable.
            builder.AddAttribute(13, "Disabled", _periodClosed || _ReadOnlyPage);
            builder.AddAttribute(14, "class", "w-100");
            builder.AddAttribute(15, "Value", _commentDefault.Commentary);
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _commentDefault.Commentary = value));
            // ValueChanged writes edits back, and ValueExpression tells Radzen which property the
            // two-way binding targets.
            builder.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => _commentDefault.Commentary));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "col-12 my-3");
            builder.OpenComponent<RadzenButton>(21);
            builder.AddAttribute(22, "Text", "Save Comment");
            // The callback awaits SaveComment and then re-renders, so a successful save shows the
            // record the service returned.
            builder.AddAttribute(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => SaveComment()));
            builder.AddAttribute(24, "class", "");
            builder.AddAttribute(25, "Size", ButtonSize.Medium);
            builder.AddAttribute(26, "Visible", !_periodClosed && !_ReadOnlyPage);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync()
        {

            // Only the first comment is edited; an empty list starts a blank one. The box reloads
            // only when a new _comments list arrives (another week), so other renders keep typing.
            if (_comments == _shownComments) return;
            _shownComments = _comments;
            // The working comment is the list's own first element, so edits typed here also change
            // that object in the parent's list.
            _commentDefault = _comments.Count() > 0 ? _comments.First() : new CommentsBillingPeriodViewModel();


            await Task.Delay(100);

        }


        async Task SaveComment()
        {
            // _commentPeriod must be set before saving, because it is dereferenced here. Every
            // save sets both the creator and modifier fields to the current user and local time.
            _commentDefault.StoreId = _StoreId;
            _commentDefault.FiscalYear = _commentPeriod.year;
            _commentDefault.FiscalPeriod = _commentPeriod.period;
            _commentDefault.FiscalWeek = _commentPeriod.week;
            _commentDefault.IsActive = true;
            _commentDefault.CreatedBy = _UserId;
            _commentDefault.LastModifiedBy = _UserId;
            _commentDefault.DateCreated = DateTime.Now;
            _commentDefault.LastModifiedOn = DateTime.Now;


            var response = await _franchisesServices.SaveComment(_commentDefault);
            if (response.Success)
            {
                // After a successful save, the working comment becomes the returned object and no
                // longer the list element. A failed save keeps the typed text and shows the
                // service's message.
                _commentDefault = response.Data;
                _toastService.ShowSuccess(QuanoRia.Royalty.Shared.Constants.Messages.SuccessMessages.CommentSaved);
            }
            else
            {
                _toastService.ShowWarning(response.Message);
            }
        }

        
    }
}
