/*
 * Mating type lookup, seeded as 1 natural mating and 2 artificial insemination.
 */
namespace API_SOLMEVIA.Models;

public class TblMatingTypeModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}
