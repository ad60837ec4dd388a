/*
 * Packs downloaded sprites into one square Texture2D in rows, and hands out sprites that point
 * into it. GetImage serves from spritesCache; on a miss it fetches through
 * GyUtils.Instance.GetImage and copies the result in with AddAndGet, which writes pixels and sets
 * isNeedRefresh. New pixels and the url-to-sprite entries become usable only when PackTextures
 * runs. That happens through RefreshBigTexture or once from the delayed RefreshFixDelay scheduled
 * in the constructor. Clear resets the texture and the rows.
 */
using PeltaRen;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class DenamicSpriteAtlas
    {
        public int Size { get { return size; } }

        /// <summary>
        /// Each inner list is one horizontal row of placed textures, opened in increasing y.
        /// AddAndGet reads these rects to find free space.
        /// </summary>
        private readonly List<List<TextureData>> rows = new List<List<TextureData>>();
        /// <summary>
        /// Filled from rows by PackTextures, so GetImage misses for urls added since the last pack.
        /// </summary>
        private readonly Dictionary<string, Sprite> spritesCache = new Dictionary<string, Sprite>();

        private const string version = "1";
        private Texture2D bigTexture;

        private string name;
        private int size;
        private int mapId;
        private long guid;
        private bool isGlobalOne;
        /// <summary>
        /// Set when AddAndGet writes pixels and cleared after PackTextures uploads them.
        /// </summary>
        private bool isNeedRefresh;

        public DenamicSpriteAtlas(string name = null, int size = 1024, bool isGlobalOne = false)
        {
            this.name = name;
            this.size = size;
            mapId = MapLoader.mapId;
            if (null != MapLoader.Instance)
            {
                guid = MapLoader.Instance.guid;
            }
            this.isGlobalOne = isGlobalOne;
            // bigTexture is still null here, so every constructor calls Clear and starts with an
            // empty size-by-size texture.
            if (null == bigTexture)
            {
                Clear();
            }
            // Schedules one automatic pack with the delay argument 3, so sprites added early get
            // uploaded without an explicit RefreshBigTexture call.
            GyUtils.Instance.StartDelayExecute(() => {
                RefreshFixDelay();
            }, 3);
        }

        private void RefreshFixDelay()
        {
            // An atlas bound to a map compares against the guid captured in the constructor and
            // does not pack once MapLoader.Instance carries another guid. Global atlases skip this
            // check.
            if (false == isGlobalOne && guid != MapLoader.Instance.guid)
            {
                return;
            }
            if (isNeedRefresh)
            {
                PackTextures();
                isNeedRefresh = false;
            }
        }

        public void RefreshBigTexture()
        {
            if (isNeedRefresh)
            {
                PackTextures();
                isNeedRefresh = false;
            }
        }

        /// <summary>
        /// Apply uploads every SetPixels change since the last call. Then every placed url is
        /// written to spritesCache, overwriting any earlier sprite for that url.
        /// </summary>
        public void PackTextures()
        {
            bigTexture.Apply();
            foreach (var row in rows)
            {
                foreach (var textureData in row)
                {
                    spritesCache[textureData.url] = textureData.sprite;
                }
            }
        }

        private void LoadLocalCacheData()
        {
            var cacheString = GyUtils.LoadCacheDataFromLocal($"SpriteAtlas/{version}/{name}") as string;
            if (null == cacheString)
            {
                return;
            }
            var cacheJson = new JSONObject(cacheString);
            bigTexture = new Texture2D(1, 1);
            bigTexture.wrapMode = TextureWrapMode.Clamp;
            bigTexture.filterMode = FilterMode.Point;
            var bytes = Convert.FromBase64String((string)cacheJson["texture"]);
            bigTexture.LoadImage(bytes);
            var dataList = cacheJson["dataList"];
            try
            {
                foreach (var rowsIndex in dataList.keys)
                {
                    var row = new List<TextureData>();
                    rows.Add(row);
                    var rowTextureList = dataList[rowsIndex];
                    foreach (var textureDataUrl in rowTextureList.keys)
                    {
                        var textureDataJson = rowTextureList[textureDataUrl];
                        Rect rect = new Rect() {
                            x = (float)textureDataJson["x"],
                            y = (float)textureDataJson["y"],
                            width = (float)textureDataJson["width"],
                            height = (float)textureDataJson["height"],
                        };
                        Sprite sprite = Sprite.Create(bigTexture, rect, Vector2.zero);
                        spritesCache[textureDataUrl] = sprite;
                        var textureData = new TextureData() {
                            url = textureDataUrl,
                            sprite = sprite,
                            rect = rect,
                        };
                        row.Add(textureData);
                    }
                }
            }
            catch (Exception e)
            {
                GyUtils.DeleteCacheDataFromLocal($"SpriteAtlas/{version}/{name}");
                Debug.LogError(e);
            }
        }

        private void SaveCacheData()
        {
            var cacheJson = new JSONObject();
            cacheJson.SetField("texture", Convert.ToBase64String(bigTexture.EncodeToPNG()));
            //加载纹理时会导致宽高变化 256 -> 255, 做保存会导致加载报错
            cacheJson.AddField("format", bigTexture.format.ToString());
            cacheJson.AddField("width", bigTexture.width);
            cacheJson.AddField("height", bigTexture.height);
            var dataList = new JSONObject();
            cacheJson.SetField("dataList", dataList);
            var rowIndex = 1;
            foreach (var row in rows)
            {
                var rowTextureDatasJson = new JSONObject();
                foreach (var textureData in row)
                {
                    var rect = textureData.rect;
                    JSONObject rectJson = new JSONObject();
                    rectJson.AddField("x", rect.x);
                    rectJson.AddField("y", rect.y);
                    rectJson.AddField("width", rect.width);
                    rectJson.AddField("height", rect.height);
                    rowTextureDatasJson.AddField(textureData.url, rectJson);
                }
                dataList.AddField($"{rowIndex}", rowTextureDatasJson);
                rowIndex++;
            }
            GyUtils.SaveCacheDataToLocal($"SpriteAtlas/{version}/{name}", cacheJson.ToString());
        }

        public void Clear()
        {
            // Rows are emptied together with the texture, but spritesCache is not, so sprites
            // cached before Clear still point at the old texture.
            bigTexture = new Texture2D(size, size);
            rows.Clear();
            bigTexture.wrapMode = TextureWrapMode.Clamp;
            bigTexture.filterMode = FilterMode.Point;
            //用透明色清空bigTexture, 避免出现透明色出现对应的内存白色
            PeltaRen.GyUtils.ClearColor(bigTexture);
        }

        /// <summary>
        /// On a miss, the callback gets the sprite exactly as fetched; the atlas copy made by
        /// AddAndGet is reached later through spritesCache, after a pack. A repeated request before
        /// that pack fetches again, and AddAndGet then finds the url already placed and adds
        /// nothing.
        /// </summary>
        public void GetImage(string url, Action<Sprite> action = null)
        {
            if (spritesCache.TryGetValue(url, out var value))
            {
                action?.Invoke(value);
                return;
            }
            GyUtils.Instance.GetImage(url, (sprite) => {
                AddAndGet(sprite, url);
                action?.Invoke(sprite);
            });
        }

        /// <summary>
        /// Copies newSprite's whole texture into bigTexture and returns a sprite over the copy, or
        /// the existing sprite if imagePath is already placed. The optional image receives the
        /// result at native size. The spritesCache parameter hides the field of the same name, so
        /// it is the caller's dictionary that receives image.sprite. Without vertical room,
        /// newSprite itself is returned and nothing is added.
        /// </summary>
        public Sprite AddAndGet(Sprite newSprite, string imagePath, Image image = null, Dictionary<string, Sprite> spritesCache = null)
        {
            var texture2D = newSprite.texture;
            int spriteWidth = texture2D.width;
            int spriteHeight = texture2D.height;
            var foundSprite = GetSprite(imagePath);
            if (null != foundSprite)
            {
                if (null != image)
                {
                    image.sprite = foundSprite;
                    image.SetNativeSize();
                    if (null != spritesCache)
                    {
                        spritesCache[imagePath] = image.sprite;
                    }
                }
                return foundSprite;
            }
            int textureWidth = bigTexture.width;
            int textureHeight = bigTexture.height;
            //从大图中计算 填充位置
            float x = 0;
            float y = 0;
            // Example with size 1024: in an empty atlas a 100x50 sprite lands at (2,2) in a new
            // row. A second 100x50 sprite scans row 0, gets x = 102 and maxHeight = 52, and fits
            // because 102 + 100 + 2 <= 1024 and row 0 is last, so it lands at (104,2).
            List<TextureData> list = null;
            //遍历每一行， 如果能填充， 取出相关数据并赋值， 没有则填充下一行, 如果下一行空间不够用则新创建一行
            foreach (var row in rows)
            {
                list = row;
                float maxHeight = 0;
                foreach (var textureData in row)
                {
                    Rect rect = textureData.rect;
                    x = Mathf.Max(x, rect.x + rect.width);
                    maxHeight = Mathf.Max(maxHeight, rect.y + rect.height);
                }
                // A row that is not the last only accepts sprites that fit under its current
                // height. The last row accepts any height, and a taller sprite raises the
                // maxHeight the next row starts from.
                if (x + spriteWidth + 2 <= textureWidth && (row == rows[rows.Count - 1] || y + 2 + spriteHeight <= maxHeight))
                {
                    break;
                }
                // The row is full, so the next row starts at this row's tallest edge. If no row
                // breaks the loop, x ends as 0 with list on the last row, which makes the code
                // below open a new row.
                y = maxHeight;
                x = 0;
            }
            // Two pixels of gap come before each copy on both axes, matching the +2 in the fit
            // test above.
            float offsetBetweenEachTexture = 2;
            float drawX = x + offsetBetweenEachTexture;
            float drawY = y + offsetBetweenEachTexture;
            // Failing this check means the atlas is full vertically, and the sprite is returned
            // unpacked.
            if (drawY + spriteHeight <= textureHeight)
            {
                isNeedRefresh = true;
                // x is 0 both when rows is empty and when no row had room, so either case opens a
                // new row.
                if (null == list || 0 == x)
                {
                    list = new List<TextureData>();
                    rows.Add(list);
                }
                Rect newRect = new Rect(drawX, drawY, texture2D.width, texture2D.height);
                // The pixels are written now, but the sprite shows them only after PackTextures
                // calls Apply.
                bigTexture.SetPixels((int)drawX, (int)drawY, texture2D.width, texture2D.height, texture2D.GetPixels());
                var newSprite1 = Sprite.Create(bigTexture, newRect, Vector2.zero);
                var textureData = new TextureData {
                    url = imagePath,
                    image = image,
                    sprite = newSprite1,
                    rect = newRect,
                };
                list.Add(textureData);
                if (null != image)
                {
                    image.sprite = newSprite1;
                    image.SetNativeSize();
                    if (null != spritesCache)
                    {
                        spritesCache[imagePath] = image.sprite;
                    }
                }
                return newSprite1;
            }
            if (null != image)
            {
                image.sprite = newSprite;
                image.SetNativeSize();
                if (null != spritesCache)
                {
                    spritesCache[imagePath] = image.sprite;
                }
            }
            return newSprite;
        }

        /// <summary>
        /// Linear scan over all rows by url that returns null when nothing matches. Unlike
        /// spritesCache, it sees sprites placed since the last pack.
        /// </summary>
        public Sprite GetSprite(string url)
        {
            Sprite sprite = null;
            foreach (var row in rows)
            {
                foreach (var textureData in row)
                {
                    if (url == textureData.url)
                    {
                        return textureData.sprite;
                    }
                }
            }
            return sprite;
        }
    }
}
