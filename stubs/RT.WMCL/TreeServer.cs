// Stand-in for RT.WMCL.TreeServer, the monitoring web client's topology service: the neighbours of a node.
//
// A link between two nodes is a stored object of type 37130 with 37131 and 37132 the ids of its two nodes (int) and,
// optionally, 37133 the id of the topology map it belongs to (int). Links have no direction.
using System;
using System.Collections.Generic;
using NMDB;

namespace RT.WMCL
{
	public class TreeServer
	{
		internal const int LinkType = 37130;
		internal const int LinkEndA = 37131;
		internal const int LinkEndB = 37132;
		internal const int LinkMap = 37133;

		public TreeServer()
		{
		}

		/// <summary>
		/// Adds to <paramref name="result"/> one object per neighbour of <paramref name="nodeId"/>: a node at the other
		/// end of a link, once each, in ascending id order, carrying its id under AttrMap.APAP_HOST_ID. A
		/// <paramref name="mapId"/> of -1 takes the links of every map, another value only those of that map.
		/// </summary>
		public void GetNeighbourNodes(int mapId, int nodeId, AttrVector result)
		{
			AttrGetFilter filter = new AttrGetFilter(LinkType);
			SortedSet<int> neighbours = new SortedSet<int>();
			foreach (AttrObject link in Server.connect(false).get(filter, new AttrCndFilter()))
			{
				if (mapId != -1 && (link[LinkMap] == null || Convert.ToInt32(link[LinkMap]) != mapId))
				{
					continue;
				}
				object a = link[LinkEndA];
				object b = link[LinkEndB];
				if (a == null || b == null)
				{
					continue;
				}
				int endA = Convert.ToInt32(a);
				int endB = Convert.ToInt32(b);
				if (endA == nodeId && endB != nodeId)
				{
					neighbours.Add(endB);
				}
				else if (endB == nodeId && endA != nodeId)
				{
					neighbours.Add(endA);
				}
			}
			foreach (int neighbour in neighbours)
			{
				AttrObject o = new AttrObject();
				o[AttrMap.APAP_HOST_ID] = neighbour;
				result.push_back(o);
			}
		}
	}
}
