using System;
using System.Collections.Generic;

public class Support3D : Component3D
{
	private Vec3i position = new Vec3i();

	private Vec3i isFixed = new Vec3i();

	private Vec3i scale = new Vec3i();

	public override Vec3i Position {
		get{
			return position;
		}
		set { position = value; OnUpdate(this);}
	}

	public Vec3i Fixed {
		get{
			return isFixed;
		}
		set { isFixed = value; OnUpdate(this);}
	}

	public override Vec3i Scale {
		get {
			return scale;
		}
		set { scale = value; OnUpdate(this);}
	}

	public event Action<Support3D> OnUpdate = delegate {};

	public Support3D ()
	{
	}

	public Support3D (Support3D other) {
		this.position = other.position;
		this.isFixed = other.isFixed;
		this.scale = other.scale;
	}

	private static void Add (List<double> data, Vec3i position, Vec3i isFixed, Vec3i scale)
	{
		for (int i = 0; i < 3; i++) data.Add(position[i]);
		for (int i = 0; i < 3; i++) data.Add(isFixed[i]);
		for (int i = 0; i < 3; i++) data.Add(scale[i]);
	}

	public static double[] ToData (List<Support3D> list, Vec3i resolution, Vec3i symmetry)
	{
		List<double> supportData = new List<double>();
		foreach (Support3D support in list) {
			Add(supportData, support.position, support.isFixed, support.scale);
		}
		for (int i = 0; i < 3; i++) {
			if (symmetry[i] != 0) {
				Vec3i position = Vec3i.zero, isFixed = Vec3i.zero, scale = resolution + Vec3i.one;
				position[i] = symmetry[i] > 0 ? resolution[i] : 0;
				isFixed[i] = 1;
				scale[i] = 1;
				Add(supportData, position, isFixed, scale);
			}
		}
		return supportData.ToArray();
	}

	public override object Clone()
	{
		return new Support3D(this);
	}
}
