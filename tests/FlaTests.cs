/*
 * Tests the Fla runtime on symbols built in memory rather than loaded from export files. The
 * static helpers nest instances into frames, frames into layers and layers into symbols, and
 * MakeLoader hands the symbols to an FLALoader. Place then creates an instance of a named symbol
 * under a stage Layer. Every test calls EngineLoop.Reset first and then steps frames, checking the
 * meshes, materials, playback state, text and sound that result. Delegate subclasses added to an
 * instance's object observe animation ends or force sounds to loop.
 */
using System.Collections.Generic;
using Fla;
using UnityEngine;
using Xunit;

public class FlaTests
{
    class FinishCounter : SymbolInstanceDelegate
    {
        /// <summary>
        /// Counts every AnimationFinished call, so the tests can tell one finish from several loop
        /// wraps.
        /// </summary>
        public int finished;
        public override void AnimationFinished() { finished++; }
    }

    class LoopingSounds : SymbolInstanceDelegate
    {
        /// <summary>
        /// Always answers true, which is why the sound test expects the AudioSource to loop.
        /// </summary>
        public override bool IsSoundLooping(List<InternalFrame> soundsToPlay) { return true; }
    }

    static FLALoader MakeLoader(params InternalSymbol[] symbols)
    {
        GameObject go = new GameObject("loader");
        // The object stays inactive while the symbols are added, so whatever the loader does once
        // it is activated already sees them in loadedSymbols.
        go.SetActive(false);
        FLALoader loader = go.AddComponent<FLALoader>();
        loader.loadedSymbols.AddRange(symbols);
        go.SetActive(true);
        return loader;
    }

    // A rectangle as the FLA export gives shapes: segment start and end pairs.
    static InternalInstance Shape(float x0, float y0, float x1, float y1)
    {
        // For Shape(0, 0, 1, 1) the corners are (0,0), (1,0), (1,1) and (0,1); one such shape ends
        // up as 4 mesh vertices, as the duplicate test shows.
        Vector2 a = new Vector2(x0, y0), b = new Vector2(x1, y0), c = new Vector2(x1, y1), d = new Vector2(x0, y1);
        return new InternalInstance { points = new[] { a, b, b, c, c, d, d, a }, solidColor = Color.white };
    }

    static InternalInstance Text(string instancename, string text)
    {
        // The font name "face" is the one the first test asks the loader for.
        return new InternalInstance { instancename = instancename, font = "face", text = text, size = 20, width = 1000, height = 100, color = Color.white };
    }

    static InternalFrame Frame(int index, int duration, string name, params InternalInstance[] objects)
    {
        return new InternalFrame { index = index, duration = duration, name = name, objects = objects };
    }

    static InternalLayer Layer(string name, params InternalFrame[] frames)
    {
        return new InternalLayer { name = name, frames = new List<InternalFrame>(frames) };
    }

    static InternalSymbol Symbol(string name, params InternalLayer[] layers)
    {
        return new InternalSymbol { name = name, layers = new List<InternalLayer>(layers) };
    }

    // Closed instances read their Layer from the parent, as they sit on a layer of the stage.
    static SymbolInstance Place(FLALoader loader, string symbol, Layer layer)
    {
        GameObject go = loader.FindSymbol(symbol).Create(loader, false, string.Empty);
        go.transform.parent = layer.transform;
        SymbolInstance instance = go.GetComponent<SymbolInstance>();
        instance.update = true;
        return instance;
    }

    static Layer StageLayer()
    {
        return new GameObject("stage").AddComponent<Layer>();
    }

    static Mesh MeshOf(Component c)
    {
        return c.GetComponent<MeshFilter>().sharedMesh;
    }

