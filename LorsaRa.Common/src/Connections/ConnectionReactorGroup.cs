using LorsaRa.Common.Compatibility;
using LorsaRa.Common.Events;
using LorsaRa.Common.Specifications;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Connections
{
	/// <summary>
	/// A group of connection reactors where multiply reactors can be connected to a connection at the same time.
	/// </summary>
	public class ConnectionReactorGroup : CompatibilizerGroup<IConnectionReactor, IConnectionPort>, IConnectionReactor
	{
		#region constructors
		/// <summary>
		/// Constructs a new <see cref="ConnectionReactorGroup"/> with the given child conditions.
		/// </summary>
		/// <param name="children">The child conditions.</param>
		public ConnectionReactorGroup(IConnectionReactor[] children) : base(children)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="ConnectionReactorGroup"/> from two reactors.
		/// </summary>
		/// <param name="first">The first reactor.</param>
		/// <param name="second">The second reactor.</param>
		public ConnectionReactorGroup(IConnectionReactor first, IConnectionReactor second) :
			base(new[] { first, second })
		{
		}

		/// <summary>
		/// Empty group used only by serialization plumbing; it holds no children.
		/// </summary>
		private ConnectionReactorGroup() : base(new IConnectionReactor[0])
		{
		}
		#endregion

		#region public methods
		/// <summary>
		/// Executes when a change in a connection is observed.
		/// </summary>
		/// <param name="connection">The connection where the change has been observed.</param>
		/// <param name="e">The notification event arguments.</param>
		/// <returns>True if the change is consumed by this reactor.</returns>
		public bool ProcessChange(IConnection connection, System.EventArgs e)
		{
			// Every child is called even after one returns false, because &= does not
			// short-circuit; the group consumes a change only when all children do. An empty group
			// returns true.
			var result = true;
			for (var i = 0; i < Children.Count; i++)
			{
				result &= Children[i].ProcessChange(connection, e);
			}
			return result;
		}
		#endregion

		#region nested types
		/// <summary>
		/// Activator for making new deserialized instances of <see cref="ConnectionReactorGroup"/>.
		/// </summary>
		public class Activator : SpecificationAreasGroup<IConnectionReactor>.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				// A missing or wrongly typed Children value gives null here, which the base
				// constructor receives as is.
				return new ConnectionReactorGroup(data.GetPropertyValue(nameof(Children)) as IConnectionReactor[]);
			}
		}
		#endregion
	}
}
