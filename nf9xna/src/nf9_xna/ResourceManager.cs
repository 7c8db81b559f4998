/*
 * Finds the game's resources by ID. Content/res/index.txt names the file of each ID ("id file"), or
 * the ID of the file a merged resource lives in ("id @owner"); an ID it does not list is a binary
 * data file, res/<id>.bin. Also holds the tables that turn IDs read from data files into resource
 * IDs and quad settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using m3g;
using midp;

namespace nf9_xna
{
    public partial class ResourceManager
    {
        private const string CONTENT_DIR = "Content/";

        /// <summary>
        /// Sound event ID to media ID.
        /// </summary>
        public static readonly int[] MEDIA_DATA_SETS = Enumerable.Range(1000, 48).ToArray();

        /// <summary>
        /// The track files store section, mesh and object types as IDs that map to themselves, so
        /// any type up to the highest the track code names (541) can be written.
        /// </summary>
        public static readonly int[] TRACK_SECTION_LOOKUPS = Enumerable.Range(0, 542).ToArray();

        /// <summary>
        /// Quad table index to blending mode, image resource ID and image filter.
        /// </summary>
        public static readonly int[] QUAD_BLENDING = { CompositingMode.ALPHA, CompositingMode.ALPHA_ADD };
        public static readonly int[] QUAD_TEXTURE = { 400 };
        public static readonly int[] QUAD_FILTER = { Texture2D.FILTER_NEAREST };

        private static readonly Dictionary<int, string> s_fileNames = new Dictionary<int, string>();
        private static readonly Dictionary<int, int> s_mergedOwners = new Dictionary<int, int>();

        static ResourceManager()
        {
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(CONTENT_DIR + "res/index.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length != 2)
                        continue;
                    int id = int.Parse(fields[0]);
                    if (fields[1][0] == '@')
                        s_mergedOwners[id] = int.Parse(fields[1].Substring(1));
                    else
                        s_fileNames[id] = fields[1];
                }
            }
        }

        /// <summary>
        /// The ID whose file holds resId: the owner of a merged resource, else resId itself.
        /// </summary>
        private static int ownerOf(int resId)
        {
            int owner;
            return s_mergedOwners.TryGetValue(resId, out owner) ? owner : resId;
        }

        public static string ID_TO_FILENAME(int mediaId)
        {
            int id = ownerOf(mediaId);
            string name;
            return s_fileNames.TryGetValue(id, out name) ? name : "res/" + id + ".bin";
        }

        /// <summary>
        /// The whole file in memory. A resource without a file throws FileNotFoundException (an
        /// IOException), as a missing resource does on the phone.
        /// </summary>
        public static InputStream loadBinaryFile(int resId)
        {
            using (Stream stream = TitleContainer.OpenStream(CONTENT_DIR + ID_TO_FILENAME(resId)))
            {
                return new MemoryInputStream(stream);
            }
        }
    }
}
