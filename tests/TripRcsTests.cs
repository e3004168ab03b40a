/*
 * Exercises TripRcs on throwaway files: reading entries by section whatever their case, editing
 * and saving with a backup, and RcsComment's line marking. Each file gets its own Guid-named
 * folder so one test's backups never show up in another's.
 */
using System;
using System.IO;
using Xunit;

namespace Bramezo.Trip.Xml.Install.Tests
{
	public class TripRcsTests
	{
		private static string NewFile(string name, string content)
		{
			string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			string file = System.IO.Path.Combine(dir, name);
			File.WriteAllText(file, content);
			return file;
		}

		[Fact]
		public void ReadsEntriesWhateverTheirCase()
		{
			// Mixed-case section names and keys, a key with no '=' and a value with a trailing
			// comment test the parser.
			TripRcs rcs = new TripRcs(NewFile("tdbs.conf", "[privileged]\nTDBS_HOME=/x\n[NONPRIVILEGED]\nTdbs_Aselibs=A,B\nXML_LOG\nXML_LINKS=1  # note\n"));

			Assert.True(rcs.Exists);
			Assert.Equal("/x", rcs.ReadPrivilegedEntry("tdbs_home"));
			Assert.Equal("A,B", rcs.ReadNonPrivilegedEntry("TDBS_ASELIBS"));
			Assert.Equal("", rcs.ReadNonPrivilegedEntry("XML_LOG"));
			// TDBS_HOME lives only in the privileged section, so the non-privileged read gives an
			// empty string.
			Assert.Equal("", rcs.ReadNonPrivilegedEntry("TDBS_HOME"));
			Assert.Equal("1", rcs.ReadNonPrivilegedEntry("XML_LINKS"));
			Assert.False(new TripRcs(NewFile("tdbs.conf", "") + ".missing").Exists);
		}

		[Fact]
		public void EditsSavesAndBacksUp()
		{
			string original = "TOP=1\n[Privileged]\nP=1\n[NonPrivileged]\n#XML_LINK_DB=XML_LINK_DB\nOLD=1\nNOEQUALS\nV=2 # note\n";
			string file = NewFile("tdbs.conf", original);
			TripRcs rcs = new TripRcs(file);

			// NEW is appended at the section's end; "old" matches OLD regardless of case and keeps
			// its original spelling.
			rcs.WriteNonPrivilegedEntry("NEW", "n");
			rcs.WriteNonPrivilegedEntry("old", "2");
			rcs.WritePrivilegedComment("hello");
			// With true the whole line must match, ignoring case; with false a prefix is enough.
			Assert.True(rcs.HasNonPrivilegedComment("#xml_link_db=XML_LINK_DB", true));
			Assert.False(rcs.HasNonPrivilegedComment("#XML_LINK", true));
			Assert.True(rcs.HasNonPrivilegedComment("#XML_LINK", false));

			string backupDir = System.IO.Path.GetDirectoryName(NewFile("x", ""));
			rcs.SaveAndBackup(backupDir, true);
			// The comment lands after the last privileged line, NOEQUALS is dropped and the inline
			// comment survives.
			Assert.Equal("TOP=1\n[Privileged]\nP=1\n# hello\n[NonPrivileged]\n#XML_LINK_DB=XML_LINK_DB\nOLD=2\nV=2 # note\nNEW=n\n", File.ReadAllText(file));
			string[] backups = Directory.GetFiles(backupDir, "tdbs.conf.backup-*");
			Assert.Single(backups);
			Assert.Equal(original, File.ReadAllText(backups[0]));

			string onlyNonPrivileged = NewFile("TRIPrcs", "[NonPrivileged]\nA=1\n");
			rcs = new TripRcs(onlyNonPrivileged);
			// With no [Privileged] section, privileged writes are dropped and the file saves
			// unchanged.
			rcs.WritePrivilegedEntry("X", "1");
			rcs.WritePrivilegedComment("X");
			rcs.Save(onlyNonPrivileged);
			Assert.Equal("[NonPrivileged]\nA=1\n", File.ReadAllText(onlyNonPrivileged));
		}

		[Fact]
		public void ToCommentMarksEachLine()
		{
			// Lines already starting with '#' are left as they are, and a trailing newline gets no
			// marker.
			Assert.Equal("# a\n#b\n# c", RcsComment.ToComment("a\n#b\nc"));
			Assert.Equal("# a\n", RcsComment.ToComment("a\n"));
		}
	}
}
