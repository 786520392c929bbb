/*
 * Drives the admin users page through bUnit, along with the Add User and store access dialogs it
 * opens, and checks both the rendered markup and the Db rows that each action changes. A few facts
 * call the client services directly instead. xUnit builds a new instance for every test, so each
 * test gets its own AppContext and Db, and Dispose releases it. Dialog and toast markup only
 * appears because OpenPage renders a RadzenDialog and a BlazoredToasts host beside the page. Any
 * test that reads a dialog must therefore go through OpenPage or OpenStores first.
 */
using Blazored.Toast;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using QuanoRia.Royalty.Client;
using QuanoRia.Royalty.Client.Pages.Admin.UsersPages;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Server;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Security;
using Radzen.Blazor;
using Xunit;

namespace QuanoRia.Royalty.Tests
{
    /// <summary>
    /// The admin users page with the Add User and store access dialogs it opens, against the stub.
    /// </summary>
    public class AdminTests : IDisposable
    {
        private readonly AppContext _ctx = new();
        /// <summary>
        /// Set by OpenPage. Dialog fields, buttons and grids are looked up here, not in the page's
        /// own markup.
        /// </summary>
        private IRenderedComponent<RadzenDialog> _dialog;
        /// <summary>
        /// Set by OpenPage. The success and failure messages of saves show up in this host's
        /// markup.
        /// </summary>
        private IRenderedComponent<BlazoredToasts> _toasts;

        /// <summary>
        /// Signs in before anything renders, so the page starts as that user. It then renders both
        /// hosts and the page. The wait for a listed user name holds until the users grid has
        /// loaded; without it, the row lookups that follow could run against an empty grid.
        /// </summary>
        private async Task<IRenderedComponent<Users>> OpenPage(string user)
        {
            await _ctx.SignIn(user);
            _dialog = _ctx.Render<RadzenDialog>();
            _toasts = _ctx.Render<BlazoredToasts>();
            var cut = _ctx.Render<Users>();
            cut.WaitForAssertion(() => Assert.Contains("franchisee", cut.Markup));
            return cut;
        }

        /// <summary>
        /// Clicks the first button in the named user's grid row, then waits for the dialog grid's
        /// header. It then waits until the grid body no longer says "No records", so the user's
        /// current access has loaded before a test reads or expands rows.
        /// </summary>
        private async Task OpenStores(string admin, string user)
        {
            var cut = await OpenPage(admin);
            cut.FindAll("tbody tr").First(r => r.TextContent.Contains(user)).QuerySelector("button").Click();
            _dialog.WaitForAssertion(() => Assert.Contains("Brand Code", _dialog.Markup));
            _dialog.WaitForAssertion(() => Assert.DoesNotContain("No records", _dialog.Find("tbody").TextContent));
        }

        /// <summary>
        /// Clicks the expand toggle of the dialog row holding the brand, so its stores render as
        /// child rows. Throws while no such row exists, which lets callers retry it inside a wait.
        /// </summary>
        private void Expand(string brand) =>
            _dialog.FindAll("tbody tr").First(r => r.TextContent.Contains(brand)).QuerySelector("[aria-label='Expand child item']").Click();

        public void Dispose() => _ctx.Dispose();

        /// <summary>
        /// Store ids from Db, sorted. Duplicates are kept, so a store assigned twice fails the
        /// exact-list asserts.
        /// </summary>
        private List<int> StoresOf(int user) => _ctx.Db.UserStores.Where(a => a.User == user).Select(a => a.Store).OrderBy(s => s).ToList();

        /// <summary>
        /// User 9 has local permissions and no admin pages, and already holds store 4. The store
        /// tests can then show that new assignments join store 4 rather than replace it.
        /// </summary>
        private void AddLocalUser()
        {
            _ctx.Db.Users.Add(new StubUser { UserId = 9, Username = "local", LocalPermissions = true, AllowAdminPages = 0 });
            _ctx.Db.UserStores.Add(new UserStore { User = 9, Store = 4 });
        }

