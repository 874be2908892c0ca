// Stand-in for 2D Toolkit's UI (tk2d): tk2dUIItem (press, click and hold events; no screen to touch, so the start and
// tests press items with SimulateClick, or SimulateDown/SimulateRelease for a hold or drag), toggle buttons and their
// group, scrollable area, progress bar, mask, tk2dUIManager (the item under the finger and the press state) and
// tk2dUIAudioManager (the music playing, its fades and on/off; no sound device, so nothing is heard).
using System;
using System.Collections;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public event Action OnDown, OnUp, OnClick, OnRelease;
	/// <summary>Raised every frame while the item is held down.</summary>
	public event Action OnDownAndHold;
	public event Action<tk2dUIItem> OnClickUIItem;

	internal bool pressed;
	int tapFrame = -2;

	/// <summary>True while held; a click counts as held in the frame it happens and the next, as a tap is.</summary>
	public bool IsPressed { get { return pressed || Time.frameCount - tapFrame <= 1; } }

	/// <summary>Down, then up, click and release, as a tap on the item; only on an active, enabled item.</summary>
	public void SimulateClick()
	{
		if (!isActiveAndEnabled) return;
		SimulateDown();
		SimulateRelease();
		tapFrame = Time.frameCount;
	}

	public void SimulateDown()
	{
		if (!isActiveAndEnabled) return;
		pressed = true;
		tk2dUIManager.Instance.HitUIItem = tk2dUIManager.Instance.PressedUIItem = this;
		if (OnDown != null) OnDown();
	}

	/// <summary>Lifts the finger: up, click, release; nothing if the press was cleared or never made.</summary>
	public void SimulateRelease()
	{
		if (!pressed) return;
		pressed = false;
		tk2dUIManager manager = tk2dUIManager.Instance;
		if (manager.PressedUIItem == this) manager.HitUIItem = manager.PressedUIItem = null;
		if (OnUp != null) OnUp();
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
		if (OnRelease != null) OnRelease();
	}

	public void DeleteOnClickEvents()
	{
		OnClick = null;
		OnClickUIItem = null;
	}

	void Update()
	{
		if (pressed && OnDownAndHold != null) OnDownAndHold();
	}

	void OnDisable()
	{
		pressed = false;
	}
}

public class tk2dUIToggleButton : MonoBehaviour
{
	public bool IsOn;
	/// <summary>Raised when a click flips the toggle (setting IsOn raises nothing).</summary>
	public event Action<tk2dUIToggleButton> OnToggle;

	void Awake()
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if (!item) item = gameObject.AddComponent<tk2dUIItem>();
		item.OnClick += () =>
		{
			IsOn = !IsOn;
			if (OnToggle != null) OnToggle(this);
		};
	}
}

public class tk2dUIToggleButtonGroup : MonoBehaviour
{
	public tk2dUIToggleButton[] ToggleBtns = new tk2dUIToggleButton[0];
	int selectedIndex;

	/// <summary>The one toggle that is on; clicking another selects it, clicking the selected one keeps it on.</summary>
	public int SelectedIndex
	{
		get { return selectedIndex; }
		set
		{
			selectedIndex = value;
			for (int i = 0; i < ToggleBtns.Length; i++) if (ToggleBtns[i]) ToggleBtns[i].IsOn = i == value;
		}
	}

