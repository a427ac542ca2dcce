/*
 * Serves Unity assets from every file in an "assets" folder beneath the plugin's base directory,
 * loading each file as an asset bundle. SetPluginBaseDirectory sets the folder, and the first
 * ContainsAsset or LoadAsset call then loads all bundles once and caches the list. Lookups scan
 * the bundles in file-listing order, and the first bundle holding the path wins. Because the cache
 * is built only once, the base directory must be set before the first lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.Rendering;

using jalterix;
using utility_plugin;

namespace assets_loader_plugin {
public class AssetsLoaderPlugin : IMediaProvider, IConfigurableDirPath {
    private const string name = "assets_loader";
    public string Id { get { return name; } }
    private readonly PluginLogger logger = new PluginLogger(name) {
        isDebug = PluginSettingsManager.instance.isDebug
    };

    /// <summary>
    /// Null until the first lookup and non-null afterwards, even if empty, so loading never runs
    /// again.
    /// </summary>
    private List<AssetBundle> assetBundleList;

    private void LoadAssetBundles() {
        assetBundleList = new List<AssetBundle>();

        try {
            // A missing folder, or one that was never set, leaves the list empty rather than null.
            if (!Directory.Exists(assetsFolder)) {
                logger.LogWarning($"asset directory doesn't exist at {assetsFolder}");
                return;
            }

            var assetFiles = Directory.GetFiles(assetsFolder);

            foreach (var assetFile in assetFiles) {
                var assetBundle = AssetBundle.LoadFromFile(assetFile);

                if (assetBundle != null) {
                    assetBundleList.Add(assetBundle);
                }
                else {
                    logger.LogWarning($"can't load asset bundle at {assetFile}");
                }
            }
        }
        catch (Exception e) {
            // Bundles loaded before the exception stay in the list.
            logger.LogError($"can't load asset bundles: {e}");
        }
    }

    public bool ContainsAsset(string path) {
        if (assetBundleList == null) {
            LoadAssetBundles();
        }

        return assetBundleList.Any(bundle => bundle.Contains(path));
    }

    // returns null if asset is not found
    public T LoadAsset<T>(string path) where T : class {
        if (assetBundleList == null) {
            LoadAssetBundles();
        }

        foreach (var bundle in assetBundleList) {
            var got = bundle.LoadAsset<UnityEngine.Object>(path);

            if (got != null) {
                logger.LogDebug($"found not null asset: {path}");
                // If the asset is not a T, the cast yields null even though the asset was found.
                return got as T;
            }
        }

        logger.LogDebug($"asset not found: {path}");
        return null;
    }

    private string pluginBaseDir;
    private string assetsFolder;
    public void SetPluginBaseDirectory(string dirPath) {
        pluginBaseDir = dirPath;
        assetsFolder = Path.Combine(dirPath, "assets");
        logger.Log($"set base path to {pluginBaseDir}");
    }
}
}
