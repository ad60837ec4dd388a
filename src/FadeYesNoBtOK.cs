/*
 * OK button for FadeYesNoPanel. It removes itself at start when the panel has no yes callback;
 * otherwise a click invokes yes and destroys the panel.
 */
using PeltaRen;
using UnityEngine;
#pragma warning disable CS0109
namespace HotFix_Project
{
	internal class FadeYesNoBtOK : BaseButton
	{
		public FadeYesNoPanel fadeYesNoPanel;

		protected override void Start()
		{
			base.Start();
			if (fadeYesNoPanel.yes == null)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}

		public override void OnClick()
		{
			fadeYesNoPanel.yes?.Invoke();
			UnityEngine.Object.Destroy(fadeYesNoPanel.gameObject);
		}
	}
}
