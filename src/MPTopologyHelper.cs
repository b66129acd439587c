using torneTec.InterfaceDefinitions.PlatformManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// One vertex of the board graph, keyed by the board serial number, holding the serial numbers
    /// of its link partners and a back reference to the graph for neighbour lookup.
    /// </summary>
    internal class MPTopologyNode
    {
        private List<int> neighbours;
        private MPTopologyGraph graph;
        private int node;
        private bool visited;

        public MPTopologyNode(int serialNumber, IEnumerable<int> NodeNeighbours, MPTopologyGraph Graph)
        {
            node = serialNumber;
            // The partner list is copied, so a later change to the caller's sequence has no effect
            // on this node.
            neighbours = new List<int>(NodeNeighbours);
            graph = Graph;
            visited = false;
        }

        public bool Visited
        {
            get { return visited; }
            set { visited = value; }
        }

        public List<int> Neighbours
        {
            get { return neighbours; }
        }

        public int Node
        {
            get { return node; }
            set { node = value; }
        }


        /// <summary>
        /// Performs an depth first search on the mp topology graph beginning at the member this node represents
        /// </summary>
        ///<returns>Returns true if there is a non mp-member in the neighbourhood of this graph, otherwise false</returns>
        public bool PerformDFS()
        {
            bool retval = false;
            Visited = true;
            foreach (var nb in Neighbours)
            {
                // no graph node for member 0
                if (nb != 0)
                {
                    if (graph.Members.ContainsKey(nb))
                    {
                        // Already visited nodes are not searched again, which stops endless
                        // recursion on cycles. The mutual-link check below still runs for them.
                        if (graph.Members[nb].Visited == false)
                            retval |= graph.Members[nb].PerformDFS();
                        // check "antiparallelism"
                        if (graph.Members[nb].Neighbours.Contains(Node) == false)
                        {
                            // A one-way link is only traced. It does not change the result.
                            string tmpMessage = String.Format("[MPPlatform] Gigalink error: {0} is connected to {1}, but {1} is not connected to {0}"
                                                                , Node.ToString(), nb.ToString());
                            Trace.WriteLine(tmpMessage);
                        }
                        
                    }
                    // non mp member found
                    else
                    {
                        // A partner that is not a set member makes the whole search report true,
                        // but the search goes on so all mutual-link errors are still traced.
                        retval = true;
                    }
                }
            }
            return retval;

        }
    }


    public static class MPTopologyHelper
    {
        /// <summary>
        /// Returns true only when no board links to a board outside the set and every board is
        /// reachable from the first one. One-way links are traced but do not fail the check.
        /// </summary>
        public static bool CheckMPTopology
            (IEnumerable<IPlatformObject> mpMembers)
        {
            // initialize 
            bool ret = false;           
            // create graph representing connections between mp members
            MPTopologyGraph mpGraph
                = new MPTopologyGraph();
            // A set member that does not implement IPlatformInformation makes the cast yield null,
            // and the call then throws.
            foreach (var mp in mpMembers)
            {
                // get serial number of the hardware module
                int serialNr = (int)(mp as IPlatformInformation).GetPlatformInformation(PlatformInformation.CSN);
                // get serial numbers of the gigalink partners
                IEnumerable<int> neighbours = (IEnumerable<int>)(mp as IPlatformInformation).GetPlatformInformation(PlatformInformation.GigalinkPartners);
                // A board without partner information fails the whole check before any search is
                // done.
                if (neighbours == null)
                    return false;
                // add to graph
                mpGraph.AddMember(serialNr, neighbours);
            }
            // perform depth first search
            bool unbalanced = mpGraph.PerformDFS();
            // at least one processor is connected to a non mp member
            if(unbalanced)
            {
                Trace.WriteLine("[MPPlatform] At least one processor is connected to a non mp member.");
                ret = false;
            }
            // if all processors are in the graph plus the search, everything is fine
            else
            {
                // Reachability is judged only after a search that found no outside link, and it
                // relies on the visited flags set by that search.
                ret = mpGraph.AllMembersConnected();
            }
            return ret;
                        
        }

    }


    public sealed class GuiLocker : torneTec.PlatformManagement.Foundation.Utils.DisposableClass
    {
        private ITransactionState transactionPerformer;


        public GuiLocker(ITransactionState ts)
        {

        }


        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            this.transactionPerformer = null;
            base.Dispose(disposing);
        }
    }


    
}
