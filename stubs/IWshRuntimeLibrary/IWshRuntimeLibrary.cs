// Stand-in for the COM interop assembly of the Windows Script Host Object Model (wshom.ocx,
// namespace IWshRuntimeLibrary), which no package registry serves. It holds only the two types
// and three members AppCenter's startup-shortcut code names (CopyShortcutToAllUsersStartupFolder,
// which nothing calls), so that code compiles; it carries no COM binding, so on Windows that
// method would need the real interop assembly to run.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }
}
