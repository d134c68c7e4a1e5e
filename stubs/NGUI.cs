// Stand-in for the NGUI kit (UI widgets, tweens, localization). The renderer is not rebuilt: a
// label or sprite that changes while on show prints "<object name>: <value>", which is the screen
// a person reads; a label that comes on show with text prints it too.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIFont : MonoBehaviour { }

/// <summary>What labels and sprites share: the value they show prints when it changes on show.</summary>
public class UIWidget : MonoBehaviour
{
	string mValue = "";
	string mShown;

	/// <summary>The label's text or the sprite's name.</summary>
	protected string Value
	{
		get { return mValue; }
		set
		{
			if (value == mValue) return;
			mValue = value ?? "";
			if (gameObject.active) Print();
		}
	}

	void Print()
	{
		mShown = mValue;
		Console.WriteLine(name + ": " + mShown);
	}

	void OnEnable()
	{
		if (mValue.Length > 0 && mValue != mShown) Print();
	}

	void OnDisable() { mShown = null; }
}

public class UILabel : UIWidget
{
	public UIFont font;

	public string text { get { return Value; } set { Value = value; } }
}

public class UISprite : UIWidget
{
	public string spriteName { get { return Value; } set { Value = value; } }

	// Only the object coming on show prints the sprite; the battle hides and shows sprites every
	// round and names them as it does.
	internal override void EnabledChanged(bool value) { }

	/// <summary>Sizes the widget to its sprite; there is no atlas or screen here, so nothing changes.</summary>
	public void MakePixelPerfect() { }
}

public class UISlider : MonoBehaviour
{
	public float sliderValue;
}

/// <summary>Moves factor from 0 to 1 (forward) or back over duration, in scaled time.</summary>
public class UITweener : MonoBehaviour
{
	public float duration = 0.5f;
	public float factor;
	bool forward = true;

	public void Play(bool forward)
	{
		this.forward = forward;
		enabled = true;
	}

	public void Reset()
	{
		factor = forward ? 0 : 1;
	}

	void Update()
	{
		factor = Mathf.Clamp01(factor + (forward ? 1 : -1) * Time.deltaTime / duration);
		if (factor == (forward ? 1 : 0)) enabled = false;
	}
}

public class TweenColor : UITweener { }
public class TweenScale : UITweener { }
public class TweenPosition : UITweener { }

/// <summary>The current language's "key = value" lines; a missing key reads as the key.</summary>
public class Localization : MonoBehaviour
{
	static Localization mInstance;
	public TextAsset[] languages;
	public string currentLanguage = "English";
	Dictionary<string, string> mDictionary = new Dictionary<string, string>();

	public static Localization instance { get { return mInstance; } }

	void Awake()
	{
		mInstance = this;
		DontDestroyOnLoad(gameObject);
		foreach (TextAsset language in languages)
			if (language.name == currentLanguage)
				foreach (string line in language.text.Split('\n'))
				{
					int split = line.IndexOf('=');
					if (split > 0) mDictionary[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
				}
	}

	public string Get(string key)
	{
		string value;
		return key != null && mDictionary.TryGetValue(key, out value) ? value : key;
	}
}
