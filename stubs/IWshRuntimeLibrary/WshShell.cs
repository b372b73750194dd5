// Stand-in for Windows Script Host's shortcut maker (IWshRuntimeLibrary), a Windows host that is
// not here. A shortcut's Save() writes a small text file at its path that holds the target, the
// arguments and the description.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string m_path;

            public WshShortcut(string path)
            {
                m_path = path;
            }

            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string Description { get; set; }

            public void Save()
            {
                File.WriteAllLines(m_path, new string[] {
                    "TargetPath=" + TargetPath, "Arguments=" + Arguments, "Description=" + Description });
            }
        }
    }
}
