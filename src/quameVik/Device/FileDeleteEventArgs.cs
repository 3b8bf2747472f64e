/*
 * Carries a file path for a delete event. Inheriting CancelEventArgs gives handlers a Cancel flag,
 * which starts false.
 */
using System.ComponentModel;
namespace quameVik.Device
{
	public class FileDeleteEventArgs : CancelEventArgs
	{
		private string filePath;
		public string FilePath
		{
			get
			{
				return this.filePath;
			}
			set
			{
				this.filePath = value;
			}
		}
		public FileDeleteEventArgs(string strPath)
		{
			this.filePath = string.Empty;
			this.filePath = strPath;
		}
	}
}
