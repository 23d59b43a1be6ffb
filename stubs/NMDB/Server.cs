// Stand-in for the monitoring server connection and its shared buffers. Whatever server name it is given, every
// connection works on the one in-memory store (Store.cs); a shared buffer is the set of stored objects that name it.
using System.Collections.Generic;
using System.Linq;

namespace NMDB
{
	public class Server
	{
		private readonly string host;

		private Server(string host)
		{
			this.host = host;
		}

		public static Server connect(string host, int port, bool reconnect)
		{
			return new Server(host);
		}

		public static Server connect(bool reconnect)
		{
			return new Server("localhost");
		}

		public AttrVector get(AttrGetFilter filter)
		{
			return Query.Run(Store.Objects, filter, null);
		}

		public AttrVector get(AttrGetFilter filter, AttrCndFilter condition)
		{
			return Query.Run(Store.Objects, filter, condition);
		}

		/// <summary>The values of one property of the objects found.</summary>
		public AttrVector get(int prop, AttrGetFilter filter, AttrCndFilter condition)
		{
			AttrVector values = new AttrVector();
			foreach (AttrObject o in get(filter, condition))
			{
				if (o.Get(prop) != null)
				{
					values.push_back(o.Get(prop));
				}
			}
			return values;
		}

		public override string ToString()
		{
			return "NMDB.Server(" + host + ")";
		}
	}

	public static class SharedBufferFactory
	{
		public static SharedBuffer connect(Server srv, string name)
		{
			return new SharedBuffer(name);
		}
	}

	/// <summary>
	/// A shared buffer: the stored objects that list its name. The leading int of get_objects names a sub-list of the
	/// buffer; the stand-in keeps one list per buffer and returns it whole.
	/// </summary>
	public class SharedBuffer
	{
		private readonly string name;

		internal SharedBuffer(string name)
		{
			this.name = name;
		}

		internal IEnumerable<StoredObject> Objects
		{
			get { return Store.Objects.Where(o => o.Buffers.Contains(name)); }
		}

		public AttrVector get_objects(int sub, AttrGetFilter filter, AttrCndFilter condition)
		{
			return Query.Run(Objects, filter, condition);
		}

		public AttrVector get_objects(int sub, AttrGetFilter filter)
		{
			return Query.Run(Objects, filter, null);
		}

		public AttrVector get_objects(AttrGetFilter filter, AttrCndFilter condition = null)
		{
			return Query.Run(Objects, filter, condition);
		}

		/// <summary>The objects with the given ids (property 1), in the order of the ids.</summary>
		public AttrVector get_objects(AttrVector ids, AttrGetFilter filter)
		{
			List<object> found = Query.Run(Objects, filter, null).Cast<object>().ToList();
			AttrVector result = new AttrVector();
			foreach (object id in ids)
			{
				foreach (AttrObject o in found.Where(f => Values.Equals(((AttrObject)f).Get(1), id)))
				{
					result.push_back(o);
				}
			}
			return result;
		}

		/// <summary>The object with the given id, or null.</summary>
		public AttrObject get_object(int id, AttrGetFilter filter)
		{
			AttrVector ids = new AttrVector();
			ids.push_back(id);
			AttrVector found = get_objects(ids, filter);
			return found.Count > 0 ? (AttrObject)found[0] : null;
		}

		public SharedObjectFilter create_ObjectFilter(AttrCndFilter condition)
		{
			return new SharedObjectFilter(this, condition);
		}
	}

	public class SBNode : SharedBuffer
	{
		private SBNode() : base("SharedBufferServerNode") { }
		public static SBNode connect(Server srv) { return new SBNode(); }
	}

	public class SBPoll : SharedBuffer
	{
		private SBPoll() : base("SharedBufferServerPoll") { }
		public static SBPoll connect(Server srv) { return new SBPoll(); }
	}

	public class SBSubtype : SharedBuffer
	{
		private SBSubtype() : base("SharedBufferServerSubtype") { }
		public static SBSubtype connect(Server srv) { return new SBSubtype(); }
	}

	public class SBFltFilter : SharedBuffer
	{
		private SBFltFilter() : base("SharedBufferServerFltFilter") { }
		public static SBFltFilter connect(Server srv) { return new SBFltFilter(); }
	}

	public class SBEventFilter : SharedBuffer
	{
		private SBEventFilter() : base("SharedBufferServerEventFilter") { }
		public static SBEventFilter connect(Server srv) { return new SBEventFilter(); }
	}

	public class SBClManagedObject : SharedBuffer
	{
		private SBClManagedObject() : base("SharedBufferServerManagedObject") { }
		public static SBClManagedObject connect(Server srv) { return new SBClManagedObject(); }
	}

	/// <summary>The objects of a buffer that meet a condition.</summary>
	public class SharedObjectFilter
	{
		internal readonly SharedBuffer Buffer;
		internal readonly AttrCndFilter Condition;

		internal SharedObjectFilter(SharedBuffer buffer, AttrCndFilter condition)
		{
			Buffer = buffer;
			Condition = condition;
		}

		public SharedObjectIndex create_ObjectIndex(int prop, SORT direction = SORT.ASC, NATIVE.SORT native = NATIVE.SORT.ENABLED)
		{
			SharedObjectIndex index = new SharedObjectIndex(this);
			index.push_sort(prop, direction, native);
			return index;
		}
	}

	/// <summary>An object filter kept sorted on one or more properties.</summary>
	public class SharedObjectIndex
	{
		private readonly SharedObjectFilter objectFilter;
		private readonly List<KeyValuePair<int, SORT>> sorts = new List<KeyValuePair<int, SORT>>();

		internal SharedObjectIndex(SharedObjectFilter objectFilter)
		{
			this.objectFilter = objectFilter;
		}

		public void push_sort(int prop, SORT direction, NATIVE.SORT native)
		{
			sorts.Add(new KeyValuePair<int, SORT>(prop, direction));
		}

		public AttrVector get_objects(int sub, AttrGetFilter filter, AttrCndFilter condition)
		{
			AttrGetFilter sorted = new AttrGetFilter(filter.ObjectType);
			sorted.Joins.AddRange(filter.Joins);
			foreach (KeyValuePair<int, SORT> s in sorts)
			{
				sorted.add_to_sortlist(s.Key, s.Value);
			}
			sorted.SortList.AddRange(filter.SortList);
			AttrCndFilter both = objectFilter.Condition.AND(condition ?? new AttrCndFilter());
			return Query.Run(objectFilter.Buffer.Objects, sorted, both);
		}
	}
}
