/*
 * Clones the first child once for each ease type, lines the clones up 30 units apart, and bounces
 * each one up and down with its own ease so they can be compared side by side.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;



namespace Prime31.ZestKit
{
	public class ZestKitTester : MonoBehaviour
	{
		void Start()
		{
			var enums = System.Enum.GetValues( typeof( EaseType ) );


			var c = transform.GetChild( 0 );

			int i = 0;
			foreach( EaseType val in enums )
			{
				var t = Instantiate( c, transform );
				t.name = val.ToString();
				t.transform.localPosition = new Vector3( i * 30, 0, 0 );
				t.transform.ZKlocalPositionTo( t.transform.localPosition + Vector3.up * 30, 0.6f )
				 .setLoops( LoopType.PingPong, 9999, 0.2f )
				 .setEaseType( val )
				 .start();

				i++;
			}
		}
	}
}
