/*
 * Forwards Unity's trigger enter, stay and exit callbacks to lists of handlers, so other
 * components can react to this object's trigger without their own collider; the handlers run in
 * list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TriggerRelay : MonoBehaviour
{
	public List<Action<Collider>> onTriggerEnterActions = new List<Action<Collider>>();
	public List<Action<Collider>> onTriggerStayActions = new List<Action<Collider>>();
	public List<Action<Collider>> onTriggerExitActions = new List<Action<Collider>>();

	private void OnTriggerEnter(Collider other)
	{
		foreach (Action<Collider> action in onTriggerEnterActions)
		{
			action(other);
		}
	}
	private void OnTriggerStay(Collider other)
	{
		foreach (Action<Collider> action in onTriggerStayActions)
		{
			action(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		foreach (Action<Collider> action in onTriggerExitActions)
		{
			action(other);
		}
	}
}
