/*
 * Starts the WebAssembly client. It mounts App and the head outlet, gives HttpClient the host's
 * base address so relative API routes resolve, and registers the client services.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using QuanoRia.Royalty.Client;
using QuanoRia.Royalty.Client.Extensions;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
builder.Services.AddClientServices();

await builder.Build().RunAsync();
