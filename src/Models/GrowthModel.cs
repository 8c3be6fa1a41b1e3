/*
 * Growth record for one animal. AnimalId points at an animal, GworthStatusId at a seeded status
 * row, and IsArchive decides which list the record appears in. Weight, height and body condition
 * score are stored as text, not numbers.
 */
namespace API_SOLMEVIA.Models;

public class GrowthModel
{
    public int Id { get; set; }
    public int AnimalId { get; set; }
    public string TagNo { get; set; }
    public int GworthStatusId { get; set; }
    public string Pen { get; set; }
    public DateTime? WeighingDate { get; set; }
    public string BodyConditionScore { get; set; }
    public string Weight { get; set; }
    public string Height { get; set; }
    public string Remarks { get; set; }
    public DateTime? DateCreated { get; set; }
    public DateTime? DateUpdated { get; set; }
    public int? CreatedBy { get; set; }
    public int? UpdatedBy { get; set; }
    public bool? IsArchive { get; set; }
}
