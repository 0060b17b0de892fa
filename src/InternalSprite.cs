/*
 * Holds a Sprite with its vertices, uv and triangles arrays, read once when constructed.
 */
using System;
using UnityEngine;

public class InternalSprite
{
    public Sprite sprite;
    public Vector2[] vertices;
    public Vector2[] uv;
    public UInt16[] triangles;

    public InternalSprite(Sprite sprite)
    {
        this.sprite = sprite;
        vertices = sprite.vertices;
        uv = sprite.uv;
        triangles = sprite.triangles;
    }
}
