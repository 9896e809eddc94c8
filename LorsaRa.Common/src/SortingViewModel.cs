/*
 * Sorts a list through one of several sorting services. It can sort its own Model with the
 * selected service and direction, or sort any list supplied in a SortingServiceData command
 * parameter. Both commands hand the ordering entirely to ISortingService.Sort; this class only
 * holds the selection state and guards the calls. ListSortDirectionValues exposes every direction
 * value so a picker can bind to it.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Common
{
    /// <summary>
    /// Command parameter for sorting a list other than the view model's own model.
    /// </summary>
    public struct SortingServiceData
    {
        public SortingServiceData(ISortingService sortingService,
                                  IList list,
                                  ListSortDirection sortDirection)
        {
            // Struct constructors can be bypassed by default(SortingServiceData), so the command
            // handlers still check for null.
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(sortingService);
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(list);

            // All three properties are get-only, so a value cannot change after construction.
            List = list;
            SortDirection = sortDirection;
            SortingService = sortingService;
        }

        public IList List { get; }
        public ListSortDirection SortDirection { get; }
        public ISortingService SortingService { get; }
    }

    /// <summary>
    /// Model is the list the Sort command works on.
    /// </summary>
    public class SortingViewModel : SimpleViewModelBase<IList>
    {
        private IEnumerable<ISortingService> _sortingServices;
        private ISortingService _selectedSortingService;
        private ListSortDirection _selectedSortDirection;
        /// <summary>
        /// Built once per instance from Enum.GetValues, so it holds Ascending and Descending in
        /// declaration order.
        /// </summary>
        private ListSortDirection[] _listSortDirectionValues = (ListSortDirection[])Enum.GetValues(typeof(ListSortDirection));

        public ListSortDirection[] ListSortDirectionValues { get => _listSortDirectionValues; }

        /// <summary>
        /// Nothing is validated here. SelectedSortingService starts null, which keeps Sort
        /// unavailable until one is chosen, and SelectedSortDirection starts at Ascending, the
        /// enum's default.
        /// </summary>
        public SortingViewModel(IList model, IEnumerable<ISortingService> sortingServices)
        {
            Model = model;
            _sortingServices = sortingServices;
        }

        public ListSortDirection SelectedSortDirection
        {
            get { return _selectedSortDirection; }
            set { SetValue(nameof(SelectedSortDirection), value != _selectedSortDirection, value, ref _selectedSortDirection); }
        }

        public ISortingService SelectedSortingService
        {
            get { return _selectedSortingService; }
            set { SetValue(nameof(SelectedSortingService), _selectedSortingService != value, value, ref _selectedSortingService); }
        }

        public IEnumerable<ISortingService> SortingServices
        {
            get { return _sortingServices; }
            set { SetValue(nameof(SortingServices), _sortingServices != value, value, ref _sortingServices); }
        }

        protected override void InitCommands()
        {
            Commands.Add(Sort, CanSort, nameof(Sort), ResourceValue<string>.GetValue(nameof(Sort)), null);
            // Shares the Sort caption and differs only in taking its list and direction from the
            // parameter.
            Commands.Add<SortingServiceData>(ExternalSort, CanExternalSort, nameof(ExternalSort), ResourceValue<string>.GetValue(nameof(Sort)), null);
        }

        /// <summary>
        /// The direction is not checked, since any enum value in the parameter is passed through as
        /// given.
        /// </summary>
        private bool CanExternalSort(SortingServiceData data)
        {
            // Empty or null lists are not sortable, and neither is a missing service.
            return data.SortingService is not null && data.List?.Count > 0;
        }

        /// <summary>
        /// A model with zero items, or a null model, makes Count &gt; 0 evaluate false, so sorting
        /// is unavailable.
        /// </summary>
        private bool CanSort()
        {
            // Needs a chosen service and a non-empty model.
            return SelectedSortingService is not null && Model?.Count > 0;
        }

        private void ExternalSort(SortingServiceData data)
        {
            // The handler returns nothing, so any change to the list is whatever the service does
            // to data.List.
            data.SortingService?.Sort(data.List, data.SortDirection);
        }

        private void Sort()
        {
            // Relies on CanSort having been checked first, because SelectedSortingService is
            // dereferenced here without a null check.
            SelectedSortingService.Sort(Model, SelectedSortDirection);
        }
    }
}