    [Fact]
    public void InlineBlockIsNotDrawnAndSizesTheGlyphsAfterIt()
    {
        EngineLoop.Reset();
        Font font = MakeLoader().GetFont("face");
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Color> colors = new List<Color>();
        List<int> indices = new List<int>();
        List<Vector4> tint = new List<Vector4>();

        // The block <<<size=40;color=#FF0000>>> sits between the second and third glyph, so only
        // the glyphs after it are meant to change.
        TextInstance.RenderText(Matrix4x4.identity, Vector4.one, Vector4.one, Vector4.zero, font, "aa<<<size=40;color=#FF0000>>>aa",
            20, 0, 0, 1000, 100, "left", 0, ref vertices, ref uvs, ref colors, ref indices, ref tint);

        // The box quad and four glyphs; glyph k starts at 4 + 4k.
        Assert.Equal(4 + 4 * 4, vertices.Count);
        // Glyph 1 occupies vertices 8 to 11 and glyph 2, the first after the block, occupies 12 to
        // 15; the x gap between a glyph's first two vertices is its width, which doubles when size
        // 40 replaces 20.
        float before = vertices[9].x - vertices[8].x;
        float after = vertices[13].x - vertices[12].x;
        Assert.True(before > 0);
        Assert.Equal(2 * before, after, 3);
        Assert.Equal(new Color(1, 0, 0, 1), colors[12]);
        Assert.Equal(Color.white, colors[8]);
        // A block left open runs to the end, and the key drops it.
        Assert.Equal("aa_", Text("aa <<<size=40", "aa").LocKitKey);
    }

    [Fact]
    public void LabelledAnimationPlaysToItsEndAndTellsItsDelegate()
    {
        EngineLoop.Reset();
        FLALoader loader = MakeLoader(Symbol("anim.xml", Layer("Layer_1",
            Frame(0, 5, "idle", Shape(0, 0, 1, 1)), Frame(5, 10, "start", Shape(0, 0, 2, 2)))));
        SymbolInstance instance = Place(loader, "anim.xml", StageLayer());
        FinishCounter counter = instance.gameObject.AddComponent<FinishCounter>();

        instance.PlayAnimation("start");
        EngineLoop.Step();
        Assert.True(instance.playing);
        Assert.Equal(0, counter.finished);

        for (int i = 0; i < 20; i++)
            EngineLoop.Step();

        Assert.False(instance.playing);
        Assert.Equal(1, counter.finished);
        // Forward playback stops just short of 15, the label's end, and the mesh is 2 wide because
        // the 2x2 shape of the "start" frame is drawn.
        Assert.InRange(instance.firstFrame, 14.9f, 15f);
        Assert.Equal(2f, MeshOf(instance).bounds.size.x, 3);

        // Looping backwards wraps to the label's end and counts each wrap.
        instance.PlayAnimationReverse("start", true);
        for (int i = 0; i < 20; i++)
        {
            EngineLoop.Step();
            // Playback never leaves the label's range from 5 to 15 while it runs backwards.
            Assert.InRange(instance.playbackTime, 5f, 15f);
        }
        Assert.True(counter.finished > 1);
    }

    [Fact]
    public void SetTextOnALocalSymbolChangesOnlyItsOwnText()
    {
        EngineLoop.Reset();
        FLALoader loader = MakeLoader(Symbol("panel.xml", Layer("Layer_1", Frame(0, 1, null, Text("label", "AB")))));
        SymbolInstance instance = Place(loader, "panel.xml", StageLayer());
        EngineLoop.Step();
        int before = MeshOf(instance).vertices.Length;

        // MakeLocal comes before SetText, so the change lands on this instance's own copy and the
        // loader's symbol keeps "AB".
        instance.MakeLocal();
        instance.SetText("label", "ABCD");
        EngineLoop.Step();

        // Two more glyphs at four vertices each.
        Assert.Equal(before + 2 * 4, MeshOf(instance).vertices.Length);
        Assert.Equal("AB", loader.FindSymbol("panel.xml").layers[0].frames[0].objects[0].text);
    }

    [Fact]
    public void DuplicatedInstanceKeepsAMeshOfItsOwn()
    {
        EngineLoop.Reset();
        FLALoader loader = MakeLoader(Symbol("dup.xml", Layer("Layer_1",
            Frame(0, 1, null, Shape(0, 0, 1, 1)), Frame(1, 1, null, Shape(0, 0, 1, 1), Shape(2, 0, 3, 1)))));
        Layer layer = StageLayer();
        SymbolInstance original = Place(loader, "dup.xml", layer);
        EngineLoop.Step();

        SymbolInstance copy = layer.Duplicate(original.gameObject).GetComponent<SymbolInstance>();
        // Frame 1 holds two rectangles, so the copy's mesh gets 8 vertices while the original
        // stays at 4, and the two must not share one Mesh.
        copy.FirstFrame = 1;
        EngineLoop.Step();

        Assert.NotSame(MeshOf(original), MeshOf(copy));
        Assert.Equal(4, MeshOf(original).vertices.Length);
        Assert.Equal(8, MeshOf(copy).vertices.Length);
        // The copy still points at the loader's symbol object rather than a copy of it.
        Assert.Same(loader.FindSymbol("dup.xml"), copy.symbol);
    }

