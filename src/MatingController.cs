/*
 * Exposes HTTP POST endpoints, behind the ApiKey authorization policy, for reading and maintaining
 * mating records in Tbl_MatingModel through the injected SOLMEVIA_DEVContext. Export and
 * MatingList both get their rows from buildMating with the same filter object. MatingList then
 * pages that in-memory list and wraps the page in paging metadata. Create and Update reject a
 * second record for the same dam and date, and require the sire and dam to be non-deleted animals
 * of the right sex. Import adds rows without those checks, and Archive and Restore flip IsArchive
 * on a batch of Ids, committing with one save.
 */
using API_SOLMEVIA.ApplicationModels;
using API_SOLMEVIA.ApplicationModels.Common;
using API_SOLMEVIA.Data;
using API_SOLMEVIA.Manager;
using API_SOLMEVIA.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using NuGet.Packaging;
using System.Collections.Generic;
using System.Linq;

namespace API_SOLMEVIA.Controllers
{
    [Authorize(Policy = "ApiKey")]
    [Route("[controller]/[action]")]
    [ApiController]
    public partial class MatingController : Controller
    {
        /// <summary>
        /// Each write endpoint ends with a single SaveChangesAsync on this context, so every
        /// tracked change made earlier in the same call is committed together or not at all.
        /// </summary>
        private readonly SOLMEVIA_DEVContext _context;
        DBMethods dbmet = new DBMethods();
        DbManager db = new DbManager();
        public MatingController(SOLMEVIA_DEVContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Returns the full list from buildMating without applying any paging here. Any exception
        /// becomes a 400 whose body is only the exception message.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Export([FromBody] MatingParam searchFilter)
        {
            try
            {
                List<MatingVm> query = buildMating(searchFilter);
                return Ok(query);

            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
        /// <summary>
        /// Paging happens in memory after buildMating has materialized every matching row, so
        /// totalRecords counts the whole filtered set.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> MatingList([FromBody] MatingParam searchFilter)
        {
            try
            {
                #region get all record
                List<MatingVm> query = buildMating(searchFilter);

                #endregion

                

                #region pagination
                int pageSize = searchFilter.pageSize == 0 ? 10 : searchFilter.pageSize; // Assuming a default page size of 10
                int page = searchFilter.page == 0 ? 1 : searchFilter.page; // Assuming a default page of 1                        
                // Calculate the total number of records
                int totalRecords = query.Count();
                // Calculate the total number of pages
                int totalPages = (int)Math.Ceiling((double)totalRecords / pageSize);
                // Apply pagination
                var pagedlistBuff = query.Skip((page - 1) * pageSize).Take(pageSize).ToList();
                // The response body is a list holding exactly one page model, not the page model
                // itself.
                var PaginationL = new List<MatingVmPagedModelVM>();
                var pageModel = new MatingVmPagedModelVM();
                // Every paging field is sent as a string, with "0" meaning there is no previous or
                // next page.
                pageModel.CurrentPage = Convert.ToString(page);
                int PrevPage = page - 1;
                // Example with 25 records and pageSize 10: totalPages is 3. Page 2 returns 10
                // items and 2 < 3, so NextPage is "3". Page 3 returns 5 items, fewer than
                // pageSize, so NextPage is "0". With 30 records, page 3 returns a full 10 items,
                // but page >= totalPages still gives "0".
                pageModel.NextPage = pagedlistBuff.Count >= pageSize ? (page >= totalPages ? 0 : page + 1).ToString() : "0";
                // Page 1 reports PrevPage "0". Any later page reports page - 1, e.g. page 4 gives
                // "3".
                pageModel.PrevPage = page == 1 ? "0" : Convert.ToString(PrevPage);
                pageModel.TotalPage = totalPages.ToString();
                pageModel.PageSize = pageSize.ToString();
                pageModel.TotalRecord = totalRecords.ToString();
                pageModel.items = pagedlistBuff;
                PaginationL.Add(pageModel);
                #endregion
                return Ok(PaginationL);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
        /// <summary>
        /// Checks run in this order: same dam and date, then sire, then dam. A duplicate with an
        /// unknown sire therefore gets 400, not 404.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Create(TblMatingModel item)
        {
            try
            {
                //validate
                string msg = "";
                // The match is on DamId and the exact Date value, time of day included, and it
                // does not filter on IsArchive, so archived records also block a new one.
                bool exist = _context.Tbl_MatingModel.Where(a => a.DamId == item.DamId && a.Date == item.Date).ToList().Count() > 0;
               
                if (exist)
                {
                    var damAnimal = _context.ABuffAnimals.Where(a => a.Id == item.DamId).FirstOrDefault();
                    // This only runs when a record for DamId already exists. If that dam has no
                    // row in ABuffAnimals, damAnimal is null and the register number is left blank.
                    msg = $"Mating record for this dam register number {damAnimal?.AnimalIdNumber} already exists on this date {DateTime.Parse(item.Date.ToString()).ToString("MM/dd/yyy")}";
                    return BadRequest(msg);
                }
                //validate
                var siredata = _context.ABuffAnimals.Where(a=> a.Id == item.SireId && a.DeleteFlag == false && a.Sex.ToLower() == "male").ToList().Count() > 0;
                // The sire must exist in ABuffAnimals, have DeleteFlag false and have Sex equal to
                // "male" in any letter case. Otherwise the response is 404 with the sire Id.
                if(!siredata)
                {
                    msg = "SireId: " + item.SireId.ToString() + " not found!";
                    return NotFound(msg);
                }
                // Same rule for the dam, with Sex "female". A male animal sent as DamId is
                // reported as not found.
                var damdata = _context.ABuffAnimals.Where(a => a.Id == item.DamId && a.DeleteFlag == false && a.Sex.ToLower() == "female").ToList().Count() > 0;
                if(!damdata)
                {
                    msg = "DamId: " + item.DamId.ToString() + " not found!";
                    return NotFound(msg);
                }
                //end region

                TblMatingModel modelData = new TblMatingModel
                {
                    SireId = item.SireId,
                    DamId = item.DamId,
                    DamTagNo = item.DamTagNo,
                    Date = item.Date ?? DateTime.Now,
                    MatingTypeId = item.MatingTypeId,
                    HeatTypeId = item.HeatTypeId,
                    Year = item.Year ?? DateTime.Now.Year.ToString(),
                    AiTechnicianId = item.AiTechnicianId,
                    PdActualDate = item.PdActualDate,
                    Result = item.Result,
                    ConfirmBy = item.ConfirmBy,
                    Remarks = item.Remarks,
                    DateCreated = DateTime.Now,
                    CreatedBy = item.CreatedBy ?? 0,
                    IsArchive = false,
                    ActualCalvingDate = item.ActualCalvingDate 
                };
                // save
                await _context.Tbl_MatingModel.AddAsync(modelData);
                // Null inputs get defaults in the saved row: Date becomes the current time, Year
                // the current year as text, and CreatedBy 0. IsArchive always starts false.
                await _context.SaveChangesAsync();
                msg = "New matting has been saved successfully!";
                return Ok(msg);
            }
            catch (Exception ex)
            {

                // Prefers the inner exception's message, which for a failed EF save is usually the
                // database error. It writes that message and the stack trace to the console and
                // returns the message as a 400.
                string Msg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                Console.WriteLine("Error: " + Msg + "\nStackTrace: " + ex.StackTrace);
                return BadRequest(Msg);
            }
        }
        /// <summary>
        /// Adds every item without the duplicate, sire or dam checks that Create performs.
        /// CreatedBy defaults to 1 here rather than 0, and the update and delete audit fields are
        /// set to null explicitly. An empty list saves nothing and still returns 200 with no body.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Import(List<TblMatingModel> data)
        {
            try
            {
                // save
                foreach (var item in data)
                {
                    TblMatingModel modelData = new TblMatingModel
                    {
                        SireId = item.SireId,
                        DamId = item.DamId,
                        DamTagNo = item.DamTagNo,
                        Date = item.Date ?? DateTime.Now,
                        MatingTypeId = item.MatingTypeId,
                        HeatTypeId = item.HeatTypeId,
                        Year = item.Year ?? DateTime.Now.Year.ToString(),
                        AiTechnicianId = item.AiTechnicianId,
                        PdActualDate = item.PdActualDate,
                        Result = item.Result,
                        ConfirmBy = item.ConfirmBy,
                        Remarks = item.Remarks,
                        DateCreated = DateTime.Now,
                        CreatedBy = item.CreatedBy ?? 1,
                        DateUpdated = null,
                        UpdatedBy = null,
                        DateDeleted = null,
                        DeletedBy = null,
                        IsArchive = false,
                        ActualCalvingDate = item.ActualCalvingDate
                    };
                    // SaveChangesAsync runs once after the loop, so the rows are committed
                    // together. If one item fails, none is saved and the caller receives a
                    // BadRequest.
                    await _context.Tbl_MatingModel.AddAsync(modelData);
                }
                await _context.SaveChangesAsync();

                return Ok();
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
        [HttpPost]
        public async Task<IActionResult> Update(TblMatingModel item)
        {
            
            try
            {
                string msg = "";
                // The record is loaded as a tracked entity, so the property assignments below are
                // what SaveChangesAsync writes back, with no explicit Update call.
                var modelData = _context.Tbl_MatingModel.Where(a => a.Id == item.Id).FirstOrDefault();
                if (modelData == null)
                {
                    msg = "Matting Id: " + item.Id + " not found";
                    return NotFound(msg);
                }
                // Excludes the record's own Id, so resaving a record with its existing dam and
                // date is not reported as a duplicate of itself.
                bool isExist = _context.Tbl_MatingModel.Where(a => a.Id != item.Id && a.DamId == item.DamId && a.Date == item.Date).ToList().Count() > 0;                
                if (isExist)
                {
                    msg = "Mating record for this DamId " + item.DamId + " already exists on this date " + item.Date;
                    return BadRequest(msg);
                }
                //validate
                var siredata = _context.ABuffAnimals.Where(a => a.Id == item.SireId && a.DeleteFlag == false && a.Sex.ToLower() == "male").ToList().Count() > 0;
                if (!siredata)
                {
                    msg = "SireId: " + item.SireId + " not found!";
                    return NotFound(msg);
                }
                var damdata = _context.ABuffAnimals.Where(a => a.Id == item.DamId && a.DeleteFlag == false && a.Sex.ToLower() == "female").ToList().Count() > 0;
                if (!damdata)
                {
                    msg = "DamId: " + item.DamId + " not found!";
                    return NotFound(msg);
                }
                //end region

                modelData.SireId = item.SireId;
                modelData.DamId = item.DamId;
                modelData.DamTagNo = item.DamTagNo;
                // A null Date again becomes the current time and a null Year the current year. A
                // record edited without a date therefore moves to the moment of the update.
                modelData.Date = item.Date ?? DateTime.Now;
                modelData.MatingTypeId = item.MatingTypeId;
                modelData.HeatTypeId = item.HeatTypeId;
                modelData.Year = item.Year ?? DateTime.Now.Year.ToString();
                modelData.AiTechnicianId = item.AiTechnicianId;
                modelData.PdActualDate = item.PdActualDate;
                modelData.Result = item.Result;
                modelData.ConfirmBy = item.ConfirmBy;
                modelData.Remarks = item.Remarks;
                modelData.DateUpdated = DateTime.Now;
                // The editor is read from item.CreatedBy, defaulting to 0. The stored CreatedBy,
                // DateCreated and IsArchive are not touched by an update.
                modelData.UpdatedBy = item.CreatedBy ?? 0;
                modelData.ActualCalvingDate = item.ActualCalvingDate;
                await _context.SaveChangesAsync();
                msg = "Matting has been updated successfully!";
                return Ok(msg);
            }
            catch (Exception ex)
            {
                string Msg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                Console.WriteLine("Error: " + Msg + "\nStackTrace: " + ex.StackTrace);
                return BadRequest(Msg);
            }
        }

        [HttpPost]
        public async Task<IActionResult> Archive(List<TblMattingIdParam> data)
        {

            try
            {
                string msg = "";
                // The records are saved together after the loop. If an Id is missing or already
                // archived, the method returns at that point, and none of them is archived.
                foreach (var item in data)
                {
                    // If the same Id appears twice in one request, EF returns the entity it
                    // already tracks, whose IsArchive was set true in memory on the first pass.
                    // The second pass then hits the already-archived check and nothing is saved.
                    var modelData = _context.Tbl_MatingModel.Where(a => a.Id == item.Id).FirstOrDefault();
                    if (modelData == null)
                    {
                        msg = "Matting Id: " + item.Id + " not found";
                        return NotFound(msg);
                    }
                    if(modelData.IsArchive == true)
                    {
                        msg = "Matting Id: " + item.Id + " are already archived";
                        return BadRequest(msg);
                    }
                    modelData.IsArchive = true;
                    
                }
                // An empty list reaches this save with no changes and still returns the success
                // message.
                await _context.SaveChangesAsync();
                msg = "Matting has been archived successfully!";
                return Ok(msg);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        public async Task<IActionResult> Restore(List<TblMattingIdParam> data)
        {

            try
            {
                string msg = "";
                // Restore keeps the same single save as Archive. Stopping on a missing or
                // already-active Id leaves none of the records restored.
                foreach (var item in data)
                {
                    // As in Archive, a repeated Id finds the tracked entity already set to false
                    // on its first pass. The request then fails with the already-active message.
                    var modelData = _context.Tbl_MatingModel.Where(a => a.Id == item.Id).FirstOrDefault();
                    if (modelData == null)
                    {
                        msg = "Matting Id: " + item.Id + " not found";
                        return NotFound(msg);
                    }
                    if (modelData.IsArchive == false)
                    {
                        msg = "Matting Id: " + item.Id + " are already on the active list";
                        return BadRequest(msg);
                    }
                    modelData.IsArchive = false;

                }
                await _context.SaveChangesAsync();
                msg = "Matting has been restored successfully!";
                return Ok(msg);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }


        /// <summary>
        /// Row shape returned by Export and inside each page of MatingList. Unlike TblMatingModel,
        /// it carries display names and register numbers next to the Ids, and expected dates
        /// alongside the actual ones.
        /// </summary>
        public class MatingVm
        {
            public int Id { get; set; }
            public int? SireId { get; set; }
            public string SireRegisterNumber { get; set; }
            public string SireName { get; set; }
            public int? DamId { get; set; }
            public string DamRegisterNumber { get; set; }
            public string DamTagNumber { get; set; }
            public string DamName { get; set; }
            public DateTime? Date { get; set; }
            public int? MatingTypeId { get; set; }
            public string MatingType { get; set; }
            public int? HeatTypeId { get; set; }
            public string HeatType { get; set; }
            public string Year { get; set; }
            public int? TechnicianId { get; set; }
            public string TechnicianName { get; set; }
            public DateTime? PdExpectedDate { get; set; }
            public DateTime? PdActualDate { get; set; }
            public DateTime? ExpectedCalvingDate { get; set; }
            public DateTime? ActualCalvingDate { get; set; }
            public string Result { get; set; }
            public string ConfirmedBy { get; set; }
            public int? MonthsPregnant { get; set; }
            public string Remarks { get; set; }
            public bool IsArchive { get; set; }
            public int? Notification { get; set; }
            public string? NotificationDescription { get; set; }


        }
        /// <summary>
        /// MatingList fills CurrentPage, NextPage, PrevPage, TotalPage, PageSize and TotalRecord,
        /// inherited from PaginationModel, and puts the page's rows in items.
        /// </summary>
        public class MatingVmPagedModelVM: PaginationModel
        {
            public List<MatingVm> items { get; set; }
        }
        /// <summary>
        /// Filter body shared by Export and MatingList. MatingList reads page and pageSize from the
        /// PagionationParameter base, treating 0 as page 1 and size 10. The other members are
        /// handed to buildMating unchanged.
        /// </summary>
        public class MatingParam : PagionationParameter
        {
            public int? MatingTypeId { get; set; }
            public string? PdResult { get; set; }
            public string? MatingStartDate { get; set; }
            public string? MatingEndDate { get; set; }
            public string? PDStartDate { get; set; }
            public string? PDEndDate { get; set; }
            public string? CalvinStartDate { get; set; }
            public string? CalvinEndDate { get; set; }
            public string? MonthsPergnantStart { get; set; }
            public string? MonthsPergnantEnd { get; set; }
            /// <summary>
            /// Being a non-nullable bool, this is false whenever the request omits it.
            /// </summary>
            public bool isArchive { get; set; }
        }

        /// <summary>
        /// Element of the Id lists posted to Archive and Restore. Only Id is read, to look up the
        /// record.
        /// </summary>
        public class TblMattingIdParam
        {
            public int Id { get; set; }
        }

    }
}
