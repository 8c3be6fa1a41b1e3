/*
 * Restoration request: the row id and the optional id of the restoring user.
 */
namespace API_SOLMEVIA.ApplicationModels;

public class RestorationModel
{
    public int id { get; set; }
    public int? restoredBy { get; set; }
}
