/*
 * Blends a base vertex light colour with per-channel override colours, and can fade all overrides
 * out over real time. Colours are centred by subtracting 0.5 before scaling, so mid-grey yields
 * zero. Evaluate lerps toward each channel with a nonzero mix in index order, so later channels
 * win.
 */
using UnityEngine;
using System.Linq;

public class VertexLightMixer : Object
{
	public string			name;
	private int				numChannels;
	private Color[]			colorOverride;
	private float[]			multiplyOverride;
	private float[]			overrideMix;

	private bool			isRampingDown = false;
	private float			rampDownStart = 0f;
	private float			rampDownTime = 0f;

	private Vector4			vector4Half = new Vector4( 0.5f, 0.5f, 0.5f, 0.5f );
	private Vector4			vector4Temp;
	private Vector4			vector4Temp2;

	public VertexLightMixer( string _name, int _numChannels )
	{
		name = _name;
		numChannels = _numChannels;
		colorOverride = Enumerable.Repeat( new Color( 0.5f, 0.5f, 0.5f, 1f ), numChannels ).ToArray();
		multiplyOverride = Enumerable.Repeat( 1f, numChannels ).ToArray();
		overrideMix = Enumerable.Repeat( 0f, numChannels ).ToArray();
	}

	public void RampDown( float seconds )
	{
		isRampingDown = true;
		rampDownStart = Time.realtimeSinceStartup;
		rampDownTime = seconds;
	}

	public void ResetRamp()
	{
		isRampingDown = false;
	}

	public Vector4 Evaluate( Color baseColor, float baseMultiply )
	{
		float overrideSuppression = 1f;

		if ( isRampingDown )
		{
			// Linear fade from 1 to 0 over rampDownTime unscaled seconds: RampDown(2) evaluated
			// one second later gives 0.5.
			overrideSuppression = Mathf.Clamp01( 1f - ((Time.realtimeSinceStartup - rampDownStart) / rampDownTime) );
		}

		vector4Temp.Set( baseColor.r, baseColor.g, baseColor.b, baseColor.a );
		vector4Temp -= vector4Half;
		vector4Temp *= baseMultiply;

		for ( int i = 0; i < numChannels; i++ )
		{
			if ( overrideMix[i] != 0f )
			{
				vector4Temp2.Set( colorOverride[i].r, colorOverride[i].g, colorOverride[i].b, colorOverride[i].a );
				vector4Temp2 -= vector4Half;
				vector4Temp2 *= multiplyOverride[i];
				// Example: base r 0.7 with multiply 1 gives 0.2; override r 0.3 with multiplier 2
				// gives -0.4; mix 0.5 without a ramp gives 0.2 + (-0.6 * 0.5) = -0.1.
				vector4Temp += (( vector4Temp2 - vector4Temp ) * overrideMix[i]) * overrideSuppression;
			}
		}

		return vector4Temp;
	}

	public void ClearOverrideMixes()
	{
		for ( int i = 0; i < numChannels; i++ )
		{
			overrideMix[i] = 0f;
		}
	}

	public void SetOverrideChannel( RenderGlobals.OverrideChannel channel, Color color, float multiplier, float mix )
	{
		// The enum value is the array index, so it must be below numChannels.
		int i = ( int )channel;
		colorOverride[i] = color;
		multiplyOverride[i] = multiplier;
		overrideMix[i] = mix;
	}
}
