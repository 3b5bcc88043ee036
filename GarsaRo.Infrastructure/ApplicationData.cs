using System.ComponentModel.Composition;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// The data folders of the application and of the signed-in user, shared by every part.
    /// PelneDex sets them: the application paths when AppCenter starts, the user paths at login.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ApplicationData
    {
        public string AppName { get; set; }
        public string AppPath { get; set; }
        public string LogPath { get; set; }
        public string AppDataPath { get; set; }
        public string UserDataPath { get; set; }
        public string AppPathTemp { get; set; }
        public string AppPathRec { get; set; }
        public string AppPathAtt { get; set; }
        public string AppPathThumb { get; set; }
    }
}
