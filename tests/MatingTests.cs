/*
 * End-to-end tests of the mating endpoints, with one male sire and one female dam added before
 * each test. The tests cover create, the paged list, export with joined names, computed dates and
 * notifications, filters, import, update, archive and restore, and error answers. Export returns
 * every row matching a filter, so most tests use it to see what buildMating produced.
 */
using System.Net;
using API_SOLMEVIA.Controllers;
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Models;

namespace API_SOLMEVIA.Tests;

[Collection("api")]
public class MatingTests : ApiTest
{
    readonly ABuffAnimal sire;
    readonly ABuffAnimal dam;

    public MatingTests(ApiFactory api) : base(api)
    {
        // The dam's AnimalIdNumber, A-2, appears in the duplicate-date error text checked below.
        sire = Add(new ABuffAnimal { AnimalName = "Thor", breedRegistryNumber = "REG-S", Sex = "Male" });
        dam = Add(new ABuffAnimal { AnimalIdNumber = "A-2", AnimalName = "Bella", breedRegistryNumber = "REG-D", Sex = "Female" });
    }

    /// <summary>
    /// Mating type 2 and heat type 1 are seeded ids, so the joins find their names.
    /// </summary>
    TblMatingModel Mating(DateTime date, string result = null, bool archived = false) =>
        Add(new TblMatingModel { SireId = sire.Id, DamId = dam.Id, Date = date, MatingTypeId = 2, HeatTypeId = 1, Result = result, IsArchive = archived });

    /// <summary>
    /// Keeps the ids and date and changes Result to Open, so the update can be seen.
    /// </summary>
    object Body(TblMatingModel mating) => new { mating.Id, mating.SireId, mating.DamId, mating.Date, Result = "Open" };

    Task<List<MatingController.MatingVm>> Export(object filter) => Read<List<MatingController.MatingVm>>("/Mating/Export", filter);

    [Fact]
    public async Task CreateSavesAMatingWithDateAndYearOfNow()
    {
        // No Date or Year is sent, and the row is expected to get today's date and the current
        // year as text.
        await Answers(HttpStatusCode.OK, "saved successfully", await Post("/Mating/Create", new { SireId = sire.Id, DamId = dam.Id }));
        var saved = Db().Tbl_MatingModel.Single();
        Assert.Equal((DateTime.Today, DateTime.Now.Year.ToString(), false), (saved.Date.Value.Date, saved.Year, saved.IsArchive));
    }

    [Fact]
    public async Task MatingListPagesTheRows()
    {
        for (int i = 0; i < 25; i++)
        {
            Mating(DateTime.Today.AddDays(-i));
        }
        // 25 rows at the default page size of 10: page 2 has previous 1, next 3, 3 pages and 10
        // items. Page 3 holds the last 5 and has next 0.
        var second = Assert.Single(await Read<List<MatingController.MatingVmPagedModelVM>>("/Mating/MatingList", new { page = 2 }));
        Assert.Equal(("3", "1", "3", "10", "25", 10), (second.NextPage, second.PrevPage, second.TotalPage, second.PageSize, second.TotalRecord, second.items.Count));
        var third = Assert.Single(await Read<List<MatingController.MatingVmPagedModelVM>>("/Mating/MatingList", new { page = 3 }));
        Assert.Equal(("0", 5), (third.NextPage, third.items.Count));
    }

    [Fact]
    public async Task ExportReturnsEveryRowWithItsNames()
    {
        var user = Add(new TblUsersModel { Fname = "Juan", Lname = "Cruz" });
        var technician = Add(new TblTechnician { UserId = user.Id });
        // This row has no Date but fills every lookup, so each joined name and the user's full
        // name can be checked on it.
        Add(new TblMatingModel { SireId = sire.Id, DamId = dam.Id, DamTagNo = "TAG-1", MatingTypeId = 2, HeatTypeId = 2, AiTechnicianId = technician.Id, ConfirmBy = "Vet", IsArchive = false });
        for (int i = 0; i < 11; i++)
        {
            Mating(DateTime.Today.AddDays(-i));
        }
        // The archived row is left out of the default export, which leaves 12 rows.
        Mating(DateTime.Today, archived: true);
        var rows = await Export(new { });
        Assert.Equal(12, rows.Count);
        var row = rows[0];
        Assert.Equal(("REG-S", "Thor", "REG-D", "Bella", "TAG-1"), (row.SireRegisterNumber, row.SireName, row.DamRegisterNumber, row.DamName, row.DamTagNumber));
        Assert.Equal(("Artificial Insemination", "Synchronized Heat", technician.Id, "Juan Cruz", "Vet"), (row.MatingType, row.HeatType, row.TechnicianId, row.TechnicianName, row.ConfirmedBy));
    }

