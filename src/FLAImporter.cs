/*
 * Turns serializable intermediate data for symbols, layers, frames and placed instances into a
 * Unity GameObject hierarchy. InternalSymbol.Create makes a root object with a SymbolInstance
 * component and, when it is opened, Open builds one child per layer through InternalLayer.Create,
 * which calls InternalFrame.Create for each frame. InternalFrame.Create adds a Frame component to
 * the layer object and creates its children: nested symbols (recursively through
 * InternalSymbol.Create), text, atlas bitmaps or meshed shapes. Instances resolve to symbols by
 * matching the instance name plus ".xml" against loader.loadedSymbols, and sibling names are kept
 * unique with "_N" suffixes. Timeline lengths come from frame index plus duration.
 */
using UnityEngine;
using System.IO;
using Fla;
using System.Collections.Generic;
using System;
using System.Linq;
using static TexturePacker;

/// <summary>
/// Data for one keyframe span on a layer: its start index, its duration, an optional label and
/// sound, a tween and the instances it places.
/// </summary>
[System.Serializable]
public class InternalFrame
{ 
    /// <summary>
    /// Start frame; GetLength uses index + duration as the end of the span.
    /// </summary>
    public int index;
    public int duration;
    public string name;
    public string soundName;

    /// <summary>
    /// Create, HasMotionTween and MakeLocalCopy all iterate this array without a null check.
    /// </summary>
    public InternalInstance[] objects;

    public Tween tween;

    public InternalFrame()
    {

    }

