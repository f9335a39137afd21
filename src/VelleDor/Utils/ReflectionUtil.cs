/*
 * Opens a resource embedded in the assembly that calls GetFile, giving null when no resource has
 * that name or the lookup throws.
 */
namespace VelleDor.Utils
{
	using System;
	using System.Reflection;
	using System.IO;


	class ReflectionUtil
	{
		static public Stream GetFile(string fileName)
		{
			try
			{
				Stream historyStream = Assembly.GetCallingAssembly().GetManifestResourceStream(fileName);
				return historyStream;
			}
			catch(Exception err)
			{
				ExceptionUtil.LogException(err);
				return null;
			}
		}
	}
}
