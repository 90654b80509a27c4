// Stand-in for the ZestKit tween library: only the members the game calls.
// This file: the Transform tween helpers (ZestKitExtensions2 in src/ builds on ZKlocalScaleTo).
// They sit in the global namespace: src/STBTrackElement.cs calls them without a using line.
using Prime31.ZestKit;
using UnityEngine;

public static class ZestKitExtensions
{
	public static ITween<Vector3> ZKlocalScaleTo( this Transform self, Vector3 to, float duration = 0.3f )
	{
		return new TransformVector3Tween( self, TransformTargetType.LocalScale, to, duration );
	}

	public static ITween<Vector3> ZKlocalPositionTo( this Transform self, Vector3 to, float duration = 0.3f )
	{
		return new TransformVector3Tween( self, TransformTargetType.LocalPosition, to, duration );
	}

	public static ITween<Vector3> ZKpositionTo( this Transform self, Vector3 to, float duration = 0.3f )
	{
		return new TransformVector3Tween( self, TransformTargetType.Position, to, duration );
	}
}
