namespace JalvoTix
{
    /// <summary>
    /// One audio file in the list: Name is shown, FullPath is converted.
    /// </summary>
    public class Item
    {
        public Item(string name, string fullPath, bool fromDialog)
        {
            Name = name;
            FullPath = fullPath;
        }

        public string Name { get; private set; }
        public string FullPath { get; private set; }
    }
}
