/*
 * Result message carrying an id, a status and a message, all as text.
 */
namespace API_SOLMEVIA.ApplicationModels;

public class StatusMessageModel
{
    public string Id { get; set; }
    public string Status { get; set; }
    public string Message { get; set; }
}
