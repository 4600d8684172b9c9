/*
 * Popup that shows a message and closes itself after TIME seconds, shrinking its progress bar
 * along x as time passes. On awake it stretches to fill its parent.
 */
using SOLLETRO;
using UnityEngine;
using UnityEngine.UI;

namespace TheNeighbourhood.GameView
{
	public class ErrorPopup : GameBehaviour
	{
		private const float TIME = 5f;

		[SerializeField]
		private Text _message;
		[SerializeField]
		private RectTransform _progress;

		private float _t;
		private Vector3 _initialProgressScale;

		public string Message
		{
			get { return _message.text; }
			set { _message.text = value; }
		}

		public override void VAwake()
		{
			base.VAwake();

			_t = 0;
			_initialProgressScale = _progress.localScale;

			UpdateRect();
		}

		public override void VUpdate()
		{
			base.VUpdate();

			_t += Time.deltaTime;
			UpdateProgress();

			if (_t >= TIME)
			{
				Close();
			}
		}

		private void UpdateProgress()
		{
			// x scale = initial x × (1 − t / TIME), while y and z stay as they were. For example,
			// at t = 2.5 the bar is half its initial width.
			_progress.localScale = _initialProgressScale - Vector3.Scale(_initialProgressScale, Vector3.right * _t / TIME);
		}

		private void UpdateRect()
		{
			// Zero offsets make the rect exactly match its anchors.
			GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);
			GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
		}

		public void Close()
		{
			VDestroyBehaviour();
		}
	}
}
