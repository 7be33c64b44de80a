// Stand-in for the change server's COM client library (CSLIBLib): the data objects its calls
// hand out (a logged-in user, attribute values, their vectors and query results).
using System.Collections;

namespace CSLIBLib
{
	public interface IcsObjectData
	{
		string Value { get; set; }
	}

	public interface IcsTransitions
	{
		string ToState { get; }
	}

	public class csUser
	{
		internal string dataFile;
		internal string database;
	}

	/// <summary>
	/// One attribute of a CR, form or query result.
	/// </summary>
	public class csObjectData : IcsObjectData
	{
		internal string originalValue;

		public string Name { get; internal set; }
		public string Value { get; set; }
		public string Type { get; internal set; }
		public string ModifyTime { get; internal set; }
		public string Default { get; internal set; }
		public int isRequired { get; internal set; }

		public string XMLEncodedValue
		{
			get { return Value; }
			set { Value = value; }
		}
	}

	public class csTransition : IcsTransitions
	{
		public string ToState { get; internal set; }
	}

	/// <summary>
	/// The attributes of one object, in the asked order; for a form, also its transitions.
	/// </summary>
	public class csObjectVector
	{
		internal string crNumber;
		internal ArrayList items = new ArrayList();
		internal ArrayList transitions = new ArrayList();

		public short DataSize { get { return (short)items.Count; } }

		public csObjectData get_DataObject(short index)
		{
			return (csObjectData)items[index];
		}

		public csObjectData get_DataObjectbyName(string name)
		{
			foreach (csObjectData item in items)
			{
				if (item.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		public object get_TransitionLink(int index)
		{
			return transitions[index];
		}

		/// <summary>
		/// Frees the vector's data; reading it is the call.
		/// </summary>
		public int CleanUp
		{
			get
			{
				items.Clear();
				return 0;
			}
		}
	}

	public class csQueryData
	{
		internal ArrayList vectors = new ArrayList();

		public short DataSize { get { return (short)vectors.Count; } }

		public csObjectVector get_DataObject(short index)
		{
			return (csObjectVector)vectors[index];
		}

		public int CleanUp
		{
			get
			{
				vectors.Clear();
				return 0;
			}
		}
	}
}
