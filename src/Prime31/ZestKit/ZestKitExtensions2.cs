/*
 * Adds shortcuts for tweens linked to a target object. It can stop all of them, or start scale
 * tweens defined relative to the transform's current scale rather than an absolute end value.
 */
using UnityEngine;

namespace Prime31.ZestKit
{
	public static class ZestKitExtensions2
	{
		public static void ZKInstantCompleteAllAssociatedTweens( this object self )
		{
			// Passes true for both flags, where the cancel version below passes false for both.
			ZestKit.instance.stopAllTweensWithTarget( self, true, true );
		}

		public static void ZKCancelAllAssociatedTweens( this object self )
		{
			ZestKit.instance.stopAllTweensWithTarget( self, false, false );
		}

		public static ITween<Vector3> ZKlocalScaleFrom( this Transform self, float multiplier, float duration = 0.3f )
		{
			var orginalScale = self.localScale;
			// The scale jumps to the scaled value at once, then tweens back: scale 1 with
			// multiplier 0.5 starts at 0.5 and grows to 1.
			self.localScale *= multiplier;
			return self.ZKlocalScaleTo( orginalScale, duration );
		}

		public static ITween<Vector3> ZKlocalScaleFrom( this Transform self, Vector3 multiplier, float duration = 0.3f )
		{
			var orginalScale = self.localScale;

			var localScale = self.localScale;

			localScale.x *= multiplier.x;

			localScale.y *= multiplier.y;

			localScale.z *= multiplier.z;

			self.localScale = (localScale);
			return self.ZKlocalScaleTo( orginalScale, duration );
		}

		public static ITween<Vector3> ZKlocalScaleTo( this Transform self, float multiplierX, float multiplierY,
			float multiplierZ, float duration = 0.3f )
		{
			// The end value is the current scale times each axis factor, so (2,2,2) with factors
			// 1, 0.5, 1 ends at (2,1,2).
			var endVal = self.localScale;
			endVal.x *= multiplierX;
			endVal.y *= multiplierY;
			endVal.z *= multiplierZ;
			return self.ZKlocalScaleTo( endVal, duration );
		}
	}
}
