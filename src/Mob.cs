/*
 * Wraps an engine-side mob component with its own per-mob state and, on Start, places the mob's
 * GameObject in the scene and loads its data. The constructor links the two objects both ways
 * through hotFixEx, so code holding only the component can reach this wrapper. Start parents a
 * non-copy mob under its foothold's "mob" container or a fixed canvas path, then asks for the
 * mob's JSON. The callback adds MobAnimateFrame, reads the info flags and, for non-copies only,
 * adds MobMove with its patrol range and speed.
 */
using System;
using PeltaRen;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace HotFix_Project
{
    public class Mob
    {
        public string uid;
        public int pushed;
        public bool isAttacked;

        public bool isBoss;

        public bool isNoFlip;

        //怪物血量,由于GuangYing.Mob对象复用,所以需要在这里缓存一下
        public long hp;
        public long maxHp;

        /// <summary>
        /// Must be set before Start; a copy skips reparenting, positioning, layer and tag setup and
        /// the MobMove component.
        /// </summary>
        public bool isCopy;
        private PeltaRen.Mob gyMob;

        public Mob(PeltaRen.Mob gyMob)
        {
            this.gyMob = gyMob;
            // Back-reference that MobAnimateEvent casts from the component to reach isCopy and
            // isBoss.
            gyMob.hotFixEx = this;
        }

        public void Start()
        {
            GameObject gameObject = gyMob.gameObject;
            gameObject.name = gyMob.index.ToString();
            if (!isCopy)
            {
                // footholdList is indexed by the mob's fh value; a null entry sends the mob to the
                // fixed canvas container instead.
                Foothold foothold = MapLoader.Instance.footholdList[gyMob.fh];
                if (foothold == null)
                {
                    GameObject mob = GameObject.Find("/GameCanvas/GamePanel/layer_7/mob");
                    if (null == mob)
                    {
                        // With neither a foothold nor the fallback container, the object is
                        // destroyed and no data is requested.
                        GameObject.Destroy(gameObject);
                        return;
                    }
                    gyMob.transform.SetParent(mob.transform);
                }
                else
                {
                    gyMob.transform.SetParent(foothold.gyFoothold.transform.parent.parent.Find("mob"));
                }
            }
            RectTransform rectTransform = gyMob.transform as RectTransform;
            GyUtils.Instance.InitRectTransform(rectTransform);
            if (!isCopy)
            {
                rectTransform.anchoredPosition = new Vector2(gyMob.x, gyMob.cy);
                gameObject.layer = LayerMask.NameToLayer("Mob");
                gameObject.tag = "Mob";
            }

            // D7 zero-pads to seven digits, e.g. id 100100 gives "/Mob/0100100.img.xml".
            string url = $"/Mob/{gyMob.id:D7}.img.xml";
            // A positive link loads the linked mob's data for animation, while the mob's own data
            // is still fetched below into orgDetail.
            if (gyMob.link > 0)
            {
                url = $"/Mob/{gyMob.link:D7}.img.xml";
            }
            GyUtils.Instance.GetJSON(url, delegate (JSONObject detail)
            {
                // The object may be destroyed while the request is pending; Unity's null
                // comparison catches that.
                if (null == gameObject)
                {
                    return;
                }
                MobAnimateFrame mobAnimateFrame = gameObject.AddComponent<MobAnimateFrame>();
                mobAnimateFrame.detail = detail;

                if (gyMob.link > 0)
                {
                    GyUtils.Instance.GetJSON($"/Mob/{gyMob.id:D7}.img.xml", delegate (JSONObject d)
                    {
                        if (null == gameObject)
                        {
                            return;
                        }

                        mobAnimateFrame.orgDetail = d;
                    }, true);
                }

                JSONObject infoJson = detail["info"];

                // Fields missing from info leave the previous values, which start as 0 and false.
                if (infoJson.HasField("pushed"))
                {
                    pushed = (int)infoJson["pushed"];
                }

                if (infoJson.HasField("boss"))
                {
                    isBoss = (bool)infoJson["boss"];
                }

                if (infoJson.HasField("noFlip"))
                {
                    isNoFlip = (bool)infoJson["noFlip"];
                }

                if (!isCopy)
                {
                    PeltaRen.MobMove es = gameObject.AddComponent<PeltaRen.MobMove>();
                    // The patrol range rx0..rx1 is shifted by the view centre's x so it matches
                    // the positioned coordinates.
                    es.moveRect = new Vector2(gyMob.rx0 + GlobalConstants.VIEW_CENTER.x, gyMob.rx1 + GlobalConstants.VIEW_CENTER.x);
                    // Speed is a percentage offset from 1, e.g. speed -40 gives 0.6 and speed 0
                    // gives 1.0.
                    es.speed = (gyMob.speed + 100) / 100f;
                    es.isFacingRight = gyMob.flip;
                }
            }, true);
        }
    }
}
