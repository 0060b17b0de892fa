using UnityEngine;
using Fla;
using System;
using System.Collections.Generic;
using static TexturePacker;

/// <summary>
/// Holds what the FLA import produced (symbols, bitmap table, names) and hands it to the instances.
/// Its position is the stage's top left, which LayerAlignScript measures the layout from.
/// Materials, atlases and clips are the scene's; fonts are made on first use.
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

        // Symbol references are not serialized, so each instance that names a symbol is linked
        // to it here, before its first draw.
        foreach (InternalSymbol symbol in loadedSymbols)
        {
            foreach (InternalLayer layer in symbol.layers)
            {
                foreach (InternalFrame frame in layer.frames)
                {
                    foreach (InternalInstance instance in frame.objects)
                    {
                        if (instance.symbol == null && instance.IsSymbol())
                            instance.symbol = FindSymbol(instance.instancename + ".xml");
                    }
                }
            }
        }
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
        string spriteName = GetMipmap(string.IsNullOrEmpty(cacheBitmap) ? instancename : cacheBitmap);

        if (spriteName == null)
            return null;

        foreach (string key in new string[] { FLA + "_" + spriteName, fla + "_" + spriteName })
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
