/*
 * Places one map object from its JSON entry obj. It then loads the object's image description and
 * hands the frames at l0/l1/l2 to an ObjAnimateFrame on the same node. The ObjAnimateFrame also
 * receives the node's first child as its image container.
 */
using PeltaRen;
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project {
    public class LayerObjRender : MonoBehaviour {
        public JSONObject obj;
        public float z;
        public string nodeName;

        void Start() {
            var rectTransform = transform as RectTransform;
            string oS = (string)obj["oS"];
            string l0 = (string)obj["l0"];
            string l1 = (string)obj["l1"];
            string l2 = (string)obj["l2"];
            z = (float)obj["z"];
            Vector2 pos = (Vector2)obj;

            // f mirrors the object with a 180° turn about y.
            if ((bool)obj["f"]) {
                rectTransform.Rotate(0, 180, 0);
            }

            //名字格式，去掉了.0，js的是oS_l0_l1_l2
            nodeName = this.gameObject.name = "Obj." + oS + "." + l0 + "." + l1 + "." + l2;
            var imgLink = "/Map/Obj/" + oS + ".img.xml";
            // Map coordinates are shifted by VIEW_CENTER and y is negated.
            Vector2 anchoredPosition = pos + GlobalConstants.VIEW_CENTER;
            anchoredPosition = new Vector2(anchoredPosition.x, anchoredPosition.y);
            anchoredPosition.y = -anchoredPosition.y; //反
            rectTransform.anchoredPosition = anchoredPosition;

            GyUtils.Instance.GetJSON(imgLink, objLink => {
                // Both checks stop the work when the object was destroyed before the JSON arrived.
                if (null == this) {
                    return;
                }

                if (null == rectTransform) {
                    return;
                }

                JSONObject arr;
                // If indexing throws, the object is logged and left without an ObjAnimateFrame.
                try {
                    arr = objLink[l0][l1][l2];
                } catch (System.Exception) {
                    Debug.LogError("LayerObjRender: null == arr, " + oS + "_" + l0 + "_" + l1 + "_" + l2);
                    return;
                }
                
                var objAnimateFrame = this.gameObject.AddComponent<ObjAnimateFrame>();
                objAnimateFrame.imageContainer = rectTransform.GetChild(0).gameObject;
                objAnimateFrame.aniArr = arr;
                objAnimateFrame.oS = oS;
                objAnimateFrame.l0 = l0;
                objAnimateFrame.l1 = l1;
                objAnimateFrame.l2 = l2;
                if ("login" == oS && "Title" == l0
                    && "signboard" == l1 && "0" == l2) {
                    //隐藏右上角
                    this.gameObject.SetActive(false);
                }

                // Any object whose l1 is gate keeps its frame data but starts with its image
                // hidden.
                if ("gate" == l1) {
                    //传送门在入场结束前，特别处理
                    objAnimateFrame.imageContainer.SetActive(false);
                }
            }, true);
        }
    }
}
