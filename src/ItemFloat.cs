/*
 * Bobs a landed object up and down on y around the position it had when Start ran, moving at most
 * amplitude away from it.
 */
using PeltaRen;
using UnityEngine;

namespace HotFix_Project
{
    public  class ItemFloat : MonoBehaviour
    {
        public float amplitude;         // 浮动幅度
        public float frequency;         // 浮动频率
        Vector3 originalPosition;       // 记录对象的初始位置
        float startTime;

        void Start()
        {
            amplitude = 2f;
            frequency = 2f;
            // 记录对象的初始位置
            originalPosition = transform.position;
        }

        /// <summary>
        /// Time advances only while the object is near the camera, so the bob pauses off screen.
        /// With both values at 2, the offset stays within -2..2 and repeats every pi, about 3.14 s.
        /// </summary>
        void Update()
        {
            if (false == GyUtils.IsNearByCamera(originalPosition))
            {
                return;
            }
            // 使用 Mathf.Sin 函数计算当前时间对应的上下浮动的偏移量
            float yOffset = Mathf.Sin(startTime * frequency) * amplitude;
            // 更新对象的位置，保持坐标的X和Z不变，只改变Y
            transform.position = new Vector3(originalPosition.x, originalPosition.y + yOffset, originalPosition.z);
            // 增加时间以确保下一帧有不同的浮动位置
            startTime += Time.deltaTime;
        }
    }
}
