/*
 * Event arguments carrying a single data object for a change notification. The storable flag and
 * its constructor are marked obsolete, and the flag stays false unless that constructor sets it.
 */
using System;

namespace LorsaRa.Common.Events
{
	public class ChangeEventArgs : EventArgs
	{
		#region Properties

		public object Data { get { return _data; } }
		[Obsolete("Do not use this property. Find different solution.")]
		public bool Storable { get { return _storable; } }

    #endregion

    #region Methods

		public ChangeEventArgs(object data) { _data = data; }

		[Obsolete("Use constructor without storable parameter.")]
		public ChangeEventArgs(object data, bool storable)
			: this(data)
		{ _storable = storable; }

    #endregion

    #region Fields

    private object _data;
		private bool _storable;

    #endregion
  }
}
