/*
 * Farmer row linked by User_Id to a user row.
 */
namespace API_SOLMEVIA.Models;

public class TblFarmers
{
    public int Id { get; set; }
    public int? User_Id { get; set; }
}
