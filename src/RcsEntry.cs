/*
 * Models the lines of an RCS-style configuration file as entries that each render back to one line
 * of text. The subclasses cover blank lines, comment lines, and name=value variables with an
 * optional trailing comment. Index holds a source line number, and is -1 when an entry is created
 * without one. Comment text and trailing comments are turned into "#" form when set, so Render can
 * return them unchanged.
 */
using System;
using System.Text;

namespace Bramezo.Trip.Xml.Install
{
	public abstract class RcsEntry
	{
		private int index;

		public RcsEntry()
		{
			this.index = -1;
		}

		public RcsEntry(int index)
		{
			this.index = index;
		}

		public int Index
		{
			get
			{
				return index;
			}
		}

		public abstract string Render();
	}

	public class RcsEmptyLine : RcsEntry
	{
		public RcsEmptyLine() : base() {}

		public RcsEmptyLine(int index) : base(index) {}

		public override string Render()
		{
			return "";
		}
	}

	public class RcsComment : RcsEntry
	{
		private string comment;

		public RcsComment(string comment)
		{
			this.Comment = comment;
		}

		public RcsComment(string comment, int index) : base(index)
		{
			this.Comment = comment;
		}

		/// <summary>
		/// Changes the given string (presumably a text block) into a comment string, where all lines are turned to comment lines.
		/// </summary>
		public static string ToComment(string str)
		{
			int index, startIndex;
			string line;
			StringBuilder sb = new StringBuilder();

			index = startIndex = 0;

			// Each newline-terminated line gets "# " in front unless it already starts with "#",
			// so "a\n#b" becomes "# a\n#b".
			while ((index = str.IndexOf("\n", startIndex)) >= 0) {
				line = str.Substring(startIndex, index - startIndex);
				if (!line.StartsWith("#")) {
					sb.Append("# ");
				}
				sb.Append(line);
				sb.Append("\n");
				startIndex = index + 1;
			}

			// The text after the last newline is added without a newline, and an empty remainder
			// adds nothing, so a trailing "\n" does not produce an extra comment line.
			line = str.Substring(startIndex);
			if (line.Length > 0)
			{
				if (!line.StartsWith("#"))
				{
					sb.Append("# ");
				}
				sb.Append(line);
			}
			return sb.ToString();
		}


		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				// Both constructors go through this setter, so the stored text is already in
				// comment form when Render returns it.
				comment = ToComment(value);
			}
		}

		public override string Render()
		{
			return comment;
		}
	}

	public class RcsVariable : RcsEntry
	{
		private string name;
		private string value;
		private string trailingComment;

		public RcsVariable(string name, string value, int index) : base(index)
		{
			this.name = name;
			this.value = value;
			this.trailingComment = "";
		}

		public RcsVariable(string name, string value)
		{
			this.name = name;
			this.value = value;
			this.trailingComment = "";
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		public string TrailingComment
		{
			get
			{
				return trailingComment;
			}

			set
			{
				// An empty value clears the comment, and other text without a leading "#" gets "#
				// " in front.
				if (value.StartsWith("#"))
				{
					trailingComment = value;
				}
				else if (value.Length > 0)
				{
					trailingComment = "# " + value;
				}
				else
				{
					trailingComment = "";
				}
			}
		}

		public override string Render()
		{
			// The separating space is left out when there is no trailing comment, giving "a=1"
			// instead of "a=1 # x".
			if (trailingComment.Length == 0)
			{
				return Name + "=" + Value;
			}
			else
			{
				return Name + "=" + Value + " " + TrailingComment;
			}
		}
	}
}
