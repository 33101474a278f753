/*
 * Drives four ramp-blend image effects from the game clock, polling every quarter second between
 * Activate and Deactivate. Each poll first disables all four and then enables exactly one, because
 * the time ranges below are disjoint and together cover every value.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class ColorCorrectionController : MonoBehaviour
{
	public ColorCorrectionRampLerp correction1, correction2, correction3, correction4;
	void Start ()
	{
		Activate();
	}

	/// <summary>
	/// Also cancels the repeating poll started by Activate, so every effect stays off until
	/// Activate is called again.
	/// </summary>
	public void Deactivate()
	{
		correction1.enabled = false;
		correction2.enabled = false;
		correction3.enabled = false;
		correction4.enabled = false;
		enabled = false;
		CancelInvoke();
	}
	public void Activate()
	{
		enabled = true;
		InvokeRepeating ("UpdateCorrections", 0f, 0.25f);
	}
	void UpdateCorrections ()
	{
		correction1.enabled = false;
		correction2.enabled = false;
		correction3.enabled = false;
		correction4.enabled = false;

		int gameTime = Game.CurrentGameTime();

        float reference = 0f;
		if(gameTime < 945)
		{
			correction1.enabled = true;
			correction1.lerpValue = 0f;
		}
		// Inside each transition window the blend is split at the hundred. For example, 950 gives
		// 5/30 ≈ 0.17, 1010 gives 10/30 + 0.5 ≈ 0.83, and 1015 gives 1.0.
		if(gameTime >= 945 && gameTime <= 1015)
		{
			if(gameTime < 1000)
				reference = (gameTime - 945) / 30.0f;
			else
				reference = (gameTime - 1000) / 30.0f + 0.5f;
			correction1.enabled = true;
			correction1.lerpValue = reference;
		}

		// Between windows the next effect holds at blend 0, which is fully its first ramp texture.
		if(gameTime > 1015 && gameTime < 1145)
		{
			correction2.enabled = true;
			correction2.lerpValue = 0f;
		}
		if(gameTime >= 1145 && gameTime <= 1215)
		{
			if(gameTime < 1200)
				reference = (gameTime - 1145) / 30.0f;
			else
				reference = (gameTime - 1200) / 30.0f + 0.5f;
			correction2.enabled = true;
			correction2.lerpValue = reference;
		}

		if(gameTime > 1215 && gameTime < 1345)
		{
			correction3.enabled = true;
			correction3.lerpValue = 0f;
		}
		if(gameTime >= 1345 && gameTime <= 1415)
		{
			if(gameTime < 1400)
				reference = (gameTime - 1345) / 30.0f;
			else
				reference = (gameTime - 1400) / 30.0f + 0.5f;
			correction3.enabled = true;
			correction3.lerpValue = reference;
		}
	
		if(gameTime > 1415 && gameTime < 1545)
		{
			correction4.enabled = true;
			correction4.lerpValue = 0f;
		}
		if(gameTime >= 1545 && gameTime <= 1615)
		{
			if(gameTime < 1600)
				reference = (gameTime - 1545) / 30.0f;
			else
				reference = (gameTime - 1600) / 30.0f + 0.5f;
			correction4.enabled = true;
			correction4.lerpValue = reference;
		}

		// After the last window the fourth effect stays fully on its second ramp texture.
		if(gameTime > 1615)
		{
			correction4.enabled = true;
			correction4.lerpValue = 1f;
		}
	}
}
