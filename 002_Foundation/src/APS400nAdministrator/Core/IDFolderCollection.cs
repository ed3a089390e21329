using System.Collections;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// Kolekce složek stromu
    /// </summary>
    public class IDFolderCollection : CollectionBase
    {
        public IDFolder this[int index] { get { return (IDFolder)List[index]; } }

        public void Add(IDFolder folder)
        {
            List.Add(folder);
        }

        /// <summary>
        /// Složka je kořen rootId nebo leží pod ním
        /// </summary>
        /// <param name="folderId">id zkoumané složky</param>
        /// <param name="rootId">id kořenové složky</param>
        public bool IsEHSSubFolder(int folderId, int rootId)
        {
            foreach (IDFolder folder in List)
            {
                if (folder.Id == folderId)
                {
                    for (IDFolder f = folder; f != null; f = f.Parent)
                    {
                        if (f.Id == rootId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
