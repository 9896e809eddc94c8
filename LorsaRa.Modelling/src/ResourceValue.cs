/*
 * Binds the shared resource-value base to this assembly's generated resource manager, so names
 * resolve against LorsaRa.Modelling resources. The nested Activator rebuilds an instance from its
 * resource name during deserialization.
 */
using System.Resources;
using LorsaRa.Modelling.Properties;

namespace LorsaRa.Modelling
{
	public class ResourceValue<T> : LorsaRa.Common.Collections.ResourceValueBase<T>
	{
		public ResourceValue(string name) :
			base(name)
		{
		}

		/// <summary>
		/// The value of the named resource of this assembly in the current culture.
		/// </summary>
		public static new T GetValue(string name) => new ResourceValue<T>(name).Value;

		#region ResourceValueBase<T> Members

		/// <summary>
		/// This override is the only thing that directs lookups to this assembly's resource table.
		/// </summary>
		protected override ResourceManager ResourceManager
		{
			get { return Properties.Resources.ResourceManager; }
		}

		#endregion

		public class Activator : LorsaRa.Common.Collections.ResourceValueBase<T>.Activator
		{
			#region LorsaRa.Common.XML.IActivator Members

			protected override LorsaRa.Common.Collections.ResourceValueBase<T> DoCreateObject(string name)
			{
				return new ResourceValue<T>(name);
			}

			#endregion
		}
	}
}
