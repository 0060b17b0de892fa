/*
 * Renders a nested symbol tree of layers, frames and object instances either into one dynamic mesh
 * on this GameObject or, when opened, through child Layer objects. Each Update first syncs the
 * open state, then redraws if the update flag is set, then advances playbackTime while playing and
 * calls UpdateFla. In mesh mode UpdateFla clears the static shared vertex, color, UV, tint and
 * submesh buffers and calls RenderSymbol, which recurses through nested symbols and batches
 * consecutive triangles that share a material into submeshes, adding stencil clear quads around
 * mask layers. The edit methods walk the same tree to change instance or layer data and then set
 * update so the next Update redraws it. Because the buffers are static, each mesh is built
 * completely and uploaded within one UpdateFla call before any other instance reuses them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Fla
{
    /// <summary>
    /// Runs Awake, Start, OnEnable and Update in the editor as well, so changes to fields such as
    /// open or firstFrame show without entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class SymbolInstance : MonoBehaviour
    {

        #region Variables

        /// <summary>
        /// Root RGBA multiplier handed to RenderSymbol; each shape vertex color is multiplied by it
        /// component-wise, and at every frame its w is also multiplied by that frame's tween alpha
        /// before being applied.
        /// </summary>
        [SerializeField]
        public Vector4 instanceColor = Vector4.one;

        /// <summary>
        /// Root tint handed to RenderSymbol as the default tween tint; it ends up in UV channel 1
        /// of every vertex unless a tween tint or an instance tint replaces it lower down.
        /// </summary>
        [SerializeField]
        public Vector4 tintColor = Vector4.one;

        /// <summary>
        /// Time, in frames, that is drawn while not playing once lastFrame has been reset to -1;
        /// during playback Update overwrites it with playbackTime on every frame, so after playback
        /// stops it still holds the last played time.
        /// </summary>
        [SerializeField]
        public float firstFrame = 0f;

        [SerializeField]
        public Vector3 initPosition = Vector3.zero;

        [SerializeField]
        public Vector3 initScale = Vector3.one;

        [SerializeField]
        public Quaternion initRotation = Quaternion.identity;

        [SerializeField]
        public Vector3 transformationPoint = Vector3.zero;

        /// <summary>
        /// Requested state: true shows the symbol as child Layer objects, false as one mesh.
        /// CheckOpenClose compares it with opened and switches only when the two differ.
        /// </summary>
        [SerializeField]
        public bool open = false;

        [SerializeField]
        public Loop loop = Loop.Loop;

        /// <summary>
        /// Actual state that CheckOpenClose last built; UpdateFla uses it to choose between
        /// forwarding to child Layers and building the mesh.
        /// </summary>
        public bool opened = false;
        public bool disableTransformAnim = false;
        public bool disablePositionAnim = false;

        /// <summary>
        /// Root of the data tree every edit method walks and every render starts from; MakeLocal
        /// swaps it for the object returned by MakeLocalCopy.
        /// </summary>
        [HideInInspector]
        public InternalSymbol symbol;
        /// <summary>
        /// Provides sprites, fonts and nested symbols during rendering; it must be assigned for
        /// lazy sprite, symbol and font lookups to work.
        /// </summary>
        public FLALoader loader;
        /// <summary>
        /// Dirty flag: set by the edit methods and property setters, consumed and cleared at the
        /// end of Update's redraw step; UpdateFla also redraws whenever it is true.
        /// </summary>
        public bool update = false;
        /// <summary>
        /// Set when non-looping playback reaches its end in either direction; Play and PlayReverse
        /// clear it.
        /// </summary>
        public bool animFinished = false;

		/// <summary>
		/// Mesh reused across redraws and assigned to the MeshFilter; when it is null, as after
		/// ResetMesh or MakeLocal, the next build creates a new one.
		/// </summary>
		public Mesh myMesh;


		public bool debugEnabled = false;
        /// <summary>
        /// Decides whether RenderSymbol collects sound frames; in open mode it is passed on to each
        /// child Layer instead.
        /// </summary>
        private bool soundEffectsEnabled = false;

        /// <summary>
        /// Filter of layer names for sound triggers; null means every layer. The enable and disable
        /// methods below replace it.
        /// </summary>
        public List<string> soundLayers = null;

        /// <summary>
        /// Keeps MakeLocal from running more than once for this instance, which also stops the
        /// recursion over child instances from coming back to this one.
        /// </summary>
        public bool localized = false;

        /// <summary>
        /// Only forwarded to child Layers in open mode; mesh mode always calls PlaySoundRandom.
        /// </summary>
        public bool randomizeSoundEffects = true;

        /// <summary>
        /// One-shot callback for the end of non-looping playback; every Play and PlayReverse clears
        /// it, so the overloads that take a callback set it after starting.
        /// </summary>
        private AnimFinisedDelegate animFinisedDelegate = null;

        /// <summary>
        /// Base stencil indices for the root render; UpdateFla adds one to the test index when the
        /// instance is masked and to the write index when its parent Layer is a mask.
        /// </summary>
        [HideInInspector]
        public int stencilWriteStart = 0;
        [HideInInspector]
        public int stencilTestStart = 0;

        /// <summary>
        /// Stage.UpdateFrame value at the last UpdateFla call, used only to count more than one
        /// render of this instance in the same stage frame.
        /// </summary>
        private int lastUpdate = 0;


        /// <summary>
        /// Time drawn by the last rebuild, or -1 when none is valid; it serves both as the change
        /// test in UpdateFla and as the previous time for sound triggers.
        /// </summary>
        public float lastFrame = -1;
        /// <summary>
        /// Current timeline position in frames while playing; Update moves it by Time.deltaTime *
        /// playbackFPS each frame.
        /// </summary>
        public float playbackTime = -1;

        public bool playing = false;
        public bool looping = false;

        /// <summary>
        /// Playback range in frames; a negative endTime makes Update use the full symbol length
        /// instead.
        /// </summary>
        public float startTime = -1;
        public float endTime = -1;

        /// <summary>
        /// Timeline frames advanced per second; a negative value plays backwards. It is not
        /// serialized, so it starts at 60 after every load.
        /// </summary>
        [System.NonSerialized]
        [HideInInspector]
        public float playbackFPS = 60;


        /// <summary>
        /// Shared build buffers, kept parallel so index i of each list describes the same vertex;
        /// every mesh build clears and refills them from the start.
        /// </summary>
        public static List<Vector3> vertices = new List<Vector3>(1000);
        public static List<Vector2> uvs = new List<Vector2>(1000);
        public static List<Vector4> tint = new List<Vector4>(1000);
        public static List<UnityEngine.Color> colors = new List<Color>(1000);

        /// <summary>
        /// Pool of submeshes reused between builds; only the first submeshIdx entries belong to the
        /// current build, and entries after that are left over from earlier builds.
        /// </summary>
        protected static List<SubMesh> submeshes = new List<SubMesh>(10);
        protected static int submeshIdx = 0;

        /// <summary>
        /// One draw batch: a material and the triangle indices into the shared vertex list that are
        /// drawn with it.
        /// </summary>
        public class SubMesh
        {
            public Material material;
            public List<int> indices = new List<int>(1000);

            public SubMesh(Material material)
            {
                this.material = material;
            }
        }

		private static int[] indexbuffer = new int[1000];

		/// <summary>
		/// Set in Start and again in UpdateFla to the MeshRenderer that the build writes its
		/// materials to.
		/// </summary>
		public UnityEngine.Renderer renderer;


        #endregion


        private bool maskedCache = false;
        private bool maskedSetup = false;
        //Checks if the instance or any parents are masked
        public bool Masked
        {
            get
            {
                if (!maskedSetup)
                {
                    maskedCache = false;
                    if (!string.IsNullOrEmpty(Layer.layerMask))
                    {
                        maskedCache = true;
                    }

                    Layer[] layers = GetComponentsInParent<Layer>();
                    foreach (Layer layer in layers)
                    {
                        if (!string.IsNullOrEmpty(layer.layerMask))
                        {
                            maskedCache = true;
                            break;
                        }
                    }
                }

                return maskedCache;
            }
        }

        /// <summary>
        /// Turns off sound collection and resets the layer filter to null, so a later plain enable
        /// covers all layers.
        /// </summary>
        public void DisableSoundEffects()
        {
            soundEffectsEnabled = false;
            soundLayers = null;
        }

        /// <summary>
        /// Enables sounds from every layer, since a null filter passes every layer name.
        /// </summary>
        public void EnableSoundEffects()
        {
            soundEffectsEnabled = true;
            soundLayers = null;
        }

        /// <summary>
        /// Enables sounds only from frames on layers named exactly as given, at any depth of
        /// nesting.
        /// </summary>
        public void EnableSoundEffectsOnLayer(string layer)
        {
            soundEffectsEnabled = true;
            soundLayers = new List<string>();
            soundLayers.Add(layer);
        }

        /// <summary>
        /// Copies the array into a new list, so later changes to the array have no effect on the
        /// filter.
        /// </summary>
        public void EnableSoundEffectsOnLayers(string[] layers)
        {
            soundEffectsEnabled = true;
            soundLayers = new List<string>(layers);
        }

        /// <summary>
        /// Keeps the given list itself, so later additions to or removals from that list change
        /// which layers trigger sounds.
        /// </summary>
        public void EnableSoundEffectsOnLayers(List<string> layers)
        {
            soundEffectsEnabled = true;
            soundLayers = layers;
        }

        private Layer layer = null;
        /// <summary>
        /// Parent transform's Layer component, looked up on first use and cached; it needs a parent
        /// transform, and it is looked up again while the cached value is null.
        /// </summary>
        public Layer Layer
        {
            get
            {
                if (layer == null)
                {
                    layer = transform.parent.GetComponent<Layer>();
                }

                return layer;
            }
        }

		/// <summary>
		/// Forces the next mesh build to create a new Mesh instead of clearing and refilling the
		/// current one.
		/// </summary>
		public void ResetMesh() {
			myMesh = null;
		}

        /// <summary>
        /// Lets the loader set up this instance before it is first drawn, but only when a loader
        /// has already been assigned.
        /// </summary>
        void Awake()
        {
			if (loader != null) {
				loader.InitSymbolIntance (this);
			}
        }

        /// <summary>
        /// Renders at once so the mesh exists before the first frame, then fetches the renderer; in
        /// mesh mode UpdateFla has already assigned it by then.
        /// </summary>
        void Start()
        {
            Update();
            renderer = GetComponent<UnityEngine.Renderer>();
        }

        /// <summary>
        /// Redraws as soon as the component is enabled instead of waiting for the next Update.
        /// </summary>
        void OnEnable()
        {
            Update();
        }


		/// <summary>
		/// Replaces symbol with the result of MakeLocalCopy, then forces a redraw into a new mesh
		/// at firstFrame and repeats this for every SymbolInstance below. GetComponentsInChildren
		/// includes this object, hence the self check; setting localized first also stops any
		/// re-entry.
		/// </summary>
		virtual public void MakeLocal()
		{
			if (!localized)
			{
				localized = true;
				symbol = symbol.MakeLocalCopy(loader);
				update = true;
				myMesh = null;
				lastFrame = -1;
				SymbolInstance[] instances = GetComponentsInChildren<SymbolInstance>();

				foreach (SymbolInstance instance in instances)
				{
					if (instance != this)
						instance.MakeLocal();
				}

				
			}
		}


        #region Getters/Setters

        /// <summary>
        /// Depth-first search for layers with the given name, descending only into objects marked
        /// local that have a symbol. A nested symbol placed in several frames or objects is
        /// searched again each time, so its matching layers can appear more than once in the
        /// result.
        /// </summary>
        List<InternalLayer> GetLayers(string layerName, InternalSymbol s)
        {
            List<InternalLayer> layers = new List<InternalLayer>();

            foreach (var layer in s.layers)
            {
                if (layer.name == layerName)
                {
                    layers.Add(layer);
                }

                foreach (var frame in layer.frames)
                {
                    foreach (var o in frame.objects)
                    {
                        if (!o.local || o.symbol == null)
                            continue;

                        List<InternalLayer> _layers = GetLayers(layerName, o.symbol);

                        if (_layers.Count != 0)
                        {
                            layers.AddRange(_layers);
						}
                    }
                }
            }

            return layers;
        }

        /// <summary>
        /// Sets visibility on layers named layer; with childOnly true only the layers of s itself
        /// change, while false also descends into local nested symbols of every frame. Hidden
        /// layers are skipped in RenderSymbol but still update the mask counters.
        /// </summary>
        void LayerVisible(InternalSymbol s, string layer, bool visible, bool childOnly)
        {

            foreach (var l in s.layers)
            {
                if (l.name == layer)
                {
                    l.SetVisible(visible);
                }

                if (!childOnly)
                {

                    foreach (var f in l.frames)
                    {
                        foreach (var o in f.objects)
                        {
                            if (!o.local || o.symbol == null)
                                continue;

                            LayerVisible(o.symbol, layer, visible, childOnly);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds every object whose instance name matches, at any depth, since it recurses into
        /// each object that has a symbol, local or not, and gives it the new sprite with fresh
        /// materials using the old shaders and the new texture.
        /// </summary>
        void ReplaceImage(InternalSymbol s, string name, Sprite sprite, bool calcNewSize, bool resetPosition, Vector3 newPosition)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.instancename == name)
                        {
                            // A sprite that has not been drawn yet is fetched here so its current
                            // size and materials are known before they are replaced.
                            if (o.sprite == null)
                            {
                                var packedSprite = loader.FindSprite(o.instancename, o.cacheBitmap);
                                if (packedSprite != null)
                                {
                                    o.material = packedSprite.Second.material;
                                    o.maskMaterial = packedSprite.Second.maskMaterial;
                                    o.sprite = new InternalSprite(packedSprite.First);
                                }
                            }

                            // Keeps the displayed size: the new scale is the old scale times old
                            // size in units over new size in units, for each axis. Example: old
                            // sprite 100 px at 100 ppu is 1 unit, new sprite 200 px at 100 ppu is
                            // 2 units, so an x scale of 1 becomes 0.5.
                            if (calcNewSize)
                            {
                                o.localScale = new Vector3(o.localScale.x * o.sprite.sprite.rect.width / o.sprite.sprite.pixelsPerUnit / (sprite.rect.width / sprite.pixelsPerUnit), o.localScale.y * o.sprite.sprite.rect.height / o.sprite.sprite.pixelsPerUnit / (sprite.rect.height / sprite.pixelsPerUnit), 1);
                            }
                            else
                            {
                                o.localScale = Vector3.one;
                            }

                            if (resetPosition)
                            {
                                o.localPosition = newPosition;
                            }

                            o.sprite = new InternalSprite(sprite);

                            o.material = new Material(o.material.shader);
                            o.material.mainTexture = sprite.texture;

                            o.maskMaterial = new Material(o.maskMaterial.shader);
                            o.maskMaterial.mainTexture = sprite.texture;

                            // Makes AddSprite negate each vertex y before transforming it, so
                            // replaced sprites are always drawn with this flip.
                            o.flipVertical = true;
                        }


                        if (o.symbol != null)
                        {
                            ReplaceImage(o.symbol, name, sprite, calcNewSize, resetPosition, newPosition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For objects on the named layer whose symbol has the given name, looks up a frame by
        /// label in that symbol and holds it there as a single frame. If the label appears more
        /// than once the last match wins; if it is missing, firstFrame stays unchanged but the loop
        /// mode still becomes SingleFrame.
        /// </summary>
        void SetSymbolFrame(InternalSymbol s, string symbolName, string layerName, string frame)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (l.name == layerName && o.symbol != null && o.symbol.name == symbolName)
                        {
                            foreach (var _l in o.symbol.layers)
                            {
                                foreach (var _f in _l.frames)
                                {
                                    if (_f.name == frame)
                                    {
                                        o.firstFrame = _f.index;
                                    }
                                }
                            }
                            o.loop = Loop.SingleFrame;
                        }

                        // The match above checks any object, but the search only goes deeper
                        // through local objects that have a symbol.
                        if (!o.local || o.symbol == null)
                            continue;

                        SetSymbolFrame(o.symbol, symbolName, layerName, frame);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every layer with this name, at any depth through local symbols, as an inverse
        /// mask, so masked shapes on it use the inverse stencil material.
        /// </summary>
        void InvertMaskLayer(InternalSymbol s, string layerName)
        {

            foreach (var l in s.layers)
            {
                if (l.name == layerName)
                {
                    l.inverseMask = true;
                }

                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (!o.local || o.symbol == null)
                            continue;

                        InvertMaskLayer(o.symbol, layerName);
                    }
                }
            }
        }

        /// <summary>
        /// Same label lookup as the layer-filtered overload, applied to matching objects on every
        /// layer.
        /// </summary>
        void SetSymbolFrame(InternalSymbol s, string symbolName, string frame)
        {
            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.symbol != null && o.symbol.name == symbolName)
                        {
                            foreach (var _l in o.symbol.layers)
                            {

                                foreach (var _f in _l.frames)
                                {
                                    if (_f.name == frame)
                                    {
                                        o.firstFrame = _f.index;
                                    }
                                }
                            }
                            o.loop = Loop.SingleFrame;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        SetSymbolFrame(o.symbol, symbolName, frame);
                    }
                }
            }
        }

        /// <summary>
        /// Holds matching objects on the named layer at a numeric frame, with no label lookup.
        /// </summary>
        void SetSymbolFrame(InternalSymbol s, string symbolName, string layerName, float frame)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (l.name == layerName && o.symbol != null && o.symbol.name == symbolName)
                        {
                            o.firstFrame = frame;
                            o.loop = Loop.SingleFrame;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        SetSymbolFrame(o.symbol, symbolName, layerName, frame);
                    }
                }
            }
        }

        /// <summary>
        /// Holds every object whose symbol has this name at the given frame, on any layer, through
        /// local nesting.
        /// </summary>
        void SetSymbolFrame(InternalSymbol s, string symbolName, float frame)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.symbol != null && o.symbol.name == symbolName)
                        {
                            o.firstFrame = frame;
                            o.loop = Loop.SingleFrame;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        SetSymbolFrame(o.symbol, symbolName, frame);
                    }
                }
            }
        }

        /// <summary>
        /// Sets text flags on objects with this instance name; it recurses into every object that
        /// has a symbol, not only local ones.
        /// </summary>
        void SetTextFlags(InternalSymbol s, string name, TextFlags flags)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.instancename == name)
                        {
                            o.flags = flags;
                        }

                        if (o.symbol != null)
                        {
                            SetTextFlags(o.symbol, name, flags);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the stored text of matching objects at any depth; a localization value for the
        /// object's key still takes precedence when it is drawn.
        /// </summary>
        void SetText(InternalSymbol s, string name, string text)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.instancename == name)
                        {
                            o.text = text;
                        }

                        if (o.symbol != null)
                        {
                            SetText(o.symbol, name, text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pins layers with this name to one time, at any depth through local symbols; RenderSymbol
        /// uses that time for both drawing and sound, and passing -1 removes the pin.
        /// </summary>
        void LayerTime(InternalSymbol s, string layer, float time)
        {

            foreach (var l in s.layers)
            {
                if (l.name == layer)
                {
                    l.overrideTime = time;
                }

                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (!o.local || o.symbol == null)
                            continue;

                        LayerTime(o.symbol, layer, time);
                    }
                }
            }
        }

        /// <summary>
        /// Moves objects whose name matches and sets disableTween, so RenderSymbol skips the frame
        /// tween for them entirely, not only its position.
        /// </summary>
        void SymbolPosition(InternalSymbol s, string symbolName, Vector3 localPosition)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.name == symbolName)
                        {
                            o.localPosition = localPosition;
                            o.disableTween = true;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        SymbolPosition(o.symbol, symbolName, localPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the primitive type only on shapes with more than 8 points in the frame whose start
        /// index equals frameindex on the named layer.
        /// </summary>
        void ShapePrimitive(InternalSymbol s, string layerName, int frameindex, InternalInstance.PrimitiveType primitiveType)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (l.name == layerName && f.index == frameindex && o.points != null && o.points.Length > 8)
                        {
                            o.primitveType = primitiveType;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        ShapePrimitive(o.symbol, layerName, frameindex, primitiveType);
                    }
                }
            }
        }

        /// <summary>
        /// Sets scale on shapes with any points, in the frame that starts exactly at frameindex on
        /// the named layer; an active tween still replaces that scale when drawn.
        /// </summary>
        void ShapeScale(InternalSymbol s, string layerName, int frameindex, Vector3 scale)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (l.name == layerName && f.index == frameindex && o.points != null && o.points.Length != 0)
                        {
                            o.localScale = scale;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        ShapeScale(o.symbol, layerName, frameindex, scale);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the base position of shapes in the frame starting exactly at frameindex; an active
        /// tween adds its own position offset on top.
        /// </summary>
        void ShapePosition(InternalSymbol s, string layerName, int frameindex, Vector3 position)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (l.name == layerName && f.index == frameindex && o.points != null && o.points.Length != 0)
                        {
                            o.localPosition = position;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        ShapePosition(o.symbol, layerName, frameindex, position);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SymbolPosition this leaves disableTween alone, so a valid tween on the frame
        /// still overrides the new scale.
        /// </summary>
        void SymbolScale(InternalSymbol s, string symbolName, Vector3 localScale)
        {

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.name == symbolName)
                        {
                            o.localScale = localScale;
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        SymbolScale(o.symbol, symbolName, localScale);
                    }
                }
            }
        }

        /// <summary>
        /// Collects objects whose name, not instance name, matches, descending only through local
        /// symbols; an object reached along several paths appears once per path.
        /// </summary>
        List<InternalInstance> GetSymbols(string symbolName, InternalSymbol s)
        {
            List<InternalInstance> instances = new List<InternalInstance>();

            foreach (var l in s.layers)
            {
                foreach (var f in l.frames)
                {
                    foreach (var o in f.objects)
                    {
                        if (o.name == symbolName)
                        {
                            instances.Add(o);
                        }

                        if (!o.local || o.symbol == null)
                            continue;

                        List<InternalInstance> _instances = GetSymbols(symbolName, o.symbol);

                        if (_instances.Count != 0)
                        {
                            instances.AddRange(_instances);
                        }
                    }
                }
            }

            return instances;
        }

        /// <summary>
        /// Returns the live objects, so changes made to them directly are only drawn after
        /// something sets update, for example one of the setters below.
        /// </summary>
        public InternalInstance[] GetSymbols(string symbolName)
        {
            return GetSymbols(symbolName, symbol).ToArray();
        }

        /// <summary>
        /// Returns live layer objects from the same search, with the same need for a later update.
        /// </summary>
        public InternalLayer[] GetLayers(string layerName)
        {
            return GetLayers(layerName, symbol).ToArray();
        }

        /// <summary>
        /// Each public setter below edits the tree through its private overload and then sets
        /// update, so the change is drawn on the next Update and not at once.
        /// </summary>
        public void SetShapePrimitive(string layerName, int frameindex, InternalInstance.PrimitiveType primitiveType)
        {
            ShapePrimitive(symbol, layerName, frameindex, primitiveType);
            update = true;
        }

        public void SetShapeScale(string layerName, int frameindex, Vector3 scale)
        {
            ShapeScale(symbol, layerName, frameindex, scale);
            update = true;
        }

        public void SetShapePosition(string layerName, int frameindex, Vector3 position)
        {
            ShapePosition(symbol, layerName, frameindex, position);
            update = true;
        }

        public void SetSymbolPosition(string symbolName, Vector3 localPosition)
        {
            SymbolPosition(symbol, symbolName, localPosition);
            update = true;
        }

        public void SetSymbolScale(string symbolName, Vector3 localScale)
        {
            SymbolScale(symbol, symbolName, localScale);
            update = true;
        }

        public void SetLayerTime(string layer, float time)
        {
            LayerTime(symbol, layer, time);
            update = true;
        }

        /// <summary>
        /// Passes childOnly true, which limits the change to the root symbol's own layers.
        /// </summary>
        public void SetChildLayerVisible(string layer, bool visible)
        {
            LayerVisible(symbol, layer, visible, true);
            update = true;
        }

        /// <summary>
        /// Passes childOnly false, which also changes same-named layers in local nested symbols.
        /// </summary>
        public void SetLayerVisible(string layer, bool visible)
        {
            LayerVisible(symbol, layer, visible, false);
            update = true;
        }

        public void SetSymbolFrameOnLayer(string symbolName, string layerName, float frame)
        {
            SetSymbolFrame(symbol, symbolName, layerName, frame);
            update = true;
        }

        public void SetSymbolFrame(string symbolName, float frame)
        {
            SetSymbolFrame(symbol, symbolName, frame);
            update = true;
        }

        public void SetSymbolFrame(string symbolName, string frame)
        {
            SetSymbolFrame(symbol, symbolName, frame);
            update = true;
        }

        public void InvertMaskLayer(string layer)
        {
            InvertMaskLayer(symbol, layer);
            update = true;
        }

        /// <summary>
        /// Swaps the sprite of every object with this instance name, including ones in nested
        /// symbols that are not local.
        /// </summary>
        public void ReplaceImage(string name, Sprite sprite, bool calcNewSize, bool resetPosition, Vector3 newPosition)
        {
            ReplaceImage(symbol, name, sprite, calcNewSize, resetPosition, newPosition);
            update = true;
        }

        public void SetText(string name, string text)
        {
            SetText(symbol, name, text);
            update = true;
        }

        public void SetTextFlags(string name, TextFlags flags)
        {
            SetTextFlags(symbol, name, flags);
            update = true;
        }

        #endregion


        /// <summary>
        /// Switches between the two display modes. Opening removes the mesh components and lets
        /// symbol.Open build child objects; closing removes every child that has a Layer component,
        /// and the next mesh build adds MeshRenderer and MeshFilter back.
        /// </summary>
        void CheckOpenClose()
        {
            if (open)
            {
                if (!opened)
                {
                    MeshRenderer renderer = GetComponent<MeshRenderer>();
                    MeshFilter meshFilter = GetComponent<MeshFilter>();

                    DestroyImmediate(renderer);
                    DestroyImmediate(meshFilter);

                    symbol.Open(gameObject, loader, string.Empty);
                    opened = true;
                    update = true;
                }
            }
            else
            {
                if (opened)
                {

                    // Children are gathered first and destroyed afterwards, because destroying
                    // them while looping over childCount would shift the indices and skip
                    // children.
                    List<GameObject> layers = new List<GameObject>();
                    for (int i = 0; i < transform.childCount; ++i)
                    {
                        GameObject child = transform.GetChild(i).gameObject;
                        if (child.GetComponent<Layer>() != null)
                        {
                            layers.Add(child);
                        }
                    }

                    foreach (GameObject l in layers)
                    {
                        DestroyImmediate(l);
                    }

                    opened = false;
                    update = true;
                }
            }
        }

        /// <summary>
        /// Order matters: the open state is synced first so the redraw below targets the right
        /// mode, and the dirty redraw runs before playback advances.
        /// </summary>
        virtual public void Update()
        {
            CheckOpenClose();

            if (update)
            {
                if (playing)
                {
                }
                else
                {
                    // A lastFrame of -1 means nothing valid has been drawn, which the FirstFrame
                    // setter and MakeLocal force, so the stored first frame is drawn; otherwise
                    // the last drawn time is drawn again with the new data.
                    if (lastFrame == -1)

                        UpdateFla(firstFrame);
                    else
                        UpdateFla(lastFrame);
                }

                update = false;
            }

            if (playing)
            {
                float playBackStart = 0;

                // Ends just before the full length so the time stays inside the last frame.
                // Example: a 30-frame symbol plays up to 29.999.
                float playBackEnd = symbol.GetLength() - (1.0f / 1000.0f);

                // A negative startTime or endTime falls back to the whole symbol; Play with no
                // range stores an endTime of -1.001, which is negative.
                if (startTime >= 0)
                {
                    playBackStart = startTime;
                }

                if (endTime >= 0)
                {
                    playBackEnd = endTime;
                }

                bool animationFinished = false;
                if (looping)
                {
                    // Wraps time within [start, end). Example: start 10, end 19.999, time 19.5 and
                    // 0.96 frames of advance: relative 10.46 is at least 9.999, so the pass counts
                    // as finished and wraps to 0.461, giving 10.461. The double modulo also wraps
                    // backward playback that goes below the start.
                    float playbackLength = (playBackEnd - playBackStart);
                    // A zero-length loop cannot use the modulo, which would give NaN. Time then
                    // holds at the start.
                    if (playbackLength != 0)
                    {
                        playbackTime -= playBackStart;
                        playbackTime += Time.deltaTime * playbackFPS;
                        if (playbackTime >= playbackLength || playbackTime < 0)
                        {
                            animationFinished = true;
                        }
                        playbackTime = (playbackTime % playbackLength + playbackLength) % playbackLength;
                        playbackTime = playbackTime + playBackStart;
                    }
                    else
                    {
                        playbackTime = playBackStart;
                    }
                }
                else
                {
                    // Play-once clamps into the range and stops when the clamped time meets the
                    // bound in the playback direction; a playbackFPS of zero never ends.
                    playbackTime = Mathf.Clamp(playbackTime + Time.deltaTime * playbackFPS, playBackStart, playBackEnd);
                    if (playbackFPS > 0 && playbackTime == playBackEnd)
                    {
                        playing = false;
                        animFinished = true;
                        animationFinished = true;
                        if (animFinisedDelegate != null)
                        {
                            // The callback is cleared before it is invoked, so the callback can
                            // start new playback with a new callback without having it wiped.
                            AnimFinisedDelegate del = animFinisedDelegate;
                            animFinisedDelegate = null;
                            del();
                        }
                    }
                    else if (playbackFPS < 0 && playbackTime == playBackStart)
                    {
                        playing = false;
                        animFinished = true;
                        animationFinished = true;
                        if (animFinisedDelegate != null)
                        {
                            AnimFinisedDelegate del = animFinisedDelegate;
                            animFinisedDelegate = null;
                            del();
                        }
                    }
                }

                // Keeps firstFrame equal to the played time so an update redraw or a stop shows
                // the current position.
                firstFrame = playbackTime;

                UpdateFla(playbackTime);

                // The component delegate, if any, is told about every loop wrap as well as about
                // the end of play-once.
                if (animationFinished && GetComponent<SymbolInstanceDelegate>() != null)
                    GetComponent<SymbolInstanceDelegate>().AnimationFinished();
            }


        }

        #region Render

        /// <summary>
        /// Appends a sprite's vertices, transformed by parentTransform, to the shared buffers and
        /// adds its triangles to the current submesh, or to a new one when the material changes.
        /// </summary>
        void AddSprite(Material material, InternalSprite sprite, Matrix4x4 parentTransform, InternalInstance instance, Vector4 color, Vector4 tintColor, bool flipVertical)
        {

            // Rows 0 and 1 include the x and y translation. Example: x scale 0.05 with no rotation
            // or x translation gives a row 0 sqrMagnitude of 0.0025, below 0.01, so the sprite is
            // not drawn.
            Vector4 xVec = parentTransform.GetRow(0);
            if (xVec.sqrMagnitude < 0.01f)
                return;
            Vector4 yVec = parentTransform.GetRow(1);
            if (yVec.sqrMagnitude < 0.01f)
                return;

            // Starts a new submesh only when the material differs from the last one, reusing
            // pooled entries when it can. Example: materials A, A, B, A give three submeshes. The
            // same check appears at every geometry append below.
            if (submeshIdx == 0 || submeshes[submeshIdx - 1].material != material)
            {
                submeshIdx++;
                if (submeshes.Count < submeshIdx)
                    submeshes.Add(new SubMesh(material));
                submeshes[submeshIdx - 1].indices.Clear();
                submeshes[submeshIdx - 1].material = material;
            }

            var submesh = submeshes[submeshIdx - 1];

            int oldVertexcount = vertices.Count;
            var instColor = new Color(color.x, color.y, color.z, color.w);
            // Every vertex of the sprite gets the same instance color and tint, so these lists
            // stay as long as vertices.
            for (int i = 0; i < sprite.vertices.Length; ++i)
            {
                Vector3 v = sprite.vertices[i];
                if (flipVertical)
                    v.y *= -1;

                v = parentTransform.MultiplyPoint(v);

                vertices.Add(v);
                colors.Add(instColor);
                tint.Add(tintColor);
            }
            uvs.AddRange(sprite.uv);

            // Adds each triangle with its second and third indices swapped, which reverses its
            // winding, and offsets the indices by the vertex count from before this sprite.
            for (int i = 0; i < sprite.triangles.Length; i += 3)
            {
                submesh.indices.Add(oldVertexcount + sprite.triangles[i]);
                submesh.indices.Add(oldVertexcount + sprite.triangles[i + 2]);
                submesh.indices.Add(oldVertexcount + sprite.triangles[i + 1]);
            }
            Stage.NSpriteModified++;
        }


        /// <summary>
        /// Appends one symbol at the given time to the shared buffers, recursing for nested symbols
        /// with their accumulated transform, color, tint and stencil state. prevTime is used only
        /// to find sound frames crossed since the last draw.
        /// </summary>
        void RenderSymbol(
            float time,
            float prevTime,
            InternalSymbol symbol,
            Matrix4x4 parentTransform,
            Vector4 instanceColor,
            Vector4 tintColor,
            Vector3 transformationPoint,
            int parentStencilWriteIndex,
            int parentStencilTestIndex,
            bool parentLayerIsMask,
            bool parentLayerIsMasked,
            bool parentLayerIsInverse
            )
        {
            Stage.NSymbolRendered++;
            float symbolLength = symbol.GetLength();
            // Keeps time inside the symbol. Example: length 20 clamps 25 to 19.9999. prevTime may
            // go down to -1 so a sound on frame 0 still counts as crossed on the first draw.
            time = Mathf.Clamp(time, 0, symbolLength - 0.0001f);
            prevTime = Mathf.Clamp(prevTime, -1f, symbolLength - 0.0001f);

            //all these variables are carried over from parent layer!!!!
            int stencilTestIndex = parentStencilTestIndex;
            int stencilWriteIndex = parentStencilWriteIndex;


            for (int iLayer = 0; iLayer < symbol.layers.Count; ++iLayer)
            {
                float curTime = time;
                float prevLocalTime = prevTime;
                //run through layers from top to bottom in the Flash editor
                InternalLayer layer = symbol.layers[symbol.layers.Count - iLayer - 1];
                // Layers named with this prefix are skipped before any mask handling, so they
                // change neither geometry nor stencil indices.
                if (layer.name.StartsWith("no_export"))
                {
                    continue;
                }

                //are we a mask layer?
                bool layerIsMask = parentLayerIsMask;
                bool layerIsMasked = parentLayerIsMasked;
                bool layerIsInverse = parentLayerIsInverse;

                // A layer that is not masked ends any mask group opened by earlier layers: if the
                // write index was raised, a -1..1 quad with the clear material is added, then both
                // indices return to the parent's values.
                if (string.IsNullOrEmpty(layer.maskLayer))
                {
                    //precompute stencil test and write indices
                    if (stencilWriteIndex != parentStencilWriteIndex)
                    {
						Material mat = FLALoader.GetStencilTestAndWriteMaterialForClear(FLALoader.Loader.stencilClearMaterial, stencilTestIndex, stencilWriteIndex);

                        if (submeshIdx == 0 || submeshes[submeshIdx - 1].material != mat)
                        {
                            submeshIdx++;
                            if (submeshes.Count < submeshIdx)
                                submeshes.Add(new SubMesh(mat));
                            submeshes[submeshIdx - 1].indices.Clear();
                            submeshes[submeshIdx - 1].material = mat;
                        }

                        var submesh = submeshes[submeshIdx - 1];


                        int oldVertexCount = vertices.Count;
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
                        submesh.indices.Add(oldVertexCount);
                        submesh.indices.Add(oldVertexCount + 1);
                        submesh.indices.Add(oldVertexCount + 2);
                        submesh.indices.Add(oldVertexCount + 2);
                        submesh.indices.Add(oldVertexCount + 1);
                        submesh.indices.Add(oldVertexCount + 3);
                    }
                    stencilTestIndex = parentStencilTestIndex;
                    stencilWriteIndex = parentStencilWriteIndex;
                }
                else
                {
                    // A masked layer keeps the current indices, so it tests against the stencil
                    // value written by the mask layer above it.
                    layerIsMasked = true;
                }
                // A mask layer writes a new stencil value, and after it is drawn the test index
                // goes up so the layers it masks test that value. Example: parent 0/0, mask layer
                // draws testing 0 and writing 1, masked layers then test 1, and the next unmasked
                // layer clears and goes back to 0/0.
                if (layer.mask)
                {
                    layerIsMask = true;
                    stencilWriteIndex++;
                }
                if (layer.inverseMask)
                {
                    layerIsInverse = true;
                }


                // A pinned layer time replaces both times, so a pinned layer never crosses a sound
                // frame.
                if (layer.overrideTime != -1)
                {
                    curTime = layer.overrideTime;
                    prevLocalTime = layer.overrideTime;
                }
                // Guide and hidden layers draw nothing, but the mask counters above and below
                // still change for them.
                if (!layer.guide && layer.visible)
                {
                    for (int i = 0; i < layer.frames.Count; ++i)
                    {


                        //run through frames from bottom to top in the Flash editor
                        var frame = layer.frames[layer.frames.Count - i - 1];

                        // A frame is active for times in [index, index + duration). Every matching
                        // frame is drawn, starting with the last in the list.
                        if (
                            curTime >= frame.index &&
                            curTime < frame.index + frame.duration
                            )
                        {
                            Vector3 tweenPosition = Vector3.zero;
                            float tweenRotation = 0;
                            Vector3 tweenScale = Vector3.one;
                            float tweenAlpha = 1;
                            Vector4 tweenTint = tintColor;

                            // Tweens are evaluated at the time since the frame's start; tint is
                            // taken from the tween only when the tween reports a valid tint.
                            if (frame.tween != null)
                            {
                                tweenPosition = frame.tween.EvalPosition(curTime - frame.index); // x, y
                                tweenRotation = frame.tween.EvalRotation(curTime - frame.index);
                                tweenScale = frame.tween.EvalScale(curTime - frame.index);
                                tweenAlpha = frame.tween.EvalAlpha(curTime - frame.index);
                                if (frame.tween.TintIsValid())
                                {
                                    tweenTint = frame.tween.EvalTint(curTime - frame.index);
                                }
                            }

                            foreach (var instance in frame.objects)
                            {

                                //apply instance transformation

                                Matrix4x4 instanceMatrix = Matrix4x4.identity;
                                // The stored rotation is negated here, while the tweened rotation
                                // below is used with its sign unchanged.
                                Vector3 localPosition = instance.localPosition;
                                Quaternion localRotation = Quaternion.Euler(0, 0, -instance.localRotation);
                                Vector3 localScale = instance.localScale;

                                Matrix4x4 localTransform = Matrix4x4.Rotate(localRotation) * Matrix4x4.Scale(localScale);
                                // Cancels the pivot so the untweened result is localPosition +
                                // R*S*x. With a tween the transformation point stays where the
                                // stored transform put it, and the tweened rotation and scale turn
                                // and scale around that point.
                                Vector3 localTransformationPoint = instance.transformationPoint - localTransform.MultiplyVector(instance.transformationPoint);
                                localPosition -= localTransformationPoint;

                                if (frame.tween != null && frame.tween.IsValid() && !instance.disableTween)
                                {
                                    localScale = tweenScale;
                                    localRotation = Quaternion.Euler(0, 0, tweenRotation);
                                    localPosition += tweenPosition;


                                }
                                // Objects scaled to almost nothing are skipped, including anything
                                // nested inside them.
                                if (localScale.magnitude < 0.001f)
                                    continue;

 

                                // Builds pivot-relative transform: move the transformation point
                                // to the origin, rotate and scale, move back, then translate by
                                // the adjusted position.
                                Matrix4x4 localTransformMatrix = Matrix4x4.Rotate(localRotation) * Matrix4x4.Scale(localScale);
                                instanceMatrix = Matrix4x4.Translate(-instance.transformationPoint);
                                instanceMatrix = localTransformMatrix * instanceMatrix;
                                instanceMatrix = Matrix4x4.Translate(instance.transformationPoint) * instanceMatrix;

                                instanceMatrix = Matrix4x4.Translate(localPosition) * instanceMatrix;



                                bool symbolRendered = false;

                                Matrix4x4 transformationMatrix = parentTransform * instanceMatrix;
                                Vector4 instColor = instanceColor;
                                instColor.w *= tweenAlpha;
                                Vector3 childTransformationPoint = Vector3.zero;

                                // Tint order: a valid tween tint wins; otherwise an instance with
                                // a nonzero tint multiplier supplies its tint color with the
                                // multiplier in w; otherwise the inherited tint is kept.
                                Vector4 instTintColor = tweenTint;
                                if (frame.tween == null || !frame.tween.TintIsValid())
                                {
                                    if (instance.tintMultiplier != 0)
                                    {
                                        instTintColor.w = instance.tintMultiplier;
                                        instTintColor.x = instance.tintColor.r;
                                        instTintColor.y = instance.tintColor.g;
                                        instTintColor.z = instance.tintColor.b;
                                    }
                                }



                                // Vector shapes. The material depends on mask, masked and inverse
                                // state; the sphere variant is used for mask shapes and for
                                // unmasked shapes, but masked ordinary shapes always use the plain
                                // masked or inverse material.
                                if (instance.points != null && instance.points.Length != 0)
                                {
                                    symbolRendered = true;
                                    SubMesh submesh = null;
                                    Material mat = null;
                                    int oldVertexcount = 0;
                                    if (layerIsMask)
                                    {
                                        //mask draw main shape in pass 0
                                        if (layerIsMasked)
                                        {
                                            if (instance.primitveType == InternalInstance.PrimitiveType.Sphere)
                                                mat = FLALoader.GetStencilTestAndWriteMaterial(FLALoader.Loader.shapeSphereMaskMaterial, stencilTestIndex, stencilWriteIndex);
                                            else
                                                mat = FLALoader.GetStencilTestAndWriteMaterial(FLALoader.Loader.shapeMaskMaterial, stencilTestIndex, stencilWriteIndex);
                                        }
                                        else
                                        {
                                            if (instance.primitveType == InternalInstance.PrimitiveType.Sphere)
                                                mat = FLALoader.GetStencilTestAndWriteMaterial(FLALoader.Loader.shapeSphereMaskNotMaskedMaterial, stencilTestIndex, stencilWriteIndex);
                                            else
                                                mat = FLALoader.GetStencilTestAndWriteMaterial(FLALoader.Loader.shapeMaskNotMaskedMaterial, stencilTestIndex, stencilWriteIndex);
                                        }
                                    }
                                    else
                                    {
                                        if (layerIsMasked)
                                        {
                                            if (layerIsInverse)
                                                mat = FLALoader.GetInverseStencilMaterial(FLALoader.Loader.shapeInverseMaskedMaterial, stencilTestIndex);
                                            else
                                                mat = FLALoader.GetStencilMaterial(FLALoader.Loader.shapeMaskedMaterial, stencilTestIndex);
                                        }
                                        else
                                        {
                                            if (instance.primitveType == InternalInstance.PrimitiveType.Sphere)
                                                mat = FLALoader.Loader.shapeSphereMaterial;
                                            else
                                                mat = FLALoader.Loader.shapeMaterial;

                                        }
                                    }

                                    if (submeshIdx == 0 || submeshes[submeshIdx - 1].material != mat)
                                    {
                                        submeshIdx++;
                                        if (submeshes.Count < submeshIdx)
                                            submeshes.Add(new SubMesh(mat));
                                        submeshes[submeshIdx - 1].indices.Clear();
                                        submeshes[submeshIdx - 1].material = mat;
                                    }

                                    submesh = submeshes[submeshIdx - 1];

                                    oldVertexcount = vertices.Count;


                                    List<int> myIndices;
                                    List<Vector3> myVertices;
                                    List<UnityEngine.Color> myColors;
                                    List<Vector2> myUVs;
                                    // A sphere primitive is drawn as one quad over the bounding
                                    // box of the shape's points, with corner UVs from 0,0 to 1,1
                                    // and the shape's solid color.
                                    if (instance.primitveType == InternalInstance.PrimitiveType.Sphere)
                                    {
                                        Vector3 min = Vector3.positiveInfinity;
                                        Vector3 max = Vector3.negativeInfinity;
                                        foreach (Vector2 p in instance.points)
                                        {
                                            // Each 2D point becomes a Vector3 with z set to 0, so
                                            // the box lies in the z = 0 plane.
                                            min = Vector3.Min(min, p);
                                            max = Vector3.Max(max, p);
                                        }


                                        myVertices = new List<Vector3>();
                                        myColors = new List<UnityEngine.Color>();
                                        myUVs = new List<Vector2>();
                                        myUVs.Add(new Vector2(0, 0));
                                        myUVs.Add(new Vector2(0, 1));
                                        myUVs.Add(new Vector2(1, 0));
                                        myUVs.Add(new Vector2(1, 1));
                                        myColors.Add(instance.solidColor);
                                        myColors.Add(instance.solidColor);
                                        myColors.Add(instance.solidColor);
                                        myColors.Add(instance.solidColor);
                                        myVertices.Add(new Vector3(min.x, min.y, 0));
                                        myVertices.Add(new Vector3(min.x, max.y, 0));
                                        myVertices.Add(new Vector3(max.x, min.y, 0));
                                        myVertices.Add(new Vector3(max.x, max.y, 0));
                                        myIndices = new List<int>();
                                        myIndices.Add(0);
                                        myIndices.Add(2);
                                        myIndices.Add(1);
                                        myIndices.Add(1);
                                        myIndices.Add(2);
                                        myIndices.Add(3);


                                    }
                                    else
                                    {
                                        // Other shapes supply their own triangulated geometry and
                                        // per-vertex colors and UVs.
                                        instance.GetShapeTriangles(out myIndices, out myVertices, out myColors, out myUVs);
                                    }
                                    {
                                        var shapeColor = new Color(instColor.x, instColor.y, instColor.z, instColor.w);
                                        for (int k = 0; k < myVertices.Count; ++k)
                                        {
                                            Vector3 v = myVertices[k];

                                            v = transformationMatrix.MultiplyPoint(v);

                                            vertices.Add(v);

                                            Color c = myColors[k];
                                            // Shape vertex colors are scaled by the instance
                                            // color, whose alpha already includes the tween alpha.
                                            Color vertexColor = new Color(c.r * shapeColor.r, c.g * shapeColor.g, c.b * shapeColor.b, c.a * shapeColor.a);
                                            colors.Add(vertexColor);
                                            tint.Add(instTintColor);
                                            uvs.Add(myUVs[k]);
                                        }

                                        // Same winding swap and index offset as AddSprite.
                                        for (int k = 0; k < myIndices.Count; k += 3)
                                        {
                                            submesh.indices.Add(oldVertexcount + myIndices[k]);
                                            submesh.indices.Add(oldVertexcount + myIndices[k + 2]);
                                            submesh.indices.Add(oldVertexcount + myIndices[k + 1]);
                                        }
                                    }
                                }
                                else if (instance.local && instance.symbol != null)
                                {
                                    symbolRendered = true;
                                    // Nested time: SingleFrame draws firstFrame, Loop wraps by the
                                    // child length, and other modes run on and are clamped inside
                                    // the recursive call. Example: firstFrame 2, time 15, frame
                                    // index 10, length 4: Loop gives 7 % 4 = 3, while play-once
                                    // gives 7, clamped to 3.9999.
                                    if (instance.loop == Loop.SingleFrame)
                                    {
                                        RenderSymbol(
                                            instance.firstFrame, instance.firstFrame,
                                            instance.symbol, transformationMatrix, instColor, instTintColor, childTransformationPoint,
                                            stencilWriteIndex, stencilTestIndex,
                                            layerIsMask, layerIsMasked, layerIsInverse);
                                    }
                                    else if (instance.loop == Loop.Loop)
                                    {
                                        RenderSymbol((instance.firstFrame + (curTime - frame.index)) % instance.symbol.GetLength(), (instance.firstFrame + (prevLocalTime - frame.index)) % instance.symbol.GetLength(), instance.symbol, transformationMatrix, instColor, instTintColor, childTransformationPoint,
                                             stencilWriteIndex, stencilTestIndex,
                                            layerIsMask, layerIsMasked, layerIsInverse);

                                    }
                                    else
                                    {
                                        RenderSymbol(instance.firstFrame + (curTime - frame.index), instance.firstFrame + (prevLocalTime - frame.index),
                                            instance.symbol, transformationMatrix, instColor, instTintColor, childTransformationPoint,
                                             stencilWriteIndex, stencilTestIndex,
                                            layerIsMask, layerIsMasked, layerIsInverse);
                                    }
                                }
                                else if (instance.sprite == null)
                                {

                                    // An object that is neither local nor a sprite looks up its
                                    // symbol once by instance name plus .xml and keeps it on the
                                    // object for later draws.
                                    if (instance.symbol == null && instance.IsSymbol())
                                    {
                                        instance.symbol = loader.FindSymbol(instance.instancename + ".xml");
                                    }
                                    if (instance.symbol != null)
                                    {
                                        symbolRendered = true;
                                        if (instance.loop == Loop.SingleFrame)
                                        {
                                            RenderSymbol(
                                                instance.firstFrame, instance.firstFrame,
                                                instance.symbol, transformationMatrix, instColor, instTintColor, childTransformationPoint,
                                                stencilWriteIndex, stencilTestIndex,
                                                layerIsMask, layerIsMasked, layerIsInverse);
                                        }
                                        else if (instance.loop == Loop.Loop)
                                        {
                                            RenderSymbol((instance.firstFrame + (curTime - frame.index)) % instance.symbol.GetLength(), (instance.firstFrame + (prevLocalTime - frame.index)) % instance.symbol.GetLength(), instance.symbol, transformationMatrix, instColor, instTintColor, childTransformationPoint,
                                                 stencilWriteIndex, stencilTestIndex,
                                                layerIsMask, layerIsMasked, layerIsInverse);

                                        }
                                        else
                                        {
                                            RenderSymbol(instance.firstFrame + (curTime - frame.index), instance.firstFrame + (prevLocalTime - frame.index),
                                                instance.symbol, transformationMatrix, instColor, instTintColor, childTransformationPoint,
                                                stencilWriteIndex, stencilTestIndex,
                                                layerIsMask, layerIsMasked, layerIsInverse);
                                        }
                                    }
                                }

                                // Objects not drawn as a shape or a symbol become text when they
                                // have both a font and text, and otherwise a bitmap looked up by
                                // instance name.
                                if (!symbolRendered)
                                {
                                    if (instance.font != null && instance.text != null && instance.font.Length != 0 && instance.text.Length != 0)
                                    {
                                        // Text color is the object's own color times the inherited
                                        // instance color passed in, without the tween alpha
                                        // applied to instColor above.
                                        instColor = new Vector4(instanceColor.x * instance.color.r, instanceColor.y * instance.color.g, instanceColor.z * instance.color.b, instanceColor.w * instance.color.a);

                                        string locKey = instance.LocKitKey;
                                        string text = instance.text;

                                        // A localization value for the object's key replaces its
                                        // stored text whenever the table holds that key.
                                        if (FLALoader.keyValues != null && FLALoader.keyValues.ContainsKey(locKey))
                                        {
                                            text = FLALoader.keyValues[locKey];
                                        }

                                        UnityEngine.Font f = loader.GetFont(instance.font);
                                        // The font may be swapped for one chosen for this text
                                        // before its material is read.
                                        f = FLALoader.GetFontForText(f, text);

                                        UnityEngine.Material mat = f.material;

                                        if (layerIsMasked)
                                        {
                                            mat = FLALoader.GetStencilMaterial(TextInstance.GetMaskedMaterial(f), stencilTestIndex);
                                        }

                                        if (submeshIdx == 0 || submeshes[submeshIdx - 1].material != mat)
                                        {
                                            submeshIdx++;
                                            if (submeshes.Count < submeshIdx)
                                                submeshes.Add(new SubMesh(mat));
                                            submeshes[submeshIdx - 1].indices.Clear();
                                            submeshes[submeshIdx - 1].material = mat;
                                        }
                                        Vector3 textOffset = new Vector3(instance.left, instance.top, 0);
                                        // Right-aligned text drops the left offset and keeps only
                                        // the top offset.
                                        if (instance.alignment == "right")
                                            textOffset.x = 0;
                                        Matrix4x4 textMatrix = parentTransform * (instanceMatrix * Matrix4x4.TRS(textOffset, Quaternion.identity, Vector3.one));
                                        // RenderText appends vertices and indices directly into
                                        // the shared lists and the current submesh, so it must run
                                        // after the submesh check above.
                                        TextInstance.RenderText(textMatrix, instanceColor, instColor, instTintColor, f, text, instance.size, instance.top, instance.left, instance.width, instance.height, instance.alignment, instance.flags, ref vertices, ref uvs, ref colors, ref submeshes[submeshIdx - 1].indices, ref tint);
                                    }
                                    else if (instance.instancename != null)
                                    {
                                        // The packed sprite and its materials are fetched once and
                                        // cached on the object.
                                        if (instance.sprite == null)
                                        {
                                            var packedSprite = loader.FindSprite(instance.instancename, instance.cacheBitmap);
                                            if (packedSprite != null)
                                            {
                                                instance.material = packedSprite.Second.material;
                                                instance.maskMaterial = packedSprite.Second.maskMaterial;
                                                instance.sprite = new InternalSprite(packedSprite.First);
                                            }
                                        }
                                        if (instance.sprite != null)
                                        {

                                            Material mat = instance.material;
                                            // Masked bitmaps use the object's mask material with
                                            // the current stencil test index in place of its
                                            // normal material.
                                            if (layerIsMasked)
                                                mat = FLALoader.GetStencilMaterial(instance.maskMaterial, stencilTestIndex);
                                            AddSprite(mat, instance.sprite, transformationMatrix, instance, instColor, instTintColor, instance.flipVertical);

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (layer.mask)
                {
                    stencilTestIndex++;
                }
            }

            //pop the stencilwriteindex at the end of rendering this symbol
            if (stencilWriteIndex != parentStencilWriteIndex)
            {
				Material mat = FLALoader.GetStencilTestAndWriteMaterialForClear(FLALoader.Loader.stencilClearMaterial, stencilTestIndex, stencilWriteIndex);

                if (submeshIdx == 0 || submeshes[submeshIdx - 1].material != mat)
                {
                    submeshIdx++;
                    if (submeshes.Count < submeshIdx)
                        submeshes.Add(new SubMesh(mat));
                    submeshes[submeshIdx - 1].indices.Clear();
                    submeshes[submeshIdx - 1].material = mat;
                }

                var submesh = submeshes[submeshIdx - 1];


                int oldVertexCount = vertices.Count;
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
                submesh.indices.Add(oldVertexCount);
                submesh.indices.Add(oldVertexCount + 1);
                submesh.indices.Add(oldVertexCount + 2);
                submesh.indices.Add(oldVertexCount + 2);
                submesh.indices.Add(oldVertexCount + 1);
                submesh.indices.Add(oldVertexCount + 3);
            }
            stencilTestIndex = parentStencilTestIndex;
            stencilWriteIndex = parentStencilWriteIndex;

            // Sound frames are those whose start index lies in (prevTime, curTime]. Example: prev
            // 4.5 and cur 5.5 trigger a frame at 5. Layers are walked in list order, guides are
            // skipped but hidden and no_export layers are not, and each nested draw collects its
            // own frames.
            if (soundEffectsEnabled)
            {
                List<InternalFrame> soundsToPlay = new List<InternalFrame>();
                for (int iLayer = 0; iLayer < symbol.layers.Count; ++iLayer)
                {
                    float curTime = time;
                    float prevLocalTime = prevTime;
                    InternalLayer layer = symbol.layers[iLayer];
                    if (layer.overrideTime != -1)
                    {
                        curTime = layer.overrideTime;
                        prevLocalTime = layer.overrideTime;
                    }
                    if (!layer.guide)
                    {
                        if (soundLayers == null || soundLayers.Contains(layer.name))
                        {
                            for (int i = 0; i < layer.frames.Count; ++i)
                            {
                                //run through frames from bottom to top in the Flash editor
                                var frame = layer.frames[layer.frames.Count - i - 1];
                                if (prevLocalTime < frame.index && frame.index <= curTime)
                                {
                                    if (frame.soundName != null && frame.soundName.Length != 0)
                                    {
                                        soundsToPlay.Add(frame);
                                    }
                                }
                            }
                        }
                    }
                }
                if (soundsToPlay.Count != 0)
                {
                    // A SymbolInstanceDelegate, when present, decides whether the collected sounds
                    // loop.
                    bool symbolLooping = false;
                    SymbolInstanceDelegate del = GetComponent<SymbolInstanceDelegate>();
                    if (del != null)
                    {
                        symbolLooping = del.IsSoundLooping(soundsToPlay);
                    }
                    SoundPlayer.soundPlayer.PlaySoundRandom(gameObject, soundsToPlay, loader, symbolLooping);
                }
            }
        }

        #endregion
        /// <summary>
        /// Draws the symbol at time, or at playbackTime while playing, through child Layers when
        /// opened and otherwise by rebuilding the mesh. It updates lastFrame after drawing in both
        /// modes.
        /// </summary>
        virtual public void UpdateFla(float time)
        {
            // Only feeds the stage counters; a second render in the same stage frame still runs.
            if (lastUpdate == Stage.UpdateFrame)
                Stage.NDuplicatedUpdate++;
                
            
            lastUpdate = Stage.UpdateFrame;
            Stage.NSymbolUpdated++;
            
            if (playing)
            {
                time = playbackTime;
            }

            if (opened)
            {
                // Open mode clamps as RenderSymbol does and passes lastFrame to each Layer as the
                // previous time for its sound checks.
                float symbolLength = symbol.GetLength();
                time = Mathf.Clamp(time, 0, symbolLength - 0.0001f);

                for (int i = 0; i < transform.childCount; ++i)
                {
                    GameObject child = transform.GetChild(i).gameObject;
                    Layer layer = child.GetComponent<Layer>();

                    if (layer != null)
                        layer.UpdateFla(lastFrame, time, soundEffectsEnabled, soundLayers, randomizeSoundEffects, loader);
                }
                lastFrame = time;
            }
            else
            {


				// Rebuilds only when a motion tween may change the geometry, the data is dirty, or
				// the time has changed; otherwise the existing mesh stays.
				if (symbol.hasMotionTween
					|| update
					|| time != lastFrame
					)
				{
					MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
					MeshFilter meshFilter = GetComponent<MeshFilter>();

					// Components are added back when missing, for example after CheckOpenClose
					// closed the open mode.
					if (meshRenderer == null)
						meshRenderer = gameObject.AddComponent<MeshRenderer>();

					if (meshFilter == null)
						meshFilter = gameObject.AddComponent<MeshFilter>();

					this.renderer = meshRenderer;
					// Resets the shared build state: used submeshes go back to zero and every
					// pooled entry loses its indices and material.
					submeshIdx = 0;

					foreach (var submesh in submeshes)
					{
						submesh.indices.Clear();
						submesh.material = null;
					}
					vertices.Clear();
					uvs.Clear();
					colors.Clear();
					tint.Clear();

					{
						int stencilTestIndex = this.stencilTestStart;
						// Nested instances start one stencil level above their base when they are
						// masked, and one write level above when their parent Layer is a mask.
						if (Masked)
							stencilTestIndex = this.stencilTestStart + 1;

						int stencilWriteIndex = this.stencilWriteStart;
						if (Layer.mask)
							stencilWriteIndex = this.stencilWriteStart + 1;

						// lastFrame is the previous time, so sound frames between the last draw
						// and this one play.
						RenderSymbol(time, lastFrame, symbol, Matrix4x4.identity, instanceColor, tintColor, Vector3.zero, stencilWriteIndex, stencilTestIndex, Layer.mask, Masked, false);

						// The mesh is created once and then cleared and refilled on later builds;
						// MarkDynamic tells Unity it will be updated often.
						if (myMesh == null)
						{
							myMesh = new Mesh();
							
						
						}
						GetComponent<MeshFilter>().sharedMesh = myMesh;
						myMesh.Clear();
						myMesh.MarkDynamic();
						myMesh.SetVertices(vertices);
						myMesh.SetUVs(0, uvs);
						myMesh.SetColors(colors);
						// Tint goes into UV channel 1 as four components, one entry per vertex,
						// parallel to colors.
						myMesh.SetUVs(1, tint);

						
						
						
						
						// Only submeshes used in this build become mesh submeshes, and materials
						// are set in the same order so submesh i draws with material i.
						myMesh.subMeshCount = submeshIdx;
						{
							{
								Material[] mats = new Material[submeshIdx];
								for (int subMeshInd = 0; subMeshInd < submeshIdx; ++subMeshInd)
								{
									SubMesh submesh = submeshes[subMeshInd];
									if (indexbuffer.Length < submesh.indices.Count)
										indexbuffer = new int[submesh.indices.Count];
									submesh.indices.CopyTo(indexbuffer);
									myMesh.SetTriangles(submesh.indices, subMeshInd);
									mats[subMeshInd] = submesh.material;
								}

								meshRenderer.materials = mats;
								// lastFrame changes only when the mesh was rebuilt, which is what
								// the time check above compares against.
								lastFrame = time;
							}
						}
					}

				}
				
            }
        }




        #region AnimationControl

		public delegate void AnimFinisedDelegate();
        /// <summary>
        /// Plays the whole symbol from 0; the -1 end becomes -1.001, which Update reads as the full
        /// length.
        /// </summary>
        public void Play(bool loop)
        {
            Play(-1, -1, loop);
        }

        public void Play()
        {
            Play(-1, -1, false);
        }

        /// <summary>
        /// The callback is stored after Play because Play clears it.
        /// </summary>
        public void Play(AnimFinisedDelegate animFinisedDelegate)
        {
            Play(-1, -1, false);
            this.animFinisedDelegate = animFinisedDelegate;
        }

        /// <summary>
        /// Stops and resets range, direction and speed, and drops the callback without redrawing;
        /// firstFrame keeps the last played time.
        /// </summary>
        public void StopAnimation()
        {
            playbackTime = -1;
            startTime = -1;
            endTime = -1;
            playing = false;
            looping = false;
            playbackFPS = 60;
            animFinisedDelegate = null;
        }


        /// <summary>
        /// Starts forward playback; a negative start becomes 0. The end is moved back 0.001 so the
        /// frame at endTime is not shown. Example: Play(10, 20) plays 10 to 19.999. lastFrame is
        /// set one below the given start so the first draw differs from it and counts a sound on
        /// the start frame as crossed.
        /// </summary>
        public void Play(float startTime, float endTime, bool loop)
        {
            animFinished = false;
            playing = true;
            if (startTime >= 0)
            {
                this.startTime = startTime;
            }
            else
            {
                this.startTime = 0;
            }
            playbackFPS = Mathf.Abs(playbackFPS);
            //don't go to a new frame index yet
            this.endTime = endTime - (1.0f / 1000.0f);
            looping = loop;

            playbackTime = this.startTime;
            lastFrame = startTime - 1;
            animFinisedDelegate = null;
        }

        public void PlayReverse()
        {
            PlayReverse(-1, -1, false);
        }

        /// <summary>
        /// Starts backward playback from the end of the range; the range and start time are
        /// replaced only when both arguments differ from -1, otherwise the existing startTime,
        /// endTime and playbackTime are kept.
        /// </summary>
        public void PlayReverse(float startTime, float endTime, bool loop)
        {
            playing = true;
            animFinished = false;
            animFinisedDelegate = null;
            playbackFPS = Mathf.Abs(playbackFPS) * -1;
            looping = loop;

            if (startTime != -1 && endTime != -1)
            {
                if (startTime >= 0)
                {
                    this.startTime = startTime;
                }
                else
                {
                    this.startTime = 0;
                }
                this.endTime = endTime - (1.0f / 1000.0f);
                playbackTime = this.endTime;
                playbackTime = Mathf.Clamp(playbackTime, this.startTime, this.endTime);
            }
        }

        public void PlayAnimationReverse(string animName)
        {
            PlayAnimationReverse(animName, false);
        }

        /// <summary>
        /// The break only leaves the inner loop, so when several layers carry the label, each match
        /// calls PlayReverse again and the last layer's frame wins.
        /// </summary>
        public void PlayAnimationReverse(string animName, bool loop)
        {


            for (int j = 0; j < symbol.layers.Count; ++j)
            {
                foreach (var f in symbol.layers[j].frames)
                {
                    if (f.name == animName)
                    {
                        PlayReverse(f.index, (f.index + f.duration), loop);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Runs Update at once so the new animation is drawn in this call instead of on the next
        /// Update.
        /// </summary>
        public void PlayAnimation(string animName)
        {
            PlayAnimation(animName, false);
            Update();

        }

        public void PlayAnimation(string animName, AnimFinisedDelegate animFinisedDelegate)
        {
            PlayAnimation(animName, false);
            this.animFinisedDelegate = animFinisedDelegate;
        }

        /// <summary>
        /// Plays the first frame labeled animName, over its index-to-index-plus-duration range;
        /// setting j stops the outer loop so later layers with the same label are ignored.
        /// </summary>
        public void PlayAnimation(string animName, bool loop)
        {
            for (int j = 0; j < symbol.layers.Count; ++j)
            {
                foreach (var f in symbol.layers[j].frames)
                {
                    if (f.name == animName)
                    {
                        Play(f.index, (f.index + f.duration), loop);
                        j = symbol.layers.Count;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a labeled frame through FirstFrame, which forces a redraw; with several matching
        /// layers the last one wins, and while playing the next Update overwrites it.
        /// </summary>
        public void SetFrame(string animName)
        {
            for (int j = 0; j < symbol.layers.Count; ++j)
            {
                foreach (var f in symbol.layers[j].frames)
                {
                    if (f.name == animName)
                    {
                        FirstFrame = f.index;
                        break;
                    }
                }
            }
        }

        #endregion

        #region GettersSetters

        /// <summary>
        /// Setting the color marks the instance dirty so the next Update redraws with it.
        /// </summary>
        public Vector4 InstanceColor
        {
            get { return instanceColor; }
            set { instanceColor = value; update = true; }
        }

        public float FirstFrame
        {
            get { return firstFrame; }
            // Only a real change counts: lastFrame is reset so Update draws the new firstFrame,
            // and setting the same value does nothing.
            set
            {
                if (firstFrame != value)
                {
                    lastFrame = -1;
                    firstFrame = value;
                    update = true;
                }
            }
        }


        #endregion

        #region SoundFunctions
        /// <summary>
        /// Plays a random choice among every sound frame in the tree, whatever the current time.
        /// The recursive helper filters by the soundLayers field, so the field is swapped for the
        /// given list and restored afterwards; null means all layers.
        /// </summary>
        public void PlayRandomSoundOnLayers(List<string> layers)
        {

            var savedSoundLayers = soundLayers;
            List<InternalFrame> soundsToPlay = new List<InternalFrame>();

            soundLayers = layers;
            PlayRandomSoundOnLayers(symbol, layers, soundsToPlay);

            if (soundsToPlay.Count != 0)
            {
                SoundPlayer.soundPlayer.PlaySoundRandom(gameObject, soundsToPlay, loader, false);
            }
            soundLayers = savedSoundLayers;
        }

        /// <summary>
        /// Collects, for each frame, the sound frames of the symbols its objects hold before the
        /// frame's own sound, recursing into every object that has a symbol, local or not; a symbol
        /// reached several times adds its frames each time.
        /// </summary>
        public void PlayRandomSoundOnLayers(InternalSymbol symbol, List<string> layers, List<InternalFrame> soundsToPlay)
        {
            for (int j = 0; j < symbol.layers.Count; ++j)
            {
                InternalLayer internalLayer = symbol.layers[j];
                for (int i = 0; i < internalLayer.frames.Count; ++i)
                {
                    InternalFrame frame = internalLayer.frames[i];
                    foreach (var o in frame.objects)
                    {
                        if (o.symbol != null)
                        {
                            PlayRandomSoundOnLayers(o.symbol, layers, soundsToPlay);
                        }
                    }
					if (soundLayers == null || soundLayers.Contains(internalLayer.name))
					{
						if (frame.soundName != null && frame.soundName.Length != 0)
						{
							soundsToPlay.Add(frame);
						}
					}
                }
            }
        }

        /// <summary>
        /// Passes null, which lets every layer's sound frames take part in the random choice.
        /// </summary>
        public void PlayRandomSound()
        {
            PlayRandomSoundOnLayers(null);
        }

        /// <summary>
        /// Limits the random choice to sound frames on layers with exactly this name, at any depth.
        /// </summary>
        public void PlayRandomSound(string layer)
        {
            List<string> layers = new List<string>();
            layers.Add(layer);
            PlayRandomSoundOnLayers(layers);
        }

        #endregion


    }
}