        [Fact]
        public async Task AdminSeesTheSeededUsers()
        {
            var cut = await OpenPage("admin");
            var rows = cut.FindAll("tbody tr").Select(r => r.TextContent).ToList();
            // One row per seeded user. Each row's text must carry the name, email, role and the
            // admin pages Yes or No.
            Assert.Equal(5, rows.Count);
            Assert.Contains(rows, r => r.Contains("admin") && r.Contains("Ada") && r.Contains("ada.admin@example.com") && r.Contains("Admin") && r.Contains("Yes"));
            Assert.Contains(rows, r => r.Contains("guest") && r.Contains("No Access") && r.Contains("No"));
        }

        [Fact]
        public async Task UserWithoutAdminPagesIsSentHome()
        {
            await _ctx.SignIn("franchisee");
            var nav = _ctx.Services.GetRequiredService<NavigationManager>();
            // The address is set before rendering so the redirect can be observed. The wait passes
            // once the URI is back at the base address.
            nav.NavigateTo("admin/users");
            var cut = _ctx.Render<Users>();
            cut.WaitForAssertion(() => Assert.Equal(nav.BaseUri, nav.Uri));
        }

        [Fact]
        public async Task AddUserValidatesThenRegistersAndTheGridListsTheUser()
        {
            var cut = await OpenPage("admin");
            cut.Find("#btnAddUser").Click();
            // The submit button starts disabled. Changing the user name and email is enough to
            // enable it.
            _dialog.WaitForAssertion(() => Assert.True(_dialog.Find("button[type=submit]").HasAttribute("disabled")));
            _dialog.Find("input[name=TxtUsername]").Change("ADMIN");
            _dialog.Find("input[name=TxtEmail]").Change("not-an-email");
            Assert.False(_dialog.Find("button[type=submit]").HasAttribute("disabled"));
            // Submitting now shows every failing rule at once. ADMIN matches an existing user
            // despite the case difference, the email is malformed, and first name and admin pages
            // are still empty.
            _dialog.Find("form").Submit();
            foreach (var text in new[] { "User name already exists in our Database", "Please, provide a valid email address", "First name field is required", "Admin Pages field is required" })
                Assert.Contains(text, _dialog.Markup);

            _dialog.Find("input[name=TxtUsername]").Change("newbie");
            _dialog.Find("input[name=TxtEmail]").Change("new.bie@example.com");
            _dialog.Find("input[name=TxtFirstName]").Change("New");
            _dialog.Find("input[name=TxtLastName]").Change("Bie");
            // Picks the admin pages value, one of the required fields reported above.
            _dialog.Find("li[aria-label='No Access']").Click();
            _dialog.Find("form").Submit();

            // The toast, the dialog's fields being gone and the new grid row together show that
            // the register call finished and the grid reloaded.
            _toasts.WaitForAssertion(() => Assert.Contains("User registerd successfully.", _toasts.Markup));
            Assert.DoesNotContain("TxtUsername", _dialog.Markup);
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tbody tr"), r => r.TextContent.Contains("newbie") && r.TextContent.Contains("new.bie@example.com")));
            // The test fails if this sign-in as the new account throws.
            await _ctx.SignIn("newbie");
        }

        [Fact]
        public async Task PickedBrandWithoutStoresGivesTheWholeBrand()
        {
            AddLocalUser();
            await OpenStores("admin", "local");
            // Only a brand is picked, with no stores. The expected ids show the whole brand
            // granted on top of store 4.
            _dialog.Find("#popup-ddBrand li[aria-label='Northwind Grill']").Click();
            _dialog.Find("form").Submit();

            _toasts.WaitForAssertion(() => Assert.Contains("Stores Added successfully.", _toasts.Markup));
            Assert.Equal(new[] { 1, 2, 3, 4 }, StoresOf(9));
        }

