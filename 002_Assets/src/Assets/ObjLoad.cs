using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class ObjLoad {

	public static ObjData loadObjData(string dir, string file) {
		ObjData obj = new ObjData();
		foreach (string line in File.ReadAllLines(Path.Combine(dir, file))) {
			string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (p.Length > 3 && p[0] == "v") {
				obj.vertices.Add(new Vector3(float.Parse(p[1], CultureInfo.InvariantCulture), float.Parse(p[2], CultureInfo.InvariantCulture), float.Parse(p[3], CultureInfo.InvariantCulture)));
			} else if (p.Length > 3 && p[0] == "f") {
				for (int i = 3; i < p.Length; i++) {
					obj.triangles.Add(int.Parse(p[1].Split('/')[0]) - 1);
					obj.triangles.Add(int.Parse(p[i - 1].Split('/')[0]) - 1);
					obj.triangles.Add(int.Parse(p[i].Split('/')[0]) - 1);
				}
			}
		}
		return obj;
	}
}
