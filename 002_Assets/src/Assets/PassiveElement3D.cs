using System.Collections.Generic;

public enum PassiveElementType3D
{
	Void = 1,
	Material = 2
}

public class PassiveElement3D
{
	public Vec3i position;

	public PassiveElementType3D material;

	public static short[] GetData (List<PassiveElement3D> list)
	{
		List<short> data = new List<short>();
		data.Add((short)list.Count);
		foreach (PassiveElement3D elem in list) {
			data.Add((short)elem.position.x);
			data.Add((short)elem.position.y);
			data.Add((short)elem.position.z);
			data.Add((short)elem.material);
		}
		return data.ToArray();
	}
}
