/// <summary>
/// The shape of a creep's collider: round (Radius) or a box (HalfHeight).
/// </summary>
public enum ColliderTypeEnum
{
	Sphere,
	Box
}
