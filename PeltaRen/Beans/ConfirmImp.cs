using UnityEngine;

namespace PeltaRen
{
    /// <summary>Marks the root of an alert/confirm box; returned by GyUtils.AlertBlueOK/AlertBlueConfirm.</summary>
    public class ConfirmImp : MonoBehaviour
    {
    }
}
