using System.Collections.Generic;
using System.Linq;
using ni.algo.graph;
using Xunit;

namespace Tests.Logic
{
    // Searches as WorkerBaseFeature.findPath runs them over the spot graph SpotManager.buildGraph links: entering a
    // free spot costs 1, a blocked one 10000; one result list is reused between searches.
    public class WaveSearchTests
    {
        /// <summary>
        /// Spots that cost 10000 to enter; tests add to it as they go.
        /// </summary>
        private readonly HashSet<string> myBlocked = new HashSet<string>();
        /// <summary>
        /// One result list is shared by all searches. path turns it into a string before the next
        /// search reuses it.
        /// </summary>
        private readonly List<Node<string>> myResult = new List<Node<string>>();

        private int cost(string spot)
        {
            return myBlocked.Contains(spot) ? 10000 : 1;
        }

        private static Graph<string> build(params string[] links)
        {
            var graph = new Graph<string>();
            foreach (string link in links)
            {
                string[] ends = link.Split('-');
                // A spot named in two links must come out as one node, or ABCI could not be found.
                graph.addNode(ends[0]).linkBiDirection(graph.addNode(ends[1]));
            }
            return graph;
        }

        private string path(Graph<string> graph, string from, string to)
        {
            // Node states left by the previous search, failed or not, are cleared first.
            graph.clearNodeStates();
            List<Node<string>> found = WaveSearch<string>.findPath(graph.getNode(from), graph.getNode(to), cost, myResult);
            return found == null ? null : string.Join("", found.Select(node => node.getValue()));
        }

        [Fact]
        public void FindsCheapestPathAroundBlockedSpots()
        {
            //  A - B - C - I
            //  |           |
            //  E --- F --- G
            Graph<string> graph = build("A-B", "B-C", "C-I", "A-E", "E-F", "F-G", "G-I");

            Assert.Equal("ABCI", path(graph, "A", "I"));
            Assert.Equal("ICBA", path(graph, "I", "A"));
            Assert.Equal("C", path(graph, "C", "C"));

            // a blocked spot is walked around even by a longer way
            myBlocked.Add("C");
            Assert.Equal("AEFGI", path(graph, "A", "I"));

            // and gone through when every way is blocked: the cheaper one wins
            myBlocked.Add("G");
            // Now ABCI costs 10002 against AEFGI at 1 + 1 + 10000 + 1 = 10003.
            Assert.Equal("ABCI", path(graph, "A", "I"));
        }

        [Fact]
        public void NoPathToUnlinkedSpot()
        {
            Graph<string> graph = build("A-B", "B-C", "X-Y");

            Assert.Null(path(graph, "A", "Y"));
            // A target never added gives null as well.
            Assert.Null(WaveSearch<string>.findPath(graph.getNode("A"), graph.getNode("Z"), cost, myResult));
            // the graph stays usable after a failed search
            Assert.Equal("ABC", path(graph, "A", "C"));
            Assert.Equal("YX", path(graph, "Y", "X"));
        }
    }
}
