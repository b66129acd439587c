using System.Collections.Generic;
using System.Linq;


namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Helper class to represent the mp-system as a graph
    /// </summary>
    internal class MPTopologyGraph
    {
        // nodes of the mp-graph, assoziated with the serial number of the hardware module
        private Dictionary<int, MPTopologyNode> members;

        /// <summary>
        /// contructor
        /// </summary>
        public MPTopologyGraph()
        {
            members = new Dictionary<int, MPTopologyNode>();
        }

        public Dictionary<int, MPTopologyNode> Members
        {
            get { return members; }
            set { members = value; }
        }

        /// <summary>
        /// Adds the member with the given serial number and it's neighbours to the graph
        /// </summary>
        /// <param name="serialMember">Serial number of the hardware module</param>
        /// <param name="Neighbours">Serial numbers of the hardware modules the specified member is connected to</param>
        public void AddMember(int serialMember, IEnumerable<int> Neighbours)
        {
            MPTopologyNode newNode = new MPTopologyNode(serialMember, Neighbours, this);
            // A duplicate serial number makes Dictionary.Add throw, so each board may appear only
            // once.
            Members.Add(serialMember, newNode);
        }

        /// <summary>
        /// Performs a depth first search on the mp topology graph
        /// </summary>
        /// <returns>Returns true if there is a non mp-member in the neighbourhood of this graph, otherwise false</returns>
        public bool PerformDFS()
        {
            // Flags are cleared first so a repeated search does not see visits left over from an
            // earlier run.
            foreach (var kvp in Members)
            {
                // set visited flag to false
                kvp.Value.Visited = false;
            }
            // return true if any member is connected to a non mp member
            return Members.First().Value.PerformDFS();
        }

        /// <summary>
        /// Returns whether all members of the graph could be visited
        /// This can be used to prove connctedness of the mp system
        /// </summary>
        /// <returns>True if every member was visited, otherwise false</returns>
        public bool AllMembersConnected()
        {
            // Valid only after PerformDFS. Before any search every flag is false, so the result
            // would be false.
            foreach (var kvp in Members)
            {
                // found a processor module which wasn't visited
                if (kvp.Value.Visited == false)
                {
                    return false;
                }
                
            }
            return true;
        }

    }
}
