using UnityEngine;

public class FloatMapping {

	float minValue;
	public float maxValue;
	bool logarithmic;
	bool clamp;

	public FloatMapping(float minValue, float maxValue, bool logarithmic, bool clamp) {
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.logarithmic = logarithmic;
		this.clamp = clamp;
	}

	public float MapToFraction(float value) {
		float fraction = logarithmic ? (float)System.Math.Log(value / minValue, maxValue / minValue) : (value - minValue) / (maxValue - minValue);
		return clamp ? Mathf.Clamp01(fraction) : fraction;
	}

	public float MapFromFraction(float fraction) {
		if (clamp) {
			fraction = Mathf.Clamp01(fraction);
		}
		return logarithmic ? minValue * Mathf.Pow(maxValue / minValue, fraction) : minValue + fraction * (maxValue - minValue);
	}
}