    [Fact]
    public void MaskedLayerShapesGetOneStencilMaterialPerArguments()
    {
        EngineLoop.Reset();
        InternalLayer mask = Layer("mask", Frame(0, 1, null, Shape(0, 0, 1, 1)));
        mask.mask = true;
        InternalLayer content = Layer("content", Frame(0, 1, null, Shape(0, 0, 2, 2)));
        content.maskLayer = "mask";
        // The mask layer is last in the list, so it renders before the layer it masks.
        FLALoader loader = MakeLoader(Symbol("masked.xml", content, mask));
        loader.shapeMaskNotMaskedMaterial = new Material(Shader.Find("FLA/shapeMaskNotMasked"));
        loader.shapeMaskedMaterial = new Material(Shader.Find("FLA/shapeMasked"));
        loader.stencilClearMaterial = new Material(Shader.Find("FLA/stencilClear"));
        Layer layer = StageLayer();
        SymbolInstance first = Place(loader, "masked.xml", layer);
        SymbolInstance second = Place(loader, "masked.xml", layer);
        EngineLoop.Step();

        Material[] a = first.GetComponent<MeshRenderer>().materials;
        Material[] b = second.GetComponent<MeshRenderer>().materials;
        // Each expected material comes from the loader's static getters with the same arguments,
        // and Assert.Same requires the identical object, so the getters must return cached
        // materials.
        Assert.Same(FLALoader.GetStencilTestAndWriteMaterial(loader.shapeMaskNotMaskedMaterial, 0, 1), a[0]);
        Assert.Same(FLALoader.GetStencilMaterial(loader.shapeMaskedMaterial, 1), a[1]);
        Assert.Same(FLALoader.GetStencilTestAndWriteMaterialForClear(loader.stencilClearMaterial, 1, 1), a[2]);
        // Two instances share the masked material, and it is a derived material, not the base one
        // the loader was given.
        Assert.Same(a[1], b[1]);
        Assert.NotSame(loader.shapeMaskedMaterial, a[1]);
    }

    [Fact]
    public void SoundFrameCrossedByThePlayheadReachesSoundPlayer()
    {
        EngineLoop.Reset();
        // The sound sits on its own layer at frame 3, after an empty 3-frame frame, while the
        // drawn layer lasts 10 frames.
        InternalFrame hit = Frame(3, 7, null);
        // The clip found has the name "hit", without the extension.
        hit.soundName = "hit.wav";
        FLALoader loader = MakeLoader(Symbol("sfx.xml",
            Layer("sound", Frame(0, 3, null), hit), Layer("Layer_1", Frame(0, 10, null, Shape(0, 0, 1, 1)))));
        loader.soundEffects = new[] { AudioClip.Create("hit", 44100, 1, 44100, false) };
        SoundPlayer player = new GameObject("sounds").AddComponent<SoundPlayer>();
        player.music = AudioClip.Create("music", 44100, 1, 44100, false);
        SymbolInstance instance = Place(loader, "sfx.xml", StageLayer());
        instance.gameObject.AddComponent<LoopingSounds>();
        instance.EnableSoundEffects();
        instance.Play();

        AudioSource source = null;
        for (int i = 0; i < 20 && source == null; i++)
        {
            float before = instance.playbackTime;
            EngineLoop.Step();
            source = instance.GetComponent<AudioSource>();
            if (source != null)
                Assert.True(before < 3 && instance.playbackTime >= 3);
        }

        Assert.NotNull(source);
        Assert.Equal("hit", source.clip.name);
        Assert.True(source.loop && source.isPlaying);
    }
}
