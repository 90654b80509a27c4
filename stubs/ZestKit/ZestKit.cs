// Stand-in for the ZestKit tween library: only the members the game calls.
// This file: the manager that ticks every running tween once a frame.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.ZestKit
{
	/// <summary>What the manager needs from a tween, whatever its value type.</summary>
	internal interface ITweenControl
	{
		object target { get; }
		/// <summary>Advances the tween by dt seconds; true once it has finished or stopped.</summary>
		bool tick( float dt );
		void stop( bool bringToCompletion );
	}

	public class ZestKit : MonoBehaviour
	{
		static ZestKit _instance;
		readonly List<ITweenControl> _tweens = new List<ITweenControl>();

		/// <summary>Made on first use: a GameObject "ZestKit" carrying this component, kept across scene loads.</summary>
		public static ZestKit instance
		{
			get
			{
				if( _instance == null )
				{
					var go = new GameObject( "ZestKit" );
					_instance = go.AddComponent<ZestKit>();
					DontDestroyOnLoad( go );
				}
				return _instance;
			}
		}

		internal void addTween( ITweenControl tween )
		{
			if( !_tweens.Contains( tween ) )
				_tweens.Add( tween );
		}

		void Update()
		{
			var dt = Time.deltaTime;
			// Backwards, so removing finished tweens does not skip any.
			for( var i = _tweens.Count - 1; i >= 0; i-- )
			{
				if( _tweens[i].tick( dt ) )
					_tweens.RemoveAt( i );
			}
		}

		/// <summary>
		/// Stops every tween whose target is <paramref name="target"/> (same reference). With
		/// bringToCompletion each one first jumps to the value it would finish on. Stopped tweens
		/// are dropped on the next Update, or right away when removeImmediately is set.
		/// </summary>
		public void stopAllTweensWithTarget( object target, bool bringToCompletion = false, bool removeImmediately = false )
		{
			for( var i = _tweens.Count - 1; i >= 0; i-- )
			{
				if( !ReferenceEquals( _tweens[i].target, target ) )
					continue;
				_tweens[i].stop( bringToCompletion );
				if( removeImmediately )
					_tweens.RemoveAt( i );
			}
		}
	}
}
