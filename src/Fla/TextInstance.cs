using UnityEngine;
using System.Collections.Generic;

namespace Fla {
    [ExecuteInEditMode]
    public partial class TextInstance : SymbolInstance {
        public TextFlags flags;
        public TextFlags Flags {
            set {
                flags = value;
                update = true;
            }
            get {
                return flags;
            }
        }

        public Font font;
        public string text;
        public float size;
        public float top, left, width, height;
        public string alignment;
        public string key;

        /// <summary>
        /// Masked materials are stored per font and made only once, so every masked text with that
        /// font shares one instance.
        /// </summary>
        static Dictionary<Font, Material> maskMaterials = new Dictionary<Font, Material>();

        public static Material GetMaskedMaterial(Font font) {
            Material mat = null;
            if (maskMaterials.ContainsKey(font)) {
                mat = maskMaterials[font];
            } else {
                mat = Instantiate(font.material);
                mat.shader = FLALoader.Loader.maskedFontShader;
                maskMaterials.Add(font, mat);
            }
            return mat;
        }

        public override void MakeLocal() {
            myMesh = null;
        }

        public override void Update() {
            if (update) {
                if (playing) {
                    UpdateFla(playbackTime);
                } else {
                    UpdateFla(firstFrame);
                }
                update = false;
            }

            if (playing) {

                float firstTime = 0;
                // The end time is kept just below the length, so the last frame is never wrapped
                // back to the start.
                float lastTime = symbol.GetLength() - 0.001f;
                if (startTime >= 0)
                    firstTime = startTime;
                if (endTime >= 0)
                    lastTime = endTime;

                if (looping) {
                    float delta = lastTime - firstTime;
                    if (delta != 0) {
                        playbackTime -= firstTime;
                        playbackTime += Time.deltaTime * playbackFPS;
                        // For looping playback, time is mapped into the range from firstTime to
                        // lastTime. With a range of 0 to 10 and a time of 12, it becomes 2.
                        playbackTime = (playbackTime % delta + delta) % delta;
                        playbackTime += firstTime;
                    } else {
                        playbackTime = firstTime;
                    }
                } else {
                    playbackTime = Mathf.Clamp(playbackTime + Time.deltaTime * playbackFPS, firstTime, lastTime);
                    // Playback stops at whichever end it is moving toward. A speed of 0 never
                    // finishes.
                    if (playbackFPS > 0 && playbackTime == lastTime) {
                        playing = false;
                        animFinished = true;
                        if (GetComponent<SymbolInstanceDelegate>() != null) {
                            GetComponent<SymbolInstanceDelegate>().AnimationFinished();
                        }
                    }
                    else if (playbackFPS < 0 && playbackTime == firstTime) {
                        playing = false;
                        animFinished = true;
                        if (GetComponent<SymbolInstanceDelegate>() != null) {
                            GetComponent<SymbolInstanceDelegate>().AnimationFinished();
                        }
                    }
                }
                UpdateFla(playbackTime);
            }
        }

        // Adjust the vertical position to make the lines centered/left/right aligned
        // based on the settings of ARRANGE(left/right/center) and SET TEXT FLAGS(Vartical/Horizontal)
        public static void ArrangeLine(	Matrix4x4 localTransform, TextFlags flags, int a, int b, 
										ref List<Vector3> vertices, float left, float width, float height, string alignment, Vector3 rectMin, Vector3 rectMax) {

            Vector3 min = new Vector3( 100000, 100000, 100000);
            Vector3 max = new Vector3(-100000, -100000, -100000);

            // Bounds are measured with the rotation undone, so alignment works in the text's own
            // axes.
            Quaternion invertRot =  Quaternion.Inverse(localTransform.rotation);
            for (int i = a; i < b; ++i) {
                // don't use Matrix4x4.inverse if you don't have to because it's
                // really slow
                min = Vector3.Min(invertRot * vertices[i], min);
                max = Vector3.Max(invertRot * vertices[i], max);
            }

            // if the font is meant to be rotated by 90 degrees: align center horizontally and top
            if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                // In vertical mode only y is moved, centring the glyph on the box's middle.
                Vector3 trans = ((rectMax + rectMin) / 2) - ((max + min) / 2);
                trans.x = 0;
                trans.z = 0;
                trans = localTransform.rotation * trans;
                for (int i = a; i < b; ++i) {
                    vertices[i] += trans;
                }
                return;
            }

