using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Bramezo.Trip.Xml.Install
{
	public class TripRcs 
	{
		private string m_filename;
		private List<Section> m_content;
		private Section privileged;
		private Section nonPrivileged;
		private bool exists;

		public bool Exists
		{
			get
			{
				return exists;
			}
		}

		/// <summary>
		/// Returns the full path to the TRIPsystem RCS file.
		/// </summary>
		public static string RcsFileName
		{
			get
			{
				string result;
				// The first key is tried before the second; if neither key or no TDBS_HOME value
				// exists, the fixed "C:\TRIPrcs" path is used.
				RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\draroDor Services\\TRIPsystem", false);
				if (key == null)
				{
					key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Bramezo\\TRIPsystem", false);
				}
				if (key == null)
				{
					// Use hard-coded value
					result = "C:\\TRIPrcs";
				}
				else
				{
					object tdbsHome = key.GetValue("TDBS_HOME");
					if (tdbsHome != null)
					{
						// For example, TDBS_HOME "D:\Tdbs" gives "D:\Tdbs\conf\tdbs.conf".
						result = tdbsHome.ToString() + "\\conf\\tdbs.conf";
					}
					else
					{
						// Use hard-coded value
						result = "C:\\TRIPrcs";
					}
					key.Close();
				}
				return result;
			}
		}


		public TripRcs()
		{
			Load(RcsFileName);
		}

		public TripRcs(string rcsPath) {
			Load(rcsPath);
		}

		public string ReadPrivilegedEntry(string name)
		{
			return ReadEntry(privileged, name);
		}

		public string ReadNonPrivilegedEntry(string name)
		{
			return ReadEntry(nonPrivileged, name);
		}

		private string ReadEntry(Section s, string name)
		{
			RcsVariable variable = null;
			if (s != null)
			{
				variable = s.GetEntry(name);
			}
			if (variable != null)
			{
				return variable.Value;
			}
			else
			{
				return "";
			}
		}

		public void WritePrivilegedEntry(string name, string value)
		{
			WriteEntry(privileged, name, value);
		}

		public void WriteNonPrivilegedEntry(string name, string value)
		{
			WriteEntry(nonPrivileged, name, value);
		}

		private void WriteEntry(Section s, string name, string value)
		{
			RcsVariable variable = null;

			// Writes to a section missing from the file are silently ignored; no section is
			// created.
			if (s == null)
			{
				return;
			}
			variable = s.GetEntry(name);
			if (variable == null)
			{
				variable = new RcsVariable(name, value);
				s.Add(variable);
			}
			else
			{
				variable.Value = value;
			}
		}

		public void WritePrivilegedComment(string comment)
		{
			WriteComment(privileged, comment);
		}

		public void WriteNonPrivilegedComment(string comment)
		{
			WriteComment(nonPrivileged, comment);
		}

		private void WriteComment(Section s, string comment)
		{
			if (s == null)
			{
				return;
			}
			s.Add(new RcsComment(comment));
		}

		public bool HasNonPrivilegedComment(string comment, bool exactMatch)
		{
			return (nonPrivileged != null) ? nonPrivileged.HasComment(comment, exactMatch) : false;
		}

		private void Load(string rcsPath)
		{
			int eqpos;
			int lineCount = 0;
			string line;
			RcsVariable variable;
			// Lines before the first header go into this unnamed section, which Save writes first,
			// with no header line.
			Section currentSection = new Section("");

			m_filename = rcsPath;
			m_content = new List<Section>();
			m_content.Add(currentSection);

			if (!File.Exists(rcsPath))
			{
				exists = false;
				return;
			}
			exists = true;

			foreach (string sline in File.ReadAllLines(rcsPath))
			{
				lineCount += 1;
				// Trimming means indentation is lost on save and headers are matched after
				// whitespace is stripped.
				line = sline.Trim();

				if (line.StartsWith("["))
				{
					currentSection = new Section(line);
					m_content.Add(currentSection);

					// Header matching ignores case; if a header appears twice, the later section
					// wins.
					if (line.Equals(Section.PRIVILEGED, StringComparison.CurrentCultureIgnoreCase))
					{
						privileged = currentSection;
					}
					else if (line.Equals(Section.NONPRIVILEGED, StringComparison.CurrentCultureIgnoreCase))
					{
						nonPrivileged = currentSection;
					}
				}
				else if (line.Length < 1)
				{
					currentSection.Add(new RcsEmptyLine(lineCount));
				}
				else if (line.StartsWith("#"))
				{
					currentSection.Add(new RcsComment(line, lineCount));
				}
				else
				{
					eqpos = line.IndexOf('=');
					if (eqpos < 0)
					{
						// Lines without "=" are dropped, and the counter is stepped back so later
						// indexes count only kept lines.
						lineCount--;
						continue;
					}

					variable = new RcsVariable(line.Substring(0, eqpos), "", lineCount);
					line = line.Substring(eqpos + 1);
					// Only a "#" after the first character of the value starts a trailing comment,
					// so a value beginning with "#" stays whole.
					eqpos = line.IndexOf('#');
					if (eqpos > 0)
					{
						variable.TrailingComment = line.Substring(eqpos);
						// The value is trimmed on the right only after a trailing comment is split
						// off.
						line = line.Substring(0, eqpos).TrimEnd();
					}
					variable.Value = line;
					currentSection.Add(variable);
				}
			}
		}

		/// <summary>
		/// Save TRIPrcs (which is assumed to be the configuration file), in the parent directory of the TRIPrcs file.
		/// If that isn't found uses C:\ instead.
		/// </summary>
		public void SaveAndBackup()
		{
			string backupPath = null;
			try
			{
				DirectoryInfo d = Directory.GetParent(m_filename);
				if (d != null)
				{
					backupPath = d.FullName;
				}
			}
			catch (Exception)
			{
			}
			if (backupPath == null)
			{
				backupPath = "C:\\";
			}
			SaveAndBackup(backupPath, true);
		}

		/// <summary>
		/// Save TRIPrcs (which is assumed to be the configuration file) in a backup file name
		/// in the directory given.
		/// <remarks>
		/// Successively invoking this method with the same directory name may cause backups
		/// to be overwritten. If useUniqueBackupFileName is true, the file name for the backup
		/// will be unique each time, but this may result in loads of files in the backup directory.
		/// </remarks>
		/// </summary>
		/// <param name="backupDirectory">Directory to store the backup file in</param>
		/// <param name="useUniqueBackupFileName"><c>true</c> if the backup name should be unique</param>
		public void SaveAndBackup(string backupDirectory, bool useUniqueBackupFileName)
		{
			string backupPath = null;
			string backupFullDirectory = backupDirectory.EndsWith("\\") ? backupDirectory : backupDirectory + "\\";

			if (m_filename != null && m_filename.EndsWith("tdbs.conf"))
			{
				// The daily backup name is based on the date, so several saves on the same day
				// overwrite each other unless a unique name is requested.
				backupPath = backupFullDirectory + "tdbs.conf.backup-" + DateTime.Now.ToString("yyyyMMdd");
			}
			else
			{
				backupPath = backupFullDirectory + "TRIPrcs.backup-" + DateTime.Now.ToString("yyyyMMdd");
			}
			// GetTempFileName creates an empty file; it is deleted so Save starts from a fresh
			// path.
			string tempPath = System.IO.Path.GetTempFileName();
			if (File.Exists(tempPath))
			{
				File.Delete(tempPath);
			}
			Save(tempPath);
			if (useUniqueBackupFileName)
			{
				DateTime now = DateTime.Now;
				// Fields are not zero-padded, so 1 Nov and 11 Jan produce the same stamp, e.g.
				// "2011" plus "1".
				backupPath += string.Format("-{0}{1}{2}-{3}{4}{5}-{6}",
					now.Year,
					now.Month,
					now.Day,
					now.Hour,
					now.Minute,
					now.Second,
					now.Millisecond
					);
			}
			// The old file is backed up before being replaced; if m_filename does not exist this
			// throws and the file is left unchanged.
			File.Copy(m_filename, backupPath, true); // a pre-existing TRIPrcs-file will be backup'ed
			File.Copy(tempPath, m_filename, true); // move a TEMP-file to the name of the TRIPrcs-file
			File.Delete(tempPath); // delete the temp-file since we only needed it as a placeholder  
		}

		public void Save(string rcsPath)
		{
			// Any existing file is replaced, not appended to.
			if (File.Exists(rcsPath))
			{
				File.Delete(rcsPath);
			}

			FileStream stream = File.Create(rcsPath);
			TextWriter w = new StreamWriter(stream);
			foreach (Section section in m_content)
			{
				section.Render(w);
			}
			w.Close();
		}


		public class Section
		{
			private string name;
			private List<RcsEntry> m_content;

			protected internal Section(string name)
			{
				this.name = name;
				this.m_content = new List<RcsEntry>();
			}

			protected internal void Add(RcsEntry entry)
			{
				m_content.Add(entry);
			}

			/// <summary>
			/// Checks if the section has a comment
			/// </summary>
			/// <param name="cmt">Comment to search for</param>
			/// <param name="exactMatch">If true, match whole comment. Else, match comment start</param>
			/// <returns></returns>
			public bool HasComment(string cmt, bool exactMatch)
			{
				foreach (RcsEntry entry in m_content)
				{
					if (entry is RcsComment)
					{
						RcsComment rc = (RcsComment)entry;
						if (exactMatch)
						{
							if (rc.Comment.Equals(cmt, StringComparison.CurrentCultureIgnoreCase))
							{
								return true;
							}
						}
						else
						{
							if (rc.Comment.StartsWith(cmt, StringComparison.CurrentCultureIgnoreCase))
							{
								return true;
							}
						}
					}
				}
				return false;
			}

			public RcsVariable GetEntry(string name)
			{
				foreach (RcsEntry entry in m_content)
				{
					if (entry is RcsVariable)
					{
						RcsVariable re = (RcsVariable)entry;
						if (re.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
						{
							return re;
						}
					}
				}
				return null;
			}

			public void Render(TextWriter w)
			{
				// The header line, where the section has one, is written before its entries, and
				// entries keep their read order.
				if (name.Length > 0)
				{
					w.WriteLine(name);
				}
				foreach (RcsEntry entry in m_content)
				{
					w.WriteLine(entry.Render());
				}
			}

			public static readonly string PRIVILEGED = "[Privileged]";
			public static readonly string NONPRIVILEGED = "[NonPrivileged]";
		}
	}
}
