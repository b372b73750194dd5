/*
 * One source path of a job, with a flag that leaves it out of runs when false.
 */
using System;

namespace RollBackLib.src.core
{
	public class BackupItem
	{
		public String m_path = "";
		public bool m_enabled = true;

		public BackupItem() { }

		public BackupItem(String path, bool enabled)
		{
			m_path = path;
			m_enabled = enabled;
		}
	}
}