            if (alignment == "center") {
                Vector3 pos = new Vector3(localTransform.m03, localTransform.m13, 0);
                pos += localTransform.MultiplyVector(new Vector3(width, height, 0) / 2);
                Vector3 middle = (max + min) / 2;
                Vector3 move = pos - middle;
                // Only x is moved. Vertical placement is kept from layout.
                move.y = 0;
                for (int i = a; i < b; ++i) {
                    vertices[i] += move;
                }
            } else if (alignment == "right") {
                // This moves the line so its right edge meets the right edge of the box.
                Vector3 move = localTransform.rotation * new Vector3(rectMax.x - max.x, 0, 0);
                for (int i = a; i < b; ++i) {
                    vertices[i] += move;
                }
            }
        }

        public static void AddQuad(
								Matrix4x4 localTransform, Vector4 localColor, Vector4 tintColor, Font font, 
								string text, float size, float top, float left, float width, float height, string alignment, 
								ref List<Vector3> vertices, ref List<Vector2> uvs, ref List<Color> colors, ref List<int> indices,ref List<Vector4> tint) {
            
            float scale = 1;
            int i = 0;
            int index = vertices.Count;
            Vector3 off = Vector3.zero;

            // The box corners are cut down to whole units.
            int x1 = (int)left;
            int x2 = (int)(left + width);
            int y1 = 0;
            int y2 = (int)height;
            vertices.Add(localTransform.MultiplyPoint(off + new Vector3(x1, y1, 0) * scale));
            vertices.Add(localTransform.MultiplyPoint(off + new Vector3(x2, y1, 0) * scale));
            vertices.Add(localTransform.MultiplyPoint(off + new Vector3(x2, y2, 0) * scale));
            vertices.Add(localTransform.MultiplyPoint(off + new Vector3(x1, y2, 0) * scale));
            tint.Add(tintColor);
            tint.Add(tintColor);
            tint.Add(tintColor);
            tint.Add(tintColor);
            colors.Add(localColor);
            colors.Add(localColor);
            colors.Add(localColor);
            colors.Add(localColor);
            uvs.Add(new Vector2(0,0));
            // The large UV values give the hidden background quad its own range, apart from glyph
            // UVs.
            uvs.Add(new Vector2(0,100000));
            uvs.Add(new Vector2(100000,100000));
            uvs.Add(new Vector2(100000,0));

            indices.Add(index + i * 4);
            indices.Add(index + i * 4 + 2);
            indices.Add(index + i * 4 + 1);
            indices.Add(index + i * 4);
            indices.Add(index + i * 4 + 3);
            indices.Add(index + i * 4 + 2);
        }

        private struct WordBrake {
            public float position;
            public int index;
            public WordBrake(float position, int index) {
                this.position = position;
                this.index = index;
            }
        };

