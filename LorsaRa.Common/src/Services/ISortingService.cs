/*
 * Declares a service that sorts a list in a given direction and supplies a description and icon
 * name both for itself and for each direction.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Common.Services
{
    public interface ISortingService
    {
        void Sort(IList values, ListSortDirection sortDirection);
        string Description { get; }
        string IconName { get; }
        string SortDirectionDesription(ListSortDirection sortDirection);
        string SortDirectionIconName(ListSortDirection sortDirection);
  
    }
}
