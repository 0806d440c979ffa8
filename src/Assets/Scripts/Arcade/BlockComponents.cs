/*
 * Plain data record bundling a block's name, type, index, transform, collider, renderers and
 * selection flag.
 */
using UnityEngine;

public class BlockComponents
{
    public string name;
    public Block type;
    public int blockIndex;
    public Transform blockTransform;
    public BoxCollider blockCollider;
    public MeshRenderer blockRenderer;
    public MeshRenderer blockChildRenderer;
    public bool selected = false;
}
