/*
 * Pointer event data: controller index, flags, distance and target Transform, plus its handler.
 */
using UnityEngine;

public struct PointerEventArgs
{
    public uint controllerIndex;
    public uint flags;
    public float distance;
    public Transform target;
}

public delegate void PointerEventHandler(object sender, PointerEventArgs e);
