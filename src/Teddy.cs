/*
 * Implements a powerup that picks one plain coloured tile and, after a timed animation, attaches a
 * line destroy effect to it. The effect has both direction flags set. UpdatePowerup accepts only
 * an exact NormalTile that can be destroyed, has no effect attached and has a non-default colour.
 * It then spawns the teddy and runs a coroutine of fixed waits. The coroutine ends with Finished.
 * ActivateIcon is overridden to drive two glow children and an Animator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Teddy : UIPowerup
{
    public GameObject teddyPrefab;
    public GameObject puffPrefab;
    public GameObject trailPrefab;

    protected List<BlockerBreakTile> tilesToBreak = new List<BlockerBreakTile>();

    void Awake()
    {

    }

    protected override void OnActivate()
    {
        base.OnActivate();
        Singleton<UIInputManager>.Instance.DisableScreenRotation();
    }

    /// <summary>
    /// Unlike the base, this turns two glow children on or off and prefers the Animator. If no
    /// Animator is found it calls the base method too. That call sees down already updated, so it
    /// does not scale a second time, but it still sets the sprites and the first glow.
    /// </summary>
    public override bool ActivateIcon(bool activate)
    {
        if (disableInput)
        {
            return false;
        }
        if (activate)
        {
            if (!down)
            {
                // Make bigger if it wasn't already down
                gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x + 0.1f,
                                                              gameObject.transform.localScale.x + 0.1f, 1f);
            }
            down = true;

            GameObject greenGlow = transform.Find("PoweupGlow").gameObject;
            GameObject greenGlow2 = transform.Find("PoweupGlow1").gameObject;
            greenGlow.SetActive(true);
            greenGlow2.SetActive(true);
            closeIcon.gameObject.SetActive(false);
        }
        else
        {
            if (down)
            {
                // Restore size if it was previously down
                gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x - 0.1f,
                                                              gameObject.transform.localScale.x - 0.1f,
                                                              1f);
            }
            down = false;

            GameObject greenGlow = transform.Find("PoweupGlow").gameObject;
            GameObject greenGlow2 = transform.Find("PoweupGlow1").gameObject;
            greenGlow.SetActive(false);
            greenGlow2.SetActive(false);
        }

        Animator animator = GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.SetBool("Start_Power_Up", activate);
            animator.SetBool("End_Power_Up", !activate);
        }
        else
        {
            base.ActivateIcon(activate);
        }
        
        return true;
    }
    
    public override void UpdatePowerup()
    {
        
        if (inputDone)
        {
            return;
        }

        BaseTile toBreak = gameLogic.GetValidPowerupTile();
        // The exact type check rejects subclasses of NormalTile, and a tile already carrying an
        // effect cannot be picked twice.
        if (toBreak != null && toBreak.canBeDestroyed && toBreak.attachedEffect == null
            && toBreak.TileColor != default(TileColors) && toBreak.GetType() == typeof(NormalTile))
        {
            // The tile stays Selected until the coroutine clears it after the teddy is destroyed.
            toBreak.Selected = true;
            inputDone = true;
            Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.power_up_teddy_sfx, false, 1);
            GameObject teddy = Instantiate(teddyPrefab, toBreak.transform.position + Vector3.back * 5, Quaternion.identity) as GameObject;

            // ActionStarted runs after the teddy is spawned, and it also turns the icon off.
            ActionStarted();
            StartCoroutine(UpdateTeddy(teddy, toBreak));
        }
        
    }

    /// <summary>
    /// Timeline: the trail starts after 0.05s, and the first puff and the tile effect follow 3.25s
    /// later. After 0.925s the second puff and the trail's flight start. After 0.02s the teddy
    /// goes, and cleanup and Finished follow 1s later, about 5.25s in all.
    /// </summary>
    protected IEnumerator UpdateTeddy(GameObject teddy, BaseTile t)
    {
        GameObject icon = transform.Find("MouseIconTeddy/teddy").gameObject;
        // Shrinks the icon to 0.504 (0.84 × 0.6) for the action; it is scaled back to 0.84 near
        // the end.
        LeanTween.scale(icon, Vector3.one * 0.84f * 0.6f, 0.3f);
       
        yield return new WaitForSeconds(0.05f);
        ParticleSystem trail = teddy.GetComponentInChildren<ParticleSystem>();
        if (trail != null)
        {
            trail.Play();
        }
        
        yield return new WaitForSeconds(3.25f);
        GameObject so = Instantiate(puffPrefab,
                                 new Vector3(teddy.transform.position.x, teddy.transform.position.y, teddy.transform.position.z),
                                 Quaternion.identity) as GameObject;
        so.GetComponent<ParticleSystem>().Play();
        // The tile may have been destroyed during the 3.3s of waits, so the effect is only
        // attached if it still exists.
        if (t != null)
        {
            LineDestroyEffect lde = gameLogic.SpawnLineDestroyEffect(t.GridPos);
            lde.SetDirections(true, true);
            t.attachedEffect = lde;
        }
        yield return new WaitForSeconds(0.925f);


        Destroy(so);
        
        GameObject go = Instantiate(puffPrefab,
                                 new Vector3(teddy.transform.position.x - 1.5f, teddy.transform.position.y + 1.85f, teddy.transform.position.z),
                                 Quaternion.identity) as GameObject;
        go.GetComponent<ParticleSystem>().Play();
        
        GameObject trailGo = Instantiate(trailPrefab,
                                         new Vector3(teddy.transform.position.x - 1.5f, teddy.transform.position.y + 1.85f, teddy.transform.position.z),
                                         Quaternion.identity) as GameObject;
        trailGo.GetComponent<ParticleSystem>().Play();

        Vector3 dest = new Vector3(teddy.transform.position.x - 5.5f,
                                teddy.transform.position.y + 4.5f,
                                teddy.transform.position.z);
        // Four points as LeanTween's path move takes them, ending at 5.5 left and 4.5 up from the
        // teddy; dest is repeated as the last two points.
        Vector3[] top_path = new Vector3[] { go.transform.position, 
                                             new Vector3(teddy.transform.position.x - 3.5f, teddy.transform.position.y + 4, teddy.transform.position.z),
                                             dest,
                                             dest};
        LeanTween.move(trailGo , top_path, 0.3f);

        
        yield return new WaitForSeconds(0.02f);
           
 
        Destroy(teddy);
        if (t != null)
        {
            t.Selected = false;
        }
        LeanTween.scale(icon, Vector3.one * 0.84f, 0.3f);
        yield return new WaitForSeconds(1f);
        Destroy(trailGo);
        Destroy(go);
        Finished();
    }
    
    /// <summary>
    /// Replaces the base centralIcon animation: the teddy icon starts at the shrunken 0.504 scale
    /// and grows to 0.84 over 0.3s.
    /// </summary>
    public override void SwitchIcon() {
		GameObject icon = transform.Find("MouseIconTeddy/teddy").gameObject;

		icon.transform.localScale = Vector3.one * 0.84f * 0.6f;
		
		LeanTween.scale(icon, Vector3.one * 0.84f, 0.3f);
    }
}
