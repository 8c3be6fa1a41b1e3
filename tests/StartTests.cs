/*
 * Checks the API's entry gate: a bare client from the factory gets 401, while the base class's
 * Read helper reaches the growth controller.
 */
using System.Net;
using System.Net.Http.Json;
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Models;

namespace API_SOLMEVIA.Tests;

[Collection("api")]
public class StartTests(ApiFactory api) : ApiTest(api)
{
    [Fact]
    public async Task RequestWithoutTheKeyIsRefused()
    {
        var response = await Api.CreateClient().PostAsJsonAsync("/Growth/GrowthRecordList", new { });
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task RequestWithTheKeyReachesTheController()
    {
        // Stores an eleven-month-old male animal; the test expects exactly one status for its id,
        // named Male Calf.
        var calf = Add(new ABuffAnimal { Sex = "Male", DateOfBirth = DateTime.Now.AddMonths(-11) });
        var statuses = await Read<List<GworthStatusModel>>("/Growth/GrowthStatus", new { calf.Id });
        Assert.Equal("Male Calf", Assert.Single(statuses).StatusName);
    }
}