        // calculate the position to the start of the next line
        private static void GetLinedata(    string text, int start, TextFlags flags, Font font, Matrix4x4 localTransform, Vector3 pos, float fontScale, Vector3 rectMin, Vector3 rectMax,
											ref float currentLineHeight, ref int nextLineBreak ) {
            nextLineBreak = -1;
            // The line height starts at the font ascent and only grows when inline formatting sets
            // a larger size.
            currentLineHeight = font.ascent * fontScale;
            Vector3 max = Vector3.one * float.MinValue;
            Vector3 min = Vector3.one * float.MaxValue;
            List<WordBrake> wordbrakes = new List<WordBrake>();
            for (int i = start; i < text.Length; ++i) {
                // "<<<" blocks are skipped and do not count toward the line width. A size in one
                // of them raises the line height.
                if (i + 2 < text.Length && text[i] == '<' && text[i + 1] == '<' && text[i + 2] == '<') {
                    // inline formating info, don't print just parse and update data
                    float formatSize = 0;
                    Color color = Color.white;
                    i = GetFormatting(text, i, ref formatSize, ref color);
                    currentLineHeight = Mathf.Max(currentLineHeight, font.ascent * (formatSize / font.fontSize));
                    continue;
                }
                // A carriage return ends measuring, so a line is never wrapped past an explicit
                // break.
                if (text[i] == '\r') {
                    break;
                }
                if (text[i] == ' ') {
                    // The break position records the right edge reached before the space, so each
                    // candidate knows how wide its line would be.
                    wordbrakes.Add(new WordBrake(max.x, i));
                }
                CharacterInfo info;
                // Glyph data is asked for at a fixed size of 60 and scaled by fontScale. Characters
                // missing from the font take up no width.
                if (font.GetCharacterInfo(text[i], out info, 60, FLALoader.fontStyle)) {

                    Vector3 v;
                    if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.minY,  -info.minX, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    } else {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.minX,  -info.minY, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    }
                    max = Vector3.Max(max, v);
                    min = Vector3.Min(min, v);

                    if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.maxY,  -info.minX, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    } else {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.maxX,  -info.minY, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    }
                    max = Vector3.Max(max, v);
                    min = Vector3.Min(min, v);

                    if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.maxY,  -info.maxX, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    } else {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.maxX,  -info.maxY, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    }
                    max = Vector3.Max(max, v);
                    min = Vector3.Min(min, v);

