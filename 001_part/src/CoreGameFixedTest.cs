/*
 * Test component that logs Unity's frame count next to CoreGameFixedUpdateController's fixed-step
 * count about every three seconds of fixed time, driven by that controller.
 */
using UnityEngine;
using System.Collections;

public class CoreGameFixedTest : MonoBehaviour {
    private void Start() {
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(PhysicsTest());
    }

    private IEnumerator PhysicsTest() {
        // A destroyed component converts to false here, so the loop ends when the component is
        // destroyed.
        while (this) {
            Debug.Log(Time.frameCount + " " + SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.FrameCount);
            float t = 0f;
            // Each yield waits one fixed step; with a 0.02 s step, t needs about 150 steps to pass
            // 3.
            while (t <= 3f) {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }
    }
}
