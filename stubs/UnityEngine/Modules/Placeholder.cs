// Stand-in factory of blank art and sound assets (Sprite, Texture2D, AudioClip, Material, SpriteAtlas, ...), used by the asset loaders; and UnityEngine.U2D.SpriteAtlas.
using System;

namespace UnityEngine
{
    public static class Placeholder
    {
        // A blank asset of that type with that name, or null for types it does not know.
        public static Object Create(Type type, string name)
        {
            name ??= "";
            Object o =
                type == typeof(Sprite) ? Sprite.Blank(name) :
                type == typeof(Texture2D) ? new Texture2D(1, 1) :
                type == typeof(AudioClip) ? new AudioClip() :
                type == typeof(Material) ? new Material() :
                type == typeof(U2D.SpriteAtlas) ? new U2D.SpriteAtlas() :
                type == typeof(RuntimeAnimatorController) ? new RuntimeAnimatorController() :
                type == typeof(PhysicsMaterial2D) ? new PhysicsMaterial2D() :
                (Object)null;
            if (o != null) o.name = name;
            return o;
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        // The names of the sprites it holds (from its file in the data folder).
        internal readonly System.Collections.Generic.HashSet<string> spriteNames = new System.Collections.Generic.HashSet<string>();

        // A blank placeholder sprite of that name if the atlas holds one, else null.
        public Sprite GetSprite(string name) => spriteNames.Contains(name) ? Sprite.Blank(name) : null;
    }
}
