/*
 * Growth status lookup row, seeded with Id and StatusId equal.
 */
namespace API_SOLMEVIA.Models;

public class GworthStatusModel
{
    public int Id { get; set; }
    public int StatusId { get; set; }
    public string StatusName { get; set; }
}
