using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using QuanoRia.Royalty.Client.Extensions;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Server;
using QuanoRia.Royalty.Shared.Auth.Requests;

namespace QuanoRia.Royalty.Tests
{
    /// <summary>
    /// The client's own registrations, as Program.cs makes them, with the HttpClient pointed at
    /// the stand-in back end run in-process (fresh data for every test) and local storage kept in
    /// memory. Browser functions answer loosely.
    /// </summary>
    public class AppContext : BunitContext
    {
        public WebApplicationFactory<Program> Stub { get; } = new();
        public InMemoryLocalStorage Storage { get; } = new();
        public Db Db => Stub.Services.GetRequiredService<Db>();

        /// <summary>
        /// Today, or in a year's first weeks a day with four of its weeks begun, the oldest
        /// closed. Tests that need past and closed weeks set it as the stand-in's Db.Today; the
        /// client keeps the real date.
        /// </summary>
        public static readonly DateTime DayWithPastWeeks = new[] { DateTime.Today, Db.FiscalYearStart(DateTime.Today.Year).AddDays(23) }.Max();

        public AppContext()
        {
            DefaultWaitTimeout = TimeSpan.FromSeconds(10);
            Stub.Server.PreserveExecutionContext = true;
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.RemoveAll<IAuthorizationService>();
            Services.RemoveAll<IAuthorizationPolicyProvider>();
            Services.AddClientServices();
            Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
            Services.AddSingleton<ILocalStorageService>(Storage);
            Services.AddScoped(_ => Stub.CreateClient());
        }

        /// <summary>
        /// Signs the seeded user in by user name, through the client's AuthService.
        /// </summary>
        public async Task SignIn(string userName)
        {
            var result = await Services.GetRequiredService<IAuthService>().GetLoginAsJWTAsync(new WmLoginAsRequest { UserName = userName, Token = "", UserId = 0 }, false);
            Xunit.Assert.True(result.Success, result.Message);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                Stub.Dispose();
        }
    }
}
