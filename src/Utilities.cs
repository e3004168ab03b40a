using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace Bramezo.Trip.Xml.Install
{
	class COMReg
	{
		/// <summary>
		/// Register a DLL by invoking REGSVR32.EXE with appropriate parameter.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool Register(string path)
		{
			// A quote in the path could break out of the quoted argument, so such paths are
			// refused.
			if (path != null && path.IndexOf('"') >= 0)
			{
				return false;
			}
			using (Process p = Process.Start("REGSVR32", string.Format("/s \"{0}\"", path)))
			{
				// REGSVR32 runs with /s so no dialog can block; after five seconds it is killed and
				// the call reports failure.
				if (!p.WaitForExit(5000))
				{
					p.Kill();
					return false;
				}
				else if (p.ExitCode != 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Unregister a DLL by invoking REGSVR32.EXE with appropriate parameter.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool Unregister(string path)
		{
			if (path != null && path.IndexOf('"') >= 0)
			{
				return false;
			}
			// The same quoting rule and timeout apply as in Register, with /u to unregister.
			using (Process p = Process.Start("REGSVR32", string.Format("/s /u \"{0}\"", path)))
			{
				if (!p.WaitForExit(5000))
				{
					p.Kill();
					return false;
				}
				else if (p.ExitCode != 0)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Edit the environment's PATH variable. 
	/// </summary>
	class Path
	{
		/// <summary>
		/// One shared instance each for the machine and user path, so edits from different callers
		/// accumulate in one buffer until Save.
		/// </summary>
		private static Path m_sysPath = null, m_userPath = null;
		private RegistryKey m_envkey;
		private string m_strPath;
		private List<string> m_pathList;

		private Path(bool sysPath)
		{
			if (sysPath)
			{
				// The key is opened writable, which needs sufficient rights; a missing key leaves
				// m_envkey null and the GetValue call throws.
				m_envkey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment", true);
			}
			else
			{
				m_envkey = Registry.CurrentUser.OpenSubKey("Environment", true);
			}

			// DoNotExpandEnvironmentNames keeps entries such as %SystemRoot% literal, so saving
			// does not bake in expanded values.
			m_strPath = (string)m_envkey.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames);
			// An empty value splits into one empty element, so a later Add yields a leading ";".
			m_pathList = new List<string>(m_strPath.Split(';'));
		}

		public static Path SystemPath
		{
			get
			{
				if (m_sysPath == null)
				{
					m_sysPath = new Path(true);
				}
				return m_sysPath;
			}
		}

		public static Path UserPath
		{
			get
			{
				if (m_userPath == null)
				{
					m_userPath = new Path(false);
				}
				return m_userPath;
			}
		}

		public string PATH
		{
			get
			{
				return m_strPath;
			}
		}

		/// <summary>
		/// Add a new path element to the end of the PATH list. If the element is already a part of the list, do nothing.
		/// </summary>
		/// <param name="pathElement">Add this element to the PATH list.</param>
		public void Add(string pathElement)
		{
			foreach (string el in m_pathList)
			{
				// Matching ignores case but not trailing backslashes, so "C:\x" and "C:\x\" count
				// as different entries.
				if (el != null && el.Equals(pathElement, StringComparison.CurrentCultureIgnoreCase))
				{
					return;
				}
			}
			m_pathList.Add(pathElement);
			m_strPath = String.Join(";", m_pathList.ToArray());
		}

		/// <summary>
		/// Insert a new path element first to the PATH list. If the element is already a part of the list, do nothing.
		/// </summary>
		/// <param name="pathElement">Add this element to the PATH list.</param>
		public void Insert(string pathElement)
		{
			foreach (string el in m_pathList)
			{
				if (el != null && el.Equals(pathElement, StringComparison.CurrentCultureIgnoreCase))
				{
					return;
				}
			}
			m_pathList.Insert(0, pathElement);
			m_strPath = String.Join(";", m_pathList.ToArray());
		}

		/// <summary>
		/// Remove the given element from the PATH if it exists.
		/// </summary>
		/// <param name="pathElement">Element to remove.</param>
		public void Remove(string pathElement)
		{
			bool removed = false;
			// The loop runs backwards so RemoveAt does not skip elements, and every duplicate is
			// removed.
			for (int i = m_pathList.Count - 1; i >= 0; i--)
			{
				if (m_pathList[i].Equals(pathElement, StringComparison.CurrentCultureIgnoreCase))
				{
					m_pathList.RemoveAt(i);
					removed = true;
				}
			}
			if (removed)
			{
				m_strPath = String.Join(";", m_pathList.ToArray());
			}
		}

		/// <summary>
		/// Saves the current content of the PATH.
		/// </summary>
		public void Save()
		{
			// ExpandString keeps %VAR% references working after the write.
			m_envkey.SetValue("Path", m_strPath, RegistryValueKind.ExpandString);
		}

		/// <summary>
		/// Undo all changes made since the last call to Save
		/// </summary>
		public void Rollback()
		{
			// Only the in-memory copy is reloaded from the registry; nothing is written.
			m_strPath = (string)m_envkey.GetValue("Path", "", RegistryValueOptions.DoNotExpandEnvironmentNames);
			m_pathList = new List<string>(m_strPath.Split(';'));
		}
	}
}
