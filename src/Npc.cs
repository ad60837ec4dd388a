/*
 * Wraps a host NPC: the constructor links itself as the host's hotFixEx, and Start names the
 * object by id, parents it under its foothold's npc container or a fixed scene path, then adds
 * animation and click components.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    class Npc
    {
        private PeltaRen.Npc gyNpc;

        public Npc(PeltaRen.Npc gyNpc)
        {
            this.gyNpc = gyNpc;
            gyNpc.hotFixEx = this;
        }

        public void Start()
        {
            gyNpc.gameObject.name = gyNpc.id.ToString();
            // Looked up by the NPC's fh; a null entry takes the scene-path fallback.
            Foothold foothold = MapLoader.Instance.footholdList[gyNpc.fh];
            if (null != foothold)
            {
                gyNpc.transform.SetParent(foothold.gyFoothold.transform.parent.parent.Find("npc"));
            }
            else
            {
                // Copies skip the fallback and keep their current parent.
                if (!gyNpc.isCopy)
                {
                    GameObject npcParentGameObject = GameObject.Find("/GameCanvas/GamePanel/layer_7/npc");
                    if (null != npcParentGameObject)
                    {
                        gyNpc.transform.SetParent(npcParentGameObject.transform);
                    }
                }
            }

            var rt = gyNpc.transform as RectTransform;
            GyUtils.Instance.InitRectTransform(rt);
            gyNpc.gameObject.AddComponent<NpcAnimateFrame>();
            gyNpc.gameObject.AddComponent<NpcClick>();
        }
    }
}
