namespace LANLADOR.ConduitApp.Classes
{
    /// <summary>
    /// A folder or a document
    /// </summary>
    public interface Item
    {
        /// <summary>
        /// Each item, whether folder or document, exposes its containing folder.
        /// </summary>
        Folder Folder { get; }
        string Name { get; }
    }
}