    /// <summary>
    /// One layer object receives one Frame component per InternalFrame, and every payload becomes a
    /// child of that same layer object. path is the layer's hierarchy path and is extended to build
    /// sub-paths for nested symbols.
    /// </summary>
    public void Create(GameObject layer, GameObject parent, FLALoader loader,string path)
    {
        Frame frame = layer.AddComponent<Frame>();
        frame.duration = this.duration;
        frame.index = this.index;
        frame.soundName = this.soundName;
        frame.tween = this.tween;
        frame.name = this.name;

        // Payloads are collected in instance order and stored in frame.objects at the end.
        List<GameObject> objectList = new List<GameObject>();

        foreach (InternalInstance instance in objects)
        {
            // Symbols are looked up by their stored name, which carries ".xml". For example,
            // instancename "lib/Hero" matches a symbol named "lib/Hero.xml".
            string instanceName = instance.instancename + ".xml";

            GameObject payload = null;

            bool hasInstance = false;

            // An instance that has a font is text, so it skips the symbol lookup and falls through
            // to the text branch.
            if (instance.font == null || instance.font.Length == 0)
            {
                // The first symbol with a matching name wins, because of the break at the end of
                // this block.
                foreach (InternalSymbol symbol in loader.loadedSymbols)
                {
                    if (symbol.name == instanceName)
                    {
                        hasInstance = true;

                        string nameString = symbol.name;

                        // The folder prefix is stripped but ".xml" is kept, so "lib/Hero.xml"
                        // becomes "Hero.xml".
                        if (nameString.LastIndexOf("/") != -1)
                        {
                            nameString = nameString.Substring(nameString.LastIndexOf("/") + 1);
                        }

                        GameObject symbolGO = null;
                        
                        bool nameTaken = true;

                        int i = 0;

                        // Each clash rebuilds the candidate from the full symbol name plus a
                        // counter, then strips the folder again: "Hero.xml", then "Hero.xml_0",
                        // then "Hero.xml_1", until no child of the layer has that name.
                        while (nameTaken)
                        {
                            nameTaken = false;

                            for (int j = 0; j < layer.transform.childCount; j++)
                            {
                                GameObject go = layer.transform.GetChild(j).gameObject;

                                if (go != symbolGO)
                                {
                                    if (nameString == go.name)
                                    {
                                        nameTaken = true;
                                        break;
                                    }
                                }
                            }

                            if (nameTaken)
                            {
                                nameString = symbol.name + "_" + i;

                                if (nameString.LastIndexOf("/") != -1)
                                {
                                    nameString = nameString.Substring(nameString.LastIndexOf("/") + 1);
                                }

                                i++;
                            }
                        }

                        // This unique name only feeds the sub-path. The payload's own name comes
                        // from InternalSymbol.Create and is made unique in the pass after the
                        // branches.
                        string subPath = path + "/" + nameString;

                        // open is passed as false, but Create can still open the symbol when
                        // loader.FindBase finds an existing SymbolInstance for subPath that was
                        // opened.
                        payload = symbol.Create(loader, false, subPath);

                        payload.transform.parent = layer.transform;
                        // Index 0 puts each new payload first among the layer's children, so later
                        // instances come before earlier ones in hierarchy order.
                        payload.transform.SetSiblingIndex(0);
                        payload.transform.localPosition = instance.localPosition;
                        payload.transform.localScale = instance.localScale;
                        // Only the Z axis is rotated, with the instance's rotation negated.
                        payload.transform.localEulerAngles = new Vector3(0, 0, -instance.localRotation);

                        // InternalSymbol.Create always adds a SymbolInstance, so this lookup finds
                        // one.
                        SymbolInstance symbolInstance = payload.GetComponent<SymbolInstance>();

                        symbolInstance.firstFrame = instance.firstFrame;
                        symbolInstance.loop = instance.loop;
                        // The tint packs the rgb of tintColor with tintMultiplier in the fourth
                        // component.
                        symbolInstance.tintColor = new Vector4(instance.tintColor.r, instance.tintColor.g, instance.tintColor.b, instance.tintMultiplier);

                        // The initial pose is read back after the transform is set, so it records
                        // the instance's placed values.
                        symbolInstance.initPosition = payload.transform.localPosition;
                        symbolInstance.initRotation = payload.transform.localRotation;
                        symbolInstance.initScale = payload.transform.localScale;

                        symbolInstance.transformationPoint = instance.transformationPoint;
                        break;
                    }
                }
            }

            // Fallback order is text if a font is set, then a bitmap the loader knows, then a
            // shape with points. If none of these applies, payload stays null and nothing is added
            // for the instance.
            if (!hasInstance)
            {
                if (instance.font != null && instance.font.Length != 0)
                {
                    payload = new GameObject();
                    payload.name = instance.instancename;

                    payload.transform.parent = layer.transform;
                    payload.transform.SetSiblingIndex(0);
                    payload.transform.localPosition = instance.localPosition;
                    payload.transform.localScale = instance.localScale;
                    payload.transform.localEulerAngles = new Vector3(0, 0, -instance.localRotation);

                    TextInstance textInstance = payload.AddComponent<TextInstance>();

                    // The font name is resolved through the loader.
                    textInstance.font = loader.GetFont(instance.font);
                    textInstance.instanceColor = instance.color;
                    textInstance.tintColor = new Vector4(instance.tintColor.r, instance.tintColor.g, instance.tintColor.b, instance.tintMultiplier);

                    textInstance.size = instance.size;
                    textInstance.left = instance.left;
                    textInstance.top = instance.top;
                    textInstance.width = instance.width;
                    textInstance.height = instance.height;
                    textInstance.Text = instance.text;
                    textInstance.alignment = instance.alignment;
                    textInstance.key = instance.instancename;

                    textInstance.initPosition = payload.transform.localPosition;
                    textInstance.initRotation = payload.transform.localRotation;
                    textInstance.initScale = payload.transform.localScale;

                    textInstance.transformationPoint = instance.transformationPoint;
                }
                else if (instance.instancename != null && loader.HasBitmap(instance.instancename))
                {
                    // A bitmap is placed only when a sprite resolves. Otherwise no payload is
                    // added for this object.
                    InternalSprite sprite = instance.sprite;

                    // The resolved sprite is stored on the instance, so later Create calls skip
                    // the atlas search. A failed search stores null, so the search runs again next
                    // time.
                    if (sprite == null)
                    {
                        // The key joins a loader prefix and the mipmap name. For example, prefix
                        // "Scene" and mipmap "bg" give "Scene_bg".
                        string key = loader.FLA + "_" + loader.GetMipmap(instance.instancename);

                        // Atlases are searched in order, and the first sprite whose name equals
                        // the key wins. The inner break leaves the sprite loop and the outer check
                        // leaves the atlas loop.
                        foreach (Atlas atlas in loader.atlases)
                        {
                            foreach (Sprite sp in atlas.allSprites)
                            {
                                if (sp.name == key)
                                {
                                    sprite = new InternalSprite(sp);
                                    break;
                                }
                            }

                            if (sprite != null)
                                break;
                        }

                        if (sprite == null)
                        {
                            // If the first prefix finds nothing, the search repeats with the
                            // loader's other prefix field.
                            key = loader.fla + "_" + loader.GetMipmap(instance.instancename);

                            foreach (Atlas atlas in loader.atlases)
                            {
                                foreach (Sprite sp in atlas.allSprites)
                                {
                                    if (sp.name == key)
                                    {
                                        sprite = new InternalSprite(sp);
                                        break;
                                    }
                                }

                                if (sprite != null)
                                    break;
                            }
                        }

                        instance.sprite = sprite;
                    }

                    if (sprite != null)
                    {
                        string bitmapName = instance.name;

                        // Without a name, the bitmap is named after the instance name with ".xml"
                        // appended.
                        if (bitmapName == null)
                            bitmapName = instanceName;

                        payload = loader.CreateBitmapInstance(string.Empty, bitmapName, sprite,layer.GetComponent<Layer>());
                        payload.transform.SetSiblingIndex(0);
                        payload.transform.parent = layer.transform;

                        payload.transform.localPosition = instance.localPosition;
                        payload.transform.localScale = instance.localScale;
                        payload.transform.localEulerAngles = new Vector3(0, 0, -instance.localRotation);
                    }
                }
                else if (instance.points != null && instance.points.Length != 0)
                {
                    // Shape branch: the mesh is built from the instance's points.
                    payload = new GameObject(instance.name);

                    payload.transform.localPosition = instance.localPosition;
                    payload.transform.localScale = instance.localScale;
                    payload.transform.localEulerAngles = new Vector3(0, 0, -instance.localRotation);

                    payload.transform.parent = layer.transform;
                    payload.transform.SetSiblingIndex(0);

                    MeshFilter mf = payload.AddComponent<MeshFilter>();
                    MeshRenderer mr = payload.AddComponent<MeshRenderer>();

                    // Assigning mf.mesh makes sharedMesh refer to this same new mesh, so the
                    // sharedMesh calls below fill it.
                    mf.mesh = new Mesh();

                    List<int> triangles = null;
                    List<Vector3> vertices = null;
                    List<Color> colors = null;
                    List<Vector2> uvs = null;

                    instance.GetShapeTriangles(out triangles, out vertices, out colors, out uvs);

                    Layer layerComponent = layer.GetComponent<Layer>();
                    // The mask material is needed if this layer, or any Layer on parent or its
                    // ancestors, is a mask. GetComponentsInParent includes parent itself.
                    bool mask = false;

                    if (layerComponent.mask)
                    {
                        mask = true;
                    }

                    foreach (Layer comp in parent.GetComponentsInParent<Layer>())
                    {
                        if (comp.mask)
                        {
                            mask = true;
                        }
                    }

                    // Both branches upload the same data and differ only in material. Vertices are
                    // set before triangles because triangle indices are checked against the vertex
                    // count.
                    if (mask)
                    {
                        mf.sharedMesh.subMeshCount = 1;
                        mf.sharedMesh.SetVertices(vertices);
                        mf.sharedMesh.SetColors(colors);

                        mf.sharedMesh.SetUVs(0, uvs);

                        mf.sharedMesh.SetTriangles(triangles.ToArray(), 0);

                        mr.material = loader.shapeMaskMaterial;
                    }
                    else
                    {
                        mf.sharedMesh.subMeshCount = 1;
                        mf.sharedMesh.SetVertices(vertices);
                        mf.sharedMesh.SetColors(colors);
                        mf.sharedMesh.SetTriangles(triangles.ToArray(), 0);
                        mf.sharedMesh.SetUVs(0, uvs);

                        mr.material = loader.shapeMaterial;
                    }
                }
            }

            // Final uniqueness pass on the payload's own name, skipping the payload itself.
            // Candidates are name + "_" + i, so "Hero.xml" becomes "Hero.xml_0", then
            // "Hero.xml_1".
            if (payload != null)
            {
                string nameString = payload.name;
                
                bool nameTaken = true;

                int i = 0;

                while (nameTaken)
                {
                    nameTaken = false;

                    for (int j = 0; j < layer.transform.childCount; j++)
                    {
                        GameObject go = layer.transform.GetChild(j).gameObject;

                        if (go != payload)
                        {
                            if (nameString == go.name)
                            {
                                nameTaken = true;
                                break;
                            }
                        }
                    }

                    if (nameTaken)
                    {
                        nameString = payload.name + "_" + i;
                        i++;
                    }
                }

                payload.name = nameString;

                objectList.Add(payload);
            }
        }

        frame.objects = objectList.ToArray();
    }
}

