/*
 * A transition tip that downloads an image from the web server through WWWUtility and shows it on
 * a renderer. The renderer stays hidden until a texture has been applied.
 */
using UnityEngine;

public class SceneTransitionCustomFromWeb : SceneTransitionTipsBase 
{
	public Renderer WebTextureRenderer;
	
	public override void Initialise ()
	{
		WebTextureRenderer.enabled = false;
		
		string wwwString = GameGlobals.WebServerAddrHttp + "/screenTransitionTip.php?";
		WWWUtility.RepeatIfUnsucessfulJob(wwwString, 
		                                  (www) => 
		                                  {
												// Returning false reports a failed attempt to
												// RepeatIfUnsucessfulJob, both for a request error
												// and for a response without a texture.
												if(www.error != null)
												{
													Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
													return false;
												}
											
												if(!www.texture)
												{
													Debug.LogError("Missing image");
													return false;
												}
		
												// The renderer is enabled only after the texture is
												// set, so it never shows an empty or old material.
												WebTextureRenderer.material.mainTexture = www.texture;
												WebTextureRenderer.enabled = true;
												return true;
											}
		                                 );
	}
}
