/*
 * Loading overlay reached through the static ins field, which is set in Awake. Show picks an
 * animation and opens the panel after an optional delay, and Hide cancels that pending call before
 * closing the panel.
 */
using UnityEngine;

public class UILoading : MonoBehaviour
{
	public static UILoading ins;
	public Animator AnimatorPtr;
	public GameObject TextObject;
	private Panel panel;

	void Awake()
	{
		ins = this;
		panel = GetComponent<Panel>();
	}

	public void Show(float delay = 0, LoadingScreenTypes type = LoadingScreenTypes.LOADING)
	{
		if (type == LoadingScreenTypes.LOADING)
			AnimatorPtr.Play("loading");
		else if (type == LoadingScreenTypes.LOOKING_FOR_MATCH)
			AnimatorPtr.Play("loading_looking");
		// Invoke takes the method name as a string, so renaming show would break the delayed
		// display without any compile error.
		Invoke("show", delay);
	}

	private void show()
	{
		PanelManager.ins.ShowPanelKeepOthers(panel);
		TextObject.gameObject.SetActive(true);
	}

	public void Hide()
	{
		// A show still waiting on its delay is dropped.
		CancelInvoke();
		PanelManager.ins.HidePanel(GetComponent<Panel>());
		TextObject.gameObject.SetActive(false);
	}

	public enum LoadingScreenTypes {
		LOADING,
		LOOKING_FOR_MATCH,
	}
}
