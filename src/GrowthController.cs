/*
 * Serves HTTP POST endpoints for animal growth records, all behind the "ApiKey" authorization
 * policy. The endpoints cover listing (paged or full export), single create, bulk import, update,
 * archive and restore, and suggesting growth statuses from an animal's age and sex. All reads and
 * writes go through the injected EF Core context. Export and GrowthRecordList share
 * buildGrowthRecord, which joins growth rows to animals and status rows and then filters the
 * result in memory. Create and Update allow only one growth record per animal, while Import adds
 * rows without that check.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using API_SOLMEVIA.Data;
using Microsoft.AspNetCore.Cors;
using API_SOLMEVIA.Manager;
using API_SOLMEVIA.EntityModels;
using API_SOLMEVIA.Models;
using API_SOLMEVIA.ApplicationModels.Common;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using System.Linq.Dynamic.Core;


namespace API_SOLMEVIA.Controllers;

/// <summary>
/// With the "[controller]/[action]" template, each endpoint is reached at Growth/&lt;method
/// name&gt;, for example Growth/Create.
/// </summary>
[Authorize(Policy = "ApiKey")]
[Route("[controller]/[action]")]
[ApiController]
public class GrowthController : Controller
{
    /// <summary>
    /// Request-scoped database context supplied by dependency injection and used by every endpoint
    /// and by buildGrowthRecord.
    /// </summary>
    private readonly SOLMEVIA_DEVContext _context;
    private DBMethods dbmet = new DBMethods();
    private DbManager db = new DbManager();

    public GrowthController(SOLMEVIA_DEVContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Returns the whole filtered list with no paging, so page and pageSize in the filter are
    /// ignored here. Any exception becomes a 400 response carrying only its message.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Export(GrowthRecordParam searchFilter)
    {
        try
        {
            var growthRecordList = buildGrowthRecord(searchFilter);
            return Ok(growthRecordList);
        }
        catch (Exception exp)
        {
            return BadRequest(exp.Message);
        }
    }

    [HttpPost]
    public async Task<IActionResult> GrowthRecordList(GrowthRecordParam searchFilter)
    {
        try
        {
            var growthRecordList = buildGrowthRecord(searchFilter);
            // A zero pageSize falls back to 10 and a zero page falls back to 1, so an empty filter
            // returns the first ten rows.
            int pageSize = searchFilter.pageSize == 0 ? 10 : searchFilter.pageSize;
            int page = searchFilter.page == 0 ? 1 : searchFilter.page;
            var total_count = growthRecordList.Count();
            // Worked example: 25 records with pageSize 10 give Ceiling(2.5) = 3 pages. Page 3
            // skips 20 and takes the remaining 5, and because 5 < 10 NextPage is "0". Page 2
            // returns 10 rows, and since 2 < 3 NextPage is "3" and PrevPage is "1".
            var totalPageCount = Math.Ceiling((double)total_count / pageSize);
            var postResponse = growthRecordList.Skip((page - 1) * pageSize).Take(pageSize).ToList();
            // The single page summary is wrapped in a one-element list, so clients receive an
            // array rather than a bare object.
            List<GrowthVmPagedModelVM> result = new List<GrowthVmPagedModelVM>();
            result.Add(new GrowthVmPagedModelVM
            {
                CurrentPage = page.ToString(),
                NextPage = ((postResponse.Count < pageSize) ? 0 : (page >= totalPageCount ? 0 : page + 1)).ToString(),
                PrevPage = ((page == 1) ? 0 : (page - 1)).ToString(),
                TotalPage = totalPageCount.ToString(),
                PageSize = pageSize.ToString(),
                TotalRecord = total_count.ToString(),
                items = postResponse
            });
            return Ok(result);
        }
        catch (Exception exp)
        {
            return BadRequest(exp.Message);
        }
    }

    [HttpPost]
    public async Task<IActionResult> Create(GrowthModel item)
    {
        try
        {
            var msg = "";

            // The animal must exist before a growth record can point at it; a missing animal
            // yields 404.
            var animalData = _context.ABuffAnimals.Where(a => a.Id == item.AnimalId).FirstOrDefault();
            if (animalData == null) 
            {

                msg = "Anima not found!";
                return NotFound(msg);
            }
            // This check does not filter on IsArchive, so an archived growth record still blocks
            // creating another record for the same animal.
            var growthData = _context.Tbl_GrowthModel.Where(a => a.AnimalId == item.AnimalId).FirstOrDefault();
            if (growthData != null)
            {
                msg = "Growth record for this animal register number " + animalData.breedRegistryNumber + " already exists.";
                return BadRequest(msg);
            }

            // A fresh entity is built from selected payload fields, so any Id, DateCreated or
            // IsArchive sent by the client is ignored. A missing WeighingDate becomes the current
            // time and a missing CreatedBy becomes 0.
            var growthSetup = new GrowthModel
            {
                AnimalId = item.AnimalId,
                TagNo = item.TagNo,
                GworthStatusId = item.GworthStatusId,
                Pen = item.Pen,
                WeighingDate = item.WeighingDate ?? DateTime.Now,
                BodyConditionScore = item.BodyConditionScore,
                Weight = item.Weight,
                Height = item.Height,
                Remarks = item.Remarks,
                DateCreated = DateTime.Now,
                CreatedBy = item.CreatedBy ?? 0,
                IsArchive = false
            };


            await _context.Tbl_GrowthModel.AddAsync(growthSetup);
            await _context.SaveChangesAsync();

            msg = "New growth record has been save successfully!";
            return Ok(msg);
        }
        catch (Exception exp)
        {
            // Prefers the inner exception's message because database failures are usually wrapped,
            // for example inside a DbUpdateException, and the outer message alone is less
            // specific.
            var innermessage = exp.InnerException != null ? exp.InnerException.Message : exp.Message;
            Console.WriteLine("Error: " + innermessage + "\nStackTrace: " + exp.StackTrace);
            return BadRequest(innermessage);
        }
    }

    [HttpPost]
    public async Task<IActionResult> Import(List<GrowthModel> data)
    {
        try
        {
            // Unlike Create, there is no animal existence or duplicate check here. Every row is
            // only staged, and the single SaveChangesAsync writes the batch, so a failure while
            // saving reports 400 and persists none of it. An empty list returns 200 without
            // writing anything.
            foreach (var item in data)
            {
                var growthSetup = new GrowthModel
                {
                    AnimalId = item.AnimalId,
                    TagNo = item.TagNo,
                    GworthStatusId = item.GworthStatusId,
                    Pen = item.Pen,
                    WeighingDate = item.WeighingDate ?? DateTime.Now,
                    BodyConditionScore = item.BodyConditionScore,
                    Weight = item.Weight,
                    Height = item.Height,
                    Remarks = item.Remarks,
                    DateCreated = DateTime.Now,
                    CreatedBy = item.CreatedBy ?? 0,
                    IsArchive = false
                };
                await _context.Tbl_GrowthModel.AddAsync(growthSetup);
            }
            await _context.SaveChangesAsync();
            return Ok();
        }
        catch (Exception exp)
        {
            return BadRequest(exp.Message);
        }
    }

    [HttpPost]
    public async Task<IActionResult> Update(GrowthModel item)
    {
        try
        {
            var msg = "";
            // The existing record is loaded as a tracked entity. The property assignments below
            // are then detected by SaveChangesAsync without an explicit Update call.
            var growthSetup = _context.Tbl_GrowthModel.Where(a => a.Id == item.Id).FirstOrDefault();
            if (growthSetup == null)
            {
                msg = "Growth Id: " + item.Id + " not found";
                return NotFound(msg);
            }
            var animalData = _context.ABuffAnimals.Where(a => a.Id == item.AnimalId).FirstOrDefault();
            if (animalData == null)
            {

                msg = "Anima not found!";
                return NotFound(msg);
            }
            // Excludes the record being edited, so keeping the same AnimalId passes. Moving to an
            // animal that already has another growth record is rejected.
            var growthData = _context.Tbl_GrowthModel.Where(a => a.AnimalId == item.AnimalId && a.Id != item.Id).FirstOrDefault();
            if (growthData != null)
            {
                msg = "Growth record for this animal register number " + animalData.breedRegistryNumber + " already exists.";
                return BadRequest(msg);
            }

            growthSetup.AnimalId = item.AnimalId;
            growthSetup.TagNo = item.TagNo;
            growthSetup.GworthStatusId = item.GworthStatusId;
            growthSetup.Pen = item.Pen;
            // Every field is overwritten from the payload, so omitted values clear stored ones. A
            // null WeighingDate is replaced by the current time rather than keeping the old date.
            growthSetup.WeighingDate = item.WeighingDate ?? DateTime.Now;
            growthSetup.BodyConditionScore = item.BodyConditionScore;
            growthSetup.Weight = item.Weight;
            growthSetup.Height= item.Height;
            growthSetup.Remarks = item.Remarks;
            growthSetup.DateUpdated = DateTime.Now;
            // The editor's id is read from the payload's CreatedBy field; null records 0.
            growthSetup.UpdatedBy = item.CreatedBy ?? 0;
            // Because IsArchive is copied from the payload, Update can also archive or restore a
            // record.
            growthSetup.IsArchive = item.IsArchive;

            await _context.SaveChangesAsync();

            msg = "Growth record has been updated successfully!";
            return Ok(msg);
        }
        catch (Exception exp)
        {
            var innermessage = exp.InnerException != null ? exp.InnerException.Message : exp.Message;
            Console.WriteLine("Error: " + innermessage + "\nStackTrace: " + exp.StackTrace);
            return BadRequest(innermessage);
        }
    }

    /// <summary>
    /// Processing stops at the first Id that is missing (404) or already archived (400), and
    /// SaveChangesAsync is never reached in that case. A tracking query returns the instance
    /// already tracked, so an Id repeated in the same list sees the flag just set and is rejected
    /// as already archived.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Archive(List<TblGrowthRecordIdParam> data)
    {
        try
        {
            var msg = "";
            foreach (var item in data)
            {
                var growthSetup = _context.Tbl_GrowthModel.Where(a => a.Id == item.Id).FirstOrDefault();
                if (growthSetup == null)
                {
                    msg = "Growth record Id: " + item.Id + " not found";
                    return NotFound(msg);
                }
                if (growthSetup.IsArchive == true)
                {
                    msg = "Growth record Id: " + item.Id + " are already archived";
                    return BadRequest(msg);
                }
                growthSetup.IsArchive = true;
            }
            await _context.SaveChangesAsync();
            msg = "Growth record has been archived successfully!";
            return Ok(msg);
        }
        catch (Exception exp)
        {
            return BadRequest(exp.Message);
        }
    }

    /// <summary>
    /// Mirror of Archive: each Id must exist and be archived. One bad Id ends the request before
    /// saving, and a repeated Id is rejected the same way.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Restore(List<TblGrowthRecordIdParam> data)
    {
        try
        {
            var msg = "";
            foreach (var item in data)
            {
                var growthSetup = _context.Tbl_GrowthModel.Where(a => a.Id == item.Id).FirstOrDefault();
                if (growthSetup == null)
                {
                    msg = "Growth record Id: " + item.Id + " not found";
                    return NotFound(msg);
                }
                if (growthSetup.IsArchive == false)
                {
                    msg = "Growth record Id: " + item.Id + " are already on the active list";
                    return BadRequest(msg);
                }
                growthSetup.IsArchive = false;
            }
            await _context.SaveChangesAsync();
            msg = "Growth record has been resotered successfully!";
            return Ok(msg);
        }
        catch (Exception exp)
        {
            return BadRequest(exp.Message);
        }
    }

    /// <summary>
    /// Here data.Id is an animal Id, not a growth record Id. The response is the list of growth
    /// status rows that fit the animal's sex and age.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> GrowthStatus(TblGrowthRecordIdParam data)
    {
        try
        {
            int StatusId = 0;
            var animalData = _context.ABuffAnimals.Where(a => a.Id == data.Id).FirstOrDefault();
            if (animalData == null)
            {
                return NotFound("Anima not found!");
            }
            // Lower-casing lets "Male" and "MALE" match the switch cases. A null sex stays null
            // and skips the switch.
            var Sex = animalData.Sex?.ToLower();
            double totalMonths = 0;
            //get total number of months of age
            if (!string.IsNullOrEmpty(animalData.DateOfBirth.ToString()))
            {
                DateTime dt = DateTime.Parse(animalData.DateOfBirth.ToString());
                DateTime asOfDateTime = DateTime.Now;
                // Counts whole calendar months and takes one off when today's day of month has not
                // reached the birth day. Example: four calendar years and zero months apart, born
                // on the 15th and today the 10th, gives 48 - 1 = 47.
                int totalNumberOfMonths = ((asOfDateTime.Year - dt.Year) * 12) + asOfDateTime.Month - dt.Month;
                if (asOfDateTime.Day < dt.Day)
                {
                    --totalNumberOfMonths;
                }
                totalMonths = totalNumberOfMonths;
            }
            //set statusId base on age 
            if (!string.IsNullOrEmpty(Sex))
            {
                // Males are banded by age, with later bands checked first: 48 or more gives 1, 24
                // to 47 gives 2, 12 to 23 gives 3, and under 12 gives 4, so 47 months gives 2. Any
                // sex other than male or female leaves StatusId at 0.
                switch (Sex)
                {
                    case "male":
                        if (totalMonths >= 48)
                        {
                            StatusId = 1;
                        }
                        else if (totalMonths >= 24)
                        {
                            StatusId = 2;
                        }
                        else if (totalMonths >= 12)
                        {
                            StatusId = 3;
                        }
                        else
                        {
                            StatusId = 4;
                        }
                        break;
                    // Females of 12 months or less get 5, so the 12-month boundary falls into the
                    // young band here, unlike the male bands. Older females get 12, which is used
                    // only as a marker resolved below.
                    case "female":
                        if (totalMonths <= 12)
                        {
                            StatusId = 5;
                        }
                        else
                        {
                            StatusId = 12;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Filtering compares the StatusId column of the status table, not its Id key, and
            // happens in memory after loading every status row.
            var growthStatus = _context.Tbl_GworthStatusModel.ToList();
            //filter growth status base on StatusId
            if (StatusId == 12)
            {
                // Only an explicit true counts as pregnant; a null IsPregnant takes the branch
                // offering statuses 6 and 8.
                if (animalData.IsPregnant == true)
                {
                    growthStatus = growthStatus.Where(a => a.StatusId == 7).ToList();
                }
                else
                {
                    growthStatus = growthStatus.Where(a => a.StatusId == 6 || a.StatusId == 8).ToList();
                }
            }
            else if (StatusId != 0)
            {
                growthStatus = growthStatus.Where(a => a.StatusId == StatusId).ToList();
            }
            return Ok(growthStatus);
        }
        catch (Exception exp)
        {
            return BadRequest(exp.Message);
        }
    }
    /// <summary>
    /// Flattened row returned by the list endpoints. It combines growth record fields with the
    /// animal's registry number, sex and birth date and the status name, and the measurements are
    /// carried as strings.
    /// </summary>
    public class GrowthVm
    {
        public int Id { get; set; }
        public string RegisterNo { get; set; }
        public string TagNo { get; set; }
        public string Sex { get; set; }
        public DateTime? BirthDate { get; set; }
        public int? StatusId { get; set; }
        public string StatusName { get; set; }
        public string AgeInMonth { get; set; }
        public string Pen { get; set; }
        public DateTime? WeighingDate { get; set; }
        public string BodyConditionScore { get; set; }
        public string Weight { get; set; }
        public string Height { get; set; }
        public string Remarks { get; set; }
        public DateTime? DateCreated { get; set; }
        public bool? isArchive { get; set; }
    }

    /// <summary>
    /// One page of GrowthVm rows plus the paging figures, which GrowthRecordList fills in as
    /// strings.
    /// </summary>
    public class GrowthVmPagedModelVM : PaginationModel
    {
        public List<GrowthVm> items { get; set; }
    }

    /// <summary>
    /// Search criteria for buildGrowthRecord. Paging values and the global search text come from
    /// the base class. Because isArchive is a plain bool, omitting it means false, so only active
    /// records are listed by default.
    /// </summary>
    public class GrowthRecordParam: PagionationParameter
    {
        public int Id { get; set; }
        public string RegisterNo { get; set; }
        public string TagNo { get; set; }
        public string Sex { get; set; }
        public DateTime? StartBirthDate { get; set; }
        public DateTime? EndBirthDate { get; set; }
        public DateTime? StartWeighingDate { get; set; }
        public DateTime? EndWeighingDate { get; set; }
        public int? StatusId { get; set; }
        public string StatusName { get; set; }
        public string AgeInMonth { get; set; }
        public string Pen { get; set; }
        public string BodyConditionScore { get; set; }
        public string Weight { get; set; }
        public string Height { get; set; }
        public string Remarks { get; set; }
        public bool isArchive { get; set; }
    }

    /// <summary>
    /// Single id wrapper. Archive and Restore treat it as a growth record Id, while GrowthStatus
    /// treats it as an animal Id.
    /// </summary>
    public class TblGrowthRecordIdParam
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Inner joins drop growth records whose animal or status row is missing. Only the archive
    /// filter runs in the query; ToList then loads all matching rows, and every later filter is
    /// applied in memory in sequence.
    /// </summary>
    public List<GrowthVm> buildGrowthRecord(GrowthRecordParam searchFilter)
    {
        var growthRecordList = (from a in _context.Tbl_GrowthModel.AsNoTracking()
                            join b in _context.ABuffAnimals.AsNoTracking() on a.AnimalId equals b.Id
                            join c in _context.Tbl_GworthStatusModel.AsNoTracking() on a.GworthStatusId equals c.Id
                            where a.IsArchive == searchFilter.isArchive
                            select new GrowthVm
                            {
                                Id = a.Id,
                                RegisterNo = b.breedRegistryNumber,
                                TagNo = a.TagNo,
                                Sex = b.Sex,
                                BirthDate = b.DateOfBirth,
                                StatusId = a.GworthStatusId,
                                StatusName = c.StatusName,
                                AgeInMonth = (DateTime.Now.Subtract(b.DateOfBirth ?? DateTime.Now).TotalDays / 30).ToString(),
                                Pen = a.Pen,
                                WeighingDate = a.WeighingDate,
                                BodyConditionScore = a.BodyConditionScore,
                                Weight = a.Weight,
                                Height = a.Height,
                                isArchive = a.IsArchive,
                                DateCreated = a.DateCreated,
                                Remarks = a.Remarks
                            }).ToList();

        //filter base on search parameters
        if (!string.IsNullOrWhiteSpace(searchFilter.RegisterNo))
        {
            // Exact, case-sensitive matches on registry number, tag and sex; blank or whitespace
            // filter values are ignored.
            growthRecordList = growthRecordList.Where(g => g.RegisterNo == searchFilter.RegisterNo).ToList();
        }
        if (!string.IsNullOrWhiteSpace(searchFilter.TagNo))
        {
            growthRecordList = growthRecordList.Where(g => g.TagNo == searchFilter.TagNo).ToList();
        }
        if (!string.IsNullOrWhiteSpace(searchFilter.Sex))
        {
            growthRecordList = growthRecordList.Where(g => g.Sex == searchFilter.Sex).ToList();
        }
        // A null DateTime? prints as an empty string, so this range applies only when both bounds
        // are supplied, and a single bound is ignored. Both ends are inclusive.
        if (!string.IsNullOrEmpty(searchFilter.StartBirthDate.ToString()) && !string.IsNullOrEmpty(searchFilter.EndBirthDate.ToString()))
        {
            var startDate = Convert.ToDateTime(searchFilter.StartBirthDate);
            var endDate = Convert.ToDateTime(searchFilter.EndBirthDate);
            growthRecordList = growthRecordList.Where(g => g.BirthDate >= startDate && g.BirthDate <= endDate).ToList();
        }
        if (!string.IsNullOrEmpty(searchFilter.StartWeighingDate.ToString()) && !string.IsNullOrEmpty(searchFilter.EndWeighingDate.ToString()))
        {
            var startDate = Convert.ToDateTime(searchFilter.StartWeighingDate);
            var endDate = Convert.ToDateTime(searchFilter.EndWeighingDate);
            growthRecordList = growthRecordList.Where(g => g.WeighingDate >= startDate && g.WeighingDate <= endDate).ToList();
        }
        // Applies whenever StatusId is non-null, so a supplied 0 keeps only rows whose status id
        // is 0.
        if (!string.IsNullOrEmpty(searchFilter.StatusId.ToString()))
        {
            growthRecordList = growthRecordList.Where(g => g.StatusId == searchFilter.StatusId).ToList();
        }

        //Global Filter search
        if (!string.IsNullOrEmpty(searchFilter.search))
        {
            // Case-insensitive substring match across text fields, the age string and date
            // strings. Dates are compared in their default ToString form, so matching depends on
            // the server's date format. Null fields simply do not match.
            growthRecordList = growthRecordList.Where(a => (a.RegisterNo == null ? false : a.RegisterNo.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.TagNo == null ? false : a.TagNo.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.Sex == null ? false : a.Sex.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.BirthDate == null ? false : a.BirthDate.ToString().ToLower().Contains(searchFilter.search.ToLower()))
            || (a.WeighingDate == null ? false : a.WeighingDate.ToString().ToLower().Contains(searchFilter.search.ToLower()))
            || (a.StatusName == null ? false : a.StatusName.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.Pen == null ? false : a.Pen.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.Remarks == null ? false : a.Remarks.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.BodyConditionScore == null ? false : a.BodyConditionScore.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.Weight == null ? false : a.Weight.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.Height == null ? false : a.Height.ToLower().Contains(searchFilter.search.ToLower()))
            || (a.AgeInMonth == null ? false : a.AgeInMonth.ToLower().Contains(searchFilter.search.ToLower()))
            ).ToList();
        }

        // Callers receive the fully filtered list; GrowthRecordList pages it, and Export returns
        // it as is.
        return growthRecordList;
    }
}
