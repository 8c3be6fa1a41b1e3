/*
 * User row. Fname and Lname form a technician's name, and FilePath holds a farmer's photo path.
 */
namespace API_SOLMEVIA.Models;

public class TblUsersModel
{
    public int Id { get; set; }
    public string Fname { get; set; }
    public string Lname { get; set; }
    public string Address { get; set; }
    public string Cno { get; set; }
    public string Email { get; set; }
    public string FilePath { get; set; }
    public int? CenterId { get; set; }
}