/// <summary>
/// Data for one timeline layer: its frames, its guide, sound and mask flags, and the name stored in
/// maskLayer.
/// </summary>
[System.Serializable]
public class InternalLayer
{
    public string name;

    /// <summary>
    /// Sound and guide layers are left out of InternalSymbol.GetLength.
    /// </summary>
    public bool sound;
    public bool guide;

    public bool mask;
    public bool inverseMask;
    /// <summary>
    /// Copied into Layer.layerMask. Open compares it across consecutive layers to decide where to
    /// add a stencil-clear quad.
    /// </summary>
    public string maskLayer;

    public bool visible = true;

    public List<InternalFrame> frames = new List<InternalFrame>();
    public float overrideTime = -1;

    /// <summary>
    /// -1 marks the cache as not computed yet.
    /// </summary>
    private float lengthCache = -1;

    public InternalLayer()
    {
    }

    /// <summary>
    /// The length is the largest index + duration over all frames. Frames (0,10) and (10,5) give
    /// 15, and no frames give 0. The value is cached on the first call, so frames changed
    /// afterwards don't alter the result.
    /// </summary>
    public float GetLength()
    {
        if (lengthCache != -1)
            return lengthCache;

        float totalLength = 0;

        for(int i = 0; i < frames.Count; i++)
        {
            InternalFrame frame = frames[i];

            if (frame.index + frame.duration > totalLength)
            {
                totalLength = frame.index + frame.duration;
            }
        }

        lengthCache = totalLength;

        return totalLength;
    }

