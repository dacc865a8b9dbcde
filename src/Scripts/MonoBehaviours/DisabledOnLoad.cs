/*
 * Empty sealed component marked to run in edit mode, with no behaviour of its own.
 */
using UnityEngine;

namespace ZALVATIA
{
    [ExecuteInEditMode]
    public sealed class DisabledOnLoad : MonoBehaviour
    {

        public DisabledOnLoad() { }
    }
}
