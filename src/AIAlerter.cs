using UnityEngine;
public class AIAlerter : MonoBehaviour
{
public enum AlertType { ALL }
}
