using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A text field drawn with TextMeshPro: tapping it opens the on-screen keyboard, and what is typed
/// there becomes Text. OnTextChange reports the player's edits, not values set through Text.
/// </summary>
public class TextMeshProTextInput : SolvaraMonoBehaviour
{
	public tk2dUIItem UIItem;
	public TextMeshPro TextMesh;
	public bool IsPassword;

	public event Action<TextMeshProTextInput> OnTextChange;

	private string _text = string.Empty;
	private TouchScreenKeyboard _keyboard;

	public string Text
	{
		get { return _text; }
		set
		{
			_text = value ?? string.Empty;
			// A password shows one star per character.
			TextMesh.text = IsPassword ? new string('*', _text.Length) : _text;
		}
	}

	private void Start()
	{
		UIItem.OnClick += HandleOnClick;
	}

	private void HandleOnClick()
	{
		_keyboard = TouchScreenKeyboard.Open(_text, TouchScreenKeyboardType.Default, false, false, IsPassword, false, string.Empty);
	}

	private void Update()
	{
		if (_keyboard == null)
			return;

		string typed = _keyboard.text ?? string.Empty;
		if (!_keyboard.wasCanceled && typed != _text)
		{
			Text = typed;
			if (OnTextChange != null)
				OnTextChange(this);
		}

		if (_keyboard.done || _keyboard.wasCanceled)
			_keyboard = null;
	}
}
