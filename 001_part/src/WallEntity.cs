/*
 * Holds a wall's trigger and solid colliders and its reflect and push axes.
 */
using UnityEngine;

public class WallEntity : GameEntity
{
    public Collider TriggerCollider;
    public Collider NonTriggerCollider;

    public Vector2 ReflectAxis = Vector2.one;
    public Vector2 PushAxis = new Vector2(1, 0);
}
