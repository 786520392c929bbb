/*
 * Registers the storage, toast, Radzen and authorization libraries and the client's own services
 * in one call. All of them are scoped, and in WebAssembly a scope lasts as long as the app, so
 * each service acts as one shared instance.
 */
using Blazored.LocalStorage;
using Blazored.Toast;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using Radzen;

namespace QuanoRia.Royalty.Client.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The client's services, as Program.cs registers them beside its HttpClient.
        /// </summary>
        public static IServiceCollection AddClientServices(this IServiceCollection services)
        {
            services.AddBlazoredLocalStorage();
            services.AddBlazoredToast();
            services.AddRadzenComponents();
            services.AddAuthorizationCore();
            services.AddScoped<CustomAuthStateProvider>();
            // Resolves the same CustomAuthStateProvider instance, so the framework and pages that
            // inject CustomAuthStateProvider directly, such as Users, share one state.
            services.AddScoped<AuthenticationStateProvider>(s => s.GetRequiredService<CustomAuthStateProvider>());
            services.AddScoped<IAuthService, AuthService>();
            services.AddScoped<IFranchisesService, FranchisesService>();
            services.AddScoped<ISaleServices, SaleServices>();
            return services;
        }
    }
}
