/*
 * Holds a data context passed to its constructor and has no other members.
 */
using API_SOLMEVIA.Data;

namespace API_SOLMEVIA.Utils;

public class BloodCalculator
{
    private readonly SOLMEVIA_DEVContext _context;

    public BloodCalculator(SOLMEVIA_DEVContext context)
    {
        _context = context;
    }
}
