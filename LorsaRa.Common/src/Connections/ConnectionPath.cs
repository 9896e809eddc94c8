/*
 * Holds a route: its start and end ports and the connections between them, stored as given with no
 * checks, and the array reference kept as passed.
 */
namespace LorsaRa.Common.Connections
{
    public class ConnectionPath
    {
        public ConnectionPath(IConnectionPort input, IConnectionPort output, IConnection[] connections)
        {
            Input = input;
            Output = output;

            Connections = connections;
        }

        public IConnectionPort Input { get; private set; }
        public IConnectionPort Output { get; private set; }

        public IConnection[] Connections { get; private set; }
    }
}
