/*
 * Collects downloaded sprites and, once 50 are pending, tries to combine them into one texture
 * with Texture2D.PackTextures, caching the results by url. GetImage returns a cached packed sprite
 * when present. Otherwise it fetches through GyUtils.Instance.GetImage, queues the sprite and
 * hands it to the callback unchanged. The static Pack only posts a red chat message. TextureData
 * is the url, image, sprite and rect record that DenamicSpriteAtlas also stores its placements in.
 */
using PeltaRen;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
    public class GyDenamicSpriteAtlas
    {
        private string name;
        private int size;
        private int mapId;

        public bool isChange;
        private List<TextureData> atlasTextures = new List<TextureData>();
        /// <summary>
        /// Every url ever queued stays here, so a url is queued at most once for the life of the
        /// atlas, even if its pack failed.
        /// </summary>
        private readonly List<string> urls = new List<string>();

        public readonly Dictionary<string, Sprite> spritesCache = new Dictionary<string, Sprite>();

        public GyDenamicSpriteAtlas(string name = null, int size = 1024)
        {
            this.name = name;
            this.size = size;
            mapId = MapLoader.mapId;
        }

        public static void Pack()
        {
            GyUtils.Instance.PushChatBoxMessage(GyUtils.S2T("优化功能暂停使用"), Color.red);
        }

        // 动态打包图集与Unity本身的SpriteAtlas打包结果稍有不同已弃用, 动态打包需要定义统一约定参照
        //https://docs.unity.cn/cn/2022.3/ScriptReference/Texture2D.PackTextures.html
        private void PackTextures()
        {
            Texture2D[] textures = new Texture2D[atlasTextures.Count];
            for (int i = 0, length = textures.Length; i < length; i++)
            {
                // The whole texture of each sprite is packed, so a sprite covering only part of
                // its texture fails the size check below.
                Texture2D spriteTexture = atlasTextures[i].sprite.texture;
                textures[i] = spriteTexture;
            }
            Texture2D texture = new Texture2D(1, 1);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;
            // Padding is 2 pixels and the maximum size 8192. The returned rects are in 0..1
            // texture space, hence the scaling below.
            Rect[] rects = texture.PackTextures(textures, 2, 8192);
            bool isPackTextureFail = false;
            for (int i = 0, length = rects.Length; i < length; i ++)
            {
                var textureData = atlasTextures[i];
                Rect rect = rects[i];
                rect.x *= texture.width;
                rect.y *= texture.height;
                rect.width *= texture.width;
                rect.height *= texture.height;
                // If the packer shrank anything, the pixel size no longer matches the source
                // sprite and the loop stops. Sprites created before that point stay in
                // spritesCache.
                if (Vector2.zero != rect.size - textureData.sprite.rect.size)
                {
                    isPackTextureFail = true;
                    break;
                }
                Sprite sprite = Sprite.Create(texture, rect, Vector2.zero);
                spritesCache[textureData.url] = sprite;
            }
            if (isPackTextureFail)
            {
                Debug.Log($"打包动态图集失败: {name}, 超过最大大小");
            }
            // The pending list is emptied whether or not packing succeeded.
            atlasTextures.Clear();
        }

        public void GetImage(string url, Action<Sprite> action = null)
        {
            if (spritesCache.TryGetValue(url, out var value))
            {
                action?.Invoke(value);
                return;
            }
            LoadImage(url, action);
        }

        /// <summary>
        /// 从网上获取图片并添加到动态图集中
        /// </summary>
        private void LoadImage(string url, Action<Sprite> action = null)
        {
            GyUtils.Instance.GetImage(url, (sprite) => {
                // With the atlas switched off globally, sprites pass straight through and nothing
                // is queued.
                if (false == GyUtils.isOpenDenamicSpriteAtlas)
                {
                    action?.Invoke(sprite);
                    return;
                }
                Vector2 max = new Vector2(256, 256);
                // Rejects sprites larger than 256 on either side. A 300x100 sprite gives Max =
                // (300,256), which differs from max, while 256x256 is accepted.
                var overMax = Vector2.Max(max, sprite.rect.size);
                bool isOverMax = (overMax != max);
                if (false == urls.Contains(url) && false == isOverMax)
                {
                    urls.Add(url);
                    TextureData textureData = new TextureData {
                        url = url,
                        sprite = sprite,
                    };
                    atlasTextures.Add(textureData);
                    // The 50th queued sprite triggers packing inside this callback, before its own
                    // action runs.
                    if (atlasTextures.Count >= 50)
                    {
                        PackTextures();
                    }
                }
                action?.Invoke(sprite);
            });
        }
    }

    public class TextureData
    {
        public string url;
        public Image image;
        public Sprite sprite;
        public Rect rect;
        public Texture2D bigTexture;

        /// <summary>
        /// Equality uses url, image and sprite and ignores rect and bigTexture. GetHashCode mixes
        /// the same three fields, so equal instances hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TextureData data &&
                   url == data.url &&
                   EqualityComparer<Image>.Default.Equals(image, data.image) &&
                   EqualityComparer<Sprite>.Default.Equals(this.sprite, data.sprite);
        }

        public override int GetHashCode()
        {
            int hashCode = 1202166820;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(url);
            hashCode = hashCode * -1521134295 + EqualityComparer<Image>.Default.GetHashCode(image);
            hashCode = hashCode * -1521134295 + EqualityComparer<Sprite>.Default.GetHashCode(this.sprite);
            return hashCode;
        }

        public override string ToString()
        {
            return string.Format("url: {0} rect: {1}", url, rect);
        }

        public void outData()
        {
            sprite.texture.EncodeToPNG();
        }
    }
}