    [Fact]
    public async Task ComputedDatesMonthsAndNotifications()
    {
        // Mated 11 months ago with result pregnant in lower case and no diagnosis: diagnosis fell
        // due at 60 days, so it gets notice 1 even though calving at 310 days is also past, and
        // months pregnant is 11.
        var diagnosisDue = Mating(DateTime.Today.AddMonths(-11), "pregnant");
        // Diagnosed, and 320 days since mating, so past the 310-day calving date: it gets notice
        // 2.
        var calvingDue = Add(new TblMatingModel { Date = DateTime.Today.AddDays(-320), PdActualDate = DateTime.Today, Result = "Pregnant", IsArchive = false });
        // Same dates but already calved, so it has no months pregnant and no notice.
        var calved = Add(new TblMatingModel { Date = DateTime.Today.AddDays(-320), PdActualDate = DateTime.Today, ActualCalvingDate = DateTime.Today, Result = "Pregnant", IsArchive = false });
        // Mated today with ids that match nothing: 0 months pregnant, no notice since diagnosis is
        // 60 days off, and every joined name null.
        var recent = Add(new TblMatingModel { SireId = 999, DamId = 999, MatingTypeId = 9, AiTechnicianId = 999, Date = DateTime.Today, Result = "Pregnant", IsArchive = false });
        var rows = (await Export(new { })).ToDictionary(m => m.Id);

        var due = rows[diagnosisDue.Id];
        Assert.Equal((diagnosisDue.Date.Value.AddDays(60), diagnosisDue.Date.Value.AddDays(310)), (due.PdExpectedDate.Value, due.ExpectedCalvingDate.Value));
        Assert.Equal((11, 1, "Pregnancy diagnosis is due"), (due.MonthsPregnant, due.Notification, due.NotificationDescription));
        Assert.Equal((2, "Calving is due"), (rows[calvingDue.Id].Notification, rows[calvingDue.Id].NotificationDescription));
        Assert.Equal((null, null), (rows[calved.Id].MonthsPregnant, rows[calved.Id].Notification));
        var unknown = rows[recent.Id];
        Assert.Equal((0, null), (unknown.MonthsPregnant, unknown.Notification));
        // new string[5] is five nulls.
        Assert.Equal(new string[5], new[] { unknown.SireName, unknown.DamRegisterNumber, unknown.MatingType, unknown.HeatType, unknown.TechnicianName });
    }

    [Fact]
    public async Task FiltersNarrowTheList()
    {
        // The chosen row was mated 5 months ago at midnight, with type 1 and result pregnant. The
        // other row is one month old, Open and type 2. Each filter below selects a field where
        // only the chosen row matches, with both range ends on the same day because ranges are
        // inclusive.
        var day = DateTime.Today.AddMonths(-5);
        var chosen = Add(new TblMatingModel { SireId = sire.Id, DamId = dam.Id, DamTagNo = "TAG-ONE", Date = day, MatingTypeId = 1, Result = "Pregnant", IsArchive = false });
        Mating(DateTime.Today.AddMonths(-1), "Open");
        // Date-only text parses to midnight, the same time as the stored dates.
        string Text(DateTime date) => date.ToString("yyyy-MM-dd");
        var filters = new object[]
        {
            new { MatingTypeId = 1 },
            new { PdResult = "PREGNANT" },
            new { MatingStartDate = Text(day), MatingEndDate = Text(day) },
            new { PDStartDate = Text(day.AddDays(60)), PDEndDate = Text(day.AddDays(60)) },
            new { CalvinStartDate = Text(day.AddDays(310)), CalvinEndDate = Text(day.AddDays(310)) },
            new { MonthsPergnantStart = "5", MonthsPergnantEnd = "5" },
            new { search = "tag-one" },
        };
        foreach (var filter in filters)
        {
            Assert.Equal(chosen.Id, Assert.Single(await Export(filter)).Id);
        }
    }

