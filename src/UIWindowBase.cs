/*
 * Base window lifecycle: Awake calls Show, which applies locale fonts and registers the window
 * with UIManager. Close reports to UIManager, runs the OnWindowClosed callback, then destroys the
 * object.
 */
using UnityEngine;

public abstract class UIWindowBase : MonoBehaviour {

    public System.Action OnWindowClosed = null;
    public bool onTop = false;

    protected virtual void Awake() {
        Show();
    }

    protected virtual void Start() {
    }

    public virtual void Show() {

        Locale.SetFonts(gameObject);

        Singleton<UIManager>.Instance.OnWindowShown(this);
    }

    public virtual void Close() {
        Singleton<UIManager>.Instance.OnWindowClosed(this);

        if (OnWindowClosed != null) {
            OnWindowClosed();
        }
        Destroy(gameObject);
    }
}