        [Fact]
        public async Task PickedBrandAndStoresAreAddedAndShown()
        {
            AddLocalUser();
            await OpenStores("admin", "local");
            // Before the picks, the user's access has no row for this brand.
            Assert.DoesNotContain("Northwind Grill", _dialog.Find("tbody").TextContent);
            foreach (var pick in new[] { "ddBrand li[aria-label='Northwind Grill']", "ddStores li[aria-label='Downtown']", "ddStores li[aria-label='Lakeside']" })
                await _dialog.InvokeAsync(() => _dialog.Find("#popup-" + pick).Click());
            _dialog.Find("form").Submit();

            _toasts.WaitForAssertion(() => Assert.Contains("Stores Added successfully.", _toasts.Markup));
            // Only the two picked stores join store 4, not the rest of the brand.
            Assert.Equal(new[] { 1, 2, 4 }, StoresOf(9));
            // The grid reloads after saving, so Expand is retried until the brand's row is back.
            _dialog.WaitForAssertion(() => Expand("Northwind Grill"));
            _dialog.WaitForAssertion(() => Assert.Contains("Lakeside", _dialog.Markup));
            Assert.Contains("Downtown", _dialog.Markup);
            Assert.DoesNotContain("Toronto Centre", _dialog.Find("tbody").TextContent);
        }

        [Theory]
        [InlineData("ChkAllStores_CTG", new[] { 4, 5 })]
        [InlineData("ChkAllStores", new[] { 1, 2, 3, 4, 5, 6 })]
        public async Task AssignAllStoresBoxesGiveTheirStores(string box, int[] stores)
        {
            AddLocalUser();
            await OpenStores("admin", "local");
            // The click goes to the .rz-chkbox-box found two parents up from the named input, not
            // to the input itself. No form is submitted; ticking the box saves on its own.
            _dialog.Find($"input[name={box}]").ParentElement.ParentElement.QuerySelector(".rz-chkbox-box").Click();

            _toasts.WaitForAssertion(() => Assert.Contains("All Stores Added successfully.", _toasts.Markup));
            // The brand-wide box gives 4 and 5, and the all-stores box gives every store from 1 to
            // 6.
            Assert.Equal(stores, StoresOf(9));
            _dialog.WaitForAssertion(() => Assert.Contains("Contoso Grill", _dialog.Find("tbody").TextContent));
        }

        [Fact]
        public async Task DeletingFromOwnAccessAsksThenRemovesAndRefreshesTheSidebar()
        {
            // The admin edits their own access, so the removal must also reach the cached store
            // list in storage and the sidebar, both checked at the end.
            await OpenStores("admin", "admin");
            Expand("Fabrikam Bakery");
            // Child rows render only after the expand, so the click on the first Delete is retried
            // until one exists.
            _dialog.WaitForAssertion(() => _dialog.FindAll("button").First(b => b.TextContent.Contains("Delete")).Click());
            _dialog.WaitForAssertion(() => Assert.Contains("Are you sure to delete the '12 - Old Town' from this user?", _dialog.Markup));
            // The last Yes button is taken because the confirmation renders after the grid's own
            // buttons.
            _dialog.FindAll("button").Last(b => b.TextContent.Contains("Yes")).Click();

            _toasts.WaitForAssertion(() => Assert.Contains("Stores Removed successfully.", _toasts.Markup));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, StoresOf(1));
            Assert.DoesNotContain("Old Town", _ctx.Storage.Items[StorageConstants.Local.UserStores]);
            _ctx.JSInterop.VerifyInvoke("updateTreeview");
        }

