// Stand-in for the ZestKit tween library: only the members the game calls.
// This file: the tween interface, the Transform Vector3 tween, loop and ease types.
using System;
using UnityEngine;

namespace Prime31.ZestKit
{
	/// <summary>Only the eases the game names, plus Linear (the default).</summary>
	public enum EaseType { Linear, SineOut, BounceIn, BounceOut, BounceInOut }

	/// <summary>
	/// With loop count N: RestartFromBeginning plays from-to N times; PingPong goes there and back
	/// N times. delayBetweenLoops is waited between consecutive legs.
	/// </summary>
	public enum LoopType { None, RestartFromBeginning, PingPong }

	public interface ITween<T>
	{
		ITween<T> setEaseType( EaseType easeType );
		ITween<T> setLoops( LoopType loopType, int loops = 1, float delayBetweenLoops = 0f );
		/// <summary>Reads the start value now and hands the tween to ZestKit.instance.</summary>
		ITween<T> start();
		bool isRunning();
		/// <summary>Stops; with bringToCompletion first jumps to the value the whole run ends on.</summary>
		void stop( bool bringToCompletion = false );
	}

	/// <summary>Standard Penner-style curves mapping 0..1 time to 0..1 progress.</summary>
	public static class EaseHelper
	{
		public static float ease( EaseType type, float t )
		{
			switch( type )
			{
				case EaseType.SineOut: return MathF.Sin( t * MathF.PI * 0.5f );
				case EaseType.BounceIn: return bounceIn( t );
				case EaseType.BounceOut: return bounceOut( t );
				case EaseType.BounceInOut: return t < 0.5f ? bounceIn( t * 2f ) * 0.5f : bounceOut( t * 2f - 1f ) * 0.5f + 0.5f;
				default: return t;
			}
		}

		static float bounceIn( float t ) => 1f - bounceOut( 1f - t );

		static float bounceOut( float t )
		{
			if( t < 1f / 2.75f )
				return 7.5625f * t * t;
			if( t < 2f / 2.75f )
			{
				t -= 1.5f / 2.75f;
				return 7.5625f * t * t + 0.75f;
			}
			if( t < 2.5f / 2.75f )
			{
				t -= 2.25f / 2.75f;
				return 7.5625f * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}

	public enum TransformTargetType { LocalScale, LocalPosition, Position }

	/// <summary>Tweens one Vector3 property of a Transform. A destroyed Transform stops it silently.</summary>
	public class TransformVector3Tween : ITween<Vector3>, ITweenControl
	{
		readonly Transform _transform;
		readonly TransformTargetType _targetType;
		readonly Vector3 _toValue;
		readonly float _duration;
		Vector3 _fromValue;
		EaseType _easeType = EaseType.Linear;
		LoopType _loopType = LoopType.None;
		int _loops = 1;
		float _delayBetweenLoops;

		bool _isRunning;
		float _elapsed, _waitTimer;
		int _legsLeft;     // legs still to play after the current one
		bool _isReversed;  // current PingPong leg runs to -> from

		public TransformVector3Tween( Transform transform, TransformTargetType targetType, Vector3 to, float duration )
		{
			_transform = transform;
			_targetType = targetType;
			_toValue = to;
			_duration = duration;
		}

		public object target => _transform;

		public ITween<Vector3> setEaseType( EaseType easeType ) { _easeType = easeType; return this; }

		public ITween<Vector3> setLoops( LoopType loopType, int loops = 1, float delayBetweenLoops = 0f )
		{
			_loopType = loopType;
			_loops = Math.Max( 1, loops );
			_delayBetweenLoops = Math.Max( 0f, delayBetweenLoops );
			return this;
		}

		public ITween<Vector3> start()
		{
			if( _transform == null )
				return this;
			_fromValue = getValue();
			_elapsed = 0f;
			_waitTimer = 0f;
			_isReversed = false;
			_legsLeft = _loopType == LoopType.None ? 0 : ( _loopType == LoopType.PingPong ? _loops * 2 : _loops ) - 1;
			_isRunning = true;
			ZestKit.instance.addTween( this );
			return this;
		}

		public bool isRunning() => _isRunning && _transform != null;

		public void stop( bool bringToCompletion = false )
		{
			if( _isRunning && bringToCompletion && _transform != null )
				setValue( _loopType == LoopType.PingPong ? _fromValue : _toValue );
			_isRunning = false;
		}

		bool ITweenControl.tick( float dt )
		{
			if( !_isRunning )
				return true;
			if( _transform == null )
			{
				_isRunning = false;
				return true;
			}

			// Time left over at the end of a leg carries into the wait and the next leg.
			while( true )
			{
				if( _waitTimer > 0f )
				{
					if( dt < _waitTimer )
					{
						_waitTimer -= dt;
						return false;
					}
					dt -= _waitTimer;
					_waitTimer = 0f;
				}

				_elapsed += dt;
				if( _elapsed < _duration )
				{
					apply( _elapsed / _duration );
					return false;
				}
				dt = _elapsed - _duration;
				apply( 1f );

				if( _legsLeft <= 0 )
				{
					_isRunning = false;
					return true;
				}
				_legsLeft--;
				_elapsed = 0f;
				_waitTimer = _delayBetweenLoops;
				if( _loopType == LoopType.PingPong )
					_isReversed = !_isReversed;
			}
		}

		void apply( float t )
		{
			var p = EaseHelper.ease( _easeType, t );
			Vector3 a = _isReversed ? _toValue : _fromValue, b = _isReversed ? _fromValue : _toValue;
			setValue( new Vector3( a.x + ( b.x - a.x ) * p, a.y + ( b.y - a.y ) * p, a.z + ( b.z - a.z ) * p ) );
		}

		Vector3 getValue()
		{
			switch( _targetType )
			{
				case TransformTargetType.LocalScale: return _transform.localScale;
				case TransformTargetType.LocalPosition: return _transform.localPosition;
				default: return _transform.position;
			}
		}

		void setValue( Vector3 value )
		{
			switch( _targetType )
			{
				case TransformTargetType.LocalScale: _transform.localScale = value; break;
				case TransformTargetType.LocalPosition: _transform.localPosition = value; break;
				default: _transform.position = value; break;
			}
		}
	}
}
