/*
 * Serialized data for one bitmap element: its texture, starting position and transformation point,
 * also kept in edit mode.
 */
using UnityEngine;

namespace Fla
{
    [ExecuteInEditMode]
    public class BitmapInstance : MonoBehaviour
    {
        [SerializeField]
        public Texture2D texture;

        [SerializeField]
        public Vector3 initPosition = Vector3.zero;

        [SerializeField]
        public Vector3 transformationPoint = Vector3.zero;
    }
}
