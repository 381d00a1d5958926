	/*
	 * Base class for tappable objects. Each frame it takes the input manager's pending down event
	 * and raycasts at that point in world space. If the hit is this object's collider, it calls
	 * the subclass's OnTapped and consumes the event.
	 */
	using UnityEngine;

	public abstract class Pokeable : MonoBehaviour
	{
		
		// parameters
        public float min_idle_time = 4;
        public float max_idle_time = 8;

		// specials
		public Collider2D collider;

		// internal
        protected Animator animator;
        protected float timer;
		protected float change_anim_time;		

		public abstract void OnTapped();


		// Use this for initialization
		protected virtual void Start ()
		{			
			animator = GetComponent<Animator>();
            change_anim_time = Random.Range(min_idle_time, max_idle_time);
            timer = 0f;
		}
		
		// Update is called once per frame
		protected virtual void Update ()
		{
			if (collider != null)
			{
				
				UIInputEvent ev = Singleton<UIInputManager>.Instance.GetDownEvent();
				if (ev != null)
				{
					Vector3 worldPos = Camera.main.ScreenToWorldPoint(ev.position);
					// A zero-length cast with a zero direction tests only the point under the tap.
					// A hit on another collider leaves the event unconsumed.
					RaycastHit2D hit = Physics2D.Raycast(new Vector2(worldPos.x, worldPos.y), Vector2.zero, 0f);
					if (hit.collider != null && hit.collider == collider)
					{
						OnTapped();
						Singleton<UIInputManager>.Instance.ConsumeEvent(ev);
					}
				}
			}
		}
	}
