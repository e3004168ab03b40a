/*
 * Registers an XML filter library with the Trip RCS configuration and the system path when run as
 * an installer custom action, and removes that path entry on uninstall. Install and Uninstall both
 * call LoadParameters first, which fills the shared installdir field from the TARGETDIR context
 * parameter, and every path built afterwards depends on that field. Install refuses to run without
 * administrator membership. Then, only if the RCS configuration exists, it writes the library
 * entry, adds it to the library list, seeds the XML settings through SetRcsNonPrivileged, saves
 * with a backup and adds the bin folder to the system path.
 */
using System;
using System.Configuration.Install;
using System.Collections;
using System.ComponentModel;

using Bramezo.Trip;

namespace Bramezo.Trip.Xml.Install
{
    /// <summary>
    /// Summary description for TripXmlInstallActions.
    /// </summary>
    [RunInstallerAttribute(true)]
	public class TripXmlInstallActions : System.Configuration.Install.Installer
	{
		/// <summary>
		/// Install directory ending in a backslash, set by LoadParameters; it is null until then,
		/// so "bin" can be appended directly only after that call.
		/// </summary>
		private string installdir;
        private System.ComponentModel.IContainer components = null;

		public TripXmlInstallActions()
		{
			InitializeComponent();
		}

        public TripXmlInstallActions(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

        private bool IsAdministrator()
        {
            System.Security.Principal.WindowsIdentity   identity  = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal   principal = new System.Security.Principal.WindowsPrincipal(identity);

            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        private void LoadParameters()
        {
            // A missing TARGETDIR aborts the action, because every later path is built from it.
            if( !Context.Parameters.ContainsKey("TARGETDIR") )
            {
                throw new Exception("TARGETDIR parameter is missing.");
            }
            installdir = Context.Parameters["TARGETDIR"];

            // Normalises the directory, e.g. C:\Trip becomes C:\Trip\ so that appending "bin"
            // yields C:\Trip\bin.
            if( !installdir.EndsWith("\\") )
            {
                installdir += "\\";
            }
        }

        private void SetRcsNonPrivileged(TripRcs rcs, string name, string value, bool asComment)
        {
            // A non-empty existing entry is overwritten with the new value. Otherwise an entry or
            // a commented-out default is written only if no "#name" comment is already there, so
            // repeated installs don't pile up duplicate comments.
            if( rcs.ReadNonPrivilegedEntry(name).Length > 0 )
            {
                rcs.WriteNonPrivilegedEntry(name, value);
            }
            else if( !rcs.HasNonPrivilegedComment("#" + name, false) )
            {
                if( asComment )
                {
                    // Writes a disabled line such as "#XML_LOG=5", which leaves the default
                    // visible but inactive.
                    rcs.WriteNonPrivilegedComment("#" + name + "=" + value);
                }
                else
                {
                    rcs.WriteNonPrivilegedEntry(name, value);
                }
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            LoadParameters();
            base.Uninstall(savedState);

            Path.SystemPath.Remove(installdir + "bin");
            Path.SystemPath.Save();
        }

        public override void Install(IDictionary stateSaver)
        {
            if( !IsAdministrator() )
            {
                throw new Exception("Installation of TRIPxml requires administrator privileges.");
            }

            LoadParameters();
            base.Install(stateSaver);

			TripRcs rcs = new TripRcs();

			if( rcs.Exists )
			{
                rcs.WriteNonPrivilegedEntry("TDBS_XMLSHR", installdir + "bin\\xmlfilters.dll");
			    string aselibs = rcs.ReadNonPrivilegedEntry("TDBS_ASELIBS");

                if( aselibs.Length > 0 )
                {
                    // Case-insensitive substring test, e.g. "A,B" becomes "A,B,TDBS_XMLSHR", while
                    // a list that already contains it is left unchanged, so reinstalling adds no
                    // duplicate.
                    if( aselibs.IndexOf("TDBS_XMLSHR", System.StringComparison.CurrentCultureIgnoreCase) < 0 )
                    {
                        aselibs += ",";
                        aselibs += "TDBS_XMLSHR";
                    }
                }
                else
                {
                    aselibs = "TDBS_XMLSHR";
                }

                rcs.WriteNonPrivilegedEntry("TDBS_ASELIBS", aselibs);

                SetRcsNonPrivileged(rcs, "XML_LOG",               "5",                true);
                SetRcsNonPrivileged(rcs, "XML_LINKS",             "0",                false);
                SetRcsNonPrivileged(rcs, "XML_LINK_DB",           "XML_LINK_DB",      true);
                SetRcsNonPrivileged(rcs, "XML_NAMESPACES",        "1",                false);
                SetRcsNonPrivileged(rcs, "XML_SCHEMA",            "0",                false);
                SetRcsNonPrivileged(rcs, "XML_STRICT_VALIDATION", "1",                false);
                SetRcsNonPrivileged(rcs, "XML_STRICT_SCHEMA",     "0",                false);


                rcs.SaveAndBackup(installdir, true);


				// The path is added only when the RCS configuration exists, but Uninstall removes
				// the same entry without that check.
				Path.SystemPath.Add(installdir + "bin");
				Path.SystemPath.Save();
			}
        }
        
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
        }
        
        private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
        }
	}
}
