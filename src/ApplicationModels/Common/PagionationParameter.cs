/*
 * Paging request: page number, page size and a free-text search term.
 */
namespace API_SOLMEVIA.ApplicationModels.Common;

public class PagionationParameter
{
    public int page { get; set; }
    public int pageSize { get; set; }
    public string search { get; set; }
}
