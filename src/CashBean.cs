/*
 * Cash shop item record whose identity is its sn alone, serialised to JSON by LitJson for
 * ToString.
 */
using UnityEngine;
using PeltaRen;
using System.IO.Compression;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;

namespace HotFix_Project
{
    public class CashShopItemBean
    {
        public int sn;
        public int itemId;
        public int count;
        public int price;
        public int period;
        public int priority;
        public byte gender;
        public bool onSale;

        /// <summary>
        /// Two items with the same sn are equal even if price, count or other fields differ; null
        /// or another type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as CashShopItemBean;
            return item != null && sn == item.sn;
        }

        /// <summary>
        /// Hashes only sn, matching Equals, so hash sets and dictionaries treat items with the same
        /// sn as duplicates.
        /// </summary>
        public override int GetHashCode()
        {
            return -266417372 + sn.GetHashCode();
        }

        public override string ToString()
        {
            return JsonMapper.ToJson(this);
        }
    }
}
