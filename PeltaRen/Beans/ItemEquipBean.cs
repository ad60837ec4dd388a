namespace PeltaRen
{
    /// <summary>An equip: position &lt; 0 = equipped slot, 1..n = bag slot.</summary>
    public class ItemEquipBean : IItem
    {
        public string uid;
        public int equipId;
        public short position;
        public long expire;
        /// <summary>The hot-fix ItemEquipBeanEx (potentials, flags); set by the creator.</summary>
        public object hotFixEx;

        public string GetUid() { return uid; }
        public int GetItemId() { return equipId; }
        public short GetQuantity() { return 1; }
        public short GetPosition() { return position; }
        public long GetExpire() { return expire; }
    }
}
