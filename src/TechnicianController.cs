/*
 * Serves API-key-protected endpoints for technician records: listing, exporting, paging,
 * registering, archiving, restoring, updating and deleting. Export and TechnicianList both rely on
 * GetTechnicians, which joins technicians to their users in memory, then filters and sorts the
 * rows. Registering, Updating and TechnicianExists work through the injected EF context.
 * Archiving, Restoring and Deleting build SQL text and pass it to db.DB_WithParam.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using API_SOLMEVIA.Data;
using API_SOLMEVIA.EntityModels;
using Microsoft.IdentityModel.Tokens;
using API_SOLMEVIA.Models;
using API_SOLMEVIA.Manager;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Dynamic.Core;
using System.Reflection;
using API_SOLMEVIA.ApplicationModels;
using API_SOLMEVIA.ApplicationModels.Common;
using System.Net.NetworkInformation;
using MimeKit;
using MailKit;
using MailKit.Net.Smtp;

namespace API_SOLMEVIA.Controllers
{
    [ApiController]
    [Authorize("ApiKey")]
    [Route("[controller]/[action]")]
    public class TechnicianController : ControllerBase
    {
        /// <summary>
        /// Set per request by dependency injection; GetTechnicians, Registering, Updating and
        /// TechnicianExists all read or write through it.
        /// </summary>
        private readonly SOLMEVIA_DEVContext _context;

        DBMethods dbmet = new DBMethods();
        DbManager db = new DbManager();
        
        public TechnicianController(SOLMEVIA_DEVContext context)
        {
            _context = context;
        }

       

        /// <summary>
        /// Request body shared by Export and TechnicianList. A null isArchive returns both archived
        /// and active rows, and a null or zero centerId or Id applies no filter.
        /// </summary>
        public class TechnicianSearchFilterModelVM
        {
           public string? searchParam { get; set; }
           public int? centerId { get; set; }
           public bool? isArchive { get; set; }
           public int page { get; set; }
           public int pageSize { get; set; }
           public int? Id { get; set; }
           public SortByModel sortBy { get; set; }
        }

        //--------------------GETTING TECHNICIANS---------------------

        [HttpPost]
        public async Task<ActionResult<IEnumerable<TblTechnician>>> Export(TechnicianSearchFilterModelVM searchFilter)
        {
            try
            {
                // Returns the whole filtered and sorted list with no paging; any exception becomes
                // a Problem response carrying the base exception text.
                var technicians = GetTechnicians(searchFilter);
                return Ok(technicians);
            }
            catch (Exception ex)
            {
                return Problem(ex.GetBaseException().ToString());
            }
        }

        /// <summary>
        /// Flattened row that combines technician columns with the name, address, photo path,
        /// contact number, email and center of the linked user.
        /// </summary>
        public class TblTechnicianVM
        {
            public int Id { get; set; }
            public string? Firstname { get; set; }
            public string? Lastname { get; set; }
            public string? Address { get; set; }
            public string? Photo { get; set; }
            public string? ContactNumber { get; set; }
            public string? OtherContactNumber { get; set; }
            public string? Email { get; set; }
            public DateTime? Date_Registered { get; set; }
            public string? Created_By { get; set; }
            public int? DeletedBy { get; set; } = null;
            public DateTime? DeletedAt { get; set; } = null;
            public bool IsDeleted { get; set; } = false;
            public int? Center { get; set; }
        }

        private List<TblTechnicianVM> GetTechnicians(TechnicianSearchFilterModelVM searchFilter)
        {
            // Both tables are loaded with ToList before the join, so the join, filters and sorting
            // all run in memory over every row. It is a left join, so a technician with no
            // matching user gets null user fields through the ?. accesses.
            var technicians = (from technicianTable in _context.TblTechnicians.ToList()
                          join userTable in _context.TblUsersModels.ToList()
                          on technicianTable.UserId equals userTable.Id into userGroup
                          from userTable in userGroup.DefaultIfEmpty()

                          select new TblTechnicianVM
                          {
                              Id = technicianTable.Id,
                              Firstname = userTable?.Fname,
                              Lastname = userTable?.Lname,
                              Address = userTable?.Address,
                              Photo = userTable?.FilePath,
                              ContactNumber = userTable?.Cno,
                              OtherContactNumber = technicianTable.OtherContactNumber,
                              Email = userTable?.Email,
                              Date_Registered = technicianTable.Date_Registered,
                              Created_By = technicianTable.Created_By,
                              DeletedBy = technicianTable.DeletedBy,
                              DeletedAt = technicianTable.DeletedAt,
                              IsDeleted = technicianTable.IsDeleted,
                              Center = userTable?.CenterId
                          }).ToList();

            // Drops rows with a null Firstname, including every technician without a linked user;
            // this is what lets the search below call Firstname.Contains without a null check.
            technicians = technicians.Where(a => a.Firstname != null).ToList();

            //--------------SEARCHING---------------
            if (!string.IsNullOrWhiteSpace(searchFilter.searchParam))
            {
                // The search term is trimmed and matched as a case-sensitive ordinal substring of
                // first name, last name, address or contact number; for example "ann" matches
                // "Joanna" but not "Anna".
                technicians = technicians.Where(t => t.Firstname.Contains(searchFilter.searchParam.Trim()) || t.Lastname?.Contains(searchFilter.searchParam.Trim()) == true
                                                                                      || t.Address?.Contains(searchFilter.searchParam.Trim()) == true || t.ContactNumber?.Contains(searchFilter.searchParam.Trim()) == true).ToList();
            }

            //-------------ARCHIVE----------------

            if (searchFilter.isArchive == true)
            {
                // A true isArchive keeps only archived rows and false keeps only active ones.
                technicians = technicians.Where(a => a.IsDeleted == true).ToList();
            }
            else if (searchFilter.isArchive == false)
            {
                technicians = technicians.Where(a => a.IsDeleted == false).ToList();
            }


            //--------FILTER BY CENTER---------

            if (searchFilter.centerId != null)
            {
                // A centerId of 0 is treated like null, so it does not filter by center.
                var centerId = searchFilter.centerId ?? 0;
                if (centerId != 0)
                {
                    technicians = technicians.Where(a => a.Center != null && a.Center == centerId).ToList();
                }
            }

            if (searchFilter.Id != null)
            {
                // An Id of 0 is ignored; any other value narrows the list to the row with that Id.
                var id = searchFilter.Id ?? 0;
                if (id != 0)
                {
                    technicians = technicians.Where(a => a.Id == id).ToList();
                }
            }

            //--------------SORTING-----------------
            var sortField = GetSortField(searchFilter.sortBy.Field);
            // GetSortField turns the requested field into an exact TblTechnicianVM property name
            // or null, so Dynamic LINQ only receives real property names; an unknown field falls
            // back to the default order.
            var sortDirection = GetSortDirection(searchFilter.sortBy.Sort);
            if (sortField != null && sortDirection != null)
            {
                // Builds an ordering string such as "Lastname desc"; a valid field with a missing
                // or unrecognised direction is sorted ascending.
                technicians = technicians.AsQueryable().OrderBy($"{sortField} {sortDirection}").ToList();
            }
            else if (sortField != null)
            {
                technicians = technicians.AsQueryable().OrderBy($"{sortField} asc").ToList();
            }
            else
            {
                // With no usable sort field, the newest registrations come first.
                technicians = technicians.OrderByDescending(a => a.Date_Registered).ToList(); //this is the default sorting
            }

            return technicians.ToList();
        }

        private static string? GetSortField(string? field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return null;
            }
            // Looks up the property without regard to case; for example "firstname" resolves to
            // "Firstname", and returning property.Name gives the declared casing. Any text that
            // matches no public property yields null.
            var property = typeof(TblTechnicianVM).GetProperty(field.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property?.Name;
        }

        private static string? GetSortDirection(string? sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
            {
                return null;
            }
            // For example " DESC " becomes "desc". Only asc, ascending, desc and descending pass;
            // anything else returns null.
            var direction = sort.Trim().ToLowerInvariant();
            return direction == "asc" || direction == "ascending" || direction == "desc" || direction == "descending" ? direction : null;
        }

        //-------------------PAGINATION FOR GETTING TECHNICIANS------------------

        public class TechniciansPagedModelVM : PaginationModel
        {
            /// <summary>
            /// Holds the rows of one page; the inherited PaginationModel carries the page details
            /// as strings.
            /// </summary>
            public List<TblTechnicianVM> items { get; set; }
        }

        [HttpPost]
        public async Task<ActionResult<IEnumerable<TechniciansPagedModelVM>>> TechnicianList(TechnicianSearchFilterModelVM searchFilter)
        {

            // Computes the full filtered list first, then pages it in memory.
            var techItems = GetTechnicians(searchFilter);

            // A zero page or pageSize defaults to page 1 and 10 rows. For example, with 23
            // records, ps 10 and p 3, Skip(20).Take(10) returns the last 3 rows.
            var ps = searchFilter.pageSize == 0 ? 10 : searchFilter.pageSize;
            var p = searchFilter.page == 0 ? 1 : searchFilter.page;

            var totalRecords = techItems.Count();

            var items = techItems.AsEnumerable().Skip((p - 1) * ps).Take(ps).ToList();

            var result = new List<TechniciansPagedModelVM>();

            var _model = new TechniciansPagedModelVM();
            var currentPageParam = searchFilter.page == 0 ? 1 : searchFilter.page;
            _model.CurrentPage = searchFilter.page == 0 ? "1" : searchFilter.page.ToString();
            var prev = currentPageParam - 1;
            // For example, ceil(23 / 10) gives 3 pages. nextPageParam is 0 when the current page
            // is at or past the last page, so page 2 gives 3 and page 3 gives 0.
            var totalPages = Math.Ceiling(Convert.ToDouble(totalRecords) / Convert.ToDouble(ps));
            var nextPageParam = currentPageParam >= totalPages ? 0 : currentPageParam + 1;

            // The modulo result is non-negative, so NextPage carries nextPageParam, which is the
            // next page number or "0" on the last page.
            _model.NextPage = (items.Count % ps >= 0) ? (nextPageParam).ToString() : "0";
            // PrevPage is "0" on page 1; otherwise it is the page before.
            _model.PrevPage = (currentPageParam == 1) ? "0" : prev.ToString();
            _model.TotalPage = totalPages.ToString();
            _model.PageSize = ps.ToString();
            _model.TotalRecord = totalRecords.ToString();
            _model.items = items;

            // The single page model is returned inside a list.
            result.Add(_model);

            return Ok(result);
        }

        //-----------------REGISTERING--------------------

        [HttpPost]
        public async Task<ActionResult<TblTechnician>> Registering(List<TblTechnician> technician)
        {
            // Holds one status per submitted item: Status "2" marks a duplicate UserId and "1"
            // marks a saved technician.
            var stats = new List<StatusMessageModel>();


            for (int x = 0; x < technician.Count; x++)
            {

                // The duplicate check queries the database by UserId. Because each item is saved
                // before the next one is checked, a second item with the same UserId in one
                // request is reported as a duplicate.
                var duplicate = _context.TblTechnicians.Where(a => a.UserId == technician[x].UserId).ToList().Count > 0;


                if (duplicate == true)
                {

                    stats.Add(new StatusMessageModel
                    {
                        Id = "0",
                        Status = "2",
                        Message = "UserId: " + technician[x].UserId + "technician already exists."
                    });

                }
                else
                {

                    //add technician
                    _context.TblTechnicians.Add(technician[x]);
                    // Saving per item fills in the generated Id, which is used as the status Id
                    // below.
                    await _context.SaveChangesAsync();

                    stats.Add(new StatusMessageModel
                    {
                        Id = technician[x].Id.ToString(),
                        Status = "1",
                        Message = technician[x].UserId + " technician has been saved successfully."
                    });

                }
            };

            // Responds 200 with the statuses even when every item was a duplicate.
            return Ok(stats);

        }


        //-----------------------ARCHIVING-----------------------

        [HttpPost]
        public async Task<IActionResult> Archiving(List<DeletionModel> data)
        {
            //-----------------CHECK IF THERE'S DATA------------------

            if (data.Count == 0)
            {
                // An empty list gets a Problem response and nothing is updated.
                return Problem("No Data!");
            }

            var stats = new List<StatusMessageModel>();

            //------------------ARCHIVING------------------------

            try
            {

                for (var x = 0; x < data.Count; x++)
                {




                    // The UserId is read before the update only to build the status message.
                    var getuserid = _context.TblTechnicians?.Where(a => a.Id == data[x].id)
                        .Select(a => a.UserId)
                        .FirstOrDefault();



                    // Soft delete: the row stays in the table with IsDeleted set, the archiving
                    // user and the server time, so GetTechnicians returns it when isArchive is
                    // true.
                    string usersSql = @" UPDATE [tbl_Technician] SET IsDeleted = '1', DeletedBy = @DeletedBy, DeletedAt = GETDATE()"
                        + " WHERE Id = '" + data[x].id + "'";

                    // A null deletedBy is sent as DBNull. An exception stops the loop and returns
                    // Problem, and the statuses collected so far are not returned.
                    db.DB_WithParam(usersSql, new SqlParameter("@DeletedBy", (object?)data[x].deletedBy ?? DBNull.Value));


                    stats.Add(new StatusMessageModel
                    {
                        Id = data[x].id.ToString(),
                        Status = "1",
                        Message = getuserid + " has been archived from the technician table!"
                    });
                }


                return Ok(stats);

            }
            catch (Exception e)
            {
                return Problem(e.GetBaseException().ToString());
            }
        }

        //-------------------RESTORING---------------------

        [HttpPost]
        public async Task<IActionResult> Restoring(List<RestorationModel> data)
        {


            // An empty list gets a Problem response and nothing is restored.
            if (data.Count == 0)
            {
                return Problem("No Data!");
            }

            //---------------------RESTORE-----------------------------

            try
            {

                for (var x = 0; x < data.Count; x++)
                {





                    // Reverses Archiving by clearing IsDeleted and recording who restored the row
                    // and the server time; DeletedBy and DeletedAt keep their values.
                    string usersSql = @" UPDATE [tbl_Technician] SET IsDeleted = '0',  RestoredBy = @RestoredBy, RestoredAt = GETDATE()"
                        + " WHERE Id = '" + data[x].id + "'";

                    db.DB_WithParam(usersSql, new SqlParameter("@RestoredBy", (object?)data[x].restoredBy ?? DBNull.Value));


                }

                // Returns one message rather than a status for each item.
                return Ok("Restoration Successful!");
            }
            catch (Exception e)
            {
                return Problem(e.GetBaseException().ToString());
            }
        }

        //-------------------UPDATING--------------------

        [HttpPut("{id}")]
        public async Task<IActionResult> Updating(int id, List<TblTechnician> technician)
        {
            // Only the first element of the list is used, and its Id must match the route id or
            // the request gets 400.
            if (id != technician[0].Id)
            {
                return BadRequest();
            }

            // Marking the whole entity Modified makes EF write every mapped column from the
            // request body, so fields left out of the body are saved as their default values.
            _context.Entry(technician[0]).State = EntityState.Modified;

            try
            {
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // On a concurrency failure, a row that no longer exists gives 404; otherwise the
                // exception is rethrown.
                if (!TechnicianExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }
            return Ok("Update Successful!");
        }

        //-----------------------DELETING--------------------
        [HttpPost]
        public async Task<IActionResult> Deleting(List<DeletionModel> deletionModel)
        {
            // After the loop finishes, this holds the last success message.
            var message = "";

            if (deletionModel.Count == 0)
            {
                return Problem("No Data!");
            }


            for (var x = 0; x < deletionModel.Count; x++)
            {

                try
                {


                    // Hard delete: unlike Archiving, the row is removed, so Restoring cannot bring
                    // it back.
                    string usersSql = "DELETE FROM tbl_Technician WHERE Id = '" + deletionModel[x].id + "'; ";


                    db.DB_WithParam(usersSql);

                    message = "Deletion Successful!";

                }
                catch (Exception e)
                {
                    // An exception on any item ends the loop at once with a Problem response.
                    return Problem(e.GetBaseException().ToString());
                }
            }

            return Ok(message);
        }

        private bool TechnicianExists(int id)
        {
            // Used only after a concurrency exception in Updating to choose between a 404 and
            // rethrowing.
            return _context.TblTechnicians.Any(e => e.Id == id);
        }
    }
}
