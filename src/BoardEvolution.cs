/*
 * Reveals a board's branch sprites in three successive groups: Awake gathers the three inspector
 * arrays into one jagged array and hides everything, each Evolve call starts the grow animation of
 * the next group, and EvolveAll runs the remaining steps 0.8 seconds apart.
 */
using UnityEngine;
using System.Collections;

public class BoardEvolution : MonoBehaviour {
    private BranchGrow2[][] evoSprites = new BranchGrow2[3][];

    public BranchGrow2[] step1Sprites;
    public BranchGrow2[] step2Sprites;
    public BranchGrow2[] step3Sprites;
    int step = 0;
    public float stepDelay = 0.5f;

    void Awake()
    {
        evoSprites[0] = step1Sprites;
        evoSprites[1] = step2Sprites;
        evoSprites[2] = step3Sprites;

        Reset();
    }

    public void Reset()
    {
        step = 0;
        
        for (int i = 0; i < 3; i++)
        {
            foreach (var j in evoSprites[i])
            {
                if (j != null)
                {
                    j._Reset();
                }
            }
        }
    }

    public void Evolve()
    {
        // Once all three groups have started, further calls do nothing until Reset sets step back
        // to zero.
        if(step >= evoSprites.Length)
        {
            return;
        }

        BranchGrow2[] group = evoSprites[step];

        foreach(var grow in group)
        {
            grow.StartAnim();
            
        }

        step++;
    }

    public void EvolveAll()
    {
        StartCoroutine("EvolveSteps");
    }

    IEnumerator EvolveSteps()
    {
        for (int i = 0; i < 3; i++)
        {
            Evolve();
            yield return new WaitForSeconds(0.8f);
        }
    }
}
