/*
 * A component holding a serializable nested Atlas record of source textures, an array of rects,
 * the packed atlas texture, sprite objects and two materials.
 */
using UnityEngine;

public class TexturePacker: MonoBehaviour {
    [System.Serializable]
    public class Atlas {
        [SerializeField]
        public Texture2D[] atlasTextures;
        [SerializeField]
        public Rect[] rects;
        [SerializeField]
        public Texture2D atlas;
        [SerializeField]
        public Object[] allSprites;
        [SerializeField]
        public Material material;
        [SerializeField]
        public Material maskMaterial;
    }
}
