/*
 * Animal row. buildMating reads its name and breed registry number for sire and dam, and growth
 * status depends on sex, birth date and pregnancy.
 */
namespace API_SOLMEVIA.EntityModels;

public class ABuffAnimal
{
    public int Id { get; set; }
    public string AnimalIdNumber { get; set; }
    public string AnimalName { get; set; }
    public string breedRegistryNumber { get; set; }
    public string Sex { get; set; }
    public string Photo { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public bool? IsPregnant { get; set; }
    public bool DeleteFlag { get; set; }
}
