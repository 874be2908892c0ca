/*
 * Runs registered IEnumerators by hand, one MoveNext per FixedUpdate, and counts fixed steps. Jobs
 * are dropped when they are null, when they finish, or when they throw.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CoreGameFixedUpdateController : SolvaraMonoSingleton<CoreGameFixedUpdateController> {
    public int FrameCount {
        get {
            return _frameCount;
        }
    }

    /// <summary>
    /// Incremented before jobs run, so a job reads the number of the current step.
    /// </summary>
    private int _frameCount = 0;

    /// <summary>
    /// The value a job yields is ignored; every yield waits exactly one fixed step.
    /// </summary>
    private List<IEnumerator> _jobList = new List<IEnumerator>();

    public void AddFixedEnumerator(IEnumerator coroutine) {
        _jobList.Add(coroutine);
    }

    /// <summary>
    /// Returns false when the enumerator is not in the list.
    /// </summary>
    public bool RemoveFixedEnumerator(IEnumerator coroutine) {
        return _jobList.Remove(coroutine);
    }

    private void FixedUpdate() {
        _frameCount++;

        for (int i = 0; i < _jobList.Count; ++i) {
            try {
                // Stepping back after RemoveAt keeps the next job from being skipped.
                if (_jobList[i] == null || !_jobList[i].MoveNext()) {
                    _jobList.RemoveAt(i);
                    --i;
                }
            } catch (System.Exception exce) {
                if (Debug.isDebugBuild)
                    Debug.LogError(exce);
                _jobList.RemoveAt(i);
                --i;
            }
        }
    }
}
