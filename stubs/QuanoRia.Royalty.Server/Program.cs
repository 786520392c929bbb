// Stand-in back end: hosts the client and answers every API route it calls from in-memory data
// seeded from seed.json. Sign-in providers are plain stand-in pages (Api/AuthApi.cs).
using QuanoRia.Royalty.Server;
using QuanoRia.Royalty.Server.Api;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton(_ => Db.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
builder.Services.AddSingleton<Tokens>();

builder.WebHost.UseStaticWebAssets();
var app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

AuthApi.Map(app);
StoreApi.Map(app);
FilesApi.Map(app);
AdjustmentsApi.Map(app);
BrandApi.Map(app);
AdminApi.Map(app);
LookupApi.Map(app);

app.MapFallbackToFile("index.html");
app.Run();

public partial class Program { }
