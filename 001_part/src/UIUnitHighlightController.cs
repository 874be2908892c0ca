/*
 * Scene singleton that marks the active unit with two pulsing highlight sprites, both created on
 * demand from one template. HighlightUnit restarts two Job coroutines on the same unit, with the
 * second starting 0.15 s later, and picks the owner or remote sprite based on CoreGameManager.
 * OffHighlight kills the jobs, then detaches and hides both sprites. Each coroutine parents its
 * sprite to the unit and repeats a shrink-and-fade pulse until its job is killed.
 */
using System.Collections;
using UnityEngine;

public class UIUnitHighlightController : SolvaraMonoSingleton<UIUnitHighlightController>
{
  public tk2dSprite ActiveUnitHighlightSpriteTemplate;
  private tk2dSprite[] _activeUnitHighlightSprite = new tk2dSprite[2];
  /// <summary>
  /// The sprite ids are static and start at -1. Only the Start that finds them still unset looks
  /// them up by name, and later instances reuse those ids.
  /// </summary>
  private static int _ownerUnitHighlightSpriteId = -1;
  private static int _remoteUnitHighlightSpriteId = -1;
  private Job _highlightUnitJob;
  private Job _highlightUnitJob2;

  private void Start()
  {
    if (UIUnitHighlightController._ownerUnitHighlightSpriteId < 0)
    {
      UIUnitHighlightController._ownerUnitHighlightSpriteId = this.GetHighlightSprite(0).GetSpriteIdByName("unitHighlight");
      UIUnitHighlightController._remoteUnitHighlightSpriteId = this.GetHighlightSprite(0).GetSpriteIdByName("unitHighlightRemote");
    }
    this.GetHighlightSprite(0).gameObject.SetActive(false);
    this.GetHighlightSprite(1).gameObject.SetActive(false);
  }

  /// <summary>
  /// Instantiates the template into slot i on first use and returns the same sprite after that.
  /// </summary>
  private tk2dSprite GetHighlightSprite(int i)
  {
    if (this._activeUnitHighlightSprite[i] == null)
      this._activeUnitHighlightSprite[i] = Object.Instantiate<tk2dSprite>(this.ActiveUnitHighlightSpriteTemplate);
    return this._activeUnitHighlightSprite[i];
  }

  public void HighlightUnit(UnitEntity unit)
  {
    // Both jobs are always assigned together and cleared together, so checking the first one is
    // enough before killing both.
    if (this._highlightUnitJob != null)
    {
      this._highlightUnitJob.Kill();
      this._highlightUnitJob2.Kill();
    }
    if (unit == null)
      return;
    this._highlightUnitJob = Job.Make(this.HighlightUnitCoroutine(this.GetHighlightSprite(0), unit, 0.0f));
    this._highlightUnitJob2 = Job.Make(this.HighlightUnitCoroutine(this.GetHighlightSprite(1), unit, 0.15f));
    // The sprite is chosen from IsOwnerOfCurActivePlayerUnit as it reads at call time.
    if (SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit)
    {
      this.GetHighlightSprite(0).SetSprite(UIUnitHighlightController._ownerUnitHighlightSpriteId);
      this.GetHighlightSprite(1).SetSprite(UIUnitHighlightController._ownerUnitHighlightSpriteId);
    }
    else
    {
      this.GetHighlightSprite(0).SetSprite(UIUnitHighlightController._remoteUnitHighlightSpriteId);
      this.GetHighlightSprite(1).SetSprite(UIUnitHighlightController._remoteUnitHighlightSpriteId);
    }
  }

  public void OffHighlight()
  {
    if (this._highlightUnitJob != null)
    {
      this._highlightUnitJob.Kill();
      this._highlightUnitJob2.Kill();
      this._highlightUnitJob = null;
      this._highlightUnitJob2 = null;
    }
    // Unparents the sprites before hiding them, so they are not destroyed along with a unit they
    // were attached to.
    this.GetHighlightSprite(0).transform.parent = null;
    this.GetHighlightSprite(1).transform.parent = null;
    this.GetHighlightSprite(0).gameObject.SetActive(false);
    this.GetHighlightSprite(1).gameObject.SetActive(false);
  }

  private IEnumerator HighlightUnitCoroutine(tk2dSprite sprite, UnitEntity unit, float delay = 0.0f)
  {
    if ((double) delay > 0.0)
      yield return new WaitForSeconds(delay);
    if (!sprite.gameObject.activeSelf)
      sprite.gameObject.SetActive(true);
    sprite.transform.parent = unit.transform;
    sprite.transform.localPosition = new Vector3(0.0f, 0.0f, 0.1f);
    // At base scale the sprite spans 2.2 unit radii. Radius 0.5 and a bounds width of 1.1 give a
    // base scale of 1.0, and the first pulse starts from 8.5.
    float highlightSpriteNormScale = unit.Radius * 2.2f / sprite.CurrentSprite.boundsData[1].x;
    float scaleDownTime = 1.5f;
    float fromScale = highlightSpriteNormScale * 8.5f;
    float toScale = highlightSpriteNormScale;
    while (true)
    {
      float whileLoopStartTime = Time.time;
      // Each pulse lasts 1.5 s: scale eases out from fromScale to toScale, while alpha falls
      // linearly from 1 to 0 (0.75 s in gives alpha 0.5).
      while ((double) Time.time - (double) whileLoopStartTime < (double) scaleDownTime)
      {
        float scaleVal = Exponential.EaseOut(Time.time - whileLoopStartTime, fromScale, toScale - fromScale, scaleDownTime);
        sprite.scale = new Vector3(scaleVal, scaleVal, 1f);
        Color color = sprite.color;
        color.a = Mathf.Lerp(1f, 0.0f, (Time.time - whileLoopStartTime) / scaleDownTime);
        sprite.color = color;
        yield return null;
      }
      // After the first pulse, each later pulse starts at 1.9 times base scale, so only the
      // opening pulse sweeps in from far out.
      fromScale = highlightSpriteNormScale * 1.9f;
    }
  }
}
