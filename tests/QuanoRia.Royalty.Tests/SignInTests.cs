using Blazored.Toast;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using QuanoRia.Royalty.Client;
using QuanoRia.Royalty.Client.Pages;
using QuanoRia.Royalty.Client.Pages.Account;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Client.Shared;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using Xunit;

namespace QuanoRia.Royalty.Tests
{
    public class SignInTests
    {
        private static NavigationManager Navigation(AppContext ctx) => ctx.Services.GetRequiredService<NavigationManager>();

        [Fact]
        public async Task WorldManagerPopupSignsInAndLoginSendsHome()
        {
            using var ctx = new AppContext();
            var url = await ctx.Services.GetRequiredService<IAuthService>().GetWorldManagerAuthUrl();
            var picked = await ctx.Stub.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }).GetAsync(url + "?user=2");
            Navigation(ctx).NavigateTo(picked.Headers.Location!.ToString());

            var popup = ctx.Render<ExternalLogin>();
            popup.WaitForAssertion(() => ctx.JSInterop.VerifyInvoke("closePopupLogin"));
            popup.Find("#btnLogin").Click();

            popup.WaitForAssertion(() => Assert.EndsWith("account/login/true", Navigation(ctx).Uri));
            Assert.Contains(StorageConstants.Local.AuthToken, ctx.Storage.Items.Keys);
            Assert.Contains("Downtown", ctx.Storage.Items[StorageConstants.Local.UserStores]);
            Assert.DoesNotContain(StorageConstants.Auth.AuthCode, ctx.Storage.Items.Keys);
            ctx.Render<Login>(p => p.Add(x => x.Redirect, true));
            Assert.Equal("http://localhost/", Navigation(ctx).Uri);
        }

        [Theory]
        [InlineData("franchisee", null)]
        [InlineData("", "You must specify your user name")]
        [InlineData("nobody", "The user 'nobody' was not found.")]
        public async Task UserNameSignInWhenProviderSignInIsOff(string userName, string toast)
        {
            using var ctx = new AppContext();
            var stub = ctx.Stub.WithWebHostBuilder(b => b.UseSetting("ProviderSignIn", "false"));
            ctx.Services.AddScoped(_ => stub.CreateClient());
            var toasts = ctx.Render<BlazoredToasts>();
            var login = ctx.Render<ExternalLogin>();

            login.WaitForAssertion(() => login.Find("#txtUserName").Change(userName));
            await login.Find("#BtnLoginAs").ClickAsync(new());

            Assert.Empty(ctx.JSInterop.Invocations["PopupCenter"]);
            if (toast == null)
                login.WaitForAssertion(() => Assert.EndsWith("account/login/true", Navigation(ctx).Uri));
            else
                toasts.WaitForAssertion(() => Assert.Contains(toast, toasts.Markup));
            Assert.Equal(toast == null, ctx.Storage.Items.ContainsKey(StorageConstants.Local.AuthToken));
        }

        [Theory]
        [InlineData("franchisee", false)]
        [InlineData("guest", true)]
        public async Task HomeShowsWelcomeAndNotAllowedText(string user, bool notAllowed)
        {
            using var ctx = new AppContext();
            await ctx.SignIn(user);
            var home = ctx.Render<QuanoRia.Royalty.Client.Pages.Index>();
            home.WaitForAssertion(() => Assert.Contains("Royalty Management Application!", home.Markup));
            Assert.Equal(notAllowed, home.Markup.Contains("not allowed to access this application"));
        }

        [Fact]
        public async Task LayoutShowsHeaderSidebarTreeAndFooter()
        {
            using var ctx = new AppContext();
            await ctx.SignIn("approver");
            await ctx.Storage.SetItemAsync(StorageConstants.Local.StoreSelected, Utils.Base64Encode("5"));
            var layout = ctx.Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b => b.AddContent(0, "page body"))));

            layout.WaitForAssertion(() => Assert.Contains("Alex Approver", layout.Markup));
            Assert.Contains("Royalty Management Dashboard", layout.Markup);
            Assert.Contains("mt-2 d-none", layout.Find("#sidebar-menu").ClassName);
            Assert.Contains("220 - Mall West", layout.Markup);
            Assert.Contains("page body", layout.Markup);
            Assert.NotNull(layout.Find("footer"));

            layout.Find("#txtSeachStores").Input("5 - l");

            layout.WaitForAssertion(() => Assert.Contains("105 - Lakeside", layout.Markup), TimeSpan.FromSeconds(3));
            Assert.DoesNotContain("101 - Downtown", layout.Markup);
            Assert.DoesNotContain("Mall West", layout.Markup);
        }

        [Theory]
        [InlineData("admin", true, false)]
        [InlineData("franchisee", false, false)]
        [InlineData("guest", false, true)]
        public async Task SidebarMenusFollowThePermissions(string user, bool adminMenu, bool noTree)
        {
            using var ctx = new AppContext();
            await ctx.SignIn(user);
            var sidebar = ctx.Render<SideBar>();
            sidebar.WaitForAssertion(() => Assert.NotEmpty(sidebar.Find("p.username-side").TextContent));
            Assert.Equal(!adminMenu, sidebar.Find("#sidebar-menu").ClassList.Contains("d-none"));
            Assert.Equal(noTree, sidebar.FindAll("#btnRefreshStores").Count == 0);
            Assert.DoesNotContain("Dashboard", sidebar.Markup);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task LogoutEndsTheSessionAndSignedInPagesAreRefused(bool fromSidebar)
        {
            using var ctx = new AppContext();
            await ctx.SignIn("franchisee");
            var app = ctx.Render<App>();
            app.WaitForAssertion(() => Assert.Contains("Frank Owner", app.Markup));

            if (fromSidebar)
                app.Find("a.logout-container").Click();
            else
                Navigation(ctx).NavigateTo("account/logout");
            app.WaitForAssertion(() => Assert.EndsWith("account/login", Navigation(ctx).Uri), TimeSpan.FromSeconds(5));
            Assert.Empty(ctx.Storage.Items);

            Navigation(ctx).NavigateTo("/");
            app.WaitForAssertion(() => Assert.EndsWith("account/login", Navigation(ctx).Uri));
        }

        [Fact]
        public void UnknownRouteShowsTheNotFoundPage()
        {
            using var ctx = new AppContext();
            ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/no/such/page");
            var app = ctx.Render<App>();
            app.WaitForAssertion(() => Assert.Contains("Oops! You're lost", app.Markup));
        }
    }
}
