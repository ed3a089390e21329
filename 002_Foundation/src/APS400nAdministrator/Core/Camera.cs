using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;

namespace APS400nAdministrator.Core
{
    /// <summary>
    /// IP kamera (tabulka Kamery), ze které lze pořídit fotografii osoby
    /// </summary>
    public class Camera
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Adresa, na které kamera vrací snímek
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Složky, jejichž správci smějí kameru použít (KameryUzly)
        /// </summary>
        public List<Link> AssignedFolderIds { get; set; }

        /// <summary>
        /// Aktuální snímek z kamery
        /// </summary>
        public Bitmap GetImage()
        {
            using (WebClient client = new WebClient())
            using (MemoryStream ms = new MemoryStream(client.DownloadData(Url)))
            using (Image image = Image.FromStream(ms))
            {
                return new Bitmap(image);
            }
        }
    }
}
