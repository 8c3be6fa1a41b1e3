/*
 * Herd row; the upload test expects Photo to hold the image's relative path.
 */
namespace API_SOLMEVIA.EntityModels;

public class HBuffHerd
{
    public int Id { get; set; }
    public string HerdCode { get; set; }
    public string Photo { get; set; }
}
