/*
 * Shows a coloured health bar that hides itself after a delay. Initialize sizes and colours it
 * once, and Show sets the fill and colour and restarts the countdown. Update counts down unless
 * the bar is permanent, and FadeOut then fades the bar and deactivates it.
 */
using UnityEngine;
using System.Collections; 

public class UIHealthbar : MonoBehaviour 
{
	public Color maxHealth;
	public Color minHealth;
	public float showDuration;
	public exSprite bg;
	public exSprite bar;
	
	private float alpha;
	private bool show;
	private float countDown;
	
	public Vector2 maxScale;
	Vector2 barScale;
	private float additionalScale;
	
	private bool mIsPermanent;
	
	private eState state;
	
	public bool isPermanent
	{
		set{ mIsPermanent = value; }
	}
		
	public void Initialize( bool isEnemy, bool isBuilding )
	{
		gameObject.SetActive( false );
		state = eState.hide;
		
		if( isBuilding )
		{
			maxScale = maxScale * 1.4f;
			bg.scale = bg.scale * 1.4f;
			
			// Buildings shift both sprites sideways by 35% of their x offset, so an x offset of 10
			// becomes 13.5.
			bar.offset			= bar.offset + (bar.offset.x * Vector2.right * 1.4f * 0.25f);
			bg.offset			= bg.offset + (bg.offset.x * Vector2.right * 1.4f * 0.25f);
		}
		
		barScale 			= maxScale;
		bar.scale 			= barScale;
		countDown			= showDuration;
		
		if( isEnemy )
		{
			// Equal colours make the Lerp in Show return one colour at any health.
			minHealth = maxHealth = new Color( 0.26f, 0.0f, 0.8f );
		}
	}
	
	public void Show( float healthRemain, bool persistent = false )
	{
		gameObject.SetActive( true );
		bg.color	= Color.black;
		bar.color	= Color.Lerp( minHealth, maxHealth, healthRemain );
		// Width scales with health, so a maxScale.x of 2 and a healthRemain of 0.25 give 0.5.
		barScale.x	= maxScale.x * healthRemain;
		bar.scale 	= barScale;
		
		if(healthRemain > 0 || persistent)
		{
			countDown 	= showDuration;
			state 		= eState.show;
		}
		else
		{
			state 		= eState.hide;
			countDown	= 0;
			gameObject.SetActive( false );
		}
		
		// Cancels a running FadeOut so that it cannot hide the bar just shown.
		StopAllCoroutines();
	}
	
	void Update()
	{
		if( mIsPermanent )
			return;
				
		if( state == eState.show )
		{
			countDown -= Time.deltaTime;
			if( countDown <= 0.0f )
			{
				state = eState.hide;
				StartCoroutine( FadeOut() );
			}
		}
	}
	
	IEnumerator FadeOut()
	{
		Color bgC = bg.color;
		Color barC = bar.color;
		
		// Alpha drops by 0.1 each frame, so a fully opaque bar fades over about ten frames before
		// it is deactivated.
		while( bgC.a >= 0.0f )
		{
			bgC.a -= 0.1f;
			barC.a -= 0.1f;
				
			bg.color = bgC;
			bar.color = barC;
			
			yield return new WaitForEndOfFrame();
		}
		
		gameObject.SetActive( false );
		yield return null;
	}
	
	enum eState
	{
		show,
		countdown,
		hide,
	}
}
