/*
 * Creates and caches note materials so that notes with the same look share one material instance.
 * Each Make method builds a cache key and copies a template on the first request. It sets colour
 * and length, and for types 2 and 3 also a second colour and a direction, while later calls with
 * the same key return the cached copy. Shader property IDs and the static Instance are set in
 * Start, so calls must come after it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class LytMaterialFactory : MonoBehaviour
{
	static LytMaterialFactory instance;
	public static LytMaterialFactory Instance => instance;
	public Material FlickIn, FlickOut;
	int _DirectionId, _Color2Id, _ColorId, _LengthId;
	/// <summary>
	/// Keyed by Combination, Type and Sizef with exact float equality; long notes use type 5 and
	/// joint notes type -1 so their entries never clash with normal notes.
	/// </summary>
	Dictionary<Tuple<bool, int, float>, Material> normalNoteMaterialList = new Dictionary<Tuple<bool, int, float>, Material>();
	void Start()
	{
		instance = this;
		_DirectionId = Shader.PropertyToID("_Direction");
		_ColorId = Shader.PropertyToID("_Color");
		_Color2Id = Shader.PropertyToID("_Color2");
		_LengthId = Shader.PropertyToID("_Length");
	}

	public Color White, Blue, Red, Green, LongBlue;
	public Material Type04, Type04C, Type23, Type23C;
	public Color Red2, Green2;

	Material GetMaterialTemplate(bool Combination, int Type)
	{
		switch (Type)
		{
			case 0:
			case 4:
			return Combination ? Type04C : Type04;

			case 2:
			case 3:
			return Combination ? Type23C : Type23;

			default:
			return null;
		}
	}

	public Material MakeNormalNoteMaterial(bool Combination, int Type, float Sizef)
	{
		var Tup = new Tuple<bool, int, float>(Combination, Type, Sizef);
		if (!normalNoteMaterialList.ContainsKey(Tup))
		{
			var Mat = Instantiate(GetMaterialTemplate(Combination, Type));
			Mat.SetColor(_ColorId, Type switch
			{
				4 => Blue,
				0 => White,
				3 => Green,
				2 => Red,
				_ => White
			});
			Mat.SetFloat(_LengthId, Sizef);
			// Type 2 gets Red, Red2 and direction -1; Type 3 gets Green, Green2 and direction 1.
			if (Type is 2 or 3)
			{
				Mat.SetColor(_Color2Id, Type == 2 ? Red2 : Green2);
				Mat.SetInt(_DirectionId, Type == 2 ? -1 : 1);
			}
			normalNoteMaterialList[Tup] = Mat;
		}
		return normalNoteMaterialList[Tup];
	}

	public Material MakeLongNoteMaterial(bool Combination, float Sizef)
	{
		var Tup = new Tuple<bool, int, float>(Combination, 5, Sizef);
		if (!normalNoteMaterialList.ContainsKey(Tup))
		{
			var Mat = Instantiate(GetMaterialTemplate(Combination, 4));
			Mat.SetColor(_ColorId, LongBlue);
			Mat.SetFloat(_LengthId, Sizef);
			normalNoteMaterialList[Tup] = Mat;
		}
		return normalNoteMaterialList[Tup];
	}

	public Material MakeJointNoteMaterial()
	{
		var Tup = new Tuple<bool, int, float>(false, -1, 10f);
		if (!normalNoteMaterialList.ContainsKey(Tup))
		{
			var Mat = Instantiate(Type04);
			Mat.SetColor(_ColorId, LongBlue);
			Mat.SetFloat(_LengthId, 10f);
			normalNoteMaterialList[Tup] = Mat;
		}
		return normalNoteMaterialList[Tup];
	}

	public Material MakeFlickArrow(int Type)
	{
		// Returns the shared flick materials themselves, not copies, so changes to them reach
		// every user.
		return Type == 2 ? FlickIn : Type == 3 ? FlickOut : null;
	}
}