    /// <summary>
    /// Setting the Layer component's name renames its GameObject to uniqueName. The caller is
    /// responsible for parenting the result, and parent is passed on so shapes can check ancestor
    /// layers for masking.
    /// </summary>
    public GameObject Create(FLALoader loader, GameObject parent,string path, string uniqueName)
    {
        GameObject obj = new GameObject();

        Layer layer = obj.AddComponent<Layer>();
        layer.guide = this.guide;

        layer.name = uniqueName;

        layer.mask = this.mask;

        if (maskLayer != null)
        {
            layer.layerMask = maskLayer;
        }

        foreach (InternalFrame frame in frames)
        {
            frame.Create(obj, parent, loader,path);
        }

        return obj;
    }

    /// <summary>
    /// Showing a layer also clears guide, so the layer counts toward InternalSymbol.GetLength
    /// again. Hiding a layer leaves guide unchanged.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (visible == true)
        {
            this.guide = false;
            this.visible = true;
        }
        else
        {
            this.visible = false;
        }
    }
}

/// <summary>
/// A named symbol made of layers. It can be instantiated as a GameObject, deep-copied, and measured
/// in frames.
/// </summary>
[System.Serializable]
public class InternalSymbol
{
    /// <summary>
    /// Stored flag, separate from the HasMotionTween method, which computes the answer fresh each
    /// time.
    /// </summary>
    [SerializeField]
    public bool hasMotionTween;

    public string name;
    public List<InternalLayer> layers = new List<InternalLayer>();

    public InternalSymbol()
    {
    }

