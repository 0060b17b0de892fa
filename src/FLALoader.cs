using UnityEngine;
using Fla;
using System;
using System.Collections.Generic;
using static TexturePacker;

/// <summary>
/// Holds what the FLA import produced (symbols, bitmap table, names) and hands it to the instances.
/// Its position is the stage's top left, which LayerAlignScript measures the layout from.
/// Materials, sprites, fonts and clips are made at start.
/// </summary>
public class FLALoader : MonoBehaviour
{
    public static FLALoader Loader;
    /// <summary>
    /// The localisation table; null when there is none.
    /// </summary>
    public static Dictionary<string, string> keyValues;
    public static FontStyle fontStyle = FontStyle.Normal;

    public string FLA;
    public string fla;
    public List<InternalSymbol> loadedSymbols = new List<InternalSymbol>();
    public List<Bitmap> bitmaps = new List<Bitmap>();

    public List<Atlas> atlases;
    public AudioClip[] soundEffects;

    public Material shapeMaterial;
    public Material shapeMaskMaterial;
    public Material shapeMaskedMaterial;
    public Material shapeInverseMaskedMaterial;
    public Material shapeMaskNotMaskedMaterial;
    public Material shapeSphereMaterial;
    public Material shapeSphereMaskMaterial;
    public Material shapeSphereMaskNotMaskedMaterial;
    public Material stencilClearMaterial;
    public Shader maskedFontShader;

    /// <summary>
    /// While set, InternalSymbol.Create opens a symbol only where the object at its path under
    /// tmpParent is opened.
    /// </summary>
    public GameObject tmpParent;

    Dictionary<string, Font> fonts = new Dictionary<string, Font>();

    /// <summary>
    /// One material per kind, base material and stencil indices, so the same arguments give the
    /// same object and RenderSymbol does not start a new submesh for it.
    /// </summary>
    static Dictionary<Tuple<string, Material, int, int>, Material> stencilMaterials = new Dictionary<Tuple<string, Material, int, int>, Material>();

    void Awake()
    {
        Loader = this;

        shapeMaterial = Placeholder(shapeMaterial, "shape");
        shapeMaskMaterial = Placeholder(shapeMaskMaterial, "shapeMask");
        shapeMaskedMaterial = Placeholder(shapeMaskedMaterial, "shapeMasked");
        shapeInverseMaskedMaterial = Placeholder(shapeInverseMaskedMaterial, "shapeInverseMasked");
        shapeMaskNotMaskedMaterial = Placeholder(shapeMaskNotMaskedMaterial, "shapeMaskNotMasked");
        shapeSphereMaterial = Placeholder(shapeSphereMaterial, "shapeSphere");
        shapeSphereMaskMaterial = Placeholder(shapeSphereMaskMaterial, "shapeSphereMask");
        shapeSphereMaskNotMaskedMaterial = Placeholder(shapeSphereMaskNotMaskedMaterial, "shapeSphereMaskNotMasked");
        stencilClearMaterial = Placeholder(stencilClearMaterial, "stencilClear");

        if (maskedFontShader == null)
            maskedFontShader = Shader.Find("FLA/maskedFont");

        if (atlases == null)
        {
            // One atlas holds a blank sprite for each mipmap the bitmap table names.
            Atlas atlas = new Atlas();
            atlas.material = Placeholder(null, FLA + "_atlas");
            atlas.maskMaterial = Placeholder(null, FLA + "_atlasMask");

            List<UnityEngine.Object> sprites = new List<UnityEngine.Object>();
            HashSet<string> names = new HashSet<string>();

            foreach (Bitmap bitmap in bitmaps)
            {
                string name = FLA + "_" + bitmap.value;

                if (names.Add(name))
                {
                    Texture2D texture = new Texture2D(100, 100);
                    texture.name = name;

                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 1);
                    sprite.name = name;
                    sprites.Add(sprite);
                }
            }

            atlas.allSprites = sprites.ToArray();
            atlases = new List<Atlas>();
            atlases.Add(atlas);
        }

