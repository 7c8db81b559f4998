/*
 * Content manager that can release assets one at a time. Load reads through ReadAsset, records
 * every disposable the reader creates, and remembers the first result under each asset name. The
 * two Unload methods dispose objects using those two records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace nf9_xna
{
    class ContentLoaderExtended : ContentManager
    {
        public ContentLoaderExtended(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        public ContentLoaderExtended(IServiceProvider serviceProvider, String rootDirectory)
            : base(serviceProvider, rootDirectory)  
        {
        }

        public override T Load<T>(String assetName)
        {
            // Calling ReadAsset instead of base.Load skips the base cache, so every Load reads the
            // asset again, and each disposable created by that read is passed to
            // RecordIDisposable.
            T result = base.ReadAsset<T>(assetName, RecordIDisposable);
            // Only the first result for a name is kept here, so a repeated load returns a new
            // object that cannot be unloaded by name, though its disposables still join the list.
            if (!assetsLoaded.ContainsKey(assetName)) assetsLoaded.Add(assetName, result);
            return result;
        }

        List<System.IDisposable> disposable_assets = new List<System.IDisposable>();
        Dictionary<string, object> assetsLoaded = new Dictionary<string, object>();

        private void RecordIDisposable(System.IDisposable asset)
        {
            disposable_assets.Add(asset);
        }

        public override void Unload()
        {
            foreach (System.IDisposable asset in disposable_assets)
            {
                asset.Dispose();
            }
            // Both records are emptied, so any later Load starts with nothing tracked.
            assetsLoaded.Clear();
            disposable_assets.Clear();
        }

        public void Unload(string assetName)
        {
            if (assetsLoaded.ContainsKey(assetName))
            {
                // The named object is disposed only if it is itself in the recorded list;
                // otherwise it is just forgotten.
                if (assetsLoaded[assetName] is IDisposable && disposable_assets.Contains((IDisposable)assetsLoaded[assetName])) 
                {
                    IDisposable disposable = disposable_assets[disposable_assets.IndexOf((IDisposable)assetsLoaded[assetName])];
                    disposable.Dispose();
                    disposable_assets.Remove(disposable);
                }
                assetsLoaded.Remove(assetName);
            }
        }
    }
}
