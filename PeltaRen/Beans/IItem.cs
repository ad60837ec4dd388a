namespace PeltaRen
{
    /// <summary>An inventory item of any kind (equip, consume, install, etc, cash).</summary>
    public interface IItem
    {
        string GetUid();
        int GetItemId();
        short GetQuantity();
        short GetPosition();
        long GetExpire();
    }
}
