// Stand-in for the Windows Script Host's COM interop (IWshRuntimeLibrary): only what ValroZa calls,
// handed on to Windows' WScript.Shell through late binding.
using System;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        readonly dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        public WshSpecialFolders SpecialFolders
        {
            get { return new WshSpecialFolders(shell.SpecialFolders); }
        }

        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(shell.CreateShortcut(PathLink));
        }
    }

    public class WshSpecialFolders
    {
        readonly dynamic folders;

        internal WshSpecialFolders(object folders)
        {
            this.folders = folders;
        }

        public object Item(ref object Index)
        {
            return folders.Item(Index);
        }
    }

    public interface IWshShortcut
    {
        string Description { get; set; }
        string Hotkey { get; set; }
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    class WshShortcut : IWshShortcut
    {
        readonly dynamic link;

        internal WshShortcut(object link)
        {
            this.link = link;
        }

        public string Description { get { return link.Description; } set { link.Description = value; } }
        public string Hotkey { get { return link.Hotkey; } set { link.Hotkey = value; } }
        public string TargetPath { get { return link.TargetPath; } set { link.TargetPath = value; } }
        public string IconLocation { get { return link.IconLocation; } set { link.IconLocation = value; } }
        public string Arguments { get { return link.Arguments; } set { link.Arguments = value; } }

        public void Save()
        {
            link.Save();
        }
    }
}
