// Stands in for InstallUtil / Windows Installer, which do not run here: it does the host's part
// and no more. Usage: mono InstallHost.exe [/u] /NAME=value ...
using System;
using System.Collections;
using System.Configuration.Install;

namespace Bramezo.Trip.Xml.Install
{
	class InstallHost
	{
		static int Main(string[] args)
		{
			TripXmlInstallActions actions = new TripXmlInstallActions();
			bool uninstall = false;
			actions.Context = new InstallContext();
			foreach (string arg in args)
			{
				int eqpos = arg.IndexOf('=');
				if (arg.Equals("/u", StringComparison.OrdinalIgnoreCase))
				{
					uninstall = true;
				}
				else if (arg.StartsWith("/") && eqpos > 1)
				{
					actions.Context.Parameters[arg.Substring(1, eqpos - 1)] = arg.Substring(eqpos + 1);
				}
			}
			try
			{
				Hashtable state = new Hashtable();
				if (uninstall)
				{
					actions.Uninstall(state);
				}
				else
				{
					actions.Install(state);
					actions.Commit(state);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			return 0;
		}
	}
}