    /// <summary>
    /// Depth-first search: returns true on the first frame with a valid tween, either here or in
    /// any loaded symbol that an instance resolves to. Symbol nesting must be acyclic, because the
    /// recursion keeps no record of visited symbols.
    /// </summary>
    public bool HasMotionTween(FLALoader loader)
    {
        foreach (InternalLayer layer in layers)
        {
            foreach (InternalFrame frame in layer.frames)
            {
                if (frame.tween != null && frame.tween.IsValid())
                {
                    return true;
                }

                foreach(InternalInstance instance in frame.objects)
                {
                    string instanceName = instance.instancename + ".xml";

                    foreach (InternalSymbol symbol in loader.loadedSymbols)
                    {
                        if (symbol.name == instanceName)
                        {
                            if (symbol.HasMotionTween(loader))
                            {
                                return true;
                            }
                        }
                    }
                }
             }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the layers, frames and instances as new objects. Tweens, sprites, points, materials
    /// and the instance's symbol are assigned as they are rather than rebuilt. Instances that
    /// resolve to a loaded symbol get local = true and their own recursive copy, which replaces the
    /// assigned symbol.
    /// </summary>
    public InternalSymbol MakeLocalCopy(FLALoader loader)
    {
        InternalSymbol copy = new InternalSymbol();

        copy.name = this.name;
        copy.hasMotionTween = this.hasMotionTween;

        foreach(InternalLayer layer in layers)
        {
            InternalLayer local = new InternalLayer();
            local.name = layer.name;

            local.guide = layer.guide;
            local.visible = layer.visible;

            local.maskLayer = layer.maskLayer;
            local.mask = layer.mask;

            foreach (InternalFrame frame in layer.frames)
            {
                InternalFrame fr = new InternalFrame();
                fr.index = frame.index;
                fr.duration = frame.duration;
                fr.name = frame.name;
                fr.tween = frame.tween;
                fr.soundName = frame.soundName;

                List<InternalInstance> objs = new List<InternalInstance>();

                foreach (InternalInstance instance in frame.objects)
                {
                    string instanceName = instance.instancename + ".xml";

                    InternalInstance nInstance = new InternalInstance();
                    nInstance.localPosition = instance.localPosition;
                    nInstance.localScale = instance.localScale;
                    nInstance.localRotation = instance.localRotation;
                    nInstance.instancename = instance.instancename;
                    nInstance.name = instance.name;
                    nInstance.firstFrame = instance.firstFrame;
                    nInstance.cacheBitmap = instance.cacheBitmap;
                    nInstance.loop = instance.loop;
                    nInstance.transformationPoint = instance.transformationPoint;
                    nInstance.text = instance.text;
                    nInstance.font = instance.font;
                    nInstance.color = instance.color;
                    nInstance.height = instance.height;
                    nInstance.alignment = instance.alignment;
                    nInstance.left = instance.left;
                    nInstance.top = instance.top;
                    nInstance.width = instance.width;
                    nInstance.size = instance.size;
                    nInstance.sprite = instance.sprite;
                    nInstance.symbol = instance.symbol;
                    nInstance.material = instance.material;
                    nInstance.maskMaterial = instance.maskMaterial;
                    nInstance.points = instance.points;
                    nInstance.tintColor = instance.tintColor;
                    nInstance.tintMultiplier = instance.tintMultiplier;
                    nInstance.solidColor = instance.solidColor;

                    // The first matching loaded symbol wins, as in InternalFrame.Create.
                    foreach (InternalSymbol symbol in loader.loadedSymbols)
                    {
                        if (symbol.name == instanceName)
                        {
                            nInstance.local = true;
                            nInstance.symbol = symbol.MakeLocalCopy(loader);
                            break;
                        }
                    }

                    objs.Add(nInstance);
                }

                fr.objects = objs.ToArray();

                local.frames.Add(fr);
            }

            copy.layers.Add(local);
        }

        return copy;
    }

    /// <summary>
    /// Creates one child object per layer under obj, in list order. Each layer name is made unique
    /// among obj's existing children, and a stencil-clear quad is added where a run of layers with
    /// a maskLayer begins.
    /// </summary>
    public void Open(GameObject obj, FLALoader loader, string path)
    {
        // next stays 0 here, so every layer is placed at z = 0.
        float next = 0;

        // Holds the previous layer's maskLayer, because both branches at the end of the loop
        // assign it.
        string maskedLayer = string.Empty;

        foreach (InternalLayer layer in layers)
        {
            int i = 0;
            bool unique = false;

            string nameString = layer.name;

            // Candidates are the layer name, then name_0, then name_1. For example, "Bg" is taken,
            // so "Bg_0" is tried next.
            while (!unique)
            {
                unique = true;

                for (int j = 0; j < obj.transform.childCount; j++)
                {
                    if (obj.transform.GetChild(j).gameObject.name == nameString)
                    {
                        unique = false;
                        break;
                    }
                }

                if (!unique)
                {
                    nameString = layer.name + "_" + i;
                }

                i++;
            }

            // The path is extended with the unique layer name. Frames use it to build sub-paths
            // for their nested symbols.
            GameObject payload = layer.Create(loader, obj, path + "/" + nameString, nameString);
            payload.transform.parent = obj.transform;
            payload.transform.localPosition = new Vector3(0, 0, next);
            payload.transform.localScale = Vector3.one;
            payload.transform.localRotation = Quaternion.identity;

            // Only the first of consecutive layers with a maskLayer gets the quad. For layers A
            // (none), B ("M") and C ("M"), B gets it and C does not, because maskedLayer is
            // already "M" when C is reached.
            if (!string.IsNullOrEmpty(layer.maskLayer) && string.IsNullOrEmpty(maskedLayer))
            {
                List<Vector3> vertices = new List<Vector3>(4);
                List<Vector2> uvs = new List<Vector2>(4);
                List<Vector4> tint = new List<Vector4>(4);
                List<Color> colors = new List<Color>(4);

                List<int> triangles = new List<int>(6);

                Material material = FLALoader.GetStencilTestAndWriteMaterialForClear(FLALoader.Loader.stencilClearMaterial, 1, 1);

                // The lists are still empty here, so oldVertexCount is 0 and the indices are 0 to 3.
                int oldVertexCount = colors.Count;

                // Four corners of a quad spanning -1 to 1 in X and Y at Z 0.
                vertices.Add(new Vector3(-1, -1, 0));
                vertices.Add(new Vector3(1, -1, 0));
                vertices.Add(new Vector3(-1, 1, 0));
                vertices.Add(new Vector3(1, 1, 0));

                colors.Add(Color.white);
                colors.Add(Color.white);
                colors.Add(Color.white);
                colors.Add(Color.white);

                tint.Add(Vector4.zero);
                tint.Add(Vector4.zero);
                tint.Add(Vector4.zero);
                tint.Add(Vector4.zero);

                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);
                uvs.Add(Vector2.zero);

                // Two triangles, (0,1,2) and (2,1,3), cover the quad.
                triangles.Add(oldVertexCount + 0); triangles.Add(oldVertexCount + 1); triangles.Add(oldVertexCount + 2);
                triangles.Add(oldVertexCount + 2); triangles.Add(oldVertexCount + 1); triangles.Add(oldVertexCount + 3);

                // An existing renderer or filter on the layer object is reused, and one is added
                // only when missing.
                MeshRenderer mr = payload.GetComponent<MeshRenderer>();
                MeshFilter mf = payload.GetComponent<MeshFilter>();

                if (mr == null)
                {
                    mr = payload.AddComponent<MeshRenderer>();
                }

                if (mf == null)
                {
                    mf = payload.AddComponent<MeshFilter>();
                }

                Mesh mesh = new Mesh();

                mesh.Clear();
                mesh.MarkDynamic();

                mesh.SetVertices(vertices);
                mesh.SetUVs(0, uvs);
                mesh.SetColors(colors);
                // Tint goes into UV channel 1 as a zero Vector4 for each vertex.
                mesh.SetUVs(1, tint);
                mesh.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);

                mr.material = material;

                mf.mesh = mesh;

                // The layer component keeps a reference to this renderer.
                payload.GetComponent<Layer>().mr = mr;

                maskedLayer = layer.maskLayer;
            }
            else
            {
                maskedLayer = layer.maskLayer;
            }
        }
    }

