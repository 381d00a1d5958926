using UnityEngine;

/// <summary>
/// Root of a pooled big banner (PoolId.BigFloatingText). Its FlavourTextAnim child plays the
/// banner and hands this object back to the pool when done.
/// </summary>
public class BigFloatingText : MonoBehaviour
{
}
