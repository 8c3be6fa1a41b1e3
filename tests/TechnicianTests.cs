/*
 * Exercises the technician endpoints over HTTP against the test database: registering, the paged
 * list, export with filters and sorting, archiving, restoring, updating, deleting and their error
 * answers. Each test seeds rows through the base class's Add, mostly via the Technician helper
 * that pairs a user with a technician. It then calls an endpoint and checks the response, or
 * rereads the table through Db(). The calls to Single on the technician table rely on each test
 * starting with no technicians.
 */
using System.Net;
using System.Net.Http.Json;
using API_SOLMEVIA.ApplicationModels;
using API_SOLMEVIA.Controllers;
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Models;

namespace API_SOLMEVIA.Tests;

[Collection("api")]
public class TechnicianTests(ApiFactory api) : ApiTest(api)
{
    /// <summary>
    /// Empty object sent as sortBy, so requests carry a sort object with no field; the list is then
    /// expected newest-registered first.
    /// </summary>
    static readonly object NoSort = new { };

    /// <summary>
    /// Creates the user first so the technician can point at its Id. Date_Registered is today minus
    /// daysAgo, so daysAgo 2 means two days back.
    /// </summary>
    TblTechnician Technician(string firstname, int center = 1, int daysAgo = 0, bool deleted = false)
    {
        var user = Add(new TblUsersModel { Fname = firstname, Lname = "Cruz", Address = "Nueva Ecija", Cno = "0917", Email = firstname + "@example.com", FilePath = "photo.png", CenterId = center });
        return Add(new TblTechnician { UserId = user.Id, OtherContactNumber = "0918", Date_Registered = DateTime.Today.AddDays(-daysAgo), IsDeleted = deleted });
    }

    /// <summary>
    /// Keeps first names in response order so tests can assert ordering as well as membership.
    /// </summary>
    async Task<string[]> Names(object filter) =>
        (await Read<List<TechnicianController.TblTechnicianVM>>("/Technician/Export", filter)).Select(t => t.Firstname).ToArray();

    [Fact]
    public async Task RegisteringAddsTechniciansForUsersOnce()
    {
        var user = Add(new TblUsersModel { Fname = "Juan" });
        var first = Assert.Single(await Read<List<StatusMessageModel>>("/Technician/Registering", new[] { new { UserId = user.Id } }));
        // The first registration answers status "1" with the new technician's id as a string.
        Assert.Equal((Db().TblTechnicians.Single().Id.ToString(), "1"), (first.Id, first.Status));
        var again = Assert.Single(await Read<List<StatusMessageModel>>("/Technician/Registering", new[] { new { UserId = user.Id } }));
        // Registering the same user again answers status "2".
        Assert.Equal("2", again.Status);
    }

    [Fact]
    public async Task TechnicianListCarriesTheUserAndPages()
    {
        var technician = Technician("Juan");
        var one = Assert.Single(await Read<List<TechnicianController.TechniciansPagedModelVM>>("/Technician/TechnicianList", new { sortBy = NoSort }));
        // With one row and the default page size, "0" marks the missing next and previous pages.
        Assert.Equal(("1", "0", "0", "1"), (one.CurrentPage, one.NextPage, one.PrevPage, one.TotalPage));
        var row = Assert.Single(one.items);
        Assert.Equal((technician.Id, "Juan", "Cruz", "Nueva Ecija", "photo.png"), (row.Id, row.Firstname, row.Lastname, row.Address, row.Photo));
        Assert.Equal(("0917", "0918", "Juan@example.com", 1), (row.ContactNumber, row.OtherContactNumber, row.Email, row.Center));
        Technician("Maria");
        var paged = Assert.Single(await Read<List<TechnicianController.TechniciansPagedModelVM>>("/Technician/TechnicianList", new { pageSize = 1, sortBy = NoSort }));
        // A page size of 1 over two technicians gives two pages, with next page "2" and one item.
        Assert.Equal(("2", "2", 1), (paged.NextPage, paged.TotalPage, paged.items.Count));
    }

    [Fact]
    public async Task ExportReturnsEveryTechnician()
    {
        // Eleven rows, with no paging values sent, are all expected back from export.
        for (int i = 0; i < 11; i++)
        {
            Technician("T" + i);
        }
        Assert.Equal(11, (await Names(new { sortBy = NoSort })).Length);
    }