    /// <summary>
    /// The root object takes the symbol name without its folder prefix. While loader.tmpParent is
    /// set, an existing object found by FindBase(path) that has a SymbolInstance decides open from
    /// its opened flag. Layers are built before the SymbolInstance is added, and that component
    /// references this symbol object itself.
    /// </summary>
    public GameObject Create(FLALoader loader, bool open, string path)
    {
        GameObject obj = new GameObject();
        obj.name = name;

        if (obj.name.LastIndexOf("/") != -1)
        {
            obj.name = obj.name.Substring(obj.name.LastIndexOf("/") + 1);
        }

        if (loader.tmpParent != null)
        {
            GameObject baseObject = loader.FindBase(path);

            if (baseObject != null && baseObject.GetComponent<SymbolInstance>() != null)
            {
                SymbolInstance ins = baseObject.GetComponent<SymbolInstance>();

                open = ins.opened;
            }
        }
        
        if (open)
        {
            Open(obj, loader, path);
        }

        SymbolInstance symbolInstance = obj.AddComponent<SymbolInstance>();

        symbolInstance.symbol = this;
        symbolInstance.loader = loader;
        symbolInstance.open = open;
        symbolInstance.opened = open;

        return obj;
    }

    /// <summary>
    /// Largest layer length over layers that are neither guide nor sound, or 0 if there are none.
    /// For example, layers of lengths 12 and 30 where the 30 layer is a guide give 12.
    /// </summary>
    public float GetLength()
    {
        float length = 0;

        for (int i = 0; i < layers.Count; i++)
        {
            InternalLayer layer = layers[i];

            if (layer.guide == false && layer.sound == false)
            {
                if (layer.GetLength() > length)
                {
                    length = layer.GetLength();
                }
            }
        }

        return length;
    }
}

/// <summary>
/// Serializable pair of a key string and a value string.
/// </summary>
[System.Serializable]
public class Bitmap
{
    public string key;
    public string value;
    
    public Bitmap(string key, string value)
    {
        this.key = key;
        this.value = value;
    }
}
