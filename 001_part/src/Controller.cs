/// <summary>
/// Base controller whose lifecycle and state hooks do nothing, and whose GetState returns null,
/// until a subclass overrides them.
/// </summary>
public abstract class Controller
{
	internal virtual void Initialize()
	{
	}

	internal virtual void Update()
	{
	}

	internal virtual void Dispose()
	{
	}

	internal virtual object GetState()
	{
		return null;
	}

	internal virtual void SetState(object state)
	{
	}
}
