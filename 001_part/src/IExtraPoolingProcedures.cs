/// <summary>
/// Components that must reset themselves when their object is taken from or returned to an ObjectPool.
/// </summary>
public interface IExtraPoolingProcedures
{
	void OnObjPoolInstantiate();
	void OnObjPoolRecycle();
}
