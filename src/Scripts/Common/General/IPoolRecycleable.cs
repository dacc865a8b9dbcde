// Components of pooled objects: told when their object is pre-created, handed out and given back.
public interface IPoolRecycleable
{
	void PoolObject_Warmup();
	void PoolObject_Start();
	void PoolObject_OnDestroy();
}