        [Fact]
        public async Task UserWithoutLocalPermissionsGetsTheGridOnly()
        {
            await OpenStores("admin", "franchisee");
            // A user without local permissions gets no brand dropdown. Expanded rows still list
            // the stores, but with no Delete button.
            Assert.Empty(_dialog.FindAll("#ddBrand"));
            Expand("Northwind Grill");
            _dialog.WaitForAssertion(() => Assert.Contains("Lakeside", _dialog.Markup));
            Assert.DoesNotContain("Delete", _dialog.Markup);
        }

        [Theory]
        [InlineData("admin/adduser/1", "TxtUsername")]
        [InlineData("admin/manage-stores/2", "Contoso Grill")]
        public async Task RoutesOpenTheirComponent(string address, string shown)
        {
            await _ctx.SignIn("admin");
            _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(address);
            // Renders App so its router picks the component for the address set just before. The
            // test only checks text that each component shows.
            var app = _ctx.Render<App>();
            app.WaitForAssertion(() => Assert.Contains(shown, app.Markup));
        }

        [Fact]
        public async Task RegisterRefusesATakenNameIgnoringCaseAndStoresWhoCreatedTheUser()
        {
            var auth = _ctx.Services.GetRequiredService<IAuthService>();
            // The mixed-case name must be refused against the existing user, and the typed name
            // must be echoed in the message.
            var taken = await auth.RegisterUser(new UserViewModel { Username = "FranchiSEE" });
            Assert.False(taken.Success);
            Assert.Equal("The user name 'FranchiSEE' already exists.", taken.Message);

            // CreatedBy must be stored as given, and the returned id must match the stored user.
            // The new user must also get the store detail view permission without asking for it.
            var added = await auth.RegisterUser(new UserViewModel { Username = "newbie", CreatedBy = 1 });
            var stored = _ctx.Db.Users.Single(u => u.Username == "newbie");
            Assert.Equal((added.Data.UserId, 1), (stored.UserId, stored.CreatedBy));
            Assert.Contains("Permissions.StoreDetail.View", stored.Permissions);
        }

        [Theory]
        [InlineData(0, new int[0], new[] { 1, 2, 3, 4, 5, 6 })]
        [InlineData(1, new int[0], new[] { 1, 2, 3, 4 })]
        [InlineData(1, new[] { 1, 2 }, new[] { 1, 2, 4 })]
        public async Task ProcessStoresPermissionsAddsTheChosenStoresOnce(int brand, int[] picked, int[] expected)
        {
            // User 3 starts with stores 1 and 4. Brand 0 with no picks must give every store, and
            // brand 1 with no picks its whole brand, 1 to 4 once merged. Brand 1 with picks 1 and
            // 2 adds only 2, since 1 is already held, giving 1, 2, 4. A second row for store 1
            // would fail the check.
            var result = await _ctx.Services.GetRequiredService<IFranchisesService>().ProcessStoresPermissions(
                new UserStoreAccessViewModel { User = 3, Brand = brand, Stores = picked.ToList(), Auditory = 1 });
            Assert.True(result.Success);
            Assert.Equal(expected, StoresOf(3));
            // Only rows the call added must carry Auditory 1. The earlier rows for stores 1 and 4
            // are left out of this check.
            Assert.All(_ctx.Db.UserStores.Where(a => a.User == 3 && a.Store != 1 && a.Store != 4), a => Assert.Equal(1, a.Auditory));
        }

        [Fact]
        public async Task DeleteStoreUserRemovesOnlyAnAssignedStore()
        {
            var service = _ctx.Services.GetRequiredService<IFranchisesService>();
            Assert.True((await service.DeleteStoreUser(new RemoveUserStoreRequest { User = 3, Store = 1 })).Success);
            // Removing store 1 leaves only store 4. The same removal again must fail with a
            // message.
            Assert.Equal(new[] { 4 }, StoresOf(3));
            var again = await service.DeleteStoreUser(new RemoveUserStoreRequest { User = 3, Store = 1 });
            Assert.False(again.Success);
            Assert.Equal("This store is not assigned to the user.", again.Message);
        }
    }
}
