// Stand-in for the change server's query language (CSLIBLib stand-in): attr='v' and the other
// comparisons, attr>=time('...'), and/or/not, parentheses, has_attr('x') and
// is_attachment_of('<full name>'), evaluated on the objects of the database.
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace CSLIBLib
{
	internal class CsQuery
	{
		/// <summary>
		/// Key of an attachment object's CR full name; it is no attribute name a query can write.
		/// </summary>
		internal const string AttachmentOf = " attachment_of";
		internal const string TimeFormat = "yyyy/MM/dd HH:mm:ss";
		private const string TokenPattern = @"\s*('[^']*'|[A-Za-z_][A-Za-z0-9_]*|>=|<=|!=|[=<>()])";

		internal delegate bool Condition(Hashtable obj);

		private ArrayList tokens = new ArrayList();
		private int position;

		internal CsQuery(string query)
		{
			foreach (Match m in Regex.Matches(query, TokenPattern))
			{
				tokens.Add(m.Groups[1].Value);
			}
			if (Regex.Replace(query, TokenPattern, "").Trim().Length > 0)
			{
				throw new COMException("Query syntax error: " + query);
			}
		}

		internal Condition Parse()
		{
			Condition condition = orExpression();
			if (position < tokens.Count)
			{
				throw new COMException("Query syntax error at '" + tokens[position] + "'");
			}
			return condition;
		}

		private string peek()
		{
			return position < tokens.Count ? (string)tokens[position] : "";
		}

		private string next()
		{
			if (position >= tokens.Count)
			{
				throw new COMException("Query ends too early");
			}
			return (string)tokens[position++];
		}

		private void expect(string token)
		{
			if (next() != token)
			{
				throw new COMException("Query syntax error: '" + token + "' expected");
			}
		}

		private string literal()
		{
			string token = next();
			if (!token.StartsWith("'"))
			{
				throw new COMException("Query syntax error: a quoted value expected at " + token);
			}
			return token.Substring(1, token.Length - 2);
		}

		private Condition orExpression()
		{
			Condition left = andExpression();
			while (peek() == "or")
			{
				next();
				Condition first = left, second = andExpression();
				left = delegate(Hashtable obj) { return first(obj) || second(obj); };
			}
			return left;
		}

		private Condition andExpression()
		{
			Condition left = factor();
			while (peek() == "and")
			{
				next();
				Condition first = left, second = factor();
				left = delegate(Hashtable obj) { return first(obj) && second(obj); };
			}
			return left;
		}

		private Condition factor()
		{
			string token = next();
			if (token == "not")
			{
				Condition inner = factor();
				return delegate(Hashtable obj) { return !inner(obj); };
			}
			if (token == "(")
			{
				Condition inner = orExpression();
				expect(")");
				return inner;
			}
			if (token == "has_attr" || token == "is_attachment_of")
			{
				expect("(");
				string argument = literal();
				expect(")");
				if (token == "has_attr")
				{
					return delegate(Hashtable obj) { return obj.ContainsKey(argument); };
				}
				return delegate(Hashtable obj) { return (string)obj[AttachmentOf] == argument; };
			}
			string op = next();
			string value;
			if (peek() == "time")
			{
				next();
				expect("(");
				DateTime time = DateTime.ParseExact(literal(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
				expect(")");
				value = new DateTimeOffset(time).ToUnixTimeMilliseconds().ToString();
			}
			else
			{
				value = literal();
			}
			string attribute = token;
			return delegate(Hashtable obj) { return compare((string)obj[attribute], op, value); };
		}

		/// <summary>
		/// Numbers compare as numbers, other text by its characters; an object without the
		/// attribute matches no comparison.
		/// </summary>
		private static bool compare(string left, string op, string right)
		{
			if (left == null)
			{
				return false;
			}
			long leftNumber, rightNumber;
			int order;
			if (long.TryParse(left, out leftNumber) && long.TryParse(right, out rightNumber))
			{
				order = leftNumber.CompareTo(rightNumber);
			}
			else
			{
				order = string.CompareOrdinal(left, right);
			}
			switch (op)
			{
				case "=": return order == 0;
				case "!=": return order != 0;
				case ">=": return order >= 0;
				case "<=": return order <= 0;
				case ">": return order > 0;
				case "<": return order < 0;
			}
			throw new COMException("Unknown operator '" + op + "'");
		}
	}
}
