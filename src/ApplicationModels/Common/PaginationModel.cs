/*
 * Paging summary returned with a list; page numbers, page size and record count are all carried as
 * text.
 */
namespace API_SOLMEVIA.ApplicationModels.Common;

public class PaginationModel
{
    public string CurrentPage { get; set; }
    public string NextPage { get; set; }
    public string PrevPage { get; set; }
    public string TotalPage { get; set; }
    public string PageSize { get; set; }
    public string TotalRecord { get; set; }
}
