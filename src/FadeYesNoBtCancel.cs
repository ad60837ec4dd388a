/*
 * Cancel button for FadeYesNoPanel: invokes the panel's no callback, if any, and destroys the
 * whole panel.
 */
using PeltaRen;
using UnityEngine;
#pragma warning disable CS0109
namespace HotFix_Project
{
	internal class FadeYesNoBtCancel : BaseButton
	{
		public FadeYesNoPanel fadeYesNoPanel;

		protected override void Start()
		{
			base.Start();
		}

		public override void OnClick()
		{
			fadeYesNoPanel.no?.Invoke();
			UnityEngine.Object.Destroy(fadeYesNoPanel.gameObject);
		}
	}
}
