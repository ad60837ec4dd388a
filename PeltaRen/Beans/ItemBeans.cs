/*
 * Gives every stackable item kind one shared set of fields that IItem reads. The four subclasses
 * add nothing, so the runtime type alone tells consume, install, etc and cash items apart.
 */
namespace PeltaRen
{
    /// <summary>A stackable (non-equip) inventory item; base of the four kinds below.</summary>
    public abstract class ItemBean : IItem
    {
        public string uid;
        public int itemId;
        public short position;
        /// <summary>
        /// Stored per stack, whereas ItemEquipBean always reports 1.
        /// </summary>
        public short quantity;
        public long expire;

        public string GetUid() { return uid; }
        public int GetItemId() { return itemId; }
        public short GetQuantity() { return quantity; }
        public short GetPosition() { return position; }
        public long GetExpire() { return expire; }
    }

    public class ItemConsumeBean : ItemBean { }

    public class ItemInstallBean : ItemBean { }

    public class ItemEtcBean : ItemBean { }

    public class ItemCashBean : ItemBean { }
}
