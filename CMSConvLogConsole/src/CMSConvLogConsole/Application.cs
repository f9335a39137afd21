using System;
using System.ComponentModel;
using System.IO;

namespace CMSConvLogConsole
{
	[LicenseProvider(typeof(braveno.ComponentModel.LicenseProvider.PlusPackLicenseProvider))] 
	class Application
	{
		/// <summary>
		/// Check to see if the component is licensed and if so, warn of 
		/// expiring keys or otherwise return true.
		/// </summary>
		private static bool ValidateLicense()
		{
			try
			{
				// LicenseManager.Validate throws when no valid licence is found. The empty catch
				// sends that case to the generic message below.
				braveno.ComponentModel.LicenseProvider.PlusPackLicense l = (braveno.ComponentModel.LicenseProvider.PlusPackLicense)LicenseManager.Validate(typeof(Application), new Application());
				switch (l.Validity)
				{
						// license is valid
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Valid:
						return true;
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.Expired:
                        TimeSpan timeTillExpiry = l.ExpiryDate.Date.Subtract(DateTime.Now);
                        // TimeSpan.Days truncates, and the +1 counts today. For example, 9 hours
                        // left gives Days 0, so the warning reports 1 day.
                        int daysTillExpiry = timeTillExpiry.Days + 1;
						if (daysTillExpiry <= 7)
						{
							Console.Write(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", daysTillExpiry));
						}
						return true;
						// trial period expired
					case braveno.ComponentModel.LicenseProvider.MSIBLicenseValidator.LicenseState.TrialExpired:
						Console.Write("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
						return false;
						// Unlicensed or Tampering
				}
			}
			catch
			{
			}
			// This is reached after an exception, or for any licence state not handled in the
			// switch.
			Console.Write("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s).");
			return false;
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			bool bShowError = false;
			bool bShowUsage = false;
			string strErrorMessage = "";
			// Return Code == 2 if the application crashes, for diagnostics and task re-scheduling
			int return_Code = 2;

			Console.WriteLine("\n\n\nCMSConvLogConsole\n=================\n");

			// If the licence check fails, return_Code stays 2.
			if (ValidateLicense())
			{
				if (args.Length == 2)
				{	// Process the file(s)
					string filename = args[0];
					string directory = args[1];
					// Adds a backslash so the output folder is always passed on with a trailing
					// separator.
					if (!directory.EndsWith("\\"))
					{
						directory += "\\";
					}
					// Get the working directory
					int index = filename.LastIndexOf("\\");
					// Splits at the last backslash: "c:\logs\ex*.log" gives sourceDirectory
					// "c:\logs\" and sourceFilename "ex*.log". With no backslash, index is -1, so
					// the directory part is empty and the whole argument is the pattern in the
					// current folder.
					string sourceDirectory = filename.Substring(0, index+1);
					string sourceFilename = filename.Substring(index+1);
					// Process each file
					try
					{
						DirectoryInfo info = new DirectoryInfo(sourceDirectory.Length > 0 ? sourceDirectory : ".");			
						// The pattern may hold wildcards. If nothing matches, the loop never runs
						// and the run still ends with return code 0.
						foreach (FileInfo fi in info.GetFiles(sourceFilename))
						{
							// Each file gets its own converter instance.
							MCMSUtils.convlog cl = new MCMSUtils.convlog();
							cl.bConsole = true;
							cl.ConvertFile(sourceDirectory + fi.Name, directory);
						}
						// A caught processing error leaves the return code at 2.
						return_Code = 0;
					}
					catch (Exception e)
					{
						// A processing error also prints usage, because bad arguments are the
						// likely cause.
						bShowError = true;
						bShowUsage = true;
						strErrorMessage = e.Message;
					}
				}
				else
				{	// display usage
					bShowUsage = true;
					// Return Code != 0 == Some sort of error, need to force help to see
					return_Code = 1;
				}
				if (bShowError)
				{	// show error
					// args[0] and args[1] always exist here, because bShowError is only set inside
					// the two-argument branch.
					Console.Write(string.Format("An error occurred trying to process log file {0} into folder {1}.\nThe error messsage is: {2}", args[0], args[1], strErrorMessage));
				}
				if (bShowUsage)
				{
					Usage();
				}
			}
			return return_Code;
		}

		/// <summary>
		/// Outputs a help screen on how to use this program
		/// </summary>
		private static void Usage()
		{
			Console.Write("CMSConvLogConsole parses an IIS log file and converts MCMS URLs into\n" +
				"MCMS object paths. I.e. '/NR/rdonlyres/' into the Resource.Path equivalent;\n" +
				"and '/NR/exeres/' into the Channel.Path or Posting.Path.\n" +
				"\n" +
				"CMSConvLogConsole saves the new log file under the specified output\n" +
				"directory. CMSConvLogConsole requires the logged on user to have proper\n" +
				"access to the CMS repository in order to use GetByGUID() function.\n" +
				"\n" +
				"\n" +
				"Syntax:\n" +
				"\n" +
				"  CMSConvLogConsole.exe [log_file(s)] [output_dir]\n" +
				"\n" +
				"[log_file]      Filename(s) of the log file to convert.\n" +
				"[output_dir]    Directory to place the converted log file(s).\n" +
				"\n" +
				"\n" +
				"Example:\n" +
				"\n" +
				"  CMSConvLogConsole.exe c:\\windows\\system32\\logfiles\\w3svc1\\ex030101.log c:\\temp\n" +
				"  CMSConvLogConsole.exe c:\\windows\\system32\\logfiles\\w3svc1\\ex*.log c:\\temp\n" +
				"\n" +
				"\n" +
				"Compatibility:\n" +
				"\n" +
				"CMSConvLogConsole has been tested with:\n" +
				"a) Content Management Server 2002 with .Net Framework 1.0\n" +
				"b) Content Management Server 2002 SP1 with .Net Framework 1.0 or 1.1\n" +
				"c) NCSA or W3C log file formats.\n" +
				"\n");
		}
	}
}
