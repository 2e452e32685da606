/*
 * Checks whether a requested page can return any items from a collection of the given size.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;

namespace Gallerel.WebAPI.Helpers
{
    public static class PaginationHelper
    {
        public static bool ValidPaginationGetAll(int totalNumberOfItems, int numberOfItems, int page)
        {
            long oldNumberOfInstances = numberOfItems * page;

            if (totalNumberOfItems == 0)
                return false;

            if (oldNumberOfInstances == 0)
                return false;

            // For example, 25 items per page and 60 items: page 3 gives 75 - 25 = 50 < 60, so it
            // is valid, while page 4 gives 75 >= 60 and fails.
            if (oldNumberOfInstances > 0 && oldNumberOfInstances - numberOfItems >= totalNumberOfItems && numberOfItems != -1 && page != -1)
                return false;

            return true;
        }
    }
}
