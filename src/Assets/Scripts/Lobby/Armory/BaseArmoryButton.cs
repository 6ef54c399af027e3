/*
 * Base for armory buttons identified by an enum-like value. Setup stores the identifier in Type
 * before calling the subclass's InternalSetup, and OnClicked reports that Type through the Clicked
 * event. Cleanup deselects the button, drops all Clicked subscribers and runs InternalCleanup,
 * which lets a pooled button be reused. OnDestroy runs Cleanup and then OnDestroyInternal.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory
{

	[RequireComponent(typeof(RectTransform))]
	public abstract class BaseArmoryButton<TEnumType> : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _nameText;

		[SerializeField]
		private Image _image;

		[SerializeField]
		private Image _backgroundImage;

		private RectTransform _rectTransform;

		public RectTransform RectTransform
		{
			get
			{
				return _rectTransform;
			}
		}

		protected Image Image
		{
			get
			{
				return _image;
			}
		}

		protected TextMeshProUGUI NameText
		{
			get
			{
				return _nameText;
			}
		}

		protected Image BackgroundImage
		{
			get
			{
				return _backgroundImage;
			}
		}

		protected virtual void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
		}

		private void OnDestroy()
		{
			Cleanup();
			OnDestroyInternal();
		}

		
		public virtual void SetClicked(bool isClicked)
		{
			
		}


		/// <summary>
		/// Call manually, for target practice or mass deselect button clicking
		/// </summary>
		public virtual void OnClicked()
		{
            Clicked.SafeInvoke(Type, true);
		}

		/// <summary>
		/// The label text comes from the subclass's GetName; a button without a name text only gets
		/// the sprite.
		/// </summary>
		protected void SetData(TEnumType name, Sprite imageSprite)
		{
			_image.sprite = imageSprite;

			if (_nameText == null)
			{
				return;
			}

			_nameText.text = GetName();
		}

		protected abstract void OnDestroyInternal();
		protected abstract string GetName();
		protected abstract void InternalSetup(TEnumType id);

		public void Setup(TEnumType id)
		{
			Type = id;
			InternalSetup(id);
		}

		public event Action<TEnumType> Clicked;

		/// <summary>
		/// Set only through Setup, so it holds the default value until Setup has been called.
		/// </summary>
		protected TEnumType Type { get; private set; }

		public void Cleanup()
		{
			SetClicked(false);
			Clicked = null;
			InternalCleanup();
		}

		protected virtual void InternalCleanup()
		{

		}
	}
}
