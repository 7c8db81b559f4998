/*
 * Loading of models and images through the m3g Loader, and the cache of loaded files. Cached
 * entries belong to a cache group; a group with a limit drops its least recently used entries
 * beyond it, and cacheClear drops a whole group. Cached nodes are templates: each load hands out a
 * duplicate, so several cars can hang the same model in their trees.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using m3g;
using midp;

namespace nf9_xna
{
    public partial class ResourceManager
    {
        private class CacheEntry
        {
            public int resId;
            public int group;
            public object data;
        }

        // Least recently used first.
        private readonly List<CacheEntry> m_cache = new List<CacheEntry>();
        private readonly Dictionary<int, int> m_cacheGroupLimits = new Dictionary<int, int>();

        private ContentLoaderExtended m_contentManager;

        public ResourceManager()
        {
            m_contentManager = new ContentLoaderExtended(JavaLib.ServiceProvider, "Content");
        }

        /// <summary>
        /// Unloads what was read through the content manager since the last call; AppEngine calls
        /// it between scenes.
        /// </summary>
        public void freeContentManager()
        {
            m_contentManager.Unload();
        }

        private static byte[] readContentFile(string name)
        {
            using (Stream stream = TitleContainer.OpenStream(CONTENT_DIR + name))
            {
                MemoryStream bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        public Object3D[] loadM3GFile(int resId)
        {
            return Loader.load(readContentFile(ID_TO_FILENAME(resId)));
        }

        /// <summary>
        /// images would stand in for the file's own textures; the placeholder model files hold no
        /// textures, so there is nothing for them to replace.
        /// </summary>
        public Object3D[] loadM3GFile(int resId, Image2D[] images)
        {
            return loadM3GFile(resId);
        }

        /// <summary>
        /// The node resId: in a merged file the node with that user ID, else the file's first node.
        /// </summary>
        private static Node findNode(Object3D[] objects, int resId)
        {
            bool merged = ownerOf(resId) != resId;
            for (int i = 0; i < objects.Length; i++)
            {
                Object3D found = merged ? objects[i].find(resId) : objects[i];
                if (found is Node)
                    return (Node)found;
            }
            return null;
        }

        public Node loadM3GNode(int resId)
        {
            return findNode(loadM3GFile(ownerOf(resId)), resId);
        }

        public Image2D loadImage2D(int resId, int flags)
        {
            return loadImage2D(ID_TO_FILENAME(resId), flags);
        }

        /// <summary>
        /// name is a PNG file in Content. The image keeps its format and size, read from the PNG
        /// header; flags is not used, every image loads the same way.
        /// </summary>
        public Image2D loadImage2D(string name, int flags)
        {
            byte[] png = readContentFile(name);
            int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
            // colour type 6 has alpha: M3G's RGBA (100), else RGB (99)
            return new Image2D(png[25] == 6 ? 100 : 99, width, height);
        }

        public int getMergedM3GOwner(short resId)
        {
            return ownerOf(resId);
        }

        public void setCacheGroupLimit(int group, int limit)
        {
            m_cacheGroupLimits[group] = limit;
            trimCacheGroup(group);
        }

        public void cacheClear(int group)
        {
            m_cache.RemoveAll(e => e.group == group);
        }

        private object cacheGet(int resId)
        {
            int i = m_cache.FindIndex(e => e.resId == resId);
            if (i < 0)
                return null;
            CacheEntry entry = m_cache[i];
            m_cache.RemoveAt(i);
            m_cache.Add(entry);
            return entry.data;
        }

        private void cachePut(int resId, int group, object data)
        {
            m_cache.Add(new CacheEntry { resId = resId, group = group, data = data });
            trimCacheGroup(group);
        }

        private void trimCacheGroup(int group)
        {
            int limit;
            if (!m_cacheGroupLimits.TryGetValue(group, out limit) || limit < 0)
                return;
            int count = m_cache.FindAll(e => e.group == group).Count;
            for (int i = 0; count > limit; )
            {
                if (m_cache[i].group == group)
                {
                    m_cache.RemoveAt(i);
                    count--;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// The objects of the file holding resId, cached under the file's ID in the group AppEngine
        /// gives that ID.
        /// </summary>
        private Object3D[] cachedLoadM3GFile(int resId)
        {
            int owner = ownerOf(resId);
            Object3D[] objects = (Object3D[])cacheGet(owner);
            if (objects == null)
            {
                objects = loadM3GFile(owner);
                cachePut(owner, AppEngine.getCanvas().getCacheFlags(owner), objects);
            }
            return objects;
        }

        public Node cachedLoadM3GNode(int resId)
        {
            return (Node)findNode(cachedLoadM3GFile(resId), resId).duplicate();
        }

        public Node cachedLoadMergedM3GNode(int resId)
        {
            return cachedLoadM3GNode(resId);
        }

        public Image2D cachedLoadM3GImage2D(int resId, int cacheGroup)
        {
            Image2D image = (Image2D)cacheGet(resId);
            if (image == null)
            {
                image = loadImage2D(resId, 0);
                cachePut(resId, cacheGroup, image);
            }
            return image;
        }
    }
}
