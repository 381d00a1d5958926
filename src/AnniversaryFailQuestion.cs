/*
 * Interactive window subclass whose Start and Update hooks are both empty.
 */
using UnityEngine;

public class AnniversaryFailQuestion : UIInteractiveWindow
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
