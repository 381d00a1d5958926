/// <summary>
/// Names the object pools kept by ObjectPoolManager; a pool's root object is called
/// "ObjectPool_" plus the member name.
/// </summary>
public enum PoolId
{
	NormalTileExplosion,
	LineDestroyer,
	LineDestroyerEffect,
	FloatingText,
	BigFloatingText,
	SelectionSegment,
	ButterflyTrail,
	TemporarySubstitutionEffect
}
