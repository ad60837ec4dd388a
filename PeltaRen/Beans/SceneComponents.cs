using UnityEngine;

// Login-scene and panel components of the main assembly that the hot-fix code only finds and
// destroys (replacing them by its own classes of the same name), or only names.
namespace PeltaRen
{
    public class LoginAction : MonoBehaviour { }
    public class EnterGame : MonoBehaviour { }
    public class SaveAccount : MonoBehaviour { }
    public class OpenRegisterPanel : MonoBehaviour { }
    public class GoHomePage : MonoBehaviour { }
    public class GoNewCharPage : MonoBehaviour { }
    public class NewCharSubmit : MonoBehaviour { }
    public class StatUpByAp : MonoBehaviour { }
    public class QuestTab : MonoBehaviour { }
    public class OpenCashShop : MonoBehaviour { }
    public class GiveUpQuest : MonoBehaviour { }
    public class ShopItemBuy : MonoBehaviour { }
    public class ShopItemRecharge : MonoBehaviour { }
    public class ShopItemSell : MonoBehaviour { }
    public class Tooltip : MonoBehaviour { }
}
