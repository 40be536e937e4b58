/*
 * Keeps the images of the icon files that nodes show, each loaded once from its file and kept
 * for later calls. The file is read through a stream, because under Mono Image.FromFile does not
 * accept the backslash paths that Settings builds.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Paper
{
    static class IconsCollection
    {
        static Dictionary<string, Image> images = new Dictionary<string, Image>();

        public static Image GetImage(string filename)
        {
            Image image;
            if (!images.TryGetValue(filename, out image))
            {
                using (FileStream stream = File.OpenRead(filename))
                using (Image streamImage = Image.FromStream(stream))
                {
                    image = new Bitmap(streamImage);
                }
                images[filename] = image;
            }
            return image;
        }
    }
}
