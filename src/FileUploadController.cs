/*
 * Accepts an image upload for an animal, herd or farmer record, saves it under a dated folder and
 * stores its relative path on that record. UploadImage first rejects files that are empty, are not
 * images or are over 10 MB, then looks up the record for the module by id. Only when a record is
 * found does it write the file, named from the encrypted record key, and set that record's photo
 * path. Every outcome, including errors, comes back as a plain string.
 */
using API_SOLMEVIA.Data;
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Manager;
using API_SOLMEVIA.Models;
using API_SOLMEVIA.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;

namespace API_SOLMEVIA.Controllers
{
    /// <summary>
    /// The "ApiKey" policy guards every action, and the route resolves to FileUpload/UploadImage.
    /// </summary>
    [Authorize("ApiKey")]
    [Route("[controller]/[action]")]
    [ApiController]
    public class FileUploadController : ControllerBase

    {
        private readonly SOLMEVIA_DEVContext _context;
        private readonly BloodCalculator _bloodCalculator;
        Manager.DBMethods dbmet = new Manager.DBMethods();
        /// <summary>
        /// db supplies UploadPathURL, the root folder under which all module folders are created.
        /// </summary>
        Manager.DbManager db = new Manager.DbManager();

        public FileUploadController(SOLMEVIA_DEVContext context)

        {
            _context = context;
            _bloodCalculator = new BloodCalculator(context);
        }

        [HttpPost]
        public string UploadImage([FromForm] IFormFile file, [FromForm] string module, [FromForm] string id) {
            try
            {   
                if (file == null || file.Length == 0) {
                    return "No file uploaded.";
                }
                if (!file.ContentType.StartsWith("image/")) {
                    return "Only image files are allowed.";
                }
                // The file-name extension is checked as well as the client's declared content
                // type. A name like "photo.txt" sent as image/png fails here, and so does a name
                // with no recognised extension.
                if (!new FileExtensionContentTypeProvider().TryGetContentType(Path.GetFileName(file.FileName), out string extContentType)
                    || !extContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase)) {
                    return "Only image files are allowed.";
                }
                // The limit is 10,485,760 bytes, and a file of exactly that size is accepted.
                if (file.Length > 10 * 1024 * 1024) {
                    return "File size exceeds 10MB limit.";
                }

                // isFound marks whether the lookup matched. uniqKey starts as the raw id and is
                // replaced by the key taken from the matched record.
                int isFound = 0;
                string uniqKey = id;
                string module_path = "";
                switch (module)
                {
                    case "animal":
                        ABuffAnimal animal = _context.ABuffAnimals.Where(a => a.AnimalIdNumber == id).FirstOrDefault();
                        if (animal != null)
                        {
                            isFound = 1;
                            uniqKey = animal.AnimalIdNumber;
                            module_path = "animal_profile";
                        }
                        break;
                    case "herd":
                        HBuffHerd herd = _context.HBuffHerds.Where(a => a.HerdCode == id).FirstOrDefault();
                        if (herd != null)
                        {
                            isFound = 1;
                            uniqKey = herd.HerdCode;
                            module_path = "herd_profile";
                        }
                        break;
                    case "farmer":
                        // The lookup matches on User_Id, but uniqKey becomes the farmer row's own
                        // Id, so the file name comes from that Id and not from the id that was
                        // passed in.
                        TblFarmers farmer = _context.Tbl_Farmers.Where(a => a.User_Id.ToString() == id).FirstOrDefault();
                        if (farmer != null)
                        {
                            isFound = 1;
                            uniqKey = farmer.Id.ToString();
                            module_path = "farmer_profile";
                        }
                        break;
                    default:
                        return "Invalid Module";
                }

                if (isFound > 0)
                {
                    var path = db.UploadPathURL;
                    var fileName = file.FileName;
                    string ext = Path.GetExtension(fileName);
                    // The name comes only from the record key and the original extension
                    // ("cow.JPG" keeps ".JPG"). A second upload for the same record on the same
                    // day therefore replaces the first, because FileMode.Create overwrites.
                    string photoFileName = Cryptography.Encrypt(uniqKey) + ext;

                    DateTime now = DateTime.Now;
                    // Month and day are zero-padded, so month 3 becomes "03". CreateDirectory does
                    // nothing if the folder already exists.
                    string folder = Path.Combine(path, module_path, now.Year.ToString(), now.Month.ToString("D2"), now.Day.ToString("D2"));
                    string filePath = Path.Combine(folder, photoFileName);
                    Directory.CreateDirectory(folder);

                    // Save file
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        file.CopyTo(stream);
                    }

                    string photoPath = "";
                    if (file != null)
                    {
                        // The stored path is relative to the upload root, with the same segments
                        // as the folder above but joined by forward slashes.
                        photoPath = module_path + "/" + now.Year.ToString() + "/" + now.Month.ToString("D2") + "/" + now.Day.ToString("D2") + "/" + photoFileName;
                    }

                    // The second switch fetches the record again before setting its path. For
                    // farmers it updates the user row whose Id matches id, not the farmer row.
                    switch (module)
                    {
                        case "animal":
                            ABuffAnimal animal = _context.ABuffAnimals.Where(a => a.AnimalIdNumber == id).FirstOrDefault();
                            animal.Photo = photoPath;
                            _context.SaveChanges();
                            break;
                        case "herd":
                            HBuffHerd herd = _context.HBuffHerds.Where(a => a.HerdCode == id).FirstOrDefault();
                            herd.Photo = photoPath;
                            _context.SaveChanges();
                            break;
                        case "farmer":
                            TblUsersModel user = _context.TblUsersModels.Where(a => a.Id.ToString() == id).FirstOrDefault();
                            user.FilePath = photoPath;
                            _context.SaveChanges();
                            break;
                        default:
                            return "Invalid Module";
                    }
                    return "File Uploaded Successfully";
                }
                else
                {
                    // Returned when no record of a valid module matches id; no file is written.
                    return "Uploading Failed!";
                }


                
            }

            catch (Exception ex)
            {
                // Any failure, such as file I/O or a database error, returns the exception message
                // as the response body.
                return ex.Message;
            }
        }
    }
}
