// Stand-in for the app's API server: WireSock's MSI info by type, the login check and the WireSock installer.
// Its values come from appsettings.json, and each can be overridden on the command line (--Msi:core:version_code=148).
var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();

app.MapGet("api/msi/{type}", (string type, IConfiguration config) =>
{
    var msi = config.GetSection($"Msi:{type}");
    return msi.Exists()
        ? Results.Ok(new { data = new { version_code = msi.GetValue<int>("version_code"), windows_version = msi["windows_version"] } })
        : Results.NotFound();
});

app.MapPost("api/login", (Login login, IConfiguration config) =>
    login.password != null && config[$"Users:{login.email}"] == login.password ? Results.Ok() : Results.Unauthorized());

app.MapGet("api/installer", () =>
    Results.File(Path.Combine(AppContext.BaseDirectory, "wiresock-installer.exe"), "application/octet-stream"));

app.Run();

record Login(string email, string password);
