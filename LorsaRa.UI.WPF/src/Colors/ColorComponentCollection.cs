/*
 * Holds the editable components of one componentizer and keeps each component's Parent pointing at
 * the owning control. Until Init supplies that owner, OnCollectionChanged returns before calling
 * base, so no CollectionChanged notifications are raised. Init then sends a Reset that attaches
 * every item at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorComponentCollection : ObservableCollection<ColorComponent>
	{
		ColorComponentizer _parent;

		public ColorComponentCollection () : base ()
		{

		}

		public ColorComponentCollection (int capacity) : base (new List<ColorComponent> (capacity))
		{

		}

		/// <summary>
		/// Searches the items in order by Name and returns the first match, or null when none
		/// matches.
		/// </summary>
		public ColorComponent this[string name]
		{
			get
			{
				foreach (var item in this)
				{
					if (item.Name == name)
					{
						return item;
					}
				}
				return null;
			}
		}

		internal void Init (ColorComponentizer parent)
		{
			_parent = parent;
			// A Reset makes the override below attach all current Items to the new parent and lets
			// listeners rebuild their view.
			OnCollectionChanged (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Detaching runs before attaching, so a Replace clears Parent on the old items and then
		/// sets it on the new ones. A Move changes no Parent.
		/// </summary>
		protected override void OnCollectionChanged (NotifyCollectionChangedEventArgs e)
		{
			if (_parent == null)
			{
				return;
			}
			System.Collections.IList componentsToInit = null;
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					componentsToInit = e.OldItems;
					break;
			}
			if (componentsToInit != null)
			{
				foreach (ColorComponent component in componentsToInit)
				{
					component.Parent = null;
				}
			}
			componentsToInit = null;
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Replace:
					componentsToInit = e.NewItems;
					break;
				case NotifyCollectionChangedAction.Reset:
					componentsToInit = (System.Collections.IList)Items;
					break;
			}
			if (componentsToInit != null)
			{
				foreach (ColorComponent component in componentsToInit)
				{
					component.Parent = _parent;
				}
			}
			base.OnCollectionChanged (e);
		}

	}
}
