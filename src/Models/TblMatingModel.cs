/*
 * One mating of a sire and a dam, both referenced by animal id, with its type, heat type,
 * technician, diagnosis result and calving. buildMating derives the expected diagnosis and calving
 * dates from Date, and a null Date leaves both unset. IsArchive selects the list the mating
 * appears in, and Year is kept as text.
 */
namespace API_SOLMEVIA.Models;

public class TblMatingModel
{
    public int Id { get; set; }
    public int? SireId { get; set; }
    public int? DamId { get; set; }
    public string DamTagNo { get; set; }
    public DateTime? Date { get; set; }
    public int? MatingTypeId { get; set; }
    public int? HeatTypeId { get; set; }
    public string Year { get; set; }
    public int? AiTechnicianId { get; set; }
    public DateTime? PdActualDate { get; set; }
    public string Result { get; set; }
    public string ConfirmBy { get; set; }
    public string Remarks { get; set; }
    public DateTime? ActualCalvingDate { get; set; }
    public DateTime? DateCreated { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? DateUpdated { get; set; }
    public int? UpdatedBy { get; set; }
    public DateTime? DateDeleted { get; set; }
    public int? DeletedBy { get; set; }
    public bool? IsArchive { get; set; }
}
