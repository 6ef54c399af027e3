/*
 * Builds the Graph query string for the "me" node from named fields and keeps their order.
 * AddField and UpdateAll add fields until Seal makes the object read-only, after which both throw.
 * GetFullString joins the fields in the order they were added.
 */
namespace MideRel.FacebookFlow.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class FacebookUserDataFields
	{
		#region ACConst
		public const string FULL_STRING_PREFIX = "me?fields=";
		public const string FIELD_PARAMETER_SEPARATOR = ".";
		public const string FIELD_SEPARATOR = ",";
		#endregion

		#region Public Constructors
		public FacebookUserDataFields()
		{
			IsReadonly = false;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Parameters are appended with dots: AddField("invitable_friends", "limit(5000)") stores
		/// "invitable_friends.limit(5000)". Adding a name twice overwrites the stored text but
		/// appends the name to the order again, so GetFullString emits it twice with the latest
		/// text.
		/// </summary>
		public FacebookUserDataFields AddField(string name, params string[] parameters)
		{
			if (IsReadonly)
			{
				throw new Exception("Object is read only");
			}

			string field;

			if (parameters.Length == 0)
			{
				field = name;
			}
			else
			{
				field = name + FIELD_PARAMETER_SEPARATOR + String.Join(FIELD_PARAMETER_SEPARATOR, parameters);
			}

			_fields[name] = field;
			_fieldsOrder.Add(name);

			return this;
		}

		public FacebookUserDataFields Seal()
		{
			IsReadonly = true;

			return this;
		}

		public bool HasField(string name)
		{
			return _fields.ContainsKey(name);
		}

		/// <summary>
		/// Example: fields id, then name, give "me?fields=id,name".
		/// </summary>
		public string GetFullString()
		{
			var fieldStrings = _fieldsOrder.Select(field_name => _fields[field_name]).ToArray();
			return FULL_STRING_PREFIX + String.Join(FIELD_SEPARATOR, fieldStrings);
		}

		/// <summary>
		/// Copies fields in the order the other object's dictionary enumerates them, not by its
		/// _fieldsOrder, and has the same duplicate-name behaviour as AddField.
		/// </summary>
		public FacebookUserDataFields UpdateAll(FacebookUserDataFields other)
		{
			if (IsReadonly)
			{
				throw new Exception("Object is read only");
			}

			foreach (var field in other._fields)
			{
				_fields[field.Key] = field.Value;
				_fieldsOrder.Add(field.Key);
			}

			return this;
		}

		/// <summary>
		/// The copy is never sealed, even when this object is, so it can be extended; like
		/// UpdateAll, it takes its order from dictionary enumeration.
		/// </summary>
		public FacebookUserDataFields Copy()
		{
			var fields = new FacebookUserDataFields();

			foreach (var field in _fields)
			{
				fields._fields[field.Key] = field.Value;
				fields._fieldsOrder.Add(field.Key);
			}

			return fields;
		}
		#endregion

		#region Properties
		public bool IsReadonly { get; protected set; }
		#endregion

		#region Private Fields
		/// <summary>
		/// Maps each field name to its full text with parameters; _fieldsOrder holds the names for
		/// output order.
		/// </summary>
		private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();
		private readonly List<string> _fieldsOrder = new List<string>();
		#endregion
	}
}
