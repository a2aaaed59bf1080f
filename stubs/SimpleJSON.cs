// Replacement for the third-party SimpleJSON file, which no registry here serves: a small working
// JSON reader and writer, written from this project's calls to it, with only the members they use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON {
	/// <summary>
	/// A JSON value. A plain JSONNode is JSON's null, and also what a key or an index that is not
	/// there reads as: AsInt and AsDouble 0, AsArray null, and null as a string.
	/// </summary>
	public class JSONNode {
		public virtual JSONNode this[string key] { get { return new JSONNode(); } }
		public virtual JSONNode this[int index] { get { return new JSONNode(); } }
		public virtual int Count { get { return 0; } }
		public virtual double AsDouble { get { return 0; } }
		public int AsInt { get { return (int)AsDouble; } }
		public JSONArray AsArray { get { return this as JSONArray; } }

		/// <summary>
		/// What the string conversion gives: a string node's text, a number's digits, else null.
		/// </summary>
		protected virtual string Text { get { return null; } }

		public virtual void Add(JSONNode item) {
		}

		public virtual void Add(string key, JSONNode item) {
		}

		public override string ToString() {
			StringBuilder json = new StringBuilder();
			WriteTo(json);
			return json.ToString();
		}

		internal virtual void WriteTo(StringBuilder json) {
			json.Append("null");
		}

		public static implicit operator JSONNode(string value) {
			if (value == null) return new JSONNode();
			return new JSONString(value);
		}

		public static implicit operator JSONNode(int value) {
			return new JSONNumber(value);
		}

		public static implicit operator JSONNode(double value) {
			return new JSONNumber(value);
		}

		public static implicit operator string(JSONNode node) {
			if (node == null) return null;
			return node.Text;
		}
	}

	public class JSONString : JSONNode {
		private string _text;

		public JSONString(string text) {
			_text = text;
		}

		protected override string Text { get { return _text; } }

		public override double AsDouble {
			get {
				double value;
				double.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				return value;
			}
		}

		internal override void WriteTo(StringBuilder json) {
			json.Append('"');
			foreach (char c in _text) {
				switch (c) {
					case '"': json.Append("\\\""); break;
					case '\\': json.Append("\\\\"); break;
					case '\n': json.Append("\\n"); break;
					case '\r': json.Append("\\r"); break;
					case '\t': json.Append("\\t"); break;
					default:
						if (c < ' ') json.Append("\\u").Append(((int)c).ToString("x4"));
						else json.Append(c);
						break;
				}
			}
			json.Append('"');
		}
	}

	public class JSONNumber : JSONNode {
		private double _value;

		public JSONNumber(double value) {
			_value = value;
		}

		public override double AsDouble { get { return _value; } }

		// The invariant culture's shortest form reads back to the same double.
		protected override string Text { get { return _value.ToString(CultureInfo.InvariantCulture); } }

		internal override void WriteTo(StringBuilder json) {
			json.Append(Text);
		}
	}

	public class JSONArray : JSONNode {
		private List<JSONNode> _items = new List<JSONNode>();

		public override JSONNode this[int index] {
			get {
				if (index < 0 || index >= _items.Count) return new JSONNode();
				return _items[index];
			}
		}

		public override int Count { get { return _items.Count; } }

		public override void Add(JSONNode item) {
			_items.Add(item ?? new JSONNode());
		}

		internal override void WriteTo(StringBuilder json) {
			json.Append('[');
			for (int i = 0; i < _items.Count; i++) {
				if (i > 0) json.Append(',');
				_items[i].WriteTo(json);
			}
			json.Append(']');
		}
	}

	public class JSONObject : JSONNode {
		private Dictionary<string, JSONNode> _fields = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key] {
			get {
				JSONNode value;
				if (_fields.TryGetValue(key, out value)) return value;
				return new JSONNode();
			}
		}

		public override int Count { get { return _fields.Count; } }

		/// <summary>
		/// A null key throws here, from the dictionary, while SimpleJSON files the item under a new
		/// GUID key.
		/// </summary>
		public override void Add(string key, JSONNode item) {
			_fields[key] = item ?? new JSONNode();
		}

		internal override void WriteTo(StringBuilder json) {
			json.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> field in _fields) {
				if (!first) json.Append(',');
				first = false;
				new JSONString(field.Key).WriteTo(json);
				json.Append(':');
				field.Value.WriteTo(json);
			}
			json.Append('}');
		}
	}

	public static class JSON {
		/// <summary>
		/// Reads one JSON value; null when the text is not JSON.
		/// </summary>
		public static JSONNode Parse(string text) {
			Reader reader = new Reader(text ?? "");
			try {
				JSONNode node = reader.ReadValue();
				reader.SkipSpace();
				if (!reader.AtEnd) return null;
				return node;
			}
			catch (FormatException) {
				return null;
			}
		}

		private class Reader {
			private string _text;
			private int _pos;

			public Reader(string text) {
				_text = text;
			}

			public bool AtEnd { get { return _pos >= _text.Length; } }

			public void SkipSpace() {
				while (!AtEnd && char.IsWhiteSpace(_text[_pos])) _pos++;
			}

			private char Next() {
				if (AtEnd) throw new FormatException("Unexpected end of JSON");
				return _text[_pos++];
			}

			private void Expect(char c) {
				SkipSpace();
				if (Next() != c) throw new FormatException("Expected " + c);
			}

			private bool Skip(char c) {
				SkipSpace();
				if (AtEnd || _text[_pos] != c) return false;
				_pos++;
				return true;
			}

			public JSONNode ReadValue() {
				SkipSpace();
				if (AtEnd) throw new FormatException("Unexpected end of JSON");
				char c = _text[_pos];
				if (c == '{') return ReadObject();
				if (c == '[') return ReadArray();
				if (c == '"') return new JSONString(ReadString());
				// true and false are not read here: they fall through to ReadNumber, which fails,
				// so Parse gives null, while SimpleJSON reads them as booleans.
				if (string.CompareOrdinal(_text, _pos, "null", 0, 4) == 0) {
					_pos += 4;
					return new JSONNode();
				}
				return ReadNumber();
			}

			private JSONObject ReadObject() {
				JSONObject node = new JSONObject();
				Expect('{');
				if (Skip('}')) return node;
				do {
					SkipSpace();
					string key = ReadString();
					Expect(':');
					node.Add(key, ReadValue());
				} while (Skip(','));
				Expect('}');
				return node;
			}

			private JSONArray ReadArray() {
				JSONArray node = new JSONArray();
				Expect('[');
				if (Skip(']')) return node;
				do {
					node.Add(ReadValue());
				} while (Skip(','));
				Expect(']');
				return node;
			}

			private string ReadString() {
				if (Next() != '"') throw new FormatException("Expected a string");
				StringBuilder text = new StringBuilder();
				for (char c = Next(); c != '"'; c = Next()) {
					if (c != '\\') {
						text.Append(c);
						continue;
					}
					char escaped = Next();
					switch (escaped) {
						case 'n': text.Append('\n'); break;
						case 'r': text.Append('\r'); break;
						case 't': text.Append('\t'); break;
						case 'b': text.Append('\b'); break;
						case 'f': text.Append('\f'); break;
						case 'u':
							if (_pos + 4 > _text.Length) throw new FormatException("Bad \\u escape");
							int code;
							if (!int.TryParse(_text.Substring(_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) throw new FormatException("Bad \\u escape");
							text.Append((char)code);
							_pos += 4;
							break;
						case '"':
						case '\\':
						case '/':
							text.Append(escaped);
							break;
						default: throw new FormatException("Bad escape");
					}
				}
				return text.ToString();
			}

			private JSONNumber ReadNumber() {
				int start = _pos;
				while (!AtEnd && "+-0123456789.eE".IndexOf(_text[_pos]) >= 0) _pos++;
				double value;
				if (!double.TryParse(_text.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new FormatException("Bad number");
				return new JSONNumber(value);
			}
		}
	}
}
