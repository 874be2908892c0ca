using UnityEngine;

/// <summary>
/// The scene camera's anchors; panels are parented to them when they show.
/// </summary>
public class CameraAnchor : SolvaraMonoSingleton<CameraAnchor>
{
	public tk2dCameraAnchor CenterAnchor;
	public tk2dCameraAnchor UnstackablePanelAnchor;
}
