using System.IO;
using log4net.Config;

namespace RollBackLib.src.utils
{
	public static class Logger
	{
		public const string m_configFileName = "log4net.config";

		/// <summary>
		/// Configures log4net from the config file in the first probe folder that holds one;
		/// without one, log lines go to the console.
		/// </summary>
		public static void configureLogger(string[] probePaths)
		{
			foreach (string probePath in probePaths)
			{
				FileInfo config = new FileInfo(Path.Combine(probePath, m_configFileName));
				if (config.Exists)
				{
					XmlConfigurator.Configure(config);
					return;
				}
			}
			BasicConfigurator.Configure();
		}
	}
}