                    if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.minY,  -info.maxX, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    } else {
                        v = localTransform.MultiplyPoint(pos + new Vector3(info.minX,  -info.maxY, 0) * fontScale) + new Vector3(0, currentLineHeight, 0);
                    }
                    max = Vector3.Max(max, v);
                    min = Vector3.Min(min, v);

                    pos += new Vector3(info.advance * fontScale, 0, 0);
                }            
            }
            // The line is wrapped only if it is wider than the box. The search runs from the last
            // space back, to keep as many words as will fit.
            if (((flags & TextFlags.DoNotTruncateNewLines) != TextFlags.DoNotTruncateNewLines) && (Mathf.Abs(max.x - min.x) > Mathf.Abs(rectMax.x - rectMin.x)))
            {
                for (int i = wordbrakes.Count - 1; i >= 0; --i)
                {
                    WordBrake wb = wordbrakes[i];
                    // If no space lies left of the box edge, nextLineBreak stays -1 and the line
                    // overflows.
                    if (wb.position < rectMax.x)
                    {
                        nextLineBreak = wordbrakes[i].index;
                        break;
                    }
                }
            }
        }

        public static void RenderText(
								Matrix4x4 localTransform, Vector4 parentColor, Vector4 localColor, Vector4 tintColor, Font font, 
								string text, float size, float top, float left, float width, float height, string alignment, TextFlags flags,
								ref List<Vector3> vertices, ref List<Vector2> uvs, ref List<Color> colors, ref List<int> indices, ref List<Vector4> tint) {

            // calculate scale needed to render in the right size
            // 			Font Scale Calculation
            // 			---------------------
            // -------------------------------------------------------------------
            // | FontDefinition  |         TextField        | Model   |Canvas   |
            // |--------------------------------------------|---------|---------|
            // |Font Name|Size   |Origin(W/H)|Size (in SWF) |Size     |Scale    |
            // |        ...      |   (100/75)|(334/350)     |(334/350)| (5/6)   |
            // |DIN-Next |46     |DIN-Next 50|(334/350)     |(334/350)| (46/50) |
            // |        ...      |   (100/75)|(239/24)      |(239/24) | (8/8)   |
            // |StagSans |30     |StagSans 30|(239/24)      |(239/24) | (30/30) |
            // -------------------------------------------------------------------
            // 		a) Scale from FontDefinition = SelectedSize/DefaultSize (Example: DIN-Next 46/50, StagSans 30/30)
            // 		b) Scale from TextField = (Width/Height of TextField in SWF) /
            //         (Width/Height of Model which uses this TextField) [ SWF Textfield (334/350) / Canvas Model (334/350FLADEFAULT) ]
            // 		c) Total Scale = [a]*[b] => (46/50)*(334/350)=(230/250) => Size of margin horizontally vertically ((20-18)/2=1)
            // 		-------------
            // 		NOTE: From 'c' Ideally the SizeOfMargin should be zero which indicates the Font and Textfield have same Bouding box
            // 		Hence, Perfectly scaled Font can be achived only by matching Calculation from 'a' and 'b'.

            float fontScale = size/(float)font.fontSize;
            if (text == null) {
                return;
            }
            if (string.IsNullOrEmpty(alignment)) {
                alignment = "left";
            }
            // For left and centre alignment, left is forced to 0 so the box starts at the local
            // origin. Right alignment keeps the offset.
            if (alignment == "left" || alignment == "center") {
                left = 0;
            }
            // "&amp;" is replaced last, so an escaped "&amp;lt;" ends up as "&lt;".
            text = text.Replace("&lt;", "<");
            text = text.Replace("&gt;", ">");
            text = text.Replace("&quot;", "\"");
            text = text.Replace("&apos;", "'");
            text = text.Replace("&#xD;", "\r");
            text = text.Replace("&amp;", "&");

            CharacterInfo info;
            Quaternion invertRot = Quaternion.Inverse(localTransform.rotation);

            // add empty vertices to the start to let us generate UV coordinates and
            // Bounding box for the complete textblock(unaltered) and we use the same bounding box for all the children
            int vertexStart = vertices.Count;
            // This first quad has a zero vertex colour and is never rearranged, because every
            // later pass starts at the index taken after it. Its corners give the box that
            // wrapping, alignment and scaling measure against.
            AddQuad(localTransform, Vector4.zero, tintColor, font, text, size, top, left, width, height, alignment, ref vertices, ref uvs, ref colors, ref indices, ref tint);

            // before we go into the game of finding line breaks, apply the rotation IStransform on the bounding box.
            // Then we can perform the calculation and finally inverse the rotation.
            Vector3 unrot0 = invertRot * vertices[vertexStart];
            Vector3 unrot1 = invertRot * vertices[vertexStart+1];
            Vector3 unrot2 = invertRot * vertices[vertexStart+2];
            Vector3 unrot3 = invertRot * vertices[vertexStart+3];

            Vector3 aabbmin = Vector3.Min( unrot0, Vector3.Min( unrot1, Vector3.Min(unrot2, unrot3)));
            Vector3 aabbmax = Vector3.Max( unrot0, Vector3.Max( unrot1, Vector3.Max(unrot2, unrot3)));

            // generate linebreaks and calculate the vertical position of the text
            int nextLineBreak = -1;

            int lines = 1;
            // From here on vertexStart marks the first glyph vertex. Each printed glyph adds exactly
            // four vertices, so glyph k starts at vertexStart + k * 4.
            vertexStart = vertices.Count;
            float nextLineHeight = 0;
            Vector3 linestart = Vector3.zero;
            int spaceHoldersProcessed = 0;
            int lastSpaceHolder = 0;
            // Line data is worked out before any glyph is placed, because the height and break
            // index of the first line are needed for its first character.
            GetLinedata(text, 0, flags, font, localTransform, linestart, fontScale, aabbmin, aabbmax, ref nextLineHeight, ref nextLineBreak);
            for (int i = 0; i < text.Length; ++i) {
                if (i + 2 < text.Length && text[i] == '<' && text[i + 1] == '<' && text[i + 2] == '<') {
                    float size2 = 0;
                    Color color = Color.white;
                    i = GetFormatting(text, i, ref size2, ref color);
                    // Inline formatting sets a new absolute scale for all later glyphs. It never
                    // multiplies the scale already in use.
                    fontScale = size2/(float)font.fontSize;
                    localColor = parentColor * color;
                    continue;
                }
                // A wrap break lands on a space index. That space is not drawn, because this
                // branch handles it and continues.
                if (text[i] == '\r' || i == nextLineBreak) {
                    // Without AutomaticLineBreak, the first computed wrap point ends the text, and
                    // the rest is dropped rather than put on a new line.
                    if (i == nextLineBreak && ((flags & TextFlags.AutomaticLineBreak) != TextFlags.AutomaticLineBreak))
                        break;
                    nextLineBreak = -1;
                    lines++;
                    linestart += new Vector3(0, font.lineHeight * fontScale, 0);
                    linestart.x = 0;

                    // adjust the position of the next line correctly
                    ArrangeLine(localTransform, flags, vertexStart + lastSpaceHolder * 4, vertexStart + spaceHoldersProcessed * 4, ref vertices, left , width, height, alignment, aabbmin, aabbmax);
                    lastSpaceHolder = spaceHoldersProcessed;

                    GetLinedata(text, i + 1, flags, font, localTransform, linestart, fontScale, aabbmin, aabbmax, ref nextLineHeight, ref nextLineBreak);
                    continue;
                }
                // process each char
                if (font.GetCharacterInfo(text[i], out info, 60, FLALoader.fontStyle)) {

                    if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.maxY,  -info.minX, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.maxY,  -info.maxX, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.minY,  -info.maxX, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.minY,  -info.minX, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                    } else {
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.minX,  -info.minY, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.maxX,  -info.minY, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.maxX,  -info.maxY, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                        vertices.Add(localTransform.MultiplyPoint(linestart + new Vector3(info.minX,  -info.maxY, 0) * fontScale				  + new Vector3(0, nextLineHeight, 0)));
                    }

                    colors.Add( localColor );
                    colors.Add( localColor );
                    colors.Add( localColor );
                    colors.Add( localColor );
                    tint.Add(tintColor);  // additional color overlay, with alpha only used by additive tinting
                    tint.Add(tintColor);
                    tint.Add(tintColor);
                    tint.Add(tintColor);
                    uvs.Add(info.uvBottomLeft);
                    uvs.Add(info.uvBottomRight);
                    uvs.Add(info.uvTopRight);
                    uvs.Add(info.uvTopLeft);

                    indices.Add(vertexStart + spaceHoldersProcessed * 4);
                    indices.Add(vertexStart + spaceHoldersProcessed * 4 + 2);
                    indices.Add(vertexStart + spaceHoldersProcessed * 4 + 1);
                    indices.Add(vertexStart + spaceHoldersProcessed * 4);
                    indices.Add(vertexStart + spaceHoldersProcessed * 4 + 3);
                    indices.Add(vertexStart + spaceHoldersProcessed * 4 + 2);

                    if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                        // In vertical mode every glyph moves by the same fixed step taken from the
                        // line height, not by its own advance.
                        linestart += new Vector3((font.lineHeight - 20) * fontScale, 0, 0);
                    } else {
                        linestart += new Vector3(info.advance * fontScale, 0, 0);
                    }
                    spaceHoldersProcessed++;

                    if ((flags & TextFlags.PrintVertical) == TextFlags.PrintVertical) {
                        // In vertical mode each glyph is treated as its own line, so it is centred
                        // one at a time.
                        ArrangeLine(localTransform, flags, vertexStart + lastSpaceHolder * 4, vertexStart + spaceHoldersProcessed * 4, ref vertices, left , width, height, alignment, aabbmin, aabbmax);
                        lastSpaceHolder = spaceHoldersProcessed;
                    }
                }
            }

            // Adjust the horizontal position to make the lines centered/left/right aligned, depends on the 'alignment' settings in input xml
            // lines adjusted on last single line bounding box (last "group of vertices(vertices+startIndex:4)") which got pushed from GetLinedata()
            ArrangeLine(localTransform, flags, vertexStart + lastSpaceHolder * 4, vertexStart + spaceHoldersProcessed * 4, ref vertices, left , width, height, alignment, aabbmin, aabbmax);

            // Scale down the block if the all the text doesn't fit into the block
            Vector3 pos;
            Vector3 min = new Vector3( 100000, 100000, 100000);
            Vector3 max = new Vector3(-100000, -100000, -100000);

            for (int i = vertexStart; i < vertices.Count; ++i) {
                // This makes sense, the translation matrices should have the same scaling factor
                pos = invertRot * vertices[i];
                min = Vector3.Min(pos, min);
                max = Vector3.Max(pos, max);
            }

            Vector3 boxSize = aabbmax - aabbmin;
            Vector3 textSize = max - min;
            // If no glyph is drawn, textSize is negative and the division gives a negative ratio, so
            // the scale depends on the text being non-empty.
            float scalex = boxSize.x / textSize.x;
            float scaley = boxSize.y / textSize.y;
            // The block only ever shrinks, to fit both ways. For example, a box 200 wide holding
            // text 250 wide gives a scale of 0.8, while smaller text keeps a scale of 1.
            float scale = Mathf.Min(Mathf.Min(scalex, scaley), 1);

            // layouting might fail and positions are then outside of the 'text field' rectangle,
            // compensate this here.
            Vector3 anchor = (max + min) / 2;
            if (alignment == "right") {
                anchor.x = max.x;
            } else if (alignment == "left") {
                anchor.x = min.x;
            }
            // The anchor is rotated back into mesh space so that scaling pulls the vertices toward
            // the aligned edge or the centre.
            anchor = Quaternion.Inverse(invertRot) * anchor;

            // scaling the 'text block' around its center
            for (int i = vertexStart; i < vertices.Count; ++i) {
                // vertices[i]*scale + anchor*(1-scale) scales each point about the anchor. With
                // anchor x 100 and scale 0.5, x 300 becomes 200.
                vertices[i] = vertices[i] * scale; // scaling is around
                vertices[i] = vertices[i] + (anchor - (anchor * scale));
            }

            // move the text to correct height
            min = new Vector3( 100000, 100000, 100000);
            max = new Vector3(-100000, -100000, -100000);
            for (int i = vertexStart; i < vertices.Count; ++i) {
                min = Vector3.Min(vertices[i], min);
                max = Vector3.Max(vertices[i], max);
            }

            // The vertical extent comes from the ascent times the line count, not from the glyph
            // bounds, so lines without descenders still centre the same way.
            float h0 = localTransform.MultiplyPoint(new Vector3(0,0)).y;
            min.y = h0;
            float h1 = localTransform.MultiplyPoint(new Vector3(0, fontScale * font.ascent * lines)).y;
            max.y = h1;
            Vector3 boxCenter = new Vector3(localTransform.m03, localTransform.m13, 0);
            boxCenter += localTransform.MultiplyVector(new Vector3(width, height, 0) / 2);
            Vector3 middle = (max + min) / 2;
            Vector3 move = boxCenter - middle;
            // Only centred text is moved sideways here. Left and right text keeps the x it got
            // from ArrangeLine.
            if (alignment != "center") {
                move.x = 0;
            }
            move.y = 0;
            for (int i = vertexStart; i < vertices.Count; ++i) {
                vertices[i] = vertices[i] + move;
            }
        }

        public string Text {
            set {
                lastFrame = -1f;
                // A new text forces a rebuild. Clearing key stops the localised lookup from
                // replacing this text.
                text = value;
                update = true;
                key = string.Empty;
            }
            get {
                return text;
            }
        }

        // Removes all flags with values between <<<>>> e.g.  "<<arg>>Cost<<endArg>>" becomes "Cost"
        // this will make sure the calculation of the kit key is the same as it was in the builder as well
        public static string RemoveFormatting(string text)
        {
            string s = text;
            int i = 0;
            // Each pass removes from the first "<<<" to the next ">>>", or to the end when it is
            // not closed.
            while ((i = s.IndexOf("<<<")) != -1)
            {
                int j = s.IndexOf(">>>", i);
                s = j == -1 ? s.Remove(i) : s.Remove(i, j + 3 - i);
            }
            return s;
        }

        public string LocKitKey {
            get {
                // make sure to sync the characters removed with 
                // the J_MakeButton command and the J_IfTextEquals comands
                // Spaces and line breaks all become "_", so keys that differ only in those
                // characters match the same entry.
                string s = key.Replace("\r", "_");
                s = s.Replace("\n", "_");
                s = s.Replace(" ", "_");
                s = s.Replace("&amp;", "&");
                s = s.Replace("&lt;", "<");
                s = s.Replace("&gt;", ">");
                s = s.Replace("&quot;", " ");
                s = s.Replace("&apos;", " ");
                s = s.Replace("&#xD;", " ");
                s = InternalInstance.RemoveFormatting(s);
                return s;
            }
        }

        // given the current text and text options, generates a the correct mesh
        public override void UpdateFla(float time) {
            if (playing) {
                time = playbackTime;
            }

            if (update || time != lastFrame) {
                lastFrame = time;

                MeshRenderer renderer = GetComponent<MeshRenderer>();
                MeshFilter filter = GetComponent<MeshFilter>();
                if (renderer == null) {
                    renderer = gameObject.AddComponent<MeshRenderer>();
                }
                if (filter == null) {
                    filter = gameObject.AddComponent<MeshFilter>();
                }

                // combine all child textes into one mesh
                submeshes = new List<SubMesh>();
                vertices = new List<Vector3>(100);
                uvs = new List<Vector2>(100);
                colors = new List<Color>(100);
                tint = new List<Vector4>(100);

                // Localised text replaces the field itself, so later rebuilds render the
                // translated string.
                if(FLALoader.keyValues != null && FLALoader.keyValues.ContainsKey(LocKitKey)) {
                    text = FLALoader.keyValues[this.LocKitKey];
                }

                // The font is chosen from the text after localisation, so a translation can swap
                // in another font.
                Font currentFont = FLALoader.GetFontForText(font, text);
                Material mat;
                if (Masked) {
                    mat = GetMaskedMaterial(currentFont);
                    submeshes.Add(new SubMesh(mat));
                } else {
                    submeshes.Add(new SubMesh(currentFont.material));
                }
				RenderText(
								Matrix4x4.identity, Vector4.one, instanceColor, Vector4.zero, currentFont, 
								text, size, top, left, width, height, alignment, flags,
								ref vertices, ref uvs, ref colors, ref submeshes[submeshes.Count-1].indices, ref tint);

                // The mesh is made once and reused. MakeLocal drops it so the next rebuild makes a
                // new one.
                if (myMesh == null) {
                    myMesh = new Mesh();
                    GetComponent<MeshFilter>().sharedMesh = myMesh;
                }

                myMesh.Clear();
                myMesh.SetVertices(vertices);
                myMesh.SetUVs(0,uvs);
                // The tint colour goes into the second UV channel, so the shader can read it apart
                // from the vertex colour.
                myMesh.SetUVs(1, tint);
                myMesh.SetColors(colors);

                myMesh.subMeshCount = submeshes.Count;
                int j = 0;
                Material[] materials = new Material[submeshes.Count];
                foreach (SubMesh sm in submeshes) {
                    myMesh.SetIndices(sm.indices.ToArray(),MeshTopology.Triangles,j);
                    materials[j] = sm.material;
                    j++;
                }

                renderer.materials = materials;
            }
        }
    }
}
