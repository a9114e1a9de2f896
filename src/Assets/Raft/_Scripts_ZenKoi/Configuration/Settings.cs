// // Represents all game specific settings - at least until we get Catalog delivery working via the network (if at all)
public class Settings
{
	/// <summary>
	/// Each flag is its own bit, so flags combine with | and are tested with &amp;. A new flag
	/// needs the next unused power of two.
	/// </summary>
	public const int FLAG_SOUND							= 0x01;
	public const int FLAG_MUSIC							= 0x02;
	
	public const int FLAG_SUPPORT_NEW					= 0x04;  // Received first product - display support text only at least once (receipts won't have been validated yet...)
	public const int FLAG_APP_RATED						= 0x08;
	public const int FLAG_CLIENT_CACHE_RESET			= 0x10;  // Basically, we need to clear the user prefs after the big download update to ensure fresh daily_item_status and catalogue delivery being read from new files...
	public const int FLAG_STARTER_PACK_BOUGHT			= 0x20;
	
	public const int FLAG_PAYING_PLAYER					= 0x40;
	public const int FLAG_SVR_ONLY_BROADCAST_MSG_SENT	= 0x80;
	public const int FLAG_GOOGLEPLAYDAYS_PACK			= 0x100;
	public const int FLAG_VALUE_PACK_BOUGHT				= 0x200;
	public const int FLAG_OFFER_PACK_BOUGHT				= 0x400;
	
	public const int FLAG_FUN_PACK_BOUGHT				= 0x800;
	public const int FLAG_NICE_PACK_BOUGHT				= 0x1000;
	public const int FLAG_HAPPY_PACK_BOUGHT				= 0x2000;
	public const int FLAG_PURCHASING_UNAVAILABLE		= 0x4000;

	/// <summary>
	/// 0x3FFF covers the bits 0x01 to 0x2000 only, so FLAG_PURCHASING_UNAVAILABLE (0x4000) falls
	/// outside this mask.
	/// </summary>
	public const int FLAGS_CLIENT_FLAG_MASK				= 0x3FFF;
	
	public const uint	HATCHING_ANIMATION_SECONDS		= 8;
	public const uint	FIRST_TIME_INCUBATION_SECONDS	= 10;
	public const uint	INCUBATION_DISCREPENCY_ALLOWED	= 10;
	public const uint	MIN_ADULT_LEVEL					= 4;
	
	public const uint	MAX_ATTRIBUTE					= 10;
	public const uint	MAX_LEVEL						= 30;
	
	public const float	ENERGY_USED_PER_SECOND			= 0.0f;
	public const float	ENERGY_RESTORED_PER_SECOND		= 0.0f;
	public const float	STING_DAMAGE_PER_SECOND			= 10.0f;
	
	public const uint	MAX_EAT							= 6;
	public const uint	MAX_EGG_SLOTS					= 8;
	public const uint	MAX_GIFT_INBOX_SLOTS			= 8;
	public const uint	MAX_FRIENDS						= 20;
	
	public const string GAME_NAME						= "Zen Koi 2";
} // class
