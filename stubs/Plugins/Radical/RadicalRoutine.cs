// Stand-in for the "Radical" extended coroutines (RadicalRoutine, Wait, DoWhile): a routine may yield Wait and
// DoWhile; RadicalRoutine.enumerator turns them into what the engine's coroutine runner understands
// (WaitForSeconds, a nested enumerator yielding null once a frame); other yields pass through.
using System;
using System.Collections;
using UnityEngine;

// A step the extended coroutine yields; Run gives what the engine waits on instead.
internal interface IRadicalYield
{
	object Run();
}

public class Wait : IRadicalYield
{
	readonly float seconds;

	public Wait(float seconds) { this.seconds = seconds; }

	object IRadicalYield.Run() { return new WaitForSeconds(seconds); }
}

// Calls `action` once a frame while `condition` holds, for at most `timeout` seconds.
public class DoWhile : IRadicalYield
{
	readonly Action action;
	readonly Func<bool> condition;
	readonly float timeout;

	public DoWhile(Action action, Func<bool> condition, float timeout)
	{
		this.action = action;
		this.condition = condition;
		this.timeout = timeout;
	}

	object IRadicalYield.Run() { return Loop(); }

	IEnumerator Loop()
	{
		float end = Time.time + timeout;
		while (condition() && Time.time < end)
		{
			action();
			yield return null;
		}
	}
}

public class RadicalRoutine
{
	readonly IEnumerator extended;

	RadicalRoutine(IEnumerator extendedCoRoutine) { extended = extendedCoRoutine; }

	public static RadicalRoutine Create(IEnumerator extendedCoRoutine) { return new RadicalRoutine(extendedCoRoutine); }

	public IEnumerator enumerator { get { return Run(); } }

	IEnumerator Run()
	{
		while (extended.MoveNext())
		{
			IRadicalYield step = extended.Current as IRadicalYield;
			yield return step != null ? step.Run() : extended.Current;
		}
	}
}