        if (soundEffects == null)
        {
            // A frame's sound name is the clip name with ".wav" and an optional suffix after it.
            List<string> clipNames = new List<string>();

            foreach (InternalSymbol symbol in loadedSymbols)
            {
                foreach (InternalLayer layer in symbol.layers)
                {
                    foreach (InternalFrame frame in layer.frames)
                    {
                        if (string.IsNullOrEmpty(frame.soundName))
                            continue;

                        string clipName = frame.soundName;

                        if (clipName.IndexOf(".wav") != -1)
                            clipName = clipName.Substring(0, clipName.IndexOf(".wav"));

                        if (!clipNames.Contains(clipName))
                            clipNames.Add(clipName);
                    }
                }
            }

            soundEffects = new AudioClip[clipNames.Count];

            for (int i = 0; i < clipNames.Count; i++)
            {
                soundEffects[i] = AudioClip.Create(clipNames[i], 44100, 1, 44100, false);
            }
        }
    }

    static Material Placeholder(Material material, string name)
    {
        if (material != null)
            return material;

        material = new Material(Shader.Find("FLA/" + name));
        material.name = name;

        return material;
    }

    /// <summary>
    /// Called by SymbolInstance.Awake for copies (Layer.Duplicate, Instantiate): the copy builds
    /// its own mesh, and shares the loader's symbol unless it has been made local.
    /// </summary>
    public void InitSymbolIntance(SymbolInstance instance)
    {
        instance.ResetMesh();
        instance.update = true;

        if (!instance.localized && instance.symbol != null)
        {
            InternalSymbol symbol = FindSymbol(instance.symbol.name);

            if (symbol != null)
                instance.symbol = symbol;
        }
    }

    public InternalSymbol FindSymbol(string name)
    {
        foreach (InternalSymbol symbol in loadedSymbols)
        {
            if (symbol.name == name)
                return symbol;
        }

        return null;
    }

    public bool HasBitmap(string name)
    {
        return GetMipmap(name) != null;
    }

    /// <summary>
    /// The name of the bitmap's sprite in the atlases, without the FLA prefix; null when the
    /// instance is no bitmap.
    /// </summary>
    public string GetMipmap(string name)
    {
        foreach (Bitmap bitmap in bitmaps)
        {
            if (bitmap.key == name)
                return bitmap.value;
        }

        return null;
    }

    /// <summary>
    /// A cached bitmap, when named, stands in for the instance's own. Sprite names are tried with
    /// the FLA spelling first and fla second.
    /// </summary>
    public Pair<Sprite, Atlas> FindSprite(string instancename, string cacheBitmap)
    {
        string mipmap = GetMipmap(string.IsNullOrEmpty(cacheBitmap) ? instancename : cacheBitmap);

        if (mipmap == null)
            return null;

        foreach (string key in new string[] { FLA + "_" + mipmap, fla + "_" + mipmap })
        {
            foreach (Atlas atlas in atlases)
            {
                foreach (UnityEngine.Object sp in atlas.allSprites)
                {
                    if (sp.name == key)
                        return new Pair<Sprite, Atlas>((Sprite)sp, atlas);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a bitmap's object under its layer; a masked layer draws it with the atlas's mask
    /// material.
    /// </summary>
    public GameObject CreateBitmapInstance(string path, string name, InternalSprite sprite, Layer layer)
    {
        GameObject obj = new GameObject(name);

        SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
        renderer.sprite = sprite.sprite;

        foreach (Atlas atlas in atlases)
        {
            if (Array.IndexOf(atlas.allSprites, sprite.sprite) != -1)
            {
                bool masked = layer != null && !string.IsNullOrEmpty(layer.layerMask);
                renderer.material = masked ? atlas.maskMaterial : atlas.material;
                break;
            }
        }

        BitmapInstance bitmap = obj.AddComponent<BitmapInstance>();
        bitmap.texture = sprite.sprite.texture;

        if (layer != null)
            obj.transform.parent = layer.transform;

        return obj;
    }

    /// <summary>
    /// One font per face name, made on first use.
    /// </summary>
    public Font GetFont(string face)
    {
        Font font;

        if (!fonts.TryGetValue(face, out font))
        {
            font = new Font(face);
            fonts.Add(face, font);
        }

        return font;
    }

    /// <summary>
    /// There is one font set, so every text keeps the font it names.
    /// </summary>
    public static Font GetFontForText(Font font, string text)
    {
        return font;
    }

    /// <summary>
    /// The object at a slash path such as "/Layer_1/Hero.xml" under tmpParent, or null.
    /// </summary>
    public GameObject FindBase(string path)
    {
        if (tmpParent == null)
            return null;

        Transform current = tmpParent.transform;

        foreach (string part in path.Split('/'))
        {
            if (part.Length == 0)
                continue;

            current = current.Find(part);

            if (current == null)
                return null;
        }

        return current.gameObject;
    }

    static Material GetMaterial(string kind, Material material, int test, int write)
    {
        if (material == null)
            return null;

        Tuple<string, Material, int, int> key = Tuple.Create(kind, material, test, write);
        Material stencilMaterial;

        if (!stencilMaterials.TryGetValue(key, out stencilMaterial))
        {
            stencilMaterial = new Material(material);
            stencilMaterial.name = material.name + "_" + kind + "_" + test + "_" + write;
            stencilMaterial.SetInt("_StencilTest", test);
            stencilMaterial.SetInt("_StencilWrite", write);
            stencilMaterials.Add(key, stencilMaterial);
        }

        return stencilMaterial;
    }

    /// <summary>
    /// Draws where the stencil holds the test index.
    /// </summary>
    public static Material GetStencilMaterial(Material material, int test)
    {
        return GetMaterial("test", material, test, 0);
    }

    /// <summary>
    /// Draws where the stencil does not hold the test index.
    /// </summary>
    public static Material GetInverseStencilMaterial(Material material, int test)
    {
        return GetMaterial("inverse", material, test, 0);
    }

    /// <summary>
    /// Draws where the stencil holds the test index and writes the write index there.
    /// </summary>
    public static Material GetStencilTestAndWriteMaterial(Material material, int test, int write)
    {
        return GetMaterial("write", material, test, write);
    }

    /// <summary>
    /// Puts the stencil back from the write index to the test index when a masked run ends.
    /// </summary>
    public static Material GetStencilTestAndWriteMaterialForClear(Material material, int test, int write)
    {
        return GetMaterial("clear", material, test, write);
    }
}
