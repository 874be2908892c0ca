/*
 * Moves the unit's rigidbody by the stored velocity on each MyFixedUpdate call, which another
 * driver must make, and then decays the velocity by drag. Only x and y move; z is dropped.
 */
using UnityEngine;

public class MovementController : SolvaraMonoBehaviour
{
	[SerializeField]
	private UnitEntity _parent;

	[SerializeField]
	private LayerMask _raycastLayer;

	private Vector3 _velLastFrame;

	private float _drag;

	private Vector3 _velocity;

	public Vector3 velocity
	{
		get
		{
			return _velocity;
		}
		set
		{
			_velocity = value;
		}
	}

	public Vector3 velLastFrame
	{
		get
		{
			return _velLastFrame;
		}
		set
		{
			_velLastFrame = value;
		}
	}

	public float drag
	{
		get
		{
			return _drag;
		}
		set
		{
			_drag = value;
		}
	}

	public void MyFixedUpdate()
	{
		if (!base.enabled)
		{
			return;
		}
		Vector3 vector = _velocity * Time.fixedDeltaTime;
		vector.z = 0f;
		Vector3 position = base.transform.position;
		float magnitude = ((Vector2)vector).magnitude;
		Vector3 vector2 = vector / magnitude;
		// The sphere sweep runs only when a step is longer than the unit's radius, and it ignores
		// hits on the unit's own cast collider.
		if (magnitude > _parent.Radius)
		{
			RaycastHit[] array = Physics.SphereCastAll(_parent.transform.position, _parent.Radius, vector2, magnitude, _raycastLayer);
			if (array != null)
			{
				for (int num = 0; num < array.Length; num++)
				{
					if (array[num].collider != _parent.ColliderCast)
					{
						position += vector2 * array[num].distance;
						break;
					}
				}
				position += vector;
			}
			else
			{
				position += vector;
			}
		}
		else
		{
			position += vector;
		}
		_parent.rigidbody.MovePosition(position);
		// Drag 2 with a 0.02 s step keeps 96% of the velocity, and a drag of 1/fixedDeltaTime or
		// more stops it. velLastFrame keeps the value before decay.
		float num2 = Mathf.Clamp01(1f - _drag * Time.fixedDeltaTime);
		_velLastFrame = _velocity;
		_velocity *= num2;
	}
}
