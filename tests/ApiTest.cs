/*
 * Shared setup for the API tests. One ApiFactory per api collection hosts the app against a
 * temporary SQLite file and upload folder. Each test's constructor deletes and recreates that
 * database, so only the seed rows remain. Helpers insert rows through a fresh context, post JSON,
 * and check status codes and body text.
 */
using System.Net;
using System.Net.Http.Json;
using API_SOLMEVIA.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace API_SOLMEVIA.Tests;

// Hosts the real Program on a SQLite file and an upload folder of its own.
public class ApiFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Each factory gets a new temp folder, and the collection fixture shares one factory, so every
    /// test in the collection uses the same database file.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory("solmevia").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + Path.Combine(Folder, "test.db"));
        builder.UseSetting("UploadPath", Path.Combine(Folder, "uploads"));
    }
}

/// <summary>
/// Tests in one xUnit collection run one at a time, which matters because each one wipes the shared
/// database.
/// </summary>
[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory> { }

// Each test starts on a new database with only the seed rows, and a client that sends the key.
public abstract class ApiTest
{
    protected readonly ApiFactory Api;
    protected readonly HttpClient Client;

    protected ApiTest(ApiFactory api)
    {
        Api = api;
        Client = api.CreateClient();
        Client.DefaultRequestHeaders.Add("ApiKey", api.Services.GetRequiredService<IConfiguration>()["ApiKey"]);
        using var db = Db();
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();
    }

    /// <summary>
    /// Each call opens a new scope, so a read sees rows as the app saved them, not entities cached
    /// by an earlier context.
    /// </summary>
    protected SOLMEVIA_DEVContext Db() => Api.Services.CreateScope().ServiceProvider.GetRequiredService<SOLMEVIA_DEVContext>();

    protected T Add<T>(T row) where T : class
    {
        using var db = Db();
        db.Add(row);
        db.SaveChanges();
        // Returns the same object, whose generated Id SaveChanges has filled in.
        return row;
    }

    protected Task<HttpResponseMessage> Post(string url, object body) => Client.PostAsJsonAsync(url, body);

    protected async Task<T> Read<T>(string url, object body)
    {
        var response = await Post(url, body);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<T>();
    }

    protected async Task Answers(HttpStatusCode status, string text, HttpResponseMessage response)
    {
        Assert.Equal(status, response.StatusCode);
        Assert.Contains(text, await response.Content.ReadAsStringAsync());
    }
}
