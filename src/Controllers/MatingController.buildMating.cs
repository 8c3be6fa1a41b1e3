/*
 * Builds the mating rows for one archive state. It loads the matings whose IsArchive matches the
 * filter and left-joins them in memory with animals (as sire and dam), mating and heat types,
 * technicians and their users. It then derives expected dates, months pregnant and a due notice
 * for each row, applies each filter that is set, and applies the free-text search last. Derived
 * values are set before any filtering, so the month range and the search can match them.
 */
namespace API_SOLMEVIA.Controllers
{
    public partial class MatingController
    {
        public List<MatingVm> buildMating(MatingParam searchFilter)
        {
            // One loaded copy of the animals serves both the sire and dam joins. Every join below
            // runs on fully loaded tables, so each call reads all animals, types, technicians and
            // users.
            var animals = _context.ABuffAnimals.ToList();
            // Each into/DefaultIfEmpty pair is a left join: a mating whose sire, dam, type,
            // technician or user is missing keeps its row with those names null, so SireId 999
            // gives a null SireName. Keys are cast to int? to compare with the nullable ids, and a
            // null id matches nothing, so no technician also means no user.
            var matingList = (from a in _context.Tbl_MatingModel.Where(a => a.IsArchive == searchFilter.isArchive).ToList()
                              join sire in animals on a.SireId equals (int?)sire.Id into sireGroup
                              from sire in sireGroup.DefaultIfEmpty()
                              join dam in animals on a.DamId equals (int?)dam.Id into damGroup
                              from dam in damGroup.DefaultIfEmpty()
                              join matingType in _context.Tbl_MatingTypeModel.ToList() on a.MatingTypeId equals (int?)matingType.Id into matingTypeGroup
                              from matingType in matingTypeGroup.DefaultIfEmpty()
                              join heatType in _context.Tbl_HeatTypeModel.ToList() on a.HeatTypeId equals (int?)heatType.Id into heatTypeGroup
                              from heatType in heatTypeGroup.DefaultIfEmpty()
                              join technician in _context.TblTechnicians.ToList() on a.AiTechnicianId equals (int?)technician.Id into technicianGroup
                              from technician in technicianGroup.DefaultIfEmpty()
                              join user in _context.TblUsersModels.ToList() on technician?.UserId equals (int?)user.Id into userGroup
                              from user in userGroup.DefaultIfEmpty()
                              select new MatingVm
                              {
                                  // Expected dates are fixed offsets from the mating date, 60 days
                                  // to diagnosis and 310 to calving: for a mating 320 days ago,
                                  // calving was due 10 days ago. A null Date leaves both null, and
                                  // a null IsArchive reads as false.
                                  Id = a.Id,
                                  SireId = a.SireId,
                                  SireRegisterNumber = sire?.breedRegistryNumber,
                                  SireName = sire?.AnimalName,
                                  DamId = a.DamId,
                                  DamRegisterNumber = dam?.breedRegistryNumber,
                                  DamTagNumber = a.DamTagNo,
                                  DamName = dam?.AnimalName,
                                  Date = a.Date,
                                  MatingTypeId = a.MatingTypeId,
                                  MatingType = matingType?.Name,
                                  HeatTypeId = a.HeatTypeId,
                                  HeatType = heatType?.Name,
                                  Year = a.Year,
                                  TechnicianId = a.AiTechnicianId,
                                  TechnicianName = user == null ? null : user.Fname + " " + user.Lname,
                                  PdExpectedDate = a.Date?.AddDays(60),
                                  PdActualDate = a.PdActualDate,
                                  ExpectedCalvingDate = a.Date?.AddDays(310),
                                  ActualCalvingDate = a.ActualCalvingDate,
                                  Result = a.Result,
                                  ConfirmedBy = a.ConfirmBy,
                                  Remarks = a.Remarks,
                                  IsArchive = a.IsArchive == true
                              }).ToList();

            foreach (var m in matingList)
            {
                //whole months pregnant, counted as GrowthStatus counts the age
                if (string.Equals(m.Result, "Pregnant", StringComparison.OrdinalIgnoreCase) && m.ActualCalvingDate == null && m.Date != null)
                {
                    DateTime dt = m.Date.Value;
                    DateTime asOfDateTime = DateTime.Now;
                    // Example: mated on the 20th three calendar months back, today the 10th. The
                    // month difference is 3, and 10 < 20 drops the unfinished month, giving 2.
                    // Rows that are not pregnant, already calved or undated keep null.
                    int totalNumberOfMonths = ((asOfDateTime.Year - dt.Year) * 12) + asOfDateTime.Month - dt.Month;
                    if (asOfDateTime.Day < dt.Day)
                    {
                        --totalNumberOfMonths;
                    }
                    m.MonthsPregnant = totalNumberOfMonths;
                }
                // This is checked first and regardless of result: any row with no actual diagnosis
                // 60 or more days after mating gets 1, even when calving is also due. A null
                // expected date compares false.
                if (m.PdActualDate == null && m.PdExpectedDate?.Date <= DateTime.Today)
                {
                    m.Notification = 1;
                    m.NotificationDescription = "Pregnancy diagnosis is due";
                }
                else if (m.MonthsPregnant != null && m.ExpectedCalvingDate?.Date <= DateTime.Today)
                {
                    // Reached only when diagnosis is not due, and it needs MonthsPregnant, so
                    // calved or non-pregnant rows never get 2. A row matching neither branch gets
                    // no notification.
                    m.Notification = 2;
                    m.NotificationDescription = "Calving is due";
                }
            }

            //filter base on search parameters
            if (searchFilter.MatingTypeId != null)
            {
                matingList = matingList.Where(m => m.MatingTypeId == searchFilter.MatingTypeId).ToList();
            }
            if (!string.IsNullOrEmpty(searchFilter.PdResult))
            {
                // Whole-value match ignoring case: PREGNANT matches Pregnant, but Preg does not.
                matingList = matingList.Where(m => string.Equals(m.Result, searchFilter.PdResult, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            // Each range applies only when both ends are given; one end alone is ignored.
            // DateTime.Parse throws on text it cannot read.
            if (!string.IsNullOrEmpty(searchFilter.MatingStartDate) && !string.IsNullOrEmpty(searchFilter.MatingEndDate))
            {
                var startDate = DateTime.Parse(searchFilter.MatingStartDate);
                var endDate = DateTime.Parse(searchFilter.MatingEndDate);
                // Both ends are inclusive, but date-only text parses to midnight, so a mating at
                // 14:00 on the end day falls outside. Rows with no date drop out.
                matingList = matingList.Where(m => m.Date >= startDate && m.Date <= endDate).ToList();
            }
            if (!string.IsNullOrEmpty(searchFilter.PDStartDate) && !string.IsNullOrEmpty(searchFilter.PDEndDate))
            {
                var startDate = DateTime.Parse(searchFilter.PDStartDate);
                var endDate = DateTime.Parse(searchFilter.PDEndDate);
                // Ranges over the computed expected diagnosis date, not PdActualDate.
                matingList = matingList.Where(m => m.PdExpectedDate >= startDate && m.PdExpectedDate <= endDate).ToList();
            }
            if (!string.IsNullOrEmpty(searchFilter.CalvinStartDate) && !string.IsNullOrEmpty(searchFilter.CalvinEndDate))
            {
                var startDate = DateTime.Parse(searchFilter.CalvinStartDate);
                var endDate = DateTime.Parse(searchFilter.CalvinEndDate);
                matingList = matingList.Where(m => m.ExpectedCalvingDate >= startDate && m.ExpectedCalvingDate <= endDate).ToList();
            }
            if (!string.IsNullOrEmpty(searchFilter.MonthsPergnantStart) && !string.IsNullOrEmpty(searchFilter.MonthsPergnantEnd))
            {
                // int.Parse throws on non-numeric text; rows without MonthsPregnant drop out of
                // the range.
                var startMonth = int.Parse(searchFilter.MonthsPergnantStart);
                var endMonth = int.Parse(searchFilter.MonthsPergnantEnd);
                matingList = matingList.Where(m => m.MonthsPregnant >= startMonth && m.MonthsPregnant <= endMonth).ToList();
            }

            //Global Filter search
            if (!string.IsNullOrEmpty(searchFilter.search))
            {
                // A row stays if any listed text contains the term, ignoring case; null fields are
                // skipped, and dates and ids are not searched. The notice text is included, so a
                // search for due finds rows with a notification.
                matingList = matingList.Where(m => new[] { m.SireRegisterNumber, m.SireName, m.DamRegisterNumber, m.DamTagNumber, m.DamName, m.MatingType,
                    m.HeatType, m.Year, m.TechnicianName, m.Result, m.ConfirmedBy, m.Remarks, m.NotificationDescription }
                    .Any(text => text != null && text.Contains(searchFilter.search, StringComparison.OrdinalIgnoreCase))).ToList();
            }

            return matingList;
        }
    }
}
