/// <summary>
/// Shows either a guild crest from the guild atlas or a fixed summon icon with a level caption, and
/// crest mode hides the caption.
/// </summary>
public class UICharacterHeadIcon : UIEntity
{
	public exSprite 	sprite;
	public exAtlas		guildAtlas;
	public exAtlas		guiAtlas;
	
	public UITextMeshShadow	desc;
	
	public void SetGuildIcon( int crestId )
	{
		desc.SetActive( false );
			
		if( crestId == 0 )
		{
			sprite.gameObject.SetActive( false );
		}
		else
		{
			sprite.gameObject.SetActive( true );
			// Crest 7 looks up the sprite named Icon_07, because D2 pads the number to two digits.
			int index = guildAtlas.GetIndexByName("Icon_" + crestId.ToString("D2"));
			sprite.SetSprite(guildAtlas, index, false);		
		}
	}
	
	public void SetHeroIcon( int level )
	{
		sprite.gameObject.SetActive( true );
		int index = guiAtlas.GetIndexByName("Command_SummonGuardians");
		sprite.SetSprite(guiAtlas, index, false);
		
		desc.SetActive( true );
		desc.SetText( "lv " + level.ToString() );
	}
}
