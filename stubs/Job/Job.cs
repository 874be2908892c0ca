// Stand-in for the Job/JobManager coroutine helper: a Job runs an IEnumerator as a coroutine of a hidden
// MonoBehaviour (nested IEnumerators and yield instructions are the engine's), from the frame after Make so that
// callers can subscribe to jobComplete first; Kill stops it. jobComplete tells whether it was killed. The manager lives
// in the scene it was made in, so a job ends with that scene as the scene's own coroutines do.
using System;
using System.Collections;
using UnityEngine;

public class JobManager : MonoBehaviour
{
	static JobManager _instance;

	public static JobManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("JobManager").AddComponent<JobManager>();
			}
			return _instance;
		}
	}
}

public class Job
{
	public event Action<bool> jobComplete;
	public bool Running { get; private set; }
	public bool Completed { get; private set; }
	readonly IEnumerator _coroutine;
	Coroutine _work;

	public Job(IEnumerator coroutine, bool shouldStart = true)
	{
		_coroutine = coroutine;
		if (shouldStart)
			Start();
	}

	public static Job Make(IEnumerator coroutine, bool shouldStart = true) { return new Job(coroutine, shouldStart); }

	public void Start()
	{
		Running = true;
		_work = JobManager.instance.StartCoroutine(doWork());
	}

	public void Kill()
	{
		if (!Running)
			return;
		JobManager.instance.StopCoroutine(_work);
		finish(true);
	}

	IEnumerator doWork()
	{
		yield return null;
		while (_coroutine.MoveNext())
			yield return _coroutine.Current;
		finish(false);
	}

	void finish(bool killed)
	{
		Running = false;
		Completed = true;
		if (jobComplete != null)
			jobComplete(killed);
	}
}
