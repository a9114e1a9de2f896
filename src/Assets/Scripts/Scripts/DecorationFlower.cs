/*
 * Parents the flower under the pond's flower holder before base setup, and maps alpha onto the
 * sprite colour, clamped to 0..1.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class DecorationFlowerClass : DecorationClass
{
	public override void Initialise()
	{
		transform.SetParent( PondClass.Obj.GetHolder( PondClass.eHolder.Flower ).transform );
		base.Initialise();
	}

	public override float alpha 
	{
		get
		{
			return _renderer.color.a;
		}
		set
		{
			Color temp = _renderer.color;
			temp.a = Mathf.Clamp01(value);
			_renderer.color = temp;
		}
	}
}
