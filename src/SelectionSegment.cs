/*
 * Draws a two-point line with a LineRenderer whose texture scrolls each frame at a speed that
 * depends on the mode. The mode setters derive the working width and speeds from the inspector
 * values: normal uses them as they are, double gives 1.2 × width and 2 × speed, and thin halves
 * both. SetPoints places the line, and DelayedDestroy stops particle emission before handing the
 * object back to the pool.
 */
using UnityEngine;

public class SelectionSegment : MonoBehaviour
{
    public float lineWidth;

    public float speedX = 1.6f;
    public float speedY;

    LineRenderer lr;

    private float _lineWidth;
    private float _speedX;
    private float _speedY;

    private Color lineColor;

    public ParticleSystem selectionParticles;

    private Vector2 offset = new Vector2(0f, 0f);

    void Awake()
    {
        lr = GetComponent<LineRenderer>();
        SetModeNormal();

        // Switches to the material at index 1, so SetColor and the scrolling offset in Update act
        // on that material.
        lr.material = lr.materials[1];
    }

    // Update is called once per frame
    void Update()
    {
        offset.x += _speedX * Time.deltaTime;
        offset.y += _speedY * Time.deltaTime;

        lr.material.SetTextureOffset("_MainTex", offset);
    }

    public void SetPoints(Vector3 start, Vector3 end)
    {
        lr.SetVertexCount(2);
        lr.SetPosition(0, start);
        lr.SetPosition(1, end);
    }

    public void SetColor(Texture tex)
    {
        lr.material.SetTexture("_MainTex", tex);
    }

    public void SetModeNormal()
    {
        _lineWidth = lineWidth;
        _speedX = speedX;
        _speedY = speedY;
        lr.SetWidth(_lineWidth, _lineWidth);
    }

    public void SetModeDouble()
    {
        _lineWidth = lineWidth * 1.2f;
        _speedX = speedX * 2f;
        _speedY = speedY * 2f;
        lr.SetWidth(_lineWidth, _lineWidth);
    }

    public void SetModeThin()
    {
        _lineWidth = lineWidth * 0.5f;
        _speedX = speedX * 0.5f;
        _speedY = speedY * 0.5f;
        lr.SetWidth(_lineWidth, _lineWidth);
    }

    public void DelayedDestroy()
    {
        selectionParticles.enableEmission = false;
        ObjectPoolManager.Instance.Destroy(PoolId.SelectionSegment, this.gameObject);
    }
}
