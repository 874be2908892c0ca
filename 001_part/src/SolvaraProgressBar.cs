using UnityEngine;
using System;

/// <summary>
/// Shows Value (0..1) through the first assigned of clipped sprite, scalable transform or sliced
/// sprite, in that priority. Reaching 1 notifies listeners once per crossing.
/// </summary>
public class SolvaraProgressBar : SolvaraMonoBehaviour
{
    public Transform scalableBar; // If this is defined, the bar scales uniformly
    public tk2dClippedSprite clippedSpriteBar;
    public tk2dSlicedSprite slicedSpriteBar;
    public tk2dSlicedSprite slicedSpriteFrame;
    public tk2dSlicedSprite slicedSpriteBack;
    private bool initializedSlicedSpriteDimensions = false;
    private Vector2 emptySlicedSpriteDimensions = Vector2.zero;
    private Vector2 fullSlicedSpriteDimensions = Vector2.zero;
    private Vector2 currentDimensions = Vector2.zero;
    private bool forceRefresh = false;

    public event System.Action OnProgressComplete;
    private bool isProgressComplete = false;
    public GameObject sendMessageTarget = null;
    public string SendMessageOnProgressCompleteMethodName = string.Empty;

    void Start()
    {
        // This can be called in Awake, but cannot be called in prefab (inspector) because slicedSpriteBar might be still uninitialized
        InitializeSlicedSpriteDimensions();
        // Trigger the setter to align the visuals with the percentage
        forceRefresh = true;
        Value = percent;
    }

    private float percent = 1.0f; // 0...1
    public virtual float Value
    {
        get { return percent; }
        set
        {
            // Changes under 0.001 are ignored unless forceRefresh is set, which is how Start and
            // the width setters redraw at an unchanged percentage.
            if (!forceRefresh && Mathf.Abs(value - percent) < 0.001f)
                return;
            forceRefresh = false;

            percent = Mathf.Clamp(value, 0, 1);

            // Visuals and completion notices only happen in play mode; in the editor only percent
            // is stored.
            if (Application.isPlaying)
            {
                if (clippedSpriteBar != null)
                {
                    clippedSpriteBar.clipTopRight = new Vector2(Value, 1.0f);
                }
                else if (scalableBar != null)
                {
                    scalableBar.localScale = new Vector3(Value, scalableBar.localScale.y, scalableBar.localScale.z);
                }
                else if (slicedSpriteBar != null)
                {
                    InitializeSlicedSpriteDimensions();
                    float newXdimensions = Mathf.Lerp(0.0f, fullSlicedSpriteDimensions.x, Value);
                    // If a sliced sprite is being used, we have to take into account that
                    // the sprite size has a hard limit - We cannot display anything that is smaller than the
                    // size of the borders of the sprite, so if we want to display something really tiny,
                    // we can only scale it down the sprite using the transform.
                    // As an example, even if the slicedSprite dimensions are 1x1, it still displays as the
                    // size of the sprite's defined borders.
                    if (newXdimensions < emptySlicedSpriteDimensions.x)
                    {
                        // Example: full width 200, borders 40 wide, Value 0.1 gives 20, so scale
                        // becomes 0.5 and dimensions stay 40.
                        slicedSpriteBar.scale = new Vector3(newXdimensions / emptySlicedSpriteDimensions.x, 1.0f, 1.0f);
                        newXdimensions = emptySlicedSpriteDimensions.x;
                    }
                    else
                    {
                        slicedSpriteBar.scale = new Vector3(1.0f, 1.0f, 1.0f);
                    }
                    currentDimensions.Set(newXdimensions, fullSlicedSpriteDimensions.y);
                    slicedSpriteBar.dimensions = currentDimensions;
                }

                // The exact comparison holds because Clamp returns exactly 1 for any input of 1 or
                // more. Falling below 1 rearms the notice.
                if (!isProgressComplete && Value == 1.0f)
                {
                    isProgressComplete = true;
                    if (OnProgressComplete != null)
                        OnProgressComplete();

                    // RequireReceiver logs an error if the target has no such method.
                    if (sendMessageTarget != null && SendMessageOnProgressCompleteMethodName.Length > 0)
                        sendMessageTarget.SendMessage(SendMessageOnProgressCompleteMethodName, this, SendMessageOptions.RequireReceiver);
                }
                else if (isProgressComplete && Value < 1.0f)
                {
                    isProgressComplete = false;
                }
            }
        }
    }

    private void InitializeSlicedSpriteDimensions()
    {
        // Measured once; later changes to the full width come only from SetWidth and SetWidthFill.
        if (!initializedSlicedSpriteDimensions)
        {
            if (slicedSpriteBar != null)
            {
                tk2dSpriteDefinition definition = slicedSpriteBar.CurrentSprite;
                Vector3 scaleTK2D = definition.boundsData[1];
                fullSlicedSpriteDimensions = slicedSpriteBar.dimensions;
                // Minimum drawable width is the left plus right borders, converted from texels
                // using boundsData[1] over texelSize.
                emptySlicedSpriteDimensions.Set(((slicedSpriteBar.borderLeft + slicedSpriteBar.borderRight) * scaleTK2D.x) / definition.texelSize.x,
                                                fullSlicedSpriteDimensions.y);
            }
            initializedSlicedSpriteDimensions = true;
        }
    }
	public void SetWidth(float newWidth)
	{
        // Measured from the frame, so frame, bar and back all grow by the same amount. Needs frame
        // and bar assigned.
        float diff = newWidth - slicedSpriteFrame.dimensions.x;

        // Restore the full width first, so diff is added to the full bar rather than the currently
        // filled part.
        if(initializedSlicedSpriteDimensions)
        {
            slicedSpriteBar.dimensions = fullSlicedSpriteDimensions;
        }

		Vector2 frameDim = slicedSpriteFrame.dimensions;
		frameDim.x += diff;
		slicedSpriteFrame.dimensions = frameDim;

        Vector2 barDim = slicedSpriteBar.dimensions;
        barDim.x += diff;
        slicedSpriteBar.dimensions = barDim;

        if (slicedSpriteBack) {
            Vector2 backDim = slicedSpriteBack.dimensions;
            backDim.x += diff;
            slicedSpriteBack.dimensions = backDim;
        }

        // The new width becomes the full reference; the forced redraw reapplies the current
        // percentage.
        fullSlicedSpriteDimensions = slicedSpriteBar.dimensions;
        forceRefresh = true;
        Value = percent;
	}
    /// <summary>
    /// Resizes only the bar's full width; frame and back keep their size.
    /// </summary>
    public void SetWidthFill(float width)
    {
        Vector2 barDim = slicedSpriteBar.dimensions;
        barDim.x = width;
        slicedSpriteBar.dimensions = barDim;
        fullSlicedSpriteDimensions = slicedSpriteBar.dimensions;
        forceRefresh = true;
        Value = percent;
    }
}