    [Fact]
    public async Task FiltersAndSorting()
    {
        // Ana is in center 2; Ben is the only deleted row and the most recently registered, Carlo
        // the oldest.
        var ana = Technician("Ana", center: 2, daysAgo: 2);
        Technician("Carlo", daysAgo: 3);
        Technician("Ben", daysAgo: 1, deleted: true);
        Assert.Equal(new[] { "Ana" }, await Names(new { centerId = 2, sortBy = NoSort }));
        Assert.Equal(new[] { "Ana" }, await Names(new { ana.Id, sortBy = NoSort }));
        // isArchive true keeps deleted rows only, false keeps the rest, and leaving it out returns
        // both.
        Assert.Equal(new[] { "Ben" }, await Names(new { isArchive = true, sortBy = NoSort }));
        Assert.Equal(new[] { "Ana", "Carlo" }, await Names(new { isArchive = false, sortBy = NoSort }));
        Assert.Equal(new[] { "Ben", "Ana", "Carlo" }, await Names(new { sortBy = NoSort }));
        // The field name is matched in either letter case.
        Assert.Equal(new[] { "Ana", "Ben", "Carlo" }, await Names(new { sortBy = new { Field = "firstname", Sort = "asc" } }));
        Assert.Equal(new[] { "Carlo", "Ben", "Ana" }, await Names(new { sortBy = new { Field = "Firstname", Sort = "desc" } }));
        // Dina's user has only a first name set, and the search for "An" still returns just Ana.
        Add(new TblTechnician { UserId = Add(new TblUsersModel { Fname = "Dina" }).Id });
        Assert.Equal(new[] { "Ana" }, await Names(new { searchParam = "An", sortBy = NoSort }));
    }

    [Fact]
    public async Task ArchivingAndRestoringRunTheGivenSql()
    {
        var technician = Technician("Juan");
        // Archiving takes a list of ids with who deleted them and echoes the id back.
        var archived = Assert.Single(await Read<List<StatusMessageModel>>("/Technician/Archiving", new[] { new { technician.Id, deletedBy = 7 } }));
        Assert.Equal(technician.Id.ToString(), archived.Id);
        var saved = Db().TblTechnicians.Single();
        // Only the date part of DeletedAt is compared, so the time of day does not matter.
        Assert.Equal((true, 7, DateTime.Today), (saved.IsDeleted, saved.DeletedBy, saved.DeletedAt.Value.Date));
        Assert.Empty(await Names(new { isArchive = false, sortBy = NoSort }));
        Assert.Single(await Names(new { isArchive = true, sortBy = NoSort }));

        // Restoring clears IsDeleted and records who restored it and when.
        await Answers(HttpStatusCode.OK, "Restoration Successful!", await Post("/Technician/Restoring", new[] { new { technician.Id, restoredBy = 8 } }));
        saved = Db().TblTechnicians.Single();
        Assert.Equal((false, 8, DateTime.Today), (saved.IsDeleted, saved.RestoredBy, saved.RestoredAt.Value.Date));
    }

    [Fact]
    public async Task UpdatingSavesTheChangedTechnician()
    {
        var technician = Technician("Juan");
        technician.OtherContactNumber = "0999";
        // The route id must match the id of the technician in the body array.
        var response = await Client.PutAsJsonAsync($"/Technician/Updating/{technician.Id}", new[] { technician });
        await Answers(HttpStatusCode.OK, "Update Successful!", response);
        Assert.Equal("0999", Db().TblTechnicians.Single().OtherContactNumber);
    }

    [Fact]
    public async Task DeletingRemovesTheTechnician()
    {
        var technician = Technician("Juan");
        await Answers(HttpStatusCode.OK, "Deletion Successful!", await Post("/Technician/Deleting", new[] { new { technician.Id } }));
        Assert.Empty(Db().TblTechnicians);
    }

    [Fact]
    public async Task ErrorAnswers()
    {
        var technician = Technician("Juan");
        foreach (var action in new[] { "Archiving", "Restoring", "Deleting" })
        {
            // Posting an empty list to any of the three actions answers 500 with "No Data!".
            await Answers(HttpStatusCode.InternalServerError, "No Data!", await Post("/Technician/" + action, Array.Empty<object>()));
        }
        // A route id that differs from the body's id answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PutAsJsonAsync($"/Technician/Updating/{technician.Id + 1}", new[] { technician })).StatusCode);
        technician.Id = 999;
        // Matching ids with no such row answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PutAsJsonAsync("/Technician/Updating/999", new[] { technician })).StatusCode);
    }
}
