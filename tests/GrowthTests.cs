/*
 * End-to-end tests of the growth endpoints. Helpers add animals of a chosen sex, age and
 * pregnancy, plus growth records for them. The tests cover create, the paged list, export,
 * filters, import, update, archive and restore, the status suggestion and error answers. Export
 * returns every row matching a filter object, so most tests use it to see the list.
 */
using System.Net;
using API_SOLMEVIA.Controllers;
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Models;

namespace API_SOLMEVIA.Tests;

[Collection("api")]
public class GrowthTests(ApiFactory api) : ApiTest(api)
{
    /// <summary>
    /// DateOfBirth is now minus ageInMonths, so the computed age lands on that count. The registry
    /// number joins sex and age, for example REG-Female30, so each animal can be told apart.
    /// </summary>
    ABuffAnimal Animal(string sex = "Female", int ageInMonths = 30, bool pregnant = false) =>
        Add(new ABuffAnimal { breedRegistryNumber = "REG-" + sex + ageInMonths, Sex = sex, DateOfBirth = DateTime.Now.AddMonths(-ageInMonths), IsPregnant = pregnant });

    /// <summary>
    /// The defaults give Heifer status 6, a weighing date of now, and a fixed DateCreated that the
    /// update test expects to survive.
    /// </summary>
    GrowthModel Record(int animalId, string tagNo = "T-1", int statusId = 6, DateTime? weighingDate = null, bool archived = false) =>
        Add(new GrowthModel { AnimalId = animalId, TagNo = tagNo, GworthStatusId = statusId, WeighingDate = weighingDate ?? DateTime.Now, Pen = "Pen A", DateCreated = new DateTime(2026, 1, 1), IsArchive = archived });

    Task<List<GrowthController.GrowthVm>> Export(object filter) => Read<List<GrowthController.GrowthVm>>("/Growth/Export", filter);

    [Fact]
    public async Task CreateSavesARecordForAnExistingAnimal()
    {
        var animal = Animal();
        // The body omits IsArchive, yet the saved row is expected to hold false, not null.
        await Answers(HttpStatusCode.OK, "save successfully", await Post("/Growth/Create", new { AnimalId = animal.Id, TagNo = "T-9", GworthStatusId = 6 }));
        var saved = Db().Tbl_GrowthModel.Single();
        Assert.Equal(("T-9", false), (saved.TagNo, saved.IsArchive));
    }

    [Fact]
    public async Task GrowthRecordListJoinsTheAnimalAndStatusAndPages()
    {
        var animals = new[] { Animal(ageInMonths: 30), Animal(ageInMonths: 31), Animal(ageInMonths: 32) };
        foreach (var animal in animals)
        {
            Record(animal.Id);
        }
        // Three records with pageSize 2: the first page reports current 1, next 2, previous 0, 2
        // pages (3/2 rounded up), size 2 and 3 records, all as strings. 0 marks a missing page.
        var first = Assert.Single(await Read<List<GrowthController.GrowthVmPagedModelVM>>("/Growth/GrowthRecordList", new { pageSize = 2 }));
        Assert.Equal(("1", "2", "0", "2", "2", "3"), (first.CurrentPage, first.NextPage, first.PrevPage, first.TotalPage, first.PageSize, first.TotalRecord));
        var row = first.items[0];
        Assert.Equal(("REG-Female30", "Female", animals[0].DateOfBirth, "Heifer"), (row.RegisterNo, row.Sex, row.BirthDate, row.StatusName));
        // Age comes back as text, and a 30-month-old animal may read anywhere from 30 to 31
        // depending on the part month.
        Assert.InRange(double.Parse(row.AgeInMonth), 30, 31);
        var last = Assert.Single(await Read<List<GrowthController.GrowthVmPagedModelVM>>("/Growth/GrowthRecordList", new { page = 2, pageSize = 2 }));
        // Page 2 is the last page: next is 0, previous is 1, and it holds the one remaining
        // record.
        Assert.Equal(("0", "1"), (last.NextPage, last.PrevPage));
        Assert.Single(last.items);
    }

    [Fact]
    public async Task ExportReturnsEveryRowOfTheChosenList()
    {
        // Twelve records with only the first one archived: the default export returns all 11
        // active rows unpaged, and isArchive true returns the one archived row.
        for (int i = 0; i < 12; i++)
        {
            Record(Animal(ageInMonths: i).Id, archived: i == 0);
        }
        Assert.Equal(11, (await Export(new { })).Count);
        Assert.Single(await Export(new { isArchive = true }));
    }

