// Stand-in for the CMS framework (Elvavex): SQL of an EF query (for diagnostics).
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Helpers;

public static class SqlHelpers
{
    public static string GetSql(IQueryable query)
    {
        try { return query.ToQueryString(); }
        catch (InvalidOperationException) { return ""; }
    }
}