	void Awake()
	{
		foreach (tk2dUIToggleButton btn in ToggleBtns)
			if (btn) btn.OnToggle += b => SelectedIndex = b.IsOn ? Array.IndexOf(ToggleBtns, b) : selectedIndex;
		SelectedIndex = selectedIndex;
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes { XAxis, YAxis }

	public Axes scrollAxes = Axes.YAxis;
	/// <summary>Moved along the axis as the area scrolls: to -x along X, to +y along Y.</summary>
	public GameObject contentContainer;
	public tk2dUIItem backgroundUIItem;
	public float SwipeScrollingVelocity;
	public event Action<tk2dUIScrollableArea> OnScroll;

	float value, contentLength, visibleAreaLength;

	public float ContentLength { get { return contentLength; } set { contentLength = value; SetScrollPercentWithoutEvent(this.value); } }
	public float VisibleAreaLength { get { return visibleAreaLength; } set { visibleAreaLength = value; SetScrollPercentWithoutEvent(this.value); } }

	/// <summary>Scroll position 0..1; setting it, even to the same value, raises OnScroll.</summary>
	public float Value
	{
		get { return value; }
		set
		{
			SetScrollPercentWithoutEvent(value);
			if (OnScroll != null) OnScroll(this);
		}
	}

	public void SetScrollPercentWithoutEvent(float percent)
	{
		value = Mathf.Clamp01(percent);
		if (!contentContainer) return;
		float offset = value * Mathf.Max(0f, contentLength - visibleAreaLength);
		Vector3 position = contentContainer.transform.localPosition;
		if (scrollAxes == Axes.XAxis) position.x = -offset; else position.y = offset;
		contentContainer.transform.localPosition = position;
	}

	/// <summary>How far the content's sprites and texts reach along the axis from the content's origin.</summary>
	public float MeasureContentLength()
	{
		float length = 0f;
		if (!contentContainer) return length;
		foreach (Component c in contentContainer.GetComponentsInChildren<Component>())
		{
			Bounds bounds;
			if (c is tk2dBaseSprite) bounds = ((tk2dBaseSprite)c).GetBounds();
			else if (c is TMPro.TextMeshPro) bounds = ((TMPro.TextMeshPro)c).bounds;
			else continue;
			Vector3 offset = c.transform.position - contentContainer.transform.position;
			length = Mathf.Max(length, scrollAxes == Axes.XAxis ? offset.x + bounds.max.x : -(offset.y + bounds.min.y));
		}
		return length;
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	float value;
	public float Value { get { return value; } set { this.value = Mathf.Clamp01(value); } }
}

public class tk2dUIMask : MonoBehaviour { }

public class tk2dUIManager : MonoBehaviour
{
	static tk2dUIManager instance;

	/// <summary>The scene's manager; one is made when there is none.</summary>
	public static tk2dUIManager Instance
	{
		get
		{
			if (!instance) instance = FindObjectOfType<tk2dUIManager>();
			if (!instance) instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			return instance;
		}
	}

	/// <summary>Whether touches reach the UI items (the start's touch commands ask it; SimulateClick from code does not).</summary>
	public bool InputEnabled = true;
	/// <summary>The item under the finger and the item being pressed (null when no finger is down).</summary>
	public tk2dUIItem HitUIItem { get; internal set; }
	public tk2dUIItem PressedUIItem { get; internal set; }

	/// <summary>The touch being handled: the first finger, else the mouse.</summary>
	public Touch ResultTouch { get { return Input.touchCount > 0 ? Input.GetTouch(0) : new Touch { position = Input.mousePosition }; } }

	/// <summary>The UI camera that draws the control: the first in the scene; one is put on the tk2dCamera if there is none.</summary>
	public tk2dUICamera GetUICameraForControl(GameObject control)
	{
		tk2dUICamera camera = FindObjectOfType<tk2dUICamera>();
		return camera ? camera : tk2dCamera.Instance.gameObject.AddComponent<tk2dUICamera>();
	}

	/// <summary>Cancels the presses of the item's children (a drag on the item then clicks none of them).</summary>
	public void OverrideClearAllChildrenPresses(tk2dUIItem item)
	{
		foreach (tk2dUIItem child in item.GetComponentsInChildren<tk2dUIItem>())
		{
			if (child == item || !child.pressed) continue;
			child.pressed = false;
			if (PressedUIItem == child) PressedUIItem = item;
		}
	}
}

public class tk2dUIAudioManager : MonoBehaviour
{
	static tk2dUIAudioManager instance;

	/// <summary>The game's audio manager, kept across scenes; one is made when there is none.</summary>
	public static tk2dUIAudioManager Instance
	{
		get
		{
			if (!instance) instance = FindObjectOfType<tk2dUIAudioManager>();
			if (!instance)
			{
				instance = new GameObject("tk2dUIAudioManager").AddComponent<tk2dUIAudioManager>();
				DontDestroyOnLoad(instance.gameObject);
			}
			return instance;
		}
	}

	/// <summary>The music playing (null once faded out); it is heard only while BgmOn, at the current volume.</summary>
	public AudioClip BgmClip { get; private set; }
	public bool BgmOn = true;
	float bgmVolume = 1f;

	/// <summary>A sound effect: there is no sound device, so nothing is heard.</summary>
	public void Play(AudioClip clip) { }

	public void PlayBgm(AudioClip clip)
	{
		StopAllCoroutines();
		BgmClip = clip;
		bgmVolume = 1f;
	}

	/// <summary>Fades the music out over the duration and stops it.</summary>
	public void FadeBgm(float duration = 1f)
	{
		StopAllCoroutines();
		StartCoroutine(FadeOut(duration));
	}

	/// <summary>Turns the music down to the volume for the seconds, then back up.</summary>
	public void FadeBgmForSeconds(float seconds, float volume)
	{
		StopAllCoroutines();
		StartCoroutine(Lower(seconds, volume));
	}

	IEnumerator FadeOut(float duration)
	{
		yield return FadeTo(0f, duration);
		BgmClip = null;
	}

	IEnumerator Lower(float seconds, float volume)
	{
		yield return FadeTo(volume, 0.5f);
		yield return new WaitForSeconds(seconds);
		yield return FadeTo(1f, 0.5f);
	}

	IEnumerator FadeTo(float volume, float duration)
	{
		float from = bgmVolume;
		for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
		{
			bgmVolume = Mathf.Lerp(from, volume, t / duration);
			yield return null;
		}
		bgmVolume = volume;
	}
}
