/*
 * Empty class whose Execute method does nothing.
 */
using Microsoft.AspNetCore.Http;
using Elvavex.Shop;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Shop
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }

}
