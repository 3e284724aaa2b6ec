using System.IO;
using PageTurnEditor.Data.Banks;
using PageTurnEditor.Flow;

namespace PageTurnEditor.Data
{
    public static class ProjectFolderManager
    {
        /// <summary>The open project's folder name; null until one is opened.</summary>
        public static string CurrentProjectName { get; private set; }

        /// <summary>
        /// Opens a project folder as the editor does on load: loads its banks, makes the registry
        /// and upgrades a whiteboard-era layout.
        /// </summary>
        public static StoryRegistry OpenProject(string folder)
        {
            var bank = new BankManager();
            bank.Load(folder);
            BankManager.Instance = bank;
            CurrentProjectName = new DirectoryInfo(folder).Name;
            var registry = new StoryRegistry(bank);
            LegacyFlowMigrator.EnsureMigrated(registry);
            return registry;
        }
    }
}
