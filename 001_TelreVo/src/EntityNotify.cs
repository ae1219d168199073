/*
 * Holds four callback slots for one host entity; each Send method invokes its delegate with the
 * stored host, and does nothing when no handler is attached.
 */
using UnityEngine;

public class EntityNotify
{
	public delegate void onDamage(Entity target, Entity attacker, float hitpoints);
	public delegate void onDestroyed(Entity target);
	public delegate void onUpgrade(Entity entity);
	public delegate void onTrapRemoved(Entity target);

	public onDamage OnDamage;
	public onDestroyed OnDestroyed;
	public onUpgrade OnUpgrade;
	public onTrapRemoved OnTrapRemoved;
	
	Entity host;
	
	public EntityNotify(Entity host)
	{
		this.host = host;
	}

	public void SendOnDamage(Entity attacker, float hitpoints)
	{
		// Invoking a null delegate throws, so an event with no subscribers is skipped here.
		if (null == OnDamage) { return; }
		
		OnDamage.Invoke(host, attacker, hitpoints);
	}
	
	public void SendOnDestroyed()
	{
		if (null == OnDestroyed) { return; }
		
		OnDestroyed.Invoke(host);
	}

	public void SendOnUpgrade()
	{
		if (null == OnUpgrade) { return; }
		OnUpgrade.Invoke(host);
	}
	
	public void SendOnTrapRemoved()
	{
		if (null == OnTrapRemoved) { return; }
				
		OnTrapRemoved.Invoke(host);
	}
}