    [Fact]
    public async Task ImportSavesEveryMating()
    {
        var response = await Post("/Mating/Import", new[] { new { SireId = sire.Id, DamId = dam.Id }, new { SireId = sire.Id, DamId = dam.Id } });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Both rows are expected to be saved with IsArchive false and CreatedBy 1, though the body
        // sends neither.
        Assert.Equal(2, Db().Tbl_MatingModel.Count(m => m.IsArchive == false && m.CreatedBy == 1));
    }

    [Fact]
    public async Task UpdateSavesAMatingWithItsOwnDamAndDate()
    {
        var mating = Mating(DateTime.Today, "Pregnant");
        await Answers(HttpStatusCode.OK, "updated successfully", await Post("/Mating/Update", Body(mating)));
        Assert.Equal("Open", Db().Tbl_MatingModel.Single().Result);
    }

    [Fact]
    public async Task ArchiveAndRestoreMoveTheMatingBetweenLists()
    {
        var mating = Mating(DateTime.Today);
        await Answers(HttpStatusCode.OK, "archived successfully", await Post("/Mating/Archive", new[] { new { mating.Id } }));
        Assert.Empty(await Export(new { isArchive = false }));
        Assert.Single(await Export(new { isArchive = true }));
        await Answers(HttpStatusCode.OK, "restored successfully", await Post("/Mating/Restore", new[] { new { mating.Id } }));
        Assert.Single(await Export(new { isArchive = false }));
    }

    [Fact]
    public async Task ErrorAnswers()
    {
        var first = Mating(DateTime.Today.AddDays(-1));
        var second = Mating(DateTime.Today);
        // A female's id given as sire, or a male's id given as dam, is expected to answer 404
        // naming that id.
        await Answers(HttpStatusCode.NotFound, $"SireId: {dam.Id} not found!", await Post("/Mating/Create", new { SireId = dam.Id, DamId = dam.Id }));
        await Answers(HttpStatusCode.NotFound, $"DamId: {sire.Id} not found!", await Post("/Mating/Create", new { SireId = sire.Id, DamId = sire.Id }));
        // The same dam on an existing mating's date is refused, both on Create and on Update of
        // another row.
        await Answers(HttpStatusCode.BadRequest, "dam register number A-2 already exists", await Post("/Mating/Create", new { SireId = sire.Id, DamId = dam.Id, first.Date }));
        await Answers(HttpStatusCode.BadRequest, "already exists on this date", await Post("/Mating/Update", Body(new TblMatingModel { Id = second.Id, SireId = sire.Id, DamId = dam.Id, Date = first.Date })));
        await Answers(HttpStatusCode.NotFound, "Matting Id: 999 not found", await Post("/Mating/Update", new { Id = 999 }));
        await Answers(HttpStatusCode.BadRequest, "are already on the active list", await Post("/Mating/Restore", new[] { new { first.Id } }));
        await Post("/Mating/Archive", new[] { new { first.Id } });
        await Answers(HttpStatusCode.BadRequest, "are already archived", await Post("/Mating/Archive", new[] { new { first.Id } }));
        await Answers(HttpStatusCode.NotFound, "Matting Id: 999 not found", await Post("/Mating/Archive", new[] { new { Id = 999 } }));
        // An unparsable mating date makes DateTime.Parse throw in buildMating, and the list
        // endpoint is expected to answer 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post("/Mating/MatingList", new { MatingStartDate = "not a date", MatingEndDate = "2026-01-01" })).StatusCode);
    }
}
