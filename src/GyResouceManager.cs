/*
 * Resolves game resource paths to raw bytes held in a set of read-only zip archives, and keeps
 * static caches of sprites, audio clips, parsed JSON and WZ structures keyed by path strings.
 * LoadZipArchive has to run for each archive file before any lookup; it picks the static archive
 * field by the file name's suffix. GetFileDataFromZip chooses an archive by file extension and,
 * for png images, by path prefix and numeric id range through FindImageZipArchiveEntry, then reads
 * the whole entry into a byte array. ClearCache empties the caches here and in several rendering
 * classes. The save and load routines store the cache keys so a later session can request the same
 * paths again while updating a loading panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using PeltaRen;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using Object = UnityEngine.Object;

namespace HotFix_Project
{
    public class GyResourceManager
    {
        /// <summary>
        /// Sprites keyed by the same strings that LoadImageCachePathListFromLocal later passes back
        /// to GyUtils.Instance.GetImage. The 1024 is only an initial capacity; the dictionary still
        /// grows past it. ClearCache empties it, and SaveImageCachePathListToLocal writes out its
        /// keys.
        /// </summary>
        public static readonly Dictionary<string, Sprite> IMAGE_CACHE = new Dictionary<string, Sprite>(1024);
        /// <summary>
        /// Raw WZ image data per key. ClearCache empties it together with WZ_CACHE, so neither
        /// outlives the other after a clear.
        /// </summary>
        public static readonly Dictionary<string, WzImageData> IMAGE_BINARY_DATA_CACHE = new Dictionary<string, WzImageData>(1024);

        public static readonly Dictionary<string, AudioClip> AUDIO_CACHE = new Dictionary<string, AudioClip>(1024);
        /// <summary>
        /// One boolean per audio key. The only coupling with AUDIO_CACHE in this class is that
        /// ClearCache empties both at the same point.
        /// </summary>
        public static readonly Dictionary<string, bool> AUDIO_CACHE_SATE = new Dictionary<string, bool>(1024);

        /// <summary>
        /// Parsed JSON per key; SaveXmlCachePathListToLocal persists its keys. ClearCache does not
        /// touch this dictionary, so its entries survive a cache clear.
        /// </summary>
        public static readonly Dictionary<string, JSONObject> XML_CACHE = new Dictionary<string, JSONObject>(1024);

        /// <summary>
        /// Parsed WZ structures per key. ClearCache calls Clear on every value before it removes
        /// them from the dictionary.
        /// </summary>
        public static readonly Dictionary<string, WzComparerR2.WzLib.Wz_Structure> WZ_CACHE = new Dictionary<string, WzComparerR2.WzLib.Wz_Structure>(1024);

        /// <summary>
        /// Assigned only by LoadAllAssetBundle. LoadAsset dereferences it directly, so calling
        /// LoadAsset before a successful load, or on a platform LoadAllAssetBundle does not handle,
        /// throws NullReferenceException.
        /// </summary>
        private static AssetBundle assetBundle;
        private static AssetBundle hotfixSpriteAtlas;

        // 不会更新
        private static ZipArchive XML_ZIP;
        /// <summary>
        /// Patch archive for XML files. GetFileDataFromZip searches it before XML_ZIP, so an entry
        /// at the same path here shadows the base one.
        /// </summary>
        private static ZipArchive XML_PATCH_ZIP;
        /// <summary>
        /// Every archive field from here down is opened by LoadZipArchive from its matching file
        /// name and is only read afterwards. A field stays null until its file is loaded, and a
        /// lookup that reaches a null archive throws NullReferenceException instead of reporting
        /// the file as missing.
        /// </summary>
        private static ZipArchive Accessory_ZIP;
        private static ZipArchive Afterimage_ZIP;
        private static ZipArchive Body_ZIP;
        private static ZipArchive Cap_ZIP;
        private static ZipArchive Cap_1_ZIP;
        private static ZipArchive Cape_ZIP;
        private static ZipArchive Coat_ZIP;
        private static ZipArchive Dragon_ZIP;
        private static ZipArchive Face_ZIP;
        private static ZipArchive Glove_ZIP;
        /// <summary>
        /// Hair_1 to Hair_19 are chosen strictly by the hair id range in FindImageZipArchiveEntry.
        /// None is tried as a fallback for another, so a path is looked up in exactly one of them
        /// or in none.
        /// </summary>
        private static ZipArchive Hair_1_ZIP;
        private static ZipArchive Hair_2_ZIP;
        private static ZipArchive Hair_3_ZIP;
        private static ZipArchive Hair_4_ZIP;
        private static ZipArchive Hair_5_ZIP;
        private static ZipArchive Hair_6_ZIP;
        private static ZipArchive Hair_7_ZIP;
        private static ZipArchive Hair_8_ZIP;
        private static ZipArchive Hair_9_ZIP;
        private static ZipArchive Hair_10_ZIP;
        private static ZipArchive Hair_11_ZIP;
        private static ZipArchive Hair_12_ZIP;
        private static ZipArchive Hair_13_ZIP;
        private static ZipArchive Hair_14_ZIP;
        private static ZipArchive Hair_15_ZIP;
        private static ZipArchive Hair_16_ZIP;
        private static ZipArchive Hair_17_ZIP;
        private static ZipArchive Hair_18_ZIP;
        private static ZipArchive Hair_19_ZIP;
        private static ZipArchive Head_ZIP;
        private static ZipArchive Longcoat_ZIP;
        private static ZipArchive Pants_ZIP;
        private static ZipArchive PetEquip_ZIP;
        private static ZipArchive Ring_ZIP;
        private static ZipArchive Shield_ZIP;
        private static ZipArchive Shoes_ZIP;
        private static ZipArchive TamingMob_ZIP;
        private static ZipArchive Weapon_ZIP;
        private static ZipArchive Weapon_1_ZIP;
        private static ZipArchive Weapon_2_ZIP;
        private static ZipArchive Effect_ZIP;
        private static ZipArchive Effect_1_ZIP;
        private static ZipArchive Etc_ZIP;
        private static ZipArchive Item_ZIP;
        private static ZipArchive Map_ZIP;
        private static ZipArchive MapPatch_ZIP;
        /// <summary>
        /// Mob_1 to Mob_9 are also selected by numeric id range. A first path segment that is not a
        /// number always goes to Mob_9.
        /// </summary>
        private static ZipArchive Mob_ZIP;
        private static ZipArchive Mob_1_ZIP;
        private static ZipArchive Mob_2_ZIP;
        private static ZipArchive Mob_3_ZIP;
        private static ZipArchive Mob_4_ZIP;
        private static ZipArchive Mob_5_ZIP;
        private static ZipArchive Mob_6_ZIP;
        private static ZipArchive Mob_7_ZIP;
        private static ZipArchive Mob_8_ZIP;
        private static ZipArchive Mob_9_ZIP;
        private static ZipArchive Npc_ZIP;
        private static ZipArchive Skill_ZIP;
        private static ZipArchive Skill_1_ZIP;
        private static ZipArchive Skill_2_ZIP;
        /// <summary>
        /// The mp3 branch of GetFileDataFromZip searches these archives in order: Sound, then
        /// Sound_1 through Sound_4. The first one that contains the path wins.
        /// </summary>
        private static ZipArchive Sound_ZIP;
        private static ZipArchive Sound_1_ZIP;
        private static ZipArchive Sound_2_ZIP;
        private static ZipArchive Sound_3_ZIP;
        private static ZipArchive Sound_4_ZIP;
        private static ZipArchive UI_ZIP;
    
        /// <summary>
        /// Every member is static, so the private constructor only prevents instances from being
        /// created.
        /// </summary>
        private GyResourceManager() { }
        #region  设置图片生命周期并清理

        /// <summary>
        /// Set by LoadZipArchive when xml.zip opens: the file's MD5 is concatenated with a fixed
        /// suffix and hashed again. If the archive is loaded twice, this reflects the most recent
        /// load.
        /// </summary>
        private static string xmlZipMd5 = "";
        public static string XML_ZIP_MD5
        {
            get { return xmlZipMd5; }
        }
        /// <summary>
        /// Built the same way as xmlZipMd5, but from the area-specific XML patch archive.
        /// </summary>
        private static string xmlPatchZipMd5 = "";
        public static string XML_PATCH_ZIP_MD5
        {
            get { return xmlPatchZipMd5; }
        }
    
        /// <summary>
        /// 清理游戏缓存, 遇到内存不够用情况使用
        /// </summary>
        [UsedImplicitly]
        public static void ClearCache()
        {
            // Each structure's own Clear runs before the dictionary is emptied, because after
            // WZ_CACHE.Clear the values can no longer be reached from here.
            foreach (var wzStructure in WZ_CACHE.Values)
            {
                wzStructure.Clear();
            }
            WZ_CACHE.Clear();
            IMAGE_BINARY_DATA_CACHE.Clear();
            
            GyUtils.HANDING_PATH_CACHE.Clear();

            IMAGE_CACHE.Clear();

            AUDIO_CACHE.Clear();
            AUDIO_CACHE_SATE.Clear();

            // These static sprite caches in the rendering classes also hold sprite references.
            // They have to be emptied before UnloadUnusedAssets, or the assets they reference are
            // still in use and stay loaded.
            ObjAnimateEvent.spritesCache.Clear();
            LayerTileRender.spritesCache.Clear();
            BackgroundAnimate.spritesCache.Clear();
            PortalAnimateEvent.sprites.Clear();
            
            // Runs last, after every dictionary in this method that held sprites or clips has been
            // emptied, so the assets they referenced are no longer held by them. The returned
            // AsyncOperation is not awaited, so unloading can finish after the log line below.
            Resources.UnloadUnusedAssets();
            
            Debug.Log("清理所有缓存完毕, 如果内存居高不下请重启游戏或联系管理员");
        }

        // 加载热更AB包
        public static void LoadAllAssetBundle()
        {
            Debug.Log("开始加载AB包");
            // Application.isEditor is true in any editor, so editor sessions on other operating
            // systems also take the StandaloneWindows64 bundle. On platforms not listed here,
            // assetBundle keeps whatever value it had before.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.isEditor)
            {
                // The bundle path is persistentDataPath plus a per-platform folder.
                // AssetBundle.LoadFromFile returns null if the file cannot be loaded, and the log
                // line below is written either way.
                assetBundle = AssetBundle.LoadFromFile(Application.persistentDataPath + "/ab/StandaloneWindows64/hotfixresources");
                Debug.Log("AB包加载完毕StandaloneWindows64");
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                assetBundle = AssetBundle.LoadFromFile(Application.persistentDataPath + "/ab/Android/hotfixresources");
                Debug.Log("AB包加载完毕Android");
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                assetBundle = AssetBundle.LoadFromFile(Application.persistentDataPath + "/ab/iOS/hotfixresources");
                Debug.Log("AB包加载完毕iOS");
            }
        }
        
        public static SpriteAtlas LoadSpriteAtlas(string path)
        {
            return hotfixSpriteAtlas.LoadAsset<SpriteAtlas>(path);
        }

        /// <summary>
        /// Loads an asset by name from the bundle opened in LoadAllAssetBundle. Unity returns null
        /// when the bundle has no asset of that name and type.
        /// </summary>
        public static T LoadAsset<T>(string path) where T : Object
        {
            return assetBundle.LoadAsset<T>(path);
        }
        
        #endregion


        #region 图片资源

        public static byte[] GetFileDataFromZip(string relativePath)
        {
            // Strips one leading slash so the prefix checks below can match the archive-relative
            // form, for example "/UI/X.img/a.png" becoming "UI/X.img/a.png". Only one slash is
            // removed.
            if (relativePath.StartsWith("/")) relativePath = relativePath.Substring(1);

            // For xml files, a path missing from both XML archives returns null, while the png and
            // mp3 branches throw. Both XML archives have to be loaded first, because GetEntry is
            // called on each without a null check.
            if (relativePath.EndsWith(".xml"))// xml文件的目录和名字不会修改
            {
                // 优先读取patch
                ZipArchiveEntry patchZipArchiveEntry = XML_PATCH_ZIP.GetEntry(relativePath);
                if (patchZipArchiveEntry == null)
                {
                    // 使用老的
                    patchZipArchiveEntry = XML_ZIP.GetEntry(relativePath);
                }

                if (patchZipArchiveEntry == null)
                {
                    return null;
                }

                // Length is the entry's uncompressed size. Wrapping the exact-size array in a
                // MemoryStream makes CopyTo write straight into bytes. Such a stream cannot grow,
                // so data longer than Length would make CopyTo throw rather than be silently cut
                // off.
                var length = patchZipArchiveEntry.Length;
                var bytes = new byte[length];
                using (var stream = patchZipArchiveEntry.Open())
                {
                    stream.CopyTo(new MemoryStream(bytes));
                }
                return bytes;
            }
            else if (relativePath.EndsWith(".png"))// wz转为的png图片
            {
                // 路径: /Character/00002000.img/stand1/0/body => Character/Body/00002000.img => Body.zip
                ZipArchiveEntry imageZipArchiveEntry = null;
                // The entry is passed in as null and returned unchanged when no prefix rule
                // matches. That null, like a miss inside the chosen archive, leads to the
                // exception on the next line.
                imageZipArchiveEntry = FindImageZipArchiveEntry(relativePath, imageZipArchiveEntry);

                if (imageZipArchiveEntry == null) throw new Exception("GetFileDataFromZip未找到文件: " + relativePath);

                var length = imageZipArchiveEntry.Length;
                var binaryData = new byte[length];
                using (var stream = imageZipArchiveEntry.Open())
                {
                    stream.CopyTo(new MemoryStream(binaryData));
                }
                return binaryData;
            }
            else if (relativePath.EndsWith(".mp3"))
            {
                // Unlike images, mp3 paths keep their full relative path when looked up, with no
                // folder prefix removed, and every Sound archive is searched until one matches.
                ZipArchiveEntry entry = Sound_ZIP.GetEntry(relativePath);
                if (entry == null)
                {
                    entry = Sound_1_ZIP.GetEntry(relativePath);
                }
                if (entry == null)
                {
                    entry = Sound_2_ZIP.GetEntry(relativePath);
                }
                if (entry == null)
                {
                    entry = Sound_3_ZIP.GetEntry(relativePath);
                }
                if (entry == null)
                {
                    entry = Sound_4_ZIP.GetEntry(relativePath);
                }
                if (entry == null) throw new Exception("Sound_ZIP未找到文件: " + relativePath);

                var length = entry.Length;
                var bytes = new byte[length];
                using (var stream = entry.Open())
                {
                    stream.CopyTo(new MemoryStream(bytes));
                }
                return bytes;
            }
            else throw new Exception("GetFileDataFromZip未知类型: " + relativePath);
        }

        
        // 查找ZIP
        private static ZipArchiveEntry FindImageZipArchiveEntry(string relativePath, ZipArchiveEntry imageZipArchiveEntry)
        {
            // Each condition assigns prefix before testing it, so the branch can strip the same
            // text. The order of the branches matters: every specific "Character/..." folder is
            // tested before the bare "Character/" catch-all at the end, which would otherwise take
            // all of them.
            string prefix;
            if (relativePath.StartsWith(prefix = "Character/Accessory/"))
            {
                // Replace removes every occurrence of the prefix, not just the leading one.
                // "Character/Accessory/X.img/a/0.png" becomes "X.img/a/0.png", which is the name
                // looked up inside Accessory_ZIP.
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Accessory_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Afterimage/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Afterimage_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Cap/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Cap_ZIP.GetEntry(path);
                // Cap_1_ZIP is only consulted when Cap_ZIP has no entry at that path, so Cap_ZIP
                // wins if both have it.
                if (imageZipArchiveEntry == null)
                {
                    imageZipArchiveEntry = Cap_1_ZIP.GetEntry(path);
                }
            }
            else if (relativePath.StartsWith(prefix = "Character/Cape/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Cape_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Coat/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Coat_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Dragon/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Dragon_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Face/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Face_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Glove/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Glove_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Hair/"))// 各种头发
            {
                string path = relativePath.Replace(prefix, "");
                // The first segment after the prefix has to be a plain integer. int.Parse throws
                // FormatException on text like "30000.img", and a path with no further '/' makes
                // Substring(0, -1) throw ArgumentOutOfRangeException.
                string idStr = path.Substring(0, path.IndexOf('/'));

                int id = int.Parse(idStr);
                // The ranges go up in order and do not overlap. For example,
                // "Character/Hair/31500/stand1/0/hair.png" gives id 31500, which falls in
                // 31450..31847, so it is looked up in Hair_4_ZIP as "31500/stand1/0/hair.png". An
                // id between ranges, such as 30580, or above 42077 leaves the entry null.
                if (30000 <= id && id <= 30567)
                {
                    imageZipArchiveEntry = Hair_1_ZIP.GetEntry(path);
                }
                else if (30600 <= id && id <= 30997)
                {
                    imageZipArchiveEntry = Hair_2_ZIP.GetEntry(path);
                }
                else if (31000 <= id && id <= 31447)
                {
                    imageZipArchiveEntry = Hair_3_ZIP.GetEntry(path);
                }
                else if (31450 <= id && id <= 31847)
                {
                    imageZipArchiveEntry = Hair_4_ZIP.GetEntry(path);
                }
                else if (31850 <= id && id <= 34097)
                {
                    imageZipArchiveEntry = Hair_5_ZIP.GetEntry(path);
                }
                else if (34100 <= id && id <= 34597)
                {
                    imageZipArchiveEntry = Hair_6_ZIP.GetEntry(path);
                }
                else if (34600 <= id && id <= 34997)
                {
                    imageZipArchiveEntry = Hair_7_ZIP.GetEntry(path);
                }
                else if (35000 <= id && id <= 35547)
                {
                    imageZipArchiveEntry = Hair_8_ZIP.GetEntry(path);
                }
                else if (35550 <= id && id <= 36197)
                {
                    imageZipArchiveEntry = Hair_9_ZIP.GetEntry(path);
                }
                else if (36200 <= id && id <= 36697)
                {
                    imageZipArchiveEntry = Hair_10_ZIP.GetEntry(path);
                }
                else if (36700 <= id && id <= 37097)
                {
                    imageZipArchiveEntry = Hair_11_ZIP.GetEntry(path);
                }
                else if (37100 <= id && id <= 37537)
                {
                    imageZipArchiveEntry = Hair_12_ZIP.GetEntry(path);
                }
                else if (37540 <= id && id <= 37897)
                {
                    imageZipArchiveEntry = Hair_13_ZIP.GetEntry(path);
                }
                else if (37900 <= id && id <= 38297)
                {
                    imageZipArchiveEntry = Hair_14_ZIP.GetEntry(path);
                }
                else if (38300 <= id && id <= 38647)
                {
                    imageZipArchiveEntry = Hair_15_ZIP.GetEntry(path);
                }
                else if (38650 <= id && id <= 40047)
                {
                    imageZipArchiveEntry = Hair_16_ZIP.GetEntry(path);
                }
                else if (40050 <= id && id <= 41097)
                {
                    imageZipArchiveEntry = Hair_17_ZIP.GetEntry(path);
                }
                else if (41100 <= id && id <= 41497)
                {
                    imageZipArchiveEntry = Hair_18_ZIP.GetEntry(path);
                }
                else if (41510 <= id && id <= 42077)
                {
                    imageZipArchiveEntry = Hair_19_ZIP.GetEntry(path);
                }
            }
            else if (relativePath.StartsWith(prefix = "Character/Longcoat/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Longcoat_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Pants/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Pants_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/PetEquip/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = PetEquip_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Ring/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Ring_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Shield/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Shield_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Shoes/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Shoes_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/TamingMob/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = TamingMob_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/Weapon/"))
            {
                string path = relativePath.Replace(prefix, "");
                string idStr = path.Substring(0, path.IndexOf('/'));
                // Weapon ids use the same plain-integer rule as hair, with int.Parse throwing on
                // anything else.
                int id = int.Parse(idStr);
                // These are three separate ifs rather than an else-if chain, but the ranges do not
                // overlap, so at most one assigns. For example, id 1702200 falls only in
                // 1702150..1702249 and is read from Weapon_1_ZIP. Ids outside all three ranges
                // leave the entry null.
                if (1122074 <= id && id <= 1702149)
                {
                    imageZipArchiveEntry = Weapon_ZIP.GetEntry(path);
                }
                if (1702150 <= id && id <= 1702249)
                {
                    imageZipArchiveEntry = Weapon_1_ZIP.GetEntry(path);
                }
                if (1702250 <= id && id <= 1702283)
                {
                    imageZipArchiveEntry = Weapon_2_ZIP.GetEntry(path);
                }
            }
            else if (relativePath.StartsWith(prefix = "Effect/"))// include "Effect/BasicEff.img"
            {
                string path = relativePath.Replace(prefix, "");
                // Effect_1_ZIP is the fallback when Effect_ZIP has no entry at the path.
                imageZipArchiveEntry = Effect_ZIP.GetEntry(path);
                if (imageZipArchiveEntry == null)
                {
                    imageZipArchiveEntry = Effect_1_ZIP.GetEntry(path);
                }
            }
            else if (relativePath.StartsWith(prefix = "Etc/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Etc_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Item/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Item_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Map/")) // 区分"Map", "MapPatch"
            {
                // Substring(4) cuts exactly the four leading characters "Map/".
                // "Map/Back/X.img/0.png" is looked up as "Back/X.img/0.png", first in MapPatch_ZIP
                // so a patched entry shadows the one in Map_ZIP.
                string path = relativePath.Substring(4); // 不包含"Map/"

                imageZipArchiveEntry = MapPatch_ZIP.GetEntry(path);
                if (imageZipArchiveEntry == null)
                {
                    imageZipArchiveEntry = Map_ZIP.GetEntry(path);
                }
            }
            else if (relativePath.StartsWith(prefix = "Mob/"))
            {
                string path = relativePath.Replace(prefix, "");
                // TryParse is used here, unlike the Hair and Weapon branches, so a non-numeric
                // first segment does not throw and goes to Mob_9 instead. A path with no '/' after
                // "Mob/" still throws in Substring.
                string filePath = path.Substring(0, path.IndexOf('/'));
                if (int.TryParse(filePath, out var id))
                {
                    // For example, "Mob/8800000/stand/0.png" parses to 8800000, which is in
                    // 8500001..8800105, so it is read from Mob_2_ZIP. Numeric ids below 100100 or
                    // above 9999999 match no range and leave the entry null.
                    if (100100 <= id && id <= 8140000)// 高速索引8140000
                    {
                        imageZipArchiveEntry = Mob_ZIP.GetEntry(path);
                    }
                    else if (8140001 <= id && id <= 8500000)// 高速索引8500000
                    {
                        imageZipArchiveEntry = Mob_1_ZIP.GetEntry(path);
                    }
                    else if (8500001 <= id && id <= 8800105)// 高速索引8800105
                    {
                        imageZipArchiveEntry = Mob_2_ZIP.GetEntry(path);
                    }
                    else if (8800106 <= id && id <= 8810103)// 高速索引8810103
                    {
                        imageZipArchiveEntry = Mob_3_ZIP.GetEntry(path);
                    }
                    else if (8810104 <= id && id <= 8830005)// 高速索引8830005
                    {
                        imageZipArchiveEntry = Mob_4_ZIP.GetEntry(path);
                    }
                    else if (8830006 <= id && id <= 9300290)// 高速索引9300290
                    {
                        imageZipArchiveEntry = Mob_5_ZIP.GetEntry(path);
                    }
                    else if (9300291 <= id && id <= 9400268)// 高速索引9400268
                    {
                        imageZipArchiveEntry = Mob_6_ZIP.GetEntry(path);
                    }
                    else if (9400269 <= id && id <= 9400595)// 高速索引9400595
                    {
                        imageZipArchiveEntry = Mob_7_ZIP.GetEntry(path);
                    }
                    else if (9400596 <= id && id <= 9500199)// 高速索引9500199
                    {
                        imageZipArchiveEntry = Mob_8_ZIP.GetEntry(path);
                    }
                    else if (9500200 <= id && id <= 9999999)// 高速索引9999999
                    {
                        imageZipArchiveEntry = Mob_9_ZIP.GetEntry(path);
                    }
                }
                else
                {
                    imageZipArchiveEntry = Mob_9_ZIP.GetEntry(path);
                }
            }
            else if (relativePath.StartsWith(prefix = "Npc/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Npc_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Skill/"))
            {
                string path = relativePath.Replace(prefix, "");
                string filePath = path.Substring(0, path.IndexOf('/'));
                // Numeric ids 0..1500 go to Skill_ZIP and 1510..9000 to Skill_1_ZIP. Ids
                // 1501..1509, above 9000, or negative match nothing and stay null. A segment such
                // as "000.img" fails TryParse and is read from Skill_2_ZIP.
                if (int.TryParse(filePath, out var id))
                {
                    if (0 <= id && id <= 1500)     // 高速索引1500
                    {
                        imageZipArchiveEntry = Skill_ZIP.GetEntry(path);
                    }
                    else if (1510 <= id && id <= 9000)// 高速索引9000
                    {
                        imageZipArchiveEntry = Skill_1_ZIP.GetEntry(path);
                    }
                }
                else
                {
                    imageZipArchiveEntry = Skill_2_ZIP.GetEntry(path);
                }
            }
            else if (relativePath.StartsWith(prefix = "UI/"))
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = UI_ZIP.GetEntry(path);
            }
            else if (relativePath.StartsWith(prefix = "Character/"))// Character/Face, Character/Body
            {
                string path = relativePath.Replace(prefix, "");
                imageZipArchiveEntry = Head_ZIP.GetEntry(path);
                if (imageZipArchiveEntry == null)
                {
                    imageZipArchiveEntry = Body_ZIP.GetEntry(path);
                }
            }
            return imageZipArchiveEntry;
        }

        public static void LoadZipArchive(string absolutePath)
        {
            // Only the file name is logged. Everything below dispatches on the full path's suffix.
            Debug.Log("LoadZipArchive: " + Path.GetFileName(absolutePath));

            // The suffix tests run top to bottom and the first match wins, so order matters where
            // one name ends another. "TamingMob.zip" also ends with "Mob.zip" and reaches
            // TamingMob_ZIP only because that branch comes first. EndsWith is case-sensitive, so
            // "Body.zip" would not match the lowercase "body.zip" below.
            if (absolutePath.EndsWith("xml.zip"))// 此处包含xml资源和pic配置 // 0
            {
                try
                {
                    // Opens the archive for reading only. The MD5 below is computed only after the
                    // open succeeds, so a failed open leaves xmlZipMd5 unchanged.
                    XML_ZIP = ZipFile.OpenRead(absolutePath);
                    xmlZipMd5 = GyUtils.CalcMD5(GyUtils.GetMD5HashFromFile(absolutePath) + "20230829");
                }
                catch (Exception)
                {
                    // Only xml.zip gets this handling. The alert's callback quits the application,
                    // and the exception is rethrown so the caller also stops. A failure on any
                    // other archive propagates without an alert.
                    GyUtils.Instance.AlertError(GyUtils.S2T("数据读取异常, 请重启游戏"), data =>
                    {
                        Application.Quit();
                    });
                    throw;
                }
            }
            else if (absolutePath.EndsWith($"xmlPatch_{GlobalConstants.AREA}.zip"))// 此处包含xml资源和pic配置 // 0
            {
                XML_PATCH_ZIP = ZipFile.OpenRead(absolutePath);
                xmlPatchZipMd5 = GyUtils.CalcMD5(GyUtils.GetMD5HashFromFile(absolutePath) + "20230829");
            }
            else if (absolutePath.EndsWith("Accessory.zip"))// 所有空间路径和名字都保持一致 //1
            {
                Accessory_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Afterimage.zip"))// 2
            {
                Afterimage_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("body.zip"))// 3
            {
                // "body.zip" and "head.zip" are matched in lowercase, unlike the capitalized names
                // around them.
                Body_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Cap.zip"))// 4
            {
                Cap_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Cap_1.zip"))// 5
            {
                Cap_1_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Cape.zip"))// 6
            {
                Cape_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Coat.zip"))// 7
            {
                Coat_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Dragon.zip"))// 8
            {
                Dragon_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Face.zip"))// 9
            {
                Face_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Glove.zip"))// 10
            {
                Glove_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_1.zip"))
            {
                Hair_1_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_2.zip"))
            {
                Hair_2_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_3.zip"))
            {
                Hair_3_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_4.zip"))
            {
                Hair_4_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_5.zip"))
            {
                Hair_5_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_6.zip"))
            {
                Hair_6_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_7.zip"))
            {
                Hair_7_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_8.zip"))
            {
                Hair_8_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_9.zip"))
            {
                Hair_9_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_10.zip"))
            {
                Hair_10_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_11.zip"))
            {
                Hair_11_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_12.zip"))
            {
                Hair_12_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_13.zip"))
            {
                Hair_13_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_14.zip"))
            {
                Hair_14_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_15.zip"))
            {
                Hair_15_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_16.zip"))
            {
                Hair_16_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_17.zip"))
            {
                Hair_17_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_18.zip"))
            {
                Hair_18_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Hair_19.zip"))
            {
                Hair_19_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("head.zip"))
            {
                Head_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Longcoat.zip"))
            {
                Longcoat_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Pants.zip"))
            {
                Pants_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("PetEquip.zip"))
            {
                PetEquip_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Ring.zip"))
            {
                Ring_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Shield.zip"))
            {
                Shield_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Shoes.zip"))
            {
                Shoes_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("TamingMob.zip"))
            {
                TamingMob_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Weapon.zip"))// 38
            {
                Weapon_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Weapon_1.zip"))
            {
                Weapon_1_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Weapon_2.zip"))
            {
                Weapon_2_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Effect.zip"))// 混合路径 41
            {
                Effect_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Effect_1.zip"))
            {
                Effect_1_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Etc.zip"))// 43
            {
                Etc_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Item.zip"))// 44
            {
                Item_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Map.zip"))// 混合路径 45
            {
                Map_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("MapPatch.zip"))// 46
            {
                MapPatch_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob.zip"))// 怪物 48
            {
                Mob_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_1.zip"))
            {
                Mob_1_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_2.zip"))
            {
                Mob_2_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_3.zip"))
            {
                Mob_3_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_4.zip"))
            {
                Mob_4_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_5.zip"))
            {
                Mob_5_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_6.zip"))
            {
                Mob_6_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_7.zip"))
            {
                Mob_7_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_8.zip"))
            {
                Mob_8_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Mob_9.zip"))
            {
                Mob_9_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Npc.zip"))// 58
            {
                Npc_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Skill.zip"))
            {
                Skill_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Skill_1.zip"))
            {
                Skill_1_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Skill_2.zip"))
            {
                Skill_2_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Sound.zip"))
            {
                Sound_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Sound_1.zip"))
            {
                Sound_1_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Sound_2.zip"))
            {
                Sound_2_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Sound_3.zip"))
            {
                Sound_3_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("Sound_4.zip"))
            {
                Sound_4_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("UI.zip"))// 67
            {
                UI_ZIP = ZipFile.OpenRead(absolutePath);
            }
            else if (absolutePath.EndsWith("IMAGE_CACHE.zip"))
            {
                
            }
            else if (absolutePath.EndsWith("XML_CACHE.zip"))
            {
                
            }
            else if (absolutePath.EndsWith("font.zip"))
            {
                
            }
            else if (absolutePath.EndsWith("hotfixresources.zip"))
            {
                
            }
            else if (absolutePath.EndsWith("hotfixspriteatlas.zip"))
            {
                
            }
            else
            {
                // An unrecognized archive is only logged as a warning. No field is set and no
                // exception is thrown, so loading the remaining files can continue.
                Debug.LogWarning("未知ZIP文件: " + absolutePath);
            }
        }

        #endregion
        #region 存取本地图片资源路径列表
            

        public static IEnumerator LoadAllPathListFromLocal(PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            yield break;
        }

        // 退出游戏时保存上次使用的资源
        public static void SaveAllPathListToLocal()
        {
            // Writes the current keys of the image, audio and XML caches under the names that the
            // matching LoadXxxCachePathListFromLocal coroutines read back.
            SaveImageCachePathListToLocal();
            SaveAudioCachePathListToLocal();
            SaveXmlCachePathListToLocal();
        }

        private static IEnumerator LoadImageCachePathListFromLocal(PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            // The `as` cast yields null both when nothing was saved and when the stored object is
            // not a List<string>. Either way the coroutine ends before touching the panel.
            var map = GyUtils.LoadCacheDataFromLocal("IMAGE_CACHE") as List<string>;
            if (map == null) yield break;

            loadResourcePanel.label.text = "正在加载图片资源";

            loadResourcePanel.loadingBar.fillAmount = 0f;
            loadResourcePanel.percent.text = "0%";
            // Yields once after resetting the bar so the 0% state is drawn before the first load
            // starts.
            yield return null;

            // Reloads at most 180 saved paths, in the order the keys were saved. With count 180,
            // at i = 89 the fill is 90 / 180 = 0.5 and the label reads "50%"; the last item
            // reaches exactly 1 and "100%".
            for (int i = 0, count=Mathf.Min(map.Count, 180); i < count; i++)// IMAGE_CACHE太大
            {
                string path = map[i];
                // Passes a null callback, so nothing in this method uses the returned image.
                GyUtils.Instance.GetImage(path, null);
                float y = (i + 1f) / count;
                loadResourcePanel.loadingBar.fillAmount = y;
                loadResourcePanel.percent.text = $"{(int)(y * 100)}%";
                // Yields after each path, so every load is followed by a frame in which the
                // progress can be drawn.
                yield return null;
            }
        }
        private static void SaveImageCachePathListToLocal()
        {
            List<string> map = new List<string>();
            // Copies the keys at this moment, so later changes to IMAGE_CACHE do not affect the
            // saved list.
            foreach (var key in IMAGE_CACHE.Keys)
            {
                map.Add(key);
            }
            GyUtils.SaveCacheDataToLocal("IMAGE_CACHE", map);
        }

        private static IEnumerator LoadAudioCachePathListFromLocal(PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            var map = GyUtils.LoadCacheDataFromLocal("AUDIO_CACHE") as List<string>;
            if (map == null) yield break;

            loadResourcePanel.label.text = "正在加载音频资源";

            loadResourcePanel.loadingBar.fillAmount = 0f;
            loadResourcePanel.percent.text = "0%";
            yield return null;

            // Unlike images, there is no cap here: every saved audio path is requested again, one
            // per frame.
            for (int i = 0, count = map.Count; i < count; i++)
            {
                string path = map[i];
                // A leading "/" sends the path through GyUtils.Instance.GetAudio. Any other path
                // is loaded through Resources under "Sound/"; for example, "Bgm/Title" becomes
                // Resources.Load("Sound/Bgm/Title").
                if (path.StartsWith("/"))// 从wz加载重新创建
                {
                    GyUtils.Instance.GetAudio(path, null);
                }
                else
                {
                    Resources.Load<AudioClip>("Sound/" + path);
                }
                float y = ((i + 1f) / count);
                loadResourcePanel.loadingBar.fillAmount = y;
                loadResourcePanel.percent.text = $"{(int)(y * 100)}%";
                yield return null;
            }
        }
        private static void SaveAudioCachePathListToLocal()
        {
            // new List over Keys copies the key set, so the saved list is a snapshot that is not
            // tied to the live dictionary.
            GyUtils.SaveCacheDataToLocal("AUDIO_CACHE", new List<string>(AUDIO_CACHE.Keys));
        }


        private static IEnumerator LoadXmlCachePathListFromLocal(PeltaRen.LoadResourcePanel loadResourcePanel)
        {
            var map = GyUtils.LoadCacheDataFromLocal("XML_CACHE") as List<string>;
            if (map == null) yield break;

            loadResourcePanel.label.text = "正在加载XML资源";

            loadResourcePanel.loadingBar.fillAmount = 0f;
            loadResourcePanel.percent.text = "0%";
            yield return null;

            // Each saved XML path is passed back to GyUtils.Instance.GetJSON with a null callback,
            // one per frame. The progress math matches the image loop, but without its 180-item
            // cap.
            for (int i = 0, count = map.Count; i < count; i++)
            {
                string path = map[i];
                GyUtils.Instance.GetJSON(path, null, true);
                float y = ((i + 1f) / count);
                loadResourcePanel.loadingBar.fillAmount = y;
                loadResourcePanel.percent.text = $"{(int)(y * 100)}%";
                yield return null;
            }
        }
        private static void SaveXmlCachePathListToLocal()
        {
            // Like the audio save, this saves a copied snapshot of the keys. Entries survive
            // ClearCache, so the list still includes XML loaded before a clear.
            GyUtils.SaveCacheDataToLocal("XML_CACHE", new List<string>(XML_CACHE.Keys));
        }
        #endregion
    }
}
