// Stand-in for the COM library IWshRuntimeLibrary (the Windows Script Host's shell object), which no
// package registry serves. It holds only the members that the installer and the tray's Uninstall call.
// A shortcut here is a plain text file: its target, arguments and working folder, one a line.
using System.IO;
using System.Linq;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// Opens the shortcut at the given path: the one saved there, else a new, empty one.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new IWshShortcut(PathLink);
        }
    }

    public class IWshShortcut
    {
        private readonly string pathLink;

        public IWshShortcut(string pathLink)
        {
            this.pathLink = pathLink;
            var lines = File.Exists(pathLink) ? File.ReadAllLines(pathLink) : new string[0];
            lines = lines.Concat(Enumerable.Repeat(string.Empty, 3)).ToArray();
            TargetPath = lines[0];
            Arguments = lines[1];
            WorkingDirectory = lines[2];
        }

        public string TargetPath { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Writes the shortcut to its file.
        /// </summary>
        public void Save()
        {
            File.WriteAllLines(pathLink, new[] { TargetPath, Arguments, WorkingDirectory });
        }
    }
}
