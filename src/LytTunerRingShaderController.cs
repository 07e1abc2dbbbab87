/*
 * Drives the tuner ring's shader through typed properties and timed coroutines. Start takes the
 * SpriteRenderer's material, which Unity hands out as a per-renderer copy, and looks up the shader
 * property IDs. Each property then reads or writes one shader value, so none may be used before
 * Start. The coroutines ease Stir, Theta and ColorMode over fixed durations and snap to the end
 * value after the loop, while StartRolling keeps Theta spinning until StopRolling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(SpriteRenderer))]
public class LytTunerRingShaderController : MonoBehaviour
{
	static LytTunerRingShaderController instance;
	public static LytTunerRingShaderController Instance => instance;

	Material rendererMaterial;
	public float Radius
	{
		set => rendererMaterial.SetFloat(_RadiusId, value);
		get => rendererMaterial.GetFloat(_RadiusId);
	}

	public float Fade
	{
		set => rendererMaterial.SetFloat(_FadeId, value);
		get => rendererMaterial.GetFloat(_FadeId);
	}

	public float Width
	{
		set => rendererMaterial.SetFloat(_WidthId, value);
		get => rendererMaterial.GetFloat(_WidthId);
	}

	public float Terms
	{
		set => rendererMaterial.SetFloat(_TermsId, value);
		get => rendererMaterial.GetFloat(_TermsId);
	}

	public float Theta
	{
		set => rendererMaterial.SetFloat(_ThetaId, value);
		get => rendererMaterial.GetFloat(_ThetaId);
	}

	public float Stir
	{
		set => rendererMaterial.SetFloat(_StirId, value);
		get => rendererMaterial.GetFloat(_StirId);
	}

	public float ColorAdd
	{
		set => rendererMaterial.SetFloat(_ColorAddId, value);
		get => rendererMaterial.GetFloat(_ColorAddId);
	}

	public float ColorMode
	{
		set => rendererMaterial.SetFloat(_ColorModeId, value);
		get => rendererMaterial.GetFloat(_ColorModeId);
	}

	public Color Color
	{
		set => rendererMaterial.SetColor(_ColorId, value);
		get => rendererMaterial.GetColor(_ColorId);
	}

	int _RadiusId, _FadeId, _WidthId, _TermsId, _ThetaId, _StirId, _ColorAddId, _ColorModeId, _ColorId;

	void Start()
	{
		instance = this;
		rendererMaterial = GetComponent<SpriteRenderer>().material;
		_RadiusId = Shader.PropertyToID("_Radius");
		_FadeId = Shader.PropertyToID("_Fade");
		_WidthId = Shader.PropertyToID("_Width");
		_TermsId = Shader.PropertyToID("_Terms");
		_ThetaId = Shader.PropertyToID("_Theta");
		_StirId = Shader.PropertyToID("_Stir");
		_ColorAddId = Shader.PropertyToID("_ColorAdd");
		_ColorModeId = Shader.PropertyToID("_ColorMode");
		_ColorId = Shader.PropertyToID("_Color");
	}

	void Update()
	{
	}

	IEnumerator TestAnimations()
	{
		yield return StirEncrease();
		yield return ThetaRolling(3, 2);
		yield return ThetaToHalfPi();
		yield return StirDecrease();
		yield return SwitchColorMode(0);
		yield return new WaitForSeconds(1);
		yield return SwitchColorMode(1);
	}

	public IEnumerator StirEncrease()
	{
		// Linear ramp of Stir from 0 to 0.005 over half a second; the last assignment corrects the
		// final frame's overshoot or shortfall.
		float Timing = 0;
		float Duration = .5f;
		float Target = 0.005f;
		while (Timing < Duration)
		{
			Stir = Timing / Duration * Target;
			Timing += Time.deltaTime;
			yield return null;
		}
		Stir = Target;
	}

	public IEnumerator StirDecrease()
	{
		float Timing = 0;
		float Duration = .5f;
		float Target = 0.005f;
		while (Timing < Duration)
		{
			Stir = (1 - Timing / Duration) * Target;
			Timing += Time.deltaTime;
			yield return null;
		}
		Stir = 0;
	}

	public IEnumerator ThetaToHalfPi()
	{
		// Turns Theta back to the multiple of π/2 at or below it: Theta 2.0 gives Delta about 0.43
		// and ends near 1.571.
		var Delta = Theta % (Mathf.PI / 2);
		var Origin = Theta;
		var Duration = .5f;
		var Timing = 0f;

		while (Timing < Duration)
		{
			Theta = Origin - Delta * (Timing / Duration);
			Timing += Time.deltaTime;
			yield return null;
		}

		Theta = Origin - Delta;
	}

	public IEnumerator SwitchColorMode(int Target)
	{
		float Timing = 0;
		float Duration = .8f;

		if (ColorMode == Target)
		{
			yield break;
		}

		// Linear blend from the current mode to Target over 0.8 seconds, so the shader sees
		// fractional modes in between.
		float Delta = Target - ColorMode;
		float Origin = ColorMode;

		while (Timing < Duration)
		{
			ColorMode = Origin + Delta * (Timing / Duration);
			Timing += Time.deltaTime;
			yield return null;
		}

		ColorMode = Target;
	}

	/// <summary>
	/// With the default infinite Duration the loop never ends by itself; only StopCoroutine ends
	/// it.
	/// </summary>
	public IEnumerator ThetaRolling(float Speed = 1, float Duration = float.PositiveInfinity)
	{
		float Timing = 0f;

		while (Timing < Duration)
		{
			Theta += Time.deltaTime * Speed;
			// After the modulo, 2π is added back, so Theta stays between 2π and 4π for
			// non-negative input: 7.0 plus 0.02 becomes 0.737, then 7.02.
			Theta %= Mathf.PI * 2;
			Theta += Mathf.PI * 2;
			Timing += Time.deltaTime;
			yield return null;
		}
	}

	Coroutine rolling;
	public void StopRolling()
	{
		if (rolling != null)
		{
			StopCoroutine(rolling);
		}
	}

	public void StartRolling()
	{
		// Stops the previous rolling coroutine first, so restarting never leaves two running.
		StopRolling();
		rolling = StartCoroutine(ThetaRolling(1, float.PositiveInfinity));
	}
}
