// Stand-in for the repository server, its client library and sign-in, which can't be had here:
// an in-memory store that answers the queries the tree bindings build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CrystalDecisions.Enterprise
{
	/// <summary>
	/// Holds its objects in one table, so the table names of a query are not told apart, and
	/// always gives back whole objects, so the field list is not read. A where clause is
	/// evaluated over the objects' properties: name=value, name in (values), NOT (...), and
	/// "and"; "order by" names one property. The where clause
	/// CHILDREN("SI_NAME='relation'", "selectUsingProperty('id', 'SI_ID', 'property', 'SI_ID')")
	/// gives the objects related to the objects that the property of object id lists (int[]): each
	/// of those lists its related objects' ids (int[]) in a property named after the relation, as
	/// a group lists its folders in "UserGroup-Folder" and a user its groups in SI_USERGROUPS.
	/// </summary>
	public class InfoStore
	{
		private static readonly Regex s_select = new Regex(
			@"^\s*select\s+.+?\s+from\s+\S+(\s+where\s+(?<where>.+?))?(\s+order\s+by\s+(?<orderBy>\w+))?\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex s_children = new Regex(
			@"^CHILDREN\(""SI_NAME='(?<relation>[^']*)'"",\s*""selectUsingProperty\('(?<id>\d+)',\s*'SI_ID',\s*'(?<property>\w+)',\s*'SI_ID'\)""\)$");
		private static readonly Regex s_token = new Regex(@"'[^']*'|-?\d+|\w+|\S");

		private Dictionary<int, InfoObject> m_objects = new Dictionary<int, InfoObject>();
		private EnterpriseSession m_session;

		public void Add(InfoObject obj)
		{
			m_objects[obj.ID] = obj;
		}

		public EnterpriseSession EnterpriseSession
		{
			get { return m_session; }
			internal set { m_session = value; }
		}

		internal IEnumerable<InfoObject> Objects { get { return m_objects.Values; } }

		internal InfoObject Find(int id)
		{
			InfoObject obj;
			m_objects.TryGetValue(id, out obj);
			return obj;
		}

		public InfoObjects Query(string query)
		{
			Match select = s_select.Match(query);
			if (!select.Success)
				throw new ArgumentException("Not a query: " + query);
			string where = select.Groups["where"].Value;
			IEnumerable<InfoObject> found = m_objects.Values;
			Match children = s_children.Match(where);
			if (children.Success)
			{
				found = related(related(new InfoObject[] { Find(int.Parse(children.Groups["id"].Value)) },
					children.Groups["property"].Value), children.Groups["relation"].Value);
			}
			else if (where.Length > 0)
			{
				string[] tokens = s_token.Matches(where).Cast<Match>().Select(m => m.Value).ToArray();
				found = found.Where(obj => { int at = 0; return matches(obj, tokens, ref at); }).ToList();
			}
			string orderBy = select.Groups["orderBy"].Value;
			if (orderBy.Length > 0)
				found = found.OrderBy(obj => valueOf(obj, orderBy), Comparer<object>.Default);
			return new InfoObjects(found.ToList());
		}

		private IEnumerable<InfoObject> related(IEnumerable<InfoObject> objs, string property)
		{
			foreach (InfoObject obj in objs)
			{
				Property ids = obj == null ? null : obj.Properties[property];
				if (ids == null)
					continue;
				foreach (int id in (int[])ids.Value)
				{
					InfoObject relatedObj = Find(id);
					if (relatedObj != null)
						yield return relatedObj;
				}
			}
		}

		private static object valueOf(InfoObject obj, string name)
		{
			Property property = obj.Properties[name];
			return property == null ? null : property.Value;
		}

		// condition := term { "and" term }
		private static bool matches(InfoObject obj, string[] tokens, ref int at)
		{
			bool result = term(obj, tokens, ref at);
			while (at < tokens.Length && tokens[at].Equals("and", StringComparison.OrdinalIgnoreCase))
			{
				at++;
				result &= term(obj, tokens, ref at);
			}
			return result;
		}

		// term := "NOT" term | "(" condition ")" | name "=" value | name "in" "(" value { "," value } ")"
		private static bool term(InfoObject obj, string[] tokens, ref int at)
		{
			string token = tokens[at++];
			if (token.Equals("not", StringComparison.OrdinalIgnoreCase))
				return !term(obj, tokens, ref at);
			if (token == "(")
			{
				bool inner = matches(obj, tokens, ref at);
				expect(tokens, ref at, ")");
				return inner;
			}
			object value = valueOf(obj, token);
			string text = value == null ? null : value.ToString();
			string op = tokens[at++];
			if (op == "=")
				return text == literal(tokens[at++]);
			if (!op.Equals("in", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Unknown operator: " + op);
			expect(tokens, ref at, "(");
			bool found = false;
			do
			{
				found |= text == literal(tokens[at++]);
			} while (tokens[at++] == ",");
			return found;
		}

		private static void expect(string[] tokens, ref int at, string token)
		{
			if (tokens[at++] != token)
				throw new ArgumentException("Expected " + token);
		}

		private static string literal(string token)
		{
			return token.StartsWith("'") ? token.Substring(1, token.Length - 2) : token;
		}
	}
}
