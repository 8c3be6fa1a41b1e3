/*
 * A public class declared with no fields or methods.
 */
namespace API_SOLMEVIA.Manager;

public class DBMethods
{
}
