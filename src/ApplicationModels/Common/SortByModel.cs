/*
 * Sort request holding a field name and a Sort text.
 */
namespace API_SOLMEVIA.ApplicationModels.Common;

public class SortByModel
{
    public string Field { get; set; }
    public string Sort { get; set; }
}
