/*
 * Heat type lookup, seeded as 1 natural and 2 synchronized heat.
 */
namespace API_SOLMEVIA.Models;

public class TblHeatTypeModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}
