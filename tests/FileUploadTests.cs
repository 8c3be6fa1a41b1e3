/*
 * Tests the image upload endpoint with multipart posts. Uploads for the animal, herd and farmer
 * modules are expected to write one file each and store its relative path on the matching row. Bad
 * input is expected to get a plain-text refusal. Upload returns only the body text and never
 * checks the status code.
 */
using System.Net.Http.Headers;
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Models;

namespace API_SOLMEVIA.Tests;

[Collection("api")]
public class FileUploadTests(ApiFactory api) : ApiTest(api)
{
    /// <summary>
    /// module and id are sent as form fields. A null fileName leaves out the file part, and length
    /// sets how many zero bytes the file holds, so 0 sends an empty file.
    /// </summary>
    async Task<string> Upload(string module, string id, string fileName = "photo.png", string contentType = "image/png", int length = 3)
    {
        var form = new MultipartFormDataContent { { new StringContent(module), "module" }, { new StringContent(id), "id" } };
        if (fileName != null)
        {
            var file = new ByteArrayContent(new byte[length]);
            file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            form.Add(file, "file", fileName);
        }
        var response = await Client.PostAsync("/FileUpload/UploadImage", form);
        return await response.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task UploadWritesThePhotoAndRecordsItsPath()
    {
        Add(new ABuffAnimal { AnimalIdNumber = "A-1" });
        Add(new HBuffHerd { HerdCode = "H-1" });
        var user = Add(new TblUsersModel { Fname = "Juan" });
        Add(new TblFarmers { User_Id = user.Id });
        var folder = Path.Combine(Api.Folder, "uploads");
        // Clears the shared upload folder so the final listing holds only this test's files.
        Directory.Delete(folder, true);
        Directory.CreateDirectory(folder);

        // The animal is uploaded twice, yet the last check expects exactly one file per stored
        // path, so the second upload must leave only the newest animal file.
        foreach (var (module, id) in new[] { ("animal", "A-1"), ("herd", "H-1"), ("farmer", user.Id.ToString()), ("animal", "A-1") })
        {
            Assert.Equal("File Uploaded Successfully", await Upload(module, id));
        }

        using var db = Db();
        var paths = new[] { db.ABuffAnimals.Single().Photo, db.HBuffHerds.Single().Photo, db.TblUsersModels.Single().FilePath };
        var day = DateTime.Now.ToString("yyyy/MM/dd");
        // Paths are expected as module_profile/yyyy/MM/dd/name with forward slashes. The folder
        // part is compared exactly, and the file name only for its .png ending.
        Assert.Equal(new[] { "animal_profile/" + day, "herd_profile/" + day, "farmer_profile/" + day }, paths.Select(p => p[..p.LastIndexOf('/')]));
        var names = paths.Select(p => p[(p.LastIndexOf('/') + 1)..]).ToArray();
        Assert.All(names, name => Assert.EndsWith(".png", name));
        Assert.Equal(paths.OrderBy(p => p), Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/')).OrderBy(p => p));
    }

    [Fact]
    public async Task UploadRefusals()
    {
        Add(new ABuffAnimal { AnimalIdNumber = "A-1" });
        Assert.Equal("No file uploaded.", await Upload("animal", "A-1", fileName: null));
        Assert.Equal("No file uploaded.", await Upload("animal", "A-1", length: 0));
        Assert.Equal("Only image files are allowed.", await Upload("animal", "A-1", contentType: "text/plain"));
        Assert.Equal("Only image files are allowed.", await Upload("animal", "A-1", fileName: "photo.txt"));
        Assert.Equal("Invalid Module", await Upload("calf", "A-1"));
        // A-9 names no animal, so an upload that passes the file checks still fails.
        Assert.Equal("Uploading Failed!", await Upload("animal", "A-9"));
    }
}
