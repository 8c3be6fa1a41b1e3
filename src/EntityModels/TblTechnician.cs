/*
 * Technician row mapped to table tbl_Technician. UserId links to a TblUsersModel row, whose first
 * and last name buildMating joins into the technician name; a missing user leaves that name null.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace API_SOLMEVIA.EntityModels;

[Table("tbl_Technician")]
public class TblTechnician
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string OtherContactNumber { get; set; }
    public DateTime? Date_Registered { get; set; }
    public string Created_By { get; set; }
    public int? DeletedBy { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int? RestoredBy { get; set; }
    public DateTime? RestoredAt { get; set; }
    public bool IsDeleted { get; set; }
}
