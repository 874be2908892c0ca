/*
 * After a random delay of up to half a second, moves the object 30 units up or down and back in an
 * endless tween, while flipping the sprite at random intervals.
 */
using UnityEngine;
using System.Collections;

public class WaterShimmer : MonoBehaviour {
  [SerializeField]
  private tk2dSprite _sprite;

  void Start () {
    StartCoroutine(WaterShimmerCoroutine());
  }
  
  private IEnumerator WaterShimmerCoroutine() {
    yield return new WaitForSeconds(Random.Range(0f,0.5f));
    Go.to(transform, 1, new TweenConfig().localPosition(new Vector3(0,
                                                                    MyRandom.Sign * 30f,
                                                                    0), true).setIterations(-1, LoopType.PingPong));
    // Unity's destroyed-object check on this makes the loop end once the component is gone.
    while (this) {
      _sprite.FlipX = !_sprite.FlipX;
      _sprite.FlipY = (MyRandom.Sign > 0);
      yield return new WaitForSeconds(Random.Range(0.05f,0.15f)); 
    }
  }
}
