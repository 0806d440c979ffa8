// The shared parts of every block scene (stages, tutorial, arcade, VS): the camera that looks down at the grid,
// the block prefab and the explosion prefabs. No scene has obstacles (no object is tagged "OBSTACLE").
using System;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The block scenes' main camera: orthographic, above the grid's corner, looking down at its centre.
    /// The block managers move it in Awake by grid size ((-6, 13..15, -6), size 5.6..8, grid at 0..size-1 on x and z);
    /// from there it looks at about (2, 2, 2), so a 5 x 5 x 5 grid fills the middle of the 720 x 1280 screen.</summary>
    public static Camera BlockCamera(Vector3? position = null, float orthographicSize = 8f, Vector3? eulerAngles = null)
    {
        Camera cam = MainCamera(orthographicSize, position ?? new Vector3(-6f, 15f, -6f));
        cam.transform.eulerAngles = eulerAngles ?? new Vector3(49f, 45f, 0f);
        return cam;
    }

    /// <summary>The block prefab: a unit cube with a BoxCollider (off until the block has risen: the block managers turn it
    /// on) and a MeshRenderer, and child 0 with a MeshRenderer (the inner cube).</summary>
    public static GameObject BlockPrefab(string name = "rawBlock")
    {
        GameObject block = Prefab(name, typeof(BoxCollider), typeof(MeshRenderer));
        block.GetComponent<BoxCollider>().enabled = false;
        Child(block, "inner", typeof(MeshRenderer)).transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        return block;
    }

    /// <summary>An explosion prefab: a ParticleSystem on the root.</summary>
    public static GameObject ExplosionPrefab(string name)
    {
        return Prefab(name, typeof(ParticleSystem));
    }

    /// <summary>Gives a block manager the block prefab (field rawBlock) and an explosion prefab for each of its
    /// GameObject fields whose name starts with "explosion" (explosionYellow, -Red, -Green, -Blue, -Item).</summary>
    public static void BlockPrefabs(Component blockManager)
    {
        Set(blockManager, "rawBlock", BlockPrefab());
        foreach (System.Reflection.FieldInfo f in blockManager.GetType().GetFields())
            if (f.Name.StartsWith("explosion", StringComparison.Ordinal) && f.FieldType == typeof(GameObject))
                f.SetValue(blockManager, ExplosionPrefab(f.Name));
    }

    /// <summary>A block scene's camera and game object: the manager, the block manager and the sound manager on one object,
    /// added in that order (the block manager reads the manager's startDelay in its Start), the block manager given its
    /// prefabs. Returns the object; get the components with GetComponent.</summary>
    public static GameObject BlockScene(Type manager, Type blockManager, Type sound)
    {
        BlockCamera();
        GameObject go = Obj(manager.Name, manager, blockManager, sound);
        BlockPrefabs(go.GetComponent(blockManager));
        return go;
    }
}
