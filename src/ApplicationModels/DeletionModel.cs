/*
 * Deletion request: the row id and the optional id of the deleting user.
 */
namespace API_SOLMEVIA.ApplicationModels;

public class DeletionModel
{
    public int id { get; set; }
    public int? deletedBy { get; set; }
}
