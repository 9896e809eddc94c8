using System.Windows;
using LorsaRa.Common.Events;

namespace CalreLor.Core
{
	/// <summary>
	/// Defines the search menu.
	/// </summary>
	public class SearchMenu : NotifyPropertyChangeSimple
	{
		/// <summary>
		/// _skipChange stops the flag changes made below from starting this logic again.
		/// </summary>
		bool _searchFavoritedProducts, _searchDatabase, _searchImportedProducts, _skipChange;
		GridLength _searchColumnWidth;
		GridLength _defaultSearchCoumnWidth;
		
		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="defaultSearchCoumnWidth">The definition of the default search column width</param>
		public SearchMenu(GridLength defaultSearchCoumnWidth)
		{
			// Database search is the only mode enabled at start, with the column at its default
			// width.
			_searchDatabase = true;
			_defaultSearchCoumnWidth = defaultSearchCoumnWidth;
			_searchColumnWidth = _defaultSearchCoumnWidth;
		}

		/// <summary>
		/// Gets or private sets the search column width.
		/// </summary>
		public GridLength SearchColumnWidth
		{
			get { return _searchColumnWidth; }
			private set { SetValue("SearchColumnWidth", _searchColumnWidth != value, value, ref _searchColumnWidth); }
		}

		/// <summary>
		/// Gets or sets a value indicating that the search menu has database search enabled.
		/// </summary>
		public bool SearchDatabase
		{
			get { return _searchDatabase; }
			set { SetValue("SearchDatabase", _searchDatabase != value, value, ref _searchDatabase); }
		}

		/// <summary>
		/// Gets or sets a value indicating that the search menu has favorites search enabled.
		/// </summary>
		public bool SearchFavoritedProducts
		{
			get { return _searchFavoritedProducts; }
			set { SetValue("SearchFavoritedProducts", _searchFavoritedProducts != value, value, ref _searchFavoritedProducts); }
		}

		/// <summary>
		/// Gets or sets a value indicating that the search menu has imported products search enabled.
		/// </summary>
		public bool SearchImportedProducts
		{
			get { return _searchImportedProducts; }
			set { SetValue("SearchImportedProducts", _searchImportedProducts != value, value, ref _searchImportedProducts); }
		}

		/// <summary>
		/// Called when property is changed.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="oldValue">The old value.</param>
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			// Width changes come back through this method; ignoring them prevents recursion.
			if (_skipChange || propertyName == "SearchColumnWidth")
				return;
		
			// Turning any flag off collapses the search column, even when another flag is still
			// on.
			if (newValue is bool && (bool)newValue == false)
			{
				this.SearchColumnWidth = new GridLength(0.0);
			}
			else
			{
				// Turning a flag on restores the width and makes the three flags mutually
				// exclusive. For example, setting SearchFavoritedProducts to true clears
				// SearchDatabase and SearchImportedProducts.
				this.SearchColumnWidth = _defaultSearchCoumnWidth;
				// Must be set before the other flags are cleared, or their false values would
				// collapse the column again.
				_skipChange = true;
				if (propertyName == "SearchDatabase")
				{
					this.SearchFavoritedProducts = false;
					this.SearchImportedProducts = false;
				}
				else if (propertyName == "SearchFavoritedProducts")
				{
					this.SearchDatabase = false;
					this.SearchImportedProducts = false;
				}
				else if (propertyName == "SearchImportedProducts")
				{
					this.SearchFavoritedProducts = false;
					this.SearchDatabase = false;
				}
				_skipChange = false;
			}
		}
	}
}
