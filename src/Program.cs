/*
 * Starts the web API. The configuration goes to DbManager first; then controllers, a SQLite data
 * context and an API-key authentication scheme are registered. After building, the database is
 * created with its seed rows and the upload folder is made before requests are served.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using API_SOLMEVIA.Data;
using API_SOLMEVIA.Manager;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

var builder = WebApplication.CreateBuilder(args);
// Must run before the upload-folder step below, which reads UploadPath through DbManager's static
// settings.
DbManager.Settings = builder.Configuration;

builder.Services.AddControllers();
builder.Services.AddDbContext<SOLMEVIA_DEVContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddAuthentication("ApiKey").AddScheme<AuthenticationSchemeOptions, ApiKeyHandler>("ApiKey", null);
builder.Services.AddAuthorization(options => options.AddPolicy("ApiKey", policy => policy.RequireAuthenticatedUser()));

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the tables and seed rows only when the database does not exist; an
    // existing database is left as it is.
    scope.ServiceProvider.GetRequiredService<SOLMEVIA_DEVContext>().Database.EnsureCreated();
}
// Creates the upload folder if it is absent and leaves an existing one untouched.
Directory.CreateDirectory(new DbManager().UploadPathURL);

app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program { }

// Passes a request whose ApiKey header equals the ApiKey setting; the "ApiKey" policy answers any other with 401.
class ApiKeyHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IConfiguration configuration)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string key = configuration["ApiKey"];
        if (string.IsNullOrEmpty(key) || Request.Headers["ApiKey"] != key)
        {
            return Task.FromResult(AuthenticateResult.NoResult());
        }
        // A ClaimsIdentity given an authentication type counts as authenticated even without
        // claims, which is what the policy requires.
        var identity = new ClaimsIdentity(Scheme.Name);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
    }
}