    [Fact]
    public async Task FiltersNarrowTheList()
    {
        var male = Animal("Male", 20);
        var female = Animal("Female", 40);
        // The male (20 months, status 3, weighed inside the weighing range) and the female (40
        // months, status 6, weighed outside it) differ on every filtered field, so each filter
        // must return only the male's record.
        var maleRecord = Record(male.Id, "T-7", 3, new DateTime(2026, 5, 1));
        Record(female.Id, "T-8", 6, new DateTime(2026, 7, 1));
        var filters = new object[]
        {
            new { TagNo = "T-7" },
            new { Sex = "Male" },
            new { StartBirthDate = DateTime.Now.AddMonths(-25), EndBirthDate = DateTime.Now.AddMonths(-15) },
            new { StartWeighingDate = new DateTime(2026, 4, 1), EndWeighingDate = new DateTime(2026, 6, 1) },
            new { StatusId = 3 },
            new { search = "yearling" },
        };
        foreach (var filter in filters)
        {
            Assert.Equal(maleRecord.Id, Assert.Single(await Export(filter)).Id);
        }
    }

    [Fact]
    public async Task ImportSavesEveryRecord()
    {
        var animal = Animal();
        // Both rows share one animal and both are expected to be saved, although Create refuses a
        // second record for an animal.
        var response = await Post("/Growth/Import", new[] { new { AnimalId = animal.Id, TagNo = "A" }, new { AnimalId = animal.Id, TagNo = "B" } });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(new[] { "A", "B" }, Db().Tbl_GrowthModel.Select(g => g.TagNo).OrderBy(t => t).ToArray());
    }

    [Fact]
    public async Task UpdateChangesTheRecord()
    {
        var animal = Animal();
        var record = Record(animal.Id);
        // The body carries no DateCreated, and the check expects the stored one to be kept.
        await Answers(HttpStatusCode.OK, "updated successfully", await Post("/Growth/Update", new { record.Id, AnimalId = animal.Id, TagNo = "T-2", Weight = "400", IsArchive = false }));
        var saved = Db().Tbl_GrowthModel.Single();
        Assert.Equal(("T-2", "400", record.DateCreated), (saved.TagNo, saved.Weight, saved.DateCreated));
    }

    [Fact]
    public async Task ArchiveAndRestoreMoveTheRecordBetweenLists()
    {
        var record = Record(Animal().Id);
        await Answers(HttpStatusCode.OK, "archived successfully", await Post("/Growth/Archive", new[] { new { record.Id } }));
        Assert.Empty(await Export(new { isArchive = false }));
        Assert.Single(await Export(new { isArchive = true }));
        await Answers(HttpStatusCode.OK, "resotered successfully", await Post("/Growth/Restore", new[] { new { record.Id } }));
        Assert.Single(await Export(new { isArchive = false }));
    }

    [Fact]
    public async Task GrowthStatusFollowsSexAgeAndPregnancy()
    {
        // Expected suggestions: males of 48, 24 and 12 months get Breeding Bull, Young Bull and
        // Yearling Bull, and a 12-month female gets Female Calf. At 13 months a pregnant female
        // gets Pregnant, and a non-pregnant one is offered both Heifer and Cow.
        var cases = new (ABuffAnimal animal, int[] statusIds)[]
        {
            (Animal("Male", 48), new[] { 1 }),
            (Animal("Male", 24), new[] { 2 }),
            (Animal("Male", 12), new[] { 3 }),
            (Animal("Female", 12), new[] { 5 }),
            (Animal("Female", 13, pregnant: true), new[] { 7 }),
            (Animal("Female", 13), new[] { 6, 8 }),
        };
        foreach (var (animal, statusIds) in cases)
        {
            var statuses = await Read<List<GworthStatusModel>>("/Growth/GrowthStatus", new { animal.Id });
            Assert.Equal(statusIds, statuses.Select(s => s.StatusId).ToArray());
        }
    }

    [Fact]
    public async Task ErrorAnswers()
    {
        var animal = Animal();
        var other = Animal("Male");
        var record = Record(animal.Id);
        Record(other.Id);
        // Each error is matched by status and a fragment of its text. Creating a second record for
        // an animal, or updating a record onto another animal that already has one, is expected to
        // answer 400.
        await Answers(HttpStatusCode.BadRequest, "already exists.", await Post("/Growth/Create", new { AnimalId = animal.Id }));
        await Answers(HttpStatusCode.NotFound, "Anima not found!", await Post("/Growth/Create", new { AnimalId = 999 }));
        await Answers(HttpStatusCode.NotFound, "Growth Id: 999 not found", await Post("/Growth/Update", new { Id = 999, AnimalId = animal.Id }));
        await Answers(HttpStatusCode.BadRequest, "already exists.", await Post("/Growth/Update", new { record.Id, AnimalId = other.Id }));
        await Answers(HttpStatusCode.BadRequest, "are already on the active list", await Post("/Growth/Restore", new[] { new { record.Id } }));
        // Archives first, so the next Archive call meets the already-archived check.
        await Post("/Growth/Archive", new[] { new { record.Id } });
        await Answers(HttpStatusCode.BadRequest, "are already archived", await Post("/Growth/Archive", new[] { new { record.Id } }));
        await Answers(HttpStatusCode.NotFound, "Growth record Id: 999 not found", await Post("/Growth/Archive", new[] { new { Id = 999 } }));
    }
}
