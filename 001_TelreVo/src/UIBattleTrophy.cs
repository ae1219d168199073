/*
 * Plays a trophy slot's earn animation. Start caches the Enabled and Disabled children, a particle
 * system and a scale curve. Enable shows the earned look and restarts the clock, and Update scales
 * the earned child along the curve until the curve's duration runs out.
 */
using UnityEngine;

public class UIBattleTrophy : MonoBehaviour
{
	public GameObject Enabled { get; private set; }
	public GameObject Disabled { get; private set; }
	
	private ParticleSystem p;
	
	void Start()
	{
		Enabled = transform.Find("Enabled").gameObject;
		Disabled = transform.Find("Disabled").gameObject;
		p = GetComponentInChildren<ParticleSystem>();
		
		curve = CurveHelper.Instance.TrophyScaler;
		duration = CurveHelper.Instance.GetDuration( curve );
	}
	
	public void Enable()
	{
		transform.localPosition -= Vector3.forward;
		Enabled.SetActive( true );
		Disabled.SetActive( false );
		
		time = 0.0f;
		
		p.Emit(100);		
	}
	
	public void Disable()
	{
		transform.localPosition -= Vector3.forward;
		Enabled.SetActive( false );
		Disabled.SetActive( true );
		time = -1;
	}
	
	private AnimationCurve curve;
	private float duration;
	private bool played = false;
	
	/// <summary>
	/// A negative value means idle, and Update does nothing until Enable sets it to zero.
	/// </summary>
	private float time = -1.0f;
	
	void Update()
	{
		if( time < 0 )
			return;
		
		Vector3 scale = Vector3.one;
		scale = Vector3.one * curve.Evaluate( time );
		scale.z = 1f;
		
		Enabled.transform.localScale = scale;
		
		time += Time.deltaTime;
		
		// The sound fires once, on the first frame past half a second, and played stops it from
		// repeating.
		if( time > 0.5f && !played )
		{
			played = true;
			MasterAudio.PlaySound( MasterAudio.SoundType.DEFAULT_TrophyGet );
		}
		
		if( time >= duration )
		{
			played = false;
			Enabled.transform.localScale = Vector3.one * CurveHelper.Instance.GetLastValue( curve );		
			time = -1.0f;		
		}
	}
}
