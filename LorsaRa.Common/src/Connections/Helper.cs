using System;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Connections
{
	/// <summary>
	/// Helper methods for connections.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// Analyzes the number of connection points that are free for using at some port.
		/// </summary>
		/// <param name="port">The port for analyzing.</param>
		/// <returns>The number of free connection points in that point.</returns>
		public static int FreeInputConnectionCount(this IConnectionPort port)
		{
			// Enumerates InputConnections each call; the result goes negative when more
			// connections exist than the maximum.
			return port.MaxInputConnectionCount - port.InputConnections.Count();
		}

		/// <summary>
		/// Analyzes the number of connection points that are free for using at some port.
		/// </summary>
		/// <param name="port">The port for analyzing.</param>
		/// <returns>The number of free connection points in that point.</returns>
		public static int FreeOutputConnectionCount(this IConnectionPort port)
		{
			return port.MaxOutputConnectionCount - port.OutputConnections.Count();
		}

		/// <summary>
		/// Determines if an input port is connected.
		/// </summary>
		/// <param name="port">The port to check.</param>
		/// <returns>True if it is connected, false if not.</returns>
		public static bool IsInputConnected(this IConnectionPort port)
		{
			return port.InputConnections.Count() > 0;
		}

		/// <summary>
		/// Determines if an output port is connected.
		/// </summary>
		/// <param name="port">The port to check.</param>
		/// <returns>True if it is connected, false if not.</returns>
		public static bool IsOutputConnected(this IConnectionPort port)
		{
			return port.OutputConnections.Count() > 0;
		}

		/// <summary>
		/// Determines if a port is directly connected to another port.
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="other">The other port.</param>
		/// <returns>True is a connection is found, false if not.</returns>
		public static bool IsDirectlyConnectedTo(this IConnectionPort port, IConnectionPort other)
		{
			// Also true when other is this same port, since every connection of port contains
			// port.
			return port.Connections.Any(connection => connection.Input == other || connection.Output == other);
		}

		/// <summary>
		/// Searches for a connection between to ports.
		/// </summary>
		/// <param name="input">The input port.</param>
		/// <param name="output">The output port.</param>
		/// <returns>The connection between the two ports.</returns>
		public static IConnection ConnectionTo(this IConnectionPort input, IConnectionPort output)
		{
			// Only the first match is returned; it searches the input side of input, so the
			// argument order matters.
			return input.InputConnections.FirstOrDefault(c => c.Output == output);
		}

		/// <summary>
		/// Finds all connections between two connections.
		/// </summary>
		/// <param name="input">The input port.</param>
		/// <param name="output">The output port.</param>
		/// <returns>An array of connections or null if none is found.</returns>
		public static IConnection[] ConnectionsBetweenPorts(this IConnectionPort input, IConnectionPort output)
		{
			var retVal = FindConnectionsBetweenPorts(input, output).ToArray();
			if (retVal.Length == 0)
			{
				// Returns null rather than an empty array, so callers must null-check.
				return null;
			}
			return retVal;
		}

		/// <summary>
		/// Goes through all output and input ports that can be found from a connection.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="inputPorts">The list of all input ports</param>
		/// <param name="outputPorts">The list of all output ports</param>
		public static void AnalyzeRoute(this IConnection connection,
			IList<IConnectionPort> inputPorts, IList<IConnectionPort> outputPorts)
		{
			// The shared list of visited connections stops the walk from revisiting connections in
			// cyclic graphs.
			var analyzedConnections = new List<IConnection>();
			AnalyzeRoute(connection, analyzedConnections, inputPorts, outputPorts);
		}

		/// <summary>
		/// Goes through all all input ports that can be reached from a connection. Inputs of the connection are also returned.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <returns>A new list of connection ports.</returns>
		public static IEnumerable<IConnectionPort> ReachableInputs(this IConnection connection)
		{
			foreach (var port in ReachableInputs(connection, new HashSet<IConnection>()))
			{
				yield return port;
			}
		}

		private static IEnumerable<IConnectionPort> ReachableInputs(IConnection connection, HashSet<IConnection> path)
		{
			// Let's get all the input connections
			var connections = connection.Input.OutputConnections;

			// A port with no upstream connection is a route end and is returned itself.
			// Connections already on the current path are skipped, so a cycle ends.
			if (connections.IsNullOrEmpty())
			{
				yield return connection.Input;
				yield break;
			}

			path.Add(connection);
			foreach (var connectionConnection in connections)
			{
				if (path.Contains(connectionConnection))
				{
					continue;
				}

				var ports = ReachableInputs(connectionConnection, path).ToList();
				if (ports.IsNullOrEmpty())
				{
					continue;
				}

				foreach (var port in ports)
				{
					yield return port;
				}
			}
			path.Remove(connection);
		}

		/// <summary>
		/// Goes through all all output ports that can be reached from a connection. Outputs of the connection are also returned.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <returns>A new list of connection ports.</returns>
		public static IEnumerable<IConnectionPort> ReachableOutputs(this IConnection connection)
		{
			foreach (var port in ReachableOutputs(connection, new HashSet<IConnection>()))
			{
				yield return port;
			}
		}

		private static IEnumerable<IConnectionPort> ReachableOutputs(IConnection connection, HashSet<IConnection> path)
		{
			// Let's get all the input connections
			var connections = connection.Output.InputConnections;

			// Mirror of ReachableInputs in the output direction; a cycle also ends by skipping
			// connections already on the current path.
			if (connections.IsNullOrEmpty())
			{
				yield return connection.Output;
				yield break;
			}

			path.Add(connection);
			foreach (var connectionConnection in connections)
			{
				if (path.Contains(connectionConnection))
				{
					continue;
				}

				var ports = ReachableOutputs(connectionConnection, path).ToList();
				if (ports.IsNullOrEmpty())
				{
					continue;
				}

				foreach (var port in ports)
				{
					yield return port;
				}
			}
			path.Remove(connection);
		}

		/// <summary>
		/// Utility method for connecting ports.
		/// </summary>
		/// <param name="owner">The owner of the connection</param>
		/// <param name="input">The input port</param>
		/// <param name="output">The output port</param>
		/// <param name="reactors">The reactors for the connection, mulitple connection are supported.</param>
		/// <returns>The connection between the two ports.</returns>
		public static Connection Connect(this object owner, IConnectionPort input, IConnectionPort output,
			params IConnectionReactor[] reactors)
		{
			// Throws on a null or empty reactor list, so at least one reactor is required.
			var reactor = reactors.ToReactor();

			var retVal = new Connection(owner, reactor, input, output);
			// The connection is created first and then connected, so it exists in a disconnected
			// state until Connect runs.
			retVal.Connect();
			return retVal;
		}

		/// <summary>
		/// Converts an array of reactors to a single couple of reactors or makes a single reactor
		/// ReactorGroup.
		/// </summary>
		/// <param name="reactors">The reactors.</param>
		/// <returns>The converted reactor.</returns>
		public static IConnectionReactor ToReactor(this IConnectionReactor[] reactors)
		{
			ValidationHelper.ValidateNonNullOrEmptyArgument(reactors, nameof(reactors));
			if (reactors.Length == 1)
			{
				return reactors[0];
			}
			return new ConnectionReactorGroup(reactors);
		}

		/// <summary>
		/// Determines if a port containers a connection.
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="connection">The connection.</param>
		/// <returns>True if the connection has been found.</returns>
		public static bool Contains(this IConnectionPort port, IConnection connection)
		{
			return port.InputConnections.Contains(connection) || port.OutputConnections.Contains(connection);
		}

		/// <summary>
		/// Determines the another port from a connection when a port has been given.
		/// </summary>
		/// <param name="connection">The connection to investigate.</param>
		/// <param name="connectionPort">The port that is contained in the connection.</param>
		/// <returns>The other port.</returns>
		public static IConnectionPort OtherPort(this IConnection connection, IConnectionPort connectionPort)
		{
			// If connectionPort belongs to neither end, this returns the input, not null.
			if (connection.Input != connectionPort)
			{
				return connection.Input;
			}
			return connection.Output;
		}

		/// <summary>
		/// Goes through a list of ports, to find inputs that have been connected with outputs.
		/// </summary>
		/// <param name="analyzedPorts">The list of ports to analyze</param>
		/// <param name="paths">The initialized connection paths.</param>
		/// <param name="remainingPorts">The rest of the connection points that were not part of paths.</param>
		public static void FindInputsAndOutputs(this IList<IConnectionPort> analyzedPorts,
			List<ConnectionPath> paths, List<IConnectionPort> remainingPorts)
		{
			ValidationHelper.ValidateNonNullArgument(analyzedPorts, nameof(analyzedPorts));
			ValidationHelper.ValidateNonNullArgument(paths, nameof(paths));

			for (var i = 0; i < analyzedPorts.Count; i++)
			{
				var connected = false;
				// Every ordered pair is tested both ways, so a port connected in either direction
				// counts as connected. With n ports this makes n*(n-1) searches.
				for (var j = 0; j < analyzedPorts.Count; j++)
				{
					if (i == j)
					{
						continue;
					}

					var connections = FindConnectionsBetweenPorts(analyzedPorts[i], analyzedPorts[j]).ToArray();
					if (connections.Length > 0)
					{
						paths.Add(new ConnectionPath(analyzedPorts[i], analyzedPorts[j], connections));
						connected = true;
					}
				}

				// A null remainingPorts means the caller wants only the paths.
				if (!connected && remainingPorts != null)
				{
					remainingPorts.Add(analyzedPorts[i]);
				}
			}
		}

		/// <summary>
		/// Goes through a list of ports, to find inputs that have been connected with outputs.
		/// </summary>
		/// <param name="analyzedPorts">The list of ports to analyze</param>
		/// <returns>The initialized connection paths.</returns>
		public static List<ConnectionPath> FindConnectionPaths(this IList<IConnectionPort> analyzedPorts)
		{
			var paths = new List<ConnectionPath>();
			analyzedPorts.FindInputsAndOutputs(paths, null);
			return paths;
		}

		/// <summary>
		/// Determines if a connection has a reactor of a certain type.
		/// </summary>
		/// <typeparam name="T">The type of the reactor.</typeparam>
		/// <param name="connection">The connection.</param>
		/// <returns>True if a reactor of that type was found.</returns>
		public static bool HasReactorOfType<T>(this IConnection connection)
			where T : IConnectionReactor
		{
			var reactor = connection.Reactor;

			if (reactor == null)
			{
				return false;
			}

			// Checked separately because a match on the top reactor needs no walk of children.
			if (reactor is T)
			{
				return true;
			}

			foreach (var child in reactor.ThisAndAllChildren())
			{
				if (child is T)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines if a reactor of certain type exists in a connection.
		/// </summary>
		/// <typeparam name="T">The type of the reactor.</typeparam>
		/// <param name="connection">The connection.</param>
		/// <returns>True if a reactor of that type was found.</returns>
		public static T FindReactor<T>(this IConnection connection)
			where T : class, IConnectionReactor
		{
			var reactor = connection.Reactor;

			if (reactor == null)
			{
				return null;
			}

			foreach (var child in reactor.ThisAndAllChildren())
			{
				if (child is T)
				{
					return child as T;
				}
			}

			return null;
		}
		#region private methods
		private static IEnumerable<IConnection> FindConnectionsBetweenPorts(IConnectionPort input, IConnectionPort output)
		{
			foreach (var c in FindConnectionsBetweenPorts(input, output, new HashSet<IConnectionPort>()))
			{
				yield return c;
			}
		}

		private static IEnumerable<IConnection> FindConnectionsBetweenPorts(IConnectionPort input, IConnectionPort output,
			HashSet<IConnectionPort> path)
		{
			// Walks from output backwards through upstream connections until it meets input.
			// Connections are yielded from the input end first, and each intermediate connection
			// follows the ones found beyond it.
			path.Add(output);
			foreach (var connection in output.OutputConnections)
			{
				if (connection.Input == input)
				{
					yield return connection;
				}
				else
				{
					if (path.Contains(connection.Input))
					{
						continue;
					}

					var found = false;
					foreach (var c in FindConnectionsBetweenPorts(input, connection.Input, path))
					{
						found = true;
						yield return c;
					}

					// A branch that never reaches input yields nothing, so dead ends leave no
					// partial path.
					if (found)
					{
						yield return connection;
					}
				}
			}
			path.Remove(output);
		}

		private static void AnalyzeRoute(this IConnection connection, IList<IConnection> analyzedConnections,
			IList<IConnectionPort> inputPorts, IList<IConnectionPort> outputPorts)
		{
			// Marked before recursing so both directions below skip this connection and cycles
			// end.
			analyzedConnections.Add(connection);

			// CONVENSION: we always search from the input of the conneciton towards outputs
			var connections = connection.Output.InputConnections;

			if (connections.IsNullOrEmpty())
			{
				outputPorts.Add(connection.Output);
			}
			else
			{
				foreach (var connectionConnection in connections)
				{
					if (!analyzedConnections.Contains(connectionConnection))
					{
						AnalyzeRoute(connectionConnection, analyzedConnections, inputPorts, outputPorts);
					}
				}
			}

			// Check if there are input connections on the input of the connection, and do analysis from there.
			connections = connection.Input.OutputConnections;
			if (connections.IsNullOrEmpty())
			{
				inputPorts.Add(connection.Input);
			}
			else
			{
				foreach (var connectionConnection in connections)
				{
					if (!analyzedConnections.Contains(connectionConnection))
					{
						AnalyzeRoute(connectionConnection, analyzedConnections, inputPorts, outputPorts);
					}
				}
			}
		}
		#endregion
	}
}
