/*
 * Drives TripXmlInstallActions against a throwaway TRIP home and the machine registry, then checks
 * the edited tdbs.conf, its backup and the system Path. Each test builds a fresh folder holding
 * TRIPxml and tdbs/conf/tdbs.conf, and points TDBS_HOME under the TRIPsystem key at it. TARGETDIR
 * is passed through an InstallContext, and results are read back through TripRcs and the raw
 * registry Path value.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Bramezo.Trip.Xml.Install.Tests
{
	/// <summary>
	/// Path keeps one machine path per process, so every test that reaches it stands in this class,
	/// with the registry's Path value seeded once; each test has its own target folder.
	/// </summary>
	public class InstallActionsTests
	{
		private const string TripKey = "SOFTWARE\\Bramezo\\TRIPsystem";
		private const string EnvironmentKey = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";
		private string m_target, m_conf;

		static InstallActionsTests()
		{
			// Runs once per class, so bin folders added by one test stay on Path for the others;
			// each test checks only its own unique folder.
			Registry.LocalMachine.CreateSubKey(EnvironmentKey).SetValue("Path", "%SystemRoot%;C:\\Tools", RegistryValueKind.ExpandString);
		}

		public InstallActionsTests()
		{
			// A Guid-named folder keeps each test's files and backups apart.
			string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
			m_target = System.IO.Path.Combine(dir, "TRIPxml");
			m_conf = System.IO.Path.Combine(dir, "tdbs", "conf", "tdbs.conf");
			Directory.CreateDirectory(m_target);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(m_conf));
			// Two libraries and XML_LOG=2 let the install test see TDBS_XMLSHR appended to the
			// list and the log level changed to 5.
			File.WriteAllText(m_conf, "[NonPrivileged]\nTDBS_ASELIBS=A,B\nXML_LOG=2\n");
			// Set again for every test, since one test deletes this value.
			Registry.LocalMachine.CreateSubKey(TripKey).SetValue("TDBS_HOME", System.IO.Path.Combine(dir, "tdbs"));
		}

		/// <summary>
		/// With withTarget false, TARGETDIR stays unset, which Install rejects.
		/// </summary>
		private TripXmlInstallActions NewActions(bool withTarget)
		{
			TripXmlInstallActions actions = new TripXmlInstallActions();
			actions.Context = new InstallContext();
			if (withTarget)
			{
				actions.Context.Parameters["TARGETDIR"] = m_target;
			}
			return actions;
		}

		private static string[] SystemPath()
		{
			// The raw value keeps %SystemRoot% unexpanded, and splitting on ';' gives one entry
			// per folder, so "%SystemRoot%;C:\Tools" yields two.
			return ((string)Registry.LocalMachine.OpenSubKey(EnvironmentKey).GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames)).Split(';');
		}

		[Fact]
		public void InstallEditsTheRcsFileAndAddsBinToPathOnce()
		{
			string original = File.ReadAllText(m_conf);
			NewActions(true).Install(new Hashtable());
			// Checked before the second install, whose backup can take the same millisecond's name.
			Assert.Contains(original, Array.ConvertAll(Directory.GetFiles(m_target, "tdbs.conf.backup-*"), File.ReadAllText));
			// A second install must not repeat edits: TDBS_XMLSHR appears once in TDBS_ASELIBS and
			// bin appears once on Path.
			NewActions(true).Install(new Hashtable());

			TripRcs rcs = new TripRcs(m_conf);
			Assert.Equal(m_target + "\\bin\\xmlfilters.dll", rcs.ReadNonPrivilegedEntry("TDBS_XMLSHR"));
			Assert.Equal("A,B,TDBS_XMLSHR", rcs.ReadNonPrivilegedEntry("TDBS_ASELIBS"));
			Assert.Equal("5", rcs.ReadNonPrivilegedEntry("XML_LOG"));
			// XML_LINK_DB exists only as the comment line "#XML_LINK_DB=XML_LINK_DB", which must
			// appear once after two installs.
			Assert.Equal("", rcs.ReadNonPrivilegedEntry("XML_LINK_DB"));
			Assert.Single(File.ReadAllLines(m_conf), "#XML_LINK_DB=XML_LINK_DB");
			// The joined string is, in order, links 0, namespaces 1, schema 0, strict validation 1
			// and strict schema 0.
			Assert.Equal("0 1 0 1 0", string.Join(" ", new string[] {
				rcs.ReadNonPrivilegedEntry("XML_LINKS"),
				rcs.ReadNonPrivilegedEntry("XML_NAMESPACES"),
				rcs.ReadNonPrivilegedEntry("XML_SCHEMA"),
				rcs.ReadNonPrivilegedEntry("XML_STRICT_VALIDATION"),
				rcs.ReadNonPrivilegedEntry("XML_STRICT_SCHEMA") }));
			Assert.Single(SystemPath(), m_target + "\\bin");
		}

		[Fact]
		public void UninstallTakesBinOffPath()
		{
			NewActions(true).Install(new Hashtable());
			Assert.Contains(m_target + "\\bin", SystemPath());

			// A fresh object with empty state, so removal rests on TARGETDIR alone.
			NewActions(true).Uninstall(new Hashtable());
			Assert.DoesNotContain(m_target + "\\bin", SystemPath());
		}

		[Fact]
		public void InstallWritesNothingWithoutTargetOrRcsFile()
		{
			string original = File.ReadAllText(m_conf);
			string[] path = SystemPath();
			// A plain Exception, thrown before the conf file is touched.
			Exception e = Assert.Throws<Exception>(() => NewActions(false).Install(new Hashtable()));
			Assert.Equal("TARGETDIR parameter is missing.", e.Message);
			Assert.Equal(original, File.ReadAllText(m_conf));

			// With TDBS_HOME gone the install must still succeed while writing nothing: no conf
			// edit, no backup in the target and no Path change.
			Registry.LocalMachine.CreateSubKey(TripKey).DeleteValue("TDBS_HOME");
			NewActions(true).Install(new Hashtable());
			Assert.Equal(original, File.ReadAllText(m_conf));
			Assert.Empty(Directory.GetFileSystemEntries(m_target));
			Assert.Equal(path, SystemPath());
		}
	}
}
