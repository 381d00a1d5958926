using UnityEngine;
using System;

public abstract class BoardObject : MonoBehaviour {

    public bool active = true;
	[NonSerialized]
	public GridCoord GridPos;
	[NonSerialized]
	public Board board;
	[NonSerialized]
	public BaseBoard baseBoard;

	[SerializeField]
	protected TileColors color = TileColors.None;

	/// <summary>
	/// Grey at 60% alpha, used to dim objects.
	/// </summary>
	protected static Color fadeColor = new Color(0.7f, 0.7f, 0.7f, 0.6f);
	// Z of effects shown in front of the board, the -2 that the slot and tile break effects use.
	protected float z_special_effect = -2f;

	public virtual TileColors TileColor {
		get { return color; }
		protected set { color = value; }
	}

	protected virtual void Awake() {
		
	}

	// Use this for initialization
	protected virtual void Start() { }

	public virtual void Fade() {
		GetComponent<SpriteRenderer>().color = fadeColor;
	}

	public virtual void UnFade() {
		GetComponent<SpriteRenderer>().color = Color.white;
	}

	/// <summary>
	/// Gets the screen position of the object in grid coordinates.
	/// </summary>
	public Vector2 ScreenPosition() {
		return ScreenPosition(GridPos.row, GridPos.col);
	}

	/// <summary>
	/// Gets the screen position of the object in a given row and column.
	/// </summary>
	public Vector2 ScreenPosition(int row, int col) {
		return (Vector2)board.GetLocalPos(row, col, 0);
	}

    /// <summary>
    /// Activate the specified board object. Active objects interact with game logic.
    /// </summary>
    /// <param name="a">Boolean value to set if the object is active.</param>
    public virtual void Activate(bool a)
    {
        this.active = a;
        gameObject.SetActive(active);
    }
}
