namespace Torbelio.Sap2000
{
    /// <summary>
    /// What is said about whichever program the link is listening to, and where its files go. The
    /// two programs keep separate settings files, stored keys and undo folders.
    /// </summary>
    public sealed class HostInfo
    {
        /// <summary>"SAP2000" or "ETABS".</summary>
        public string Name { get; private set; }

        /// <summary>The extension of the program's model files.</summary>
        public string Extension { get; private set; }

        /// <summary>8787 for SAP2000, 8789 for ETABS, so both can be listened to at once.</summary>
        public int DefaultPort { get; private set; }

        public string SettingsFile { get; private set; }

        /// <summary>Prefixed onto the stored keys, so the two programs' keys stay apart.</summary>
        public string StoragePrefix { get; private set; }

        public string Title { get; private set; }

        public string UndoFolder { get; private set; }

        public string NewModelMenu { get; private set; }

        /// <summary>
        /// Any adapter that also implements IEtabsAdapter is taken for ETABS; every other adapter
        /// is taken for SAP2000.
        /// </summary>
        public static HostInfo Of(ISapAdapter sap)
        {
            return sap is IEtabsAdapter ? Etabs : Sap2000;
        }

        /// <summary>
        /// This is one shared instance. Its setters are private, so these values cannot change
        /// after this initializer.
        /// </summary>
        public static readonly HostInfo Sap2000 = new HostInfo
        {
            Name = "SAP2000",
            Extension = ".sdb",
            DefaultPort = 8787,
            SettingsFile = "bridge.json",
            StoragePrefix = "torbelio.sap2000",
            Title = "Torbelio Link",
            UndoFolder = "Undo",
            NewModelMenu = "File ▸ New Model ▸ Blank"
        };

        /// <summary>
        /// Every file and storage setting differs from SAP2000's, so both links can run side by
        /// side. Only Title is the same.
        /// </summary>
        public static readonly HostInfo Etabs = new HostInfo
        {
            Name = "ETABS",
            Extension = ".EDB",
            DefaultPort = 8789,
            SettingsFile = "etabs.json",
            StoragePrefix = "torbelio.etabs",
            Title = "Torbelio Link",
            UndoFolder = "Undo-ETABS",
            NewModelMenu = "File ▸ New Model ▸ Blank (Use Built-in Settings)"
        };
    }
}
