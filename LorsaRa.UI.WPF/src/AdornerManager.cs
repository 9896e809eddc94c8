/*
 * Keeps at most one adorner on screen for the whole application through the shared Instance.
 * SetAdorner first removes the previous adorner. When the element has no adorner layer, the new
 * adorner is still remembered but never displayed.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace LorsaRa.UI.WPF
{
	public class AdornerManager
	{
		public static readonly AdornerManager Instance = new AdornerManager();
	
		private Adorner _currentAdorner;
		private AdornerLayer _adornerLayer;

		public void SetAdorner(Adorner adorner)
		{
			RemoveAdorner();

			_currentAdorner = adorner;
			_adornerLayer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);

			if(_adornerLayer != null)
				_adornerLayer.Add(adorner);
		}

		public void RemoveAdorner()
		{
			if(_currentAdorner != null)
			{
				if(_adornerLayer != null)
				{
					_adornerLayer.Remove(_currentAdorner);
					_adornerLayer = null;
				}

				_currentAdorner = null;
			}
		}
	}
}
